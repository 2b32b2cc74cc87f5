/*
 * Reward widget for a profile title that tints the inherited title text with the title's colour.
 */
using UnityEngine;
using TMPro;

public class ProfileTitleRewardWidget : RewardWidget
{
    public override void Initialize(IReward reward)
    {
        base.Initialize(reward);

        ProfileTitle settings = reward as ProfileTitle;
       
        this.titleText.color = settings.Color;
    }
}
