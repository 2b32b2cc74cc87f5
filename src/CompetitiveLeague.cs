/*
 * A designer-made asset for one competitive league, holding its display data, star settings and
 * ordered levels; its position in the shared library gives its index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityToolbag;

[CreateAssetMenu(menuName = "PriteTix/Competitive League", order = 400)]
public class CompetitiveLeague : ScriptableObject
{
	/// <summary>
	/// IndexOf scans the library's league list, so a league not listed there yields -1.
	/// </summary>
	public int LeagueIndex
	{
		get
		{
			return CompetitiveLibrary.Instance.Leagues.IndexOf(this);
		}
	}

	[SerializeField]
	public LocalizedText Title;

	[SerializeField]
	public Sprite Thumbnail;

	[SerializeField]
	public CompetitiveLeagueWidget Widget;

	[SerializeField]
	public int StarCount;

	[SerializeField]
	public bool ShowMMRRank;

	[Space]
	[SerializeField]
	[Reorderable]
	public List<Level> Levels;

	[SerializeField]
	public bool CanLoseStars = true;
}
