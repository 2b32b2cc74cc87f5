/*
 * Shows a single avatar offered for sale, with its price, and raises OnBuy with that avatar when
 * the buy button is pressed. Construct binds the avatar and shows the widget, UpdateState swaps
 * between the buy and bought visuals, and Destruct clears the sprite and hides the widget so it
 * can be reused.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProfileEditAvatarDealWidget : MonoBehaviour
{
    public event Action<ProfileAvatar> OnBuy;

    [Header("References")]
    [SerializeField]
    Image avatarImage;

    [Space, SerializeField]
    AnimatedButton buyButton;

    [SerializeField]
    TextMeshProUGUI priceText;

    [Space, SerializeField]
    GameObject buyVisuals;

    [SerializeField]
    GameObject boughtVisuals;

    /// <summary>
    /// Set by Construct; UpdateState and OnBuyClicked read it, so Construct must run before either
    /// of them.
    /// </summary>
    ProfileAvatar avatar;

    public void Construct(ProfileAvatar avatar)
    {
        this.avatar = avatar;

        avatarImage.sprite = avatar.Thumbnail;

        UpdateState();

        gameObject.SetActive(true);
    }

    public void Destruct()
    {
        avatarImage.sprite = null;

        gameObject.SetActive(false);
    }

    public void UpdateState()
    {
        bool unlocked = RewardHelper.IsUnlocked(avatar);

        // Once the avatar is unlocked, the bought visuals replace the buy visuals; the price text
        // is still refreshed in both cases.
        buyVisuals.SetActive(!unlocked);
        boughtVisuals.SetActive(unlocked);

        priceText.text = StringHelper.AbbreviateInt(avatar.RewardRequirement.Amount);
    }

    // =============================================================================
    // Monobehaviour
    // =============================================================================

    void Awake()
    {
        buyButton.OnClick += OnBuyClicked;
    }

    // =============================================================================
    // Private methods
    // =============================================================================

    void OnBuyClicked()
    {
        if (OnBuy != null)
            OnBuy(avatar);
    }
}
