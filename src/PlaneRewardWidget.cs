/*
 * Reward widget for a single plane. After the base widget sets the title and image, it shows the
 * plane's thumbnail with the plane's reward sprite.
 */
using UnityEngine;
using TMPro;

public class PlaneRewardWidget : RewardWidget
{
    //-----
    // Fields

    // References
    [SerializeField] private PlaneThumbnailImage planeThumbnailImage = null;

    //-----
    // Methods
    public override void Initialize(IReward reward)
    {
        base.Initialize(reward);

        // Expects the reward to be a Plane.
        Plane plane = reward as Plane;
        this.planeThumbnailImage.SetPlane(plane, plane.RewardSprite);
    }
}
