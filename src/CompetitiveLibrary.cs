/*
 * A single asset that lists all competitive leagues in order, loaded lazily from Resources and
 * cached in a static field.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityToolbag;

[CreateAssetMenu(menuName = "PriteTix/Competitive Library", order = 400)]
public class CompetitiveLibrary : ScriptableObject
{
	private const string RESOURCE_PATH = "Content/Competitive/CompetitiveLibrary";

	/// <summary>
	/// Cached after the first successful load; if the asset is missing, Load returns null and each
	/// access tries again.
	/// </summary>
	private static CompetitiveLibrary instance;

	[SerializeField]
	[Reorderable]
	public List<CompetitiveLeague> Leagues;

	[Header("Debug")]
	[SerializeField]
	public List<CompetitiveRunData> DummyLog;

	public static CompetitiveLibrary Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Resources.Load<CompetitiveLibrary>(RESOURCE_PATH);
			}
			return instance;
		}
	}
}
