/*
 * Keeps the experience tuning values in one asset loaded from Resources, and passes that asset to
 * RemoteSettingsHelper.UpdateRemoteValues once at load and again each time
 * RemoteSettingsProvider.SettingsAvailable fires. Initialize must run before CalculateExperience,
 * because that method reads the static Instance. CalculateExperience adds a base amount for the
 * run type to a bonus for each counted item, and AddExperience hands a total on to Persistence.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Experience")]
public class Experience : ScriptableObject, IRemoteTweakable
{
	public enum RunType
	{
		Level,
		Survival,
		Competitive
	}

	public static Experience Instance { get; private set; }

	[Header("Increments")]
	[SerializeField, RemoteValue]
	public int ExperiencePerSurvivalStart;

	[SerializeField, RemoteValue]
	public int ExperiencePerLevelStart;

	[SerializeField, RemoteValue]
	public int ExperiencePerLevelFinish;

	[SerializeField, RemoteValue]
	public int ExperiencePerFlush;

	[Header("Level Up")]
	[SerializeField, RemoteValue]
	public int RequiredExperiencePerLevel ;

	[SerializeField, RemoteValue]
	public float RequiredExperienceIncrementFactorPerLevel;

	public string RemoteSettingsPrefix { get { return this.name; } }

	public static void Initialize()
	{
		Instance = Resources.Load<Experience>("Other/Experience");

		RemoteSettingsHelper.UpdateRemoteValues(Instance, Instance);
		RemoteSettingsProvider.SettingsAvailable += () => { RemoteSettingsHelper.UpdateRemoteValues(Instance, Instance); };
	}

	public static bool AddExperience(int experience)
	{
		return Persistence.AddExperience(experience);
	}

	public static int CalculateExperience(RunType runType, bool isFinished)
	{
		int experience = 0;

		// Level and Competitive use the same formula. With LevelStart 10, LevelFinish 20, Flush 5
		// and a count of 3, a finished Level run gives 10 + 20 + 3 × 5 = 45 and an unfinished one
		// gives 25. Survival never gets a finish bonus.
		switch (runType)
		{
			case RunType.Level:
			case RunType.Competitive:
				experience += Instance.ExperiencePerLevelStart;
				experience += isFinished ? Instance.ExperiencePerLevelFinish : 0;
				break;
			case RunType.Survival:
				experience += Instance.ExperiencePerSurvivalStart;
				break;
		}

		experience += LevelRunData.Instance.TotalPriteTixCount * Instance.ExperiencePerFlush;

		return experience;
	}

}
