/*
 * Tracks how many distinct upgrades have been active across level runs in one mission slot.
 * Progress is stored as a comma-separated list of upgrade title keywords. Process parses the
 * stored list back into Upgrade objects, merges in the run's inventory and writes the list back.
 * GetProgress is the size of the parsed list.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Missions/Activate Upgrades", order = 500)]
public class ActivateUpgradesMission : MissionType
{
    public override void Process(int slotIndex, LevelRunData runData)
    {
        var activatedUpgrades = GetActivatedUpgrades(slotIndex);
        activatedUpgrades.AddRangeDistinct(runData.UpgradeInventory.Upgrades);

        Persistence.SetMissionProgressData(slotIndex, GetProgressData(activatedUpgrades));
    }
    public override int GetProgress(int slotIndex)
    {
        var activatedUpgrades = GetActivatedUpgrades(slotIndex);
        return activatedUpgrades.Count;
    }
    public override string GetTranslatedInfo()
    {
        return Localization.GetTranslation("mission-activate-upgrades-info", "target", Target);
    }
    public override string GetTranslatedProgressTitle()
    {
        return Localization.GetTranslation("mission-activate-upgrades-progress-title");
    }


    private List<Upgrade> GetActivatedUpgrades(int slotIndex)
    {
        List<Upgrade> activatedUpgrades = new List<Upgrade>();

        var data = Persistence.GetMissionProgressData(slotIndex);
        // Null or empty data, as after a slot reset, means no upgrades recorded yet and zero
        // progress.
        if (string.IsNullOrEmpty(data))
        {
            return activatedUpgrades;
        }

        // Each stored keyword is looked up among all loaded upgrades by exact title keyword match.
        var allUpgrades = new List<Upgrade>(Upgrade.LoadAll());
        var upgradeTitles = data.Split(',');
        foreach (var upgradeTitle in upgradeTitles)
        {
            var up = allUpgrades.Find((x) => upgradeTitle == x.Title.Keyword);
            // A keyword that matches no loaded upgrade is dropped without notice, so it stops
            // counting toward progress and is left out at the next save.
            if (up == null)
            {
                continue;
            }

            activatedUpgrades.Add(up);
        }

        return activatedUpgrades;
    }
    private string GetProgressData(List<Upgrade> activatedUpgrades)
    {
        string progressData = string.Empty;
        // Example: upgrades with keywords a and b produce "a,b", which GetActivatedUpgrades splits
        // back into two lookups; an empty list produces an empty string.
        for (int i = 0; i < activatedUpgrades.Count; i++)
        {
            if (activatedUpgrades[i] == null)
            {
                continue;
            }

            if (i > 0)
            {
                progressData += ",";
            }
            progressData += activatedUpgrades[i].Title.Keyword;
        }

        return progressData;
    }
}
