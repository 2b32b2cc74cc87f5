/*
 * Plain data for one leaderboard row, with no behavior of its own.
 */
using UnityEngine;

public class LeaderboardEntry
{
	public bool IsLocalUser;
	public string UserName;
	public float TimeInSeconds;
	public int PlaneID;
	public int PlaneSkinID;
	public int Rank;
	public float RankPercentage;
}
