using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Point towards which the plane should be revived to when crashing.
/// </summary>
public class SurvivalRevivePoint : MonoBehaviour
{
    #region Internal Variables

    private const float MAX_ANCHOR_LEFT_OFFSET = 42;

    private static readonly List<SurvivalRevivePoint> instances = new List<SurvivalRevivePoint>();

    // Priority
    [SerializeField] private bool isPriorityRevivePoint = false;

    #endregion Internal Variables

    #region Methods

    /// <summary>
    /// Provides the revive point furthest to the left or <c>null</c> if none was found.
    /// </summary>
    /// <returns></returns>
    public static SurvivalRevivePoint GetLeftMostInstance(Vector2 leftMostAnchor)
    {
        // A point is only considered when it is left of the current best. A priority point found
        // that way is returned at once. Other points less than 42 units right of the anchor, or
        // left of it, are skipped. For example, with the anchor at x = 100, a point at 130 is
        // skipped and one at 150 is accepted.
        SurvivalRevivePoint leftMostInstance = null;
        foreach (SurvivalRevivePoint instance in instances)
        {
            if (leftMostInstance == null || instance.transform.position.x < leftMostInstance.transform.position.x)
            {
                if (instance.isPriorityRevivePoint)
                    return instance;

                // Ignore instances that are too close to the anchor. This prevents backtracking
                // in certain situations.
                if (instance.transform.position.x - leftMostAnchor.x < MAX_ANCHOR_LEFT_OFFSET)
                    continue;

                leftMostInstance = instance;
            }
        }

        return leftMostInstance;
    }

    private void OnDestroy()
    {
        instances.Remove(this);
    }

    /// <summary>
    /// The registry holds only enabled points.
    /// </summary>
    private void OnEnable()
    {
        ListHelper.AddDistinct(instances, this);
    }

    private void OnDisable()
    {
        instances.Remove(this);
    }

    #endregion Methods
}
