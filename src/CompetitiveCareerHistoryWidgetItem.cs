/*
 * Renders one month of competitive career history: the month name and year, then either a
 * not-played marker or the league that the month's star count maps to, with its title and
 * thumbnail.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VeryGenericContainer;

public class CompetitiveCareerHistoryWidgetItem : ContainerItem<CompetitiveCareerHistory>
{
#region Inspector

    [SerializeField]
    private TextMeshProUGUI monthText = null;

    [SerializeField]
    private TextMeshProUGUI rankText = null;

    [SerializeField]
    private Image rankImage = null;

    [SerializeField]
    private GameObject notPlayedGameObject = null;

    [SerializeField]
    private GameObject rankGameObject = null;

#endregion

#region Public Methods

    public override void OnSetup(CompetitiveCareerHistory history)
    {
        // Day 1 is used because only month and year are shown; a Month outside 1 to 12 makes the
        // DateTime constructor throw ArgumentOutOfRangeException.
        DateTime dateTime = new DateTime(history.Year, history.Month, 1);
        TextMeshProHelper.SetLocalizedText(monthText, dateTime.ToString("MMMM yyy"));

        // Exactly one of the two objects is active for any entry.
        notPlayedGameObject.SetActive(!history.HasPlayed);
        rankGameObject.SetActive(history.HasPlayed);

        if (history.HasPlayed)
        {
            // The league comes from the stars stored for that month.
            CompetitiveLeague league = Competitive.GetLeague(history.Stars);
            TextMeshProHelper.SetLocalizedText(rankText, league.Title.Translation);
            rankImage.sprite = league.Thumbnail;
        }
    }

    public override void OnDispose()
    {
    }

#endregion
}
