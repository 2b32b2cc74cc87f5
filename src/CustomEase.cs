/*
 * Stores an AnimationCurve in an asset that can be created from Unity's Create menu.
 */
using System;
using UnityEngine;

[CreateAssetMenu]
[Serializable]
public class CustomEase : ScriptableObject
{
	public AnimationCurve Curve;
}
