/*
 * Stores progress as a decimal integer string in the slot's persisted progress data. Both Process
 * overloads read the current value, add the amount a subclass extracts from the run, and write the
 * sum back. Subclasses override only the extractor for the run kind they count; the other
 * extractor returns zero.
 */
using UnityEngine;

/// <summary>
/// Base type for missions with integer progress.
/// </summary>
public abstract class IntMissionType : MissionType
{
    public override void Process(int slotIndex, LevelRunData runData)
    {
        AddAmount(slotIndex, GetRunDataValue(runData));
    }
    public override void Process(int slotIndex, CompetitiveRunData runData)
    {
        AddAmount(slotIndex, GetCompetitiveRunDataValue(runData));
    }
    public override int GetProgress(int slotIndex)
    {
        var progressData = Persistence.GetMissionProgressData(slotIndex);

        int progressAmount;
        // Null, empty or unparsable data, as after a slot reset, counts as 0.
        if (int.TryParse(progressData, out progressAmount))
        {
            return progressAmount;
        }
        return 0;
    }


    protected virtual int GetRunDataValue(LevelRunData runData)
    {
        return 0;
    }
    protected virtual int GetCompetitiveRunDataValue(CompetitiveRunData runData)
    {
        return 0;
    }


    private void AddAmount(int slotIndex, int amount)
    {
        var progress = GetProgress(slotIndex);
        progress += amount;
        var progressString = progress.ToString();
        Persistence.SetMissionProgressData(slotIndex, progressString);
    }
}
