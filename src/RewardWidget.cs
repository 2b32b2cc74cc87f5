/*
 * Base reward widget that sets the localized title and the reward sprite when those references are
 * assigned; subclasses call it first and then add their own content.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class RewardWidget : MonoBehaviour
{
    //-----
    // Fields

    // References
    [SerializeField] protected TextMeshProUGUI titleText = null;
    [SerializeField] private Image rewardImage = null;

    //-----
    // Methods

    public static RewardWidget Load(string name)
    {
        // Loads a widget prefab by name from Resources; for example, "LevelUp" gives
        // UI/RewardWidgets/LevelUp.
        return Resources.Load<RewardWidget>(string.Format("UI/RewardWidgets/{0}", name));
    }

    public virtual void Initialize(IReward reward)
    {
        if (this.titleText != null)
		{
            TextMeshProHelper.SetLocalizedText(this.titleText, reward.RewardTitle.Translation);
        }

        if (this.rewardImage != null)
        {
            this.rewardImage.sprite = reward.RewardSprite;
        }
    }
}
