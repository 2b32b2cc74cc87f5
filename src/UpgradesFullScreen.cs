/*
 * Tells the player how many upgrades are active against the limit and offers a subscribe button.
 * The static Show records analytics, stores the subscribe callback on the singleton and shows the
 * popup; the button invokes that callback, and hiding clears it.
 */
using System;
using TMPro;
using UnityEngine;

public class UpgradesFullScreen : AbstractPopup<UpgradesFullScreen>
{
#region Inspector

    [Header("References")]
    [SerializeField]
    private TextMeshProUGUI titleText = null;

    [SerializeField]
    private AnimatedButton subscribeButton = null;

#endregion

#region Private Events

    /// <summary>
    /// Assigned directly from within the class, so each Show replaces the previous callback rather
    /// than adding to it.
    /// </summary>
    private event Action onSubscribeCallback;

#endregion

#region Public Methods

    public static void Show(Upgrade upgrade, Action onSubscribe)
    {
        Analytics.Service.DispatchUIScreenOpenedUpgradesFull(upgrade);

        Instance.onSubscribeCallback = onSubscribe;
        Instance.Show();
    }

#endregion

#region Unity Callbacks

    protected override void OnInitialize()
    {
    }

    protected override void OnShow()
    {
        base.OnShow();
        gameObject.SetActive(true);

        // The title is rebuilt on every show, so it reflects the active count and limit at that
        // moment, for example 3 of 3.
        UpdateTitle();

        subscribeButton.OnClick += OnSubscribeButtonClicked;
    }

    protected override void OnHide()
    {
        base.OnHide();
        DeactivateAfterAnimatedHide();

        subscribeButton.OnClick -= OnSubscribeButtonClicked;
        // Cleared so a later press cannot run a callback from an earlier showing.
        onSubscribeCallback = null;
    }

#endregion

#region Private Methods

    private void OnSubscribeButtonClicked()
    {
        onSubscribeCallback?.Invoke();
    }

    private void UpdateTitle()
    {
        TextMeshProHelper.SetLocalizedText(titleText,
            Localization.GetTranslation("boosts-full-popup-title",
                "current", Upgrade.GetActiveUpgradesAmount(), "limit", Monetization.Instance.UpgradeLimit));
    }

#endregion
}
