/*
 * Keeps an ordered list of upgrades and notifies listeners on each add. Duplicates are allowed,
 * and RemoveUpgrade removes one occurrence.
 */
using System.Collections.Generic;
using System;

public class UpgradeInventory : Upgrade
{
	private readonly List<Upgrade> upgrades = new List<Upgrade>();

    public IEnumerable<Upgrade> Upgrades { get { return upgrades; } }

    public event Action<Upgrade> OnUpgradeAdded;

    public void AddUpgrade(Upgrade upgrade)
    {
        upgrades.Add(upgrade);

        if (OnUpgradeAdded != null)
        {
            OnUpgradeAdded(upgrade);
        }
    }

    public void RemoveUpgrade(Upgrade upgrade)
    {
        upgrades.Remove(upgrade);
    }

	public bool HasUpgrade(Upgrade upgrade)
	{
		return upgrades.Contains(upgrade);
	}

    /// <summary>
    /// Drops the event subscribers as well as the upgrades.
    /// </summary>
    public void Reset()
    {
        OnUpgradeAdded = null;
        upgrades.Clear();
    }
}
