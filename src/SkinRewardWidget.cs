/*
 * Reward widget for a plane skin. After the base title and image are set, it shows the skin's
 * plane thumbnail with the skin's reward sprite.
 */
using UnityEngine;
using TMPro;

public class SkinRewardWidget : RewardWidget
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

        PlaneSkin planeSkin = reward as PlaneSkin;
        this.planeThumbnailImage.SetPlane(planeSkin.Plane, planeSkin.RewardSprite);
    }
}
