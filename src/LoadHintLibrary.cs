/*
 * Loads every LoadHint asset under one Resources folder on first use and caches them. It picks a
 * random hint from those whose show requirement passes and whose enabled hide requirement does
 * not.
 */
using System.Collections.Generic;

public static class LoadHintLibrary
{
    private static List<LoadHint> hints;

    public static void Initialize()
    {
        InitializeIfNeeded();
    }

    public static LoadHint GetRandomHint()
    {
        InitializeIfNeeded();

        // The copy keeps the cached list intact, because RemoveAll changes the list it runs on.
        List<LoadHint> possibleHints = new List<LoadHint>(hints);
        possibleHints.RemoveAll(x => !x.ShowRequirement.Check());
        possibleHints.RemoveAll(x => x.HasHideRequirement && x.HideRequirement.Check());
        return possibleHints.GetRandom();
    }

    private static void InitializeIfNeeded()
    {
        if (hints == null)
        {
            hints = new List<LoadHint>(UnityEngine.Resources.LoadAll<LoadHint>("Content/LoadHints/Hints"));
        }
    }
}
