/*
 * Shows a row of fire segments cloned from a template, each with its own fire level from 0 to 1.
 * Initialize rebuilds the row for a fire count. SetFiresBurning spreads a fractional burning count
 * across the segments in order, SetFireFactor scales a 0 to 1 share to that count, and
 * FlushFireAtIndex sets one segment to 0 non-instantly.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class FireMapScreen : AbstractScreen<FireMapScreen>
{
    #region Fields

    [SerializeField] FireMapSegment segmentTemplate;

    readonly List<FireMapSegment> segments = new List<FireMapSegment>();

    #endregion

    #region Methods

    public void Initialize(int amount)
    {
        ReconstructSegments(amount);
    }

    public void SetFireFactor(float fireFactor, bool instant = true)
    {
        // For example, factor 0.625 over 4 segments gives 2.5 fires burning.
        SetFiresBurning(fireFactor * segments.Count, instant);
    }

    public void SetFiresBurning(float firesBurning, bool instant = true)
    {
        for (int i = 0; i < segments.Count; i++)
        {
            // Each segment takes what is left after the earlier ones, clamped to 0..1, so 2.5
            // fires over 4 segments gives 1, 1, 0.5 and 0.
            float fireFactor = Mathf.Clamp01(firesBurning - i);
            segments[i].SetFireFactor(fireFactor, instant);
        }
    }

    public void FlushFireAtIndex(int index)
    {
        // Indices outside the segment list are ignored.
        if (index < 0) return;
        if (index > segments.Count - 1) return;

        segments[index].SetFireFactor(0f, false);
    }

    #region AbstractScreen
    protected override void OnInitialize()
    {
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);
    }

    protected override void OnHide()
    {
        gameObject.SetActive(false);
    }

    void ReconstructSegments(int amount)
    {
        // remove previous
        segments.ForEach(x => Destroy(x.gameObject));
        // Old segments are destroyed and dropped before new ones are made, so repeated Initialize
        // calls do not stack rows.
        segments.Clear();

        // create new
        segmentTemplate.gameObject.SetActive(true);
        for (int i = 0; i < amount; i++)
        {
            FireMapSegment segment = Instantiate(segmentTemplate, segmentTemplate.transform.parent);
            segments.Add(segment);
        }
        segmentTemplate.gameObject.SetActive(false);
    }
    #endregion

    #endregion
}
