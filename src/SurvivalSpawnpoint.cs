using UnityEngine;

/// <summary>
/// Where the plane spawns.
/// </summary>
public class SurvivalSpawnpoint : SingletonMonoBehaviour<SurvivalSpawnpoint>
{
    #region Methods

    /// <summary>
    /// Provides the instance furthest to the left or <c>null</c> if none was found.
    /// </summary>
    /// <returns></returns>
    public static SurvivalSpawnpoint GetLeftMostActiveInstance()
    {
        // Destroyed entries are pruned and inactive ones skipped. Because the list is scanned from
        // the end, a tie in X goes to the later entry.
        instances.RemoveAll(x => x == null);
        if (instances.Count == 0)
            return null;

        SurvivalSpawnpoint leftMost = null;
        for (int i = instances.Count - 1; i >= 0; i--)
        {
            if (!instances[i].gameObject.activeInHierarchy)
                continue;

            if (leftMost != null && instances[i].transform.position.x >= leftMost.transform.position.x)
                continue;

            leftMost = instances[i];
        }

        return leftMost;
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position, "LevelEditor/Spawnpoint.png", false);
    }

    #endregion Methods
}
