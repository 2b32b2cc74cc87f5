/*
 * Holds once LevelRunData counts logName at least minCount times; for example, a minCount of 3
 * needs three logs.
 */
using UnityEngine;

public class SurvivalPartLogCondition : SurvivalPartCondition
{
    [SerializeField]
    private string logName;

    [SerializeField]
    private int minCount;

    public override bool Check()
    {
        return LevelRunData.Instance.GetLogCount(logName) >= minCount;
    }
}
