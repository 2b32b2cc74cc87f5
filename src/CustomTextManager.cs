/*
 * Enums that give numeric ids to standardized text and image styles. The explicit values, not the
 * listing order, set each number: for example, ButtonPointy is 1 although it is listed third.
 */
using UnityEngine;
using TMPro;

using Newtonsoft.Json;
using DustinHorne.Json.Examples;

public enum StandardizedTextId
{
	Ribbon = 0, 
	ButtonRect = 2,
	ButtonPointy = 1,
	ButtonPointySpecial = 5,
	TextFloatingBlocky = 3,
	TextFloatingCurly = 4,
	TopBar = 6,
	TextInfoDark = 7
}

public enum StandardizedImageId
{
	ButtonRect = 0,
	ButtonHexagonSmall = 1,
	ButtonSettingsToggle = 2,
	ButtonPointySpecial = 3
}
