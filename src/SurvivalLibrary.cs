/*
 * Holds the two entry stages of survival play in a ScriptableObject asset. The asset is loaded
 * from Resources on first access to Instance and cached in a static field.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Survival Library", order = 400)]
public class SurvivalLibrary : ScriptableObject
{
    private const string RESOURCE_PATH = "Creation/Other/EndlessLevelLibrary";

    public static SurvivalLibrary Instance
    {
        get
        {
            if (instance == null)
            {
                // If no asset exists at this path, Load returns null and the next access tries
                // again.
                instance = Resources.Load<SurvivalLibrary>(RESOURCE_PATH);
            }

            return instance;
        }
    }

    public IEnumerable<SurvivalStage> RootStages
    {
        get
        {
            // Builds a new list on each call, with the introduction stage first.
            return new List<SurvivalStage>()
            {
                introductionStartStage,
                survivalStartStage
            };
        }
    }

    public SurvivalStage SurvivalStartStage
    {
        get
        {
            return survivalStartStage;
        }
    }

    private static SurvivalLibrary instance = null;
    [SerializeField]
    private SurvivalStage introductionStartStage;
    [SerializeField]
    private SurvivalStage survivalStartStage;
}
