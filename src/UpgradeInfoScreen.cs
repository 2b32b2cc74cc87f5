/*
 * Explains one upgrade and lets the player activate or deactivate it. ShowUpgradeInfo stores the
 * upgrade and callback on the singleton, fills title, info, timeout text, icon and countdown,
 * shows the popup and rebuilds the layout a frame later. While shown, the visual state follows
 * upgrade.IsActive() every frame. Activating hands the upgrade to the caller's callback;
 * deactivating turns it off here and reports it to analytics; both hide first.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeInfoScreen : AbstractPopup<UpgradeInfoScreen>
{
#region Inspector

    [Header("References")]
    [SerializeField]
    private VerticalLayoutGroup layoutGroup;

    [SerializeField]
    private TextMeshProUGUI titleText = null;

    [SerializeField]
    private TextMeshProUGUI infoText = null;

    [SerializeField]
    private TextMeshProUGUI extraInfo = null;

    [SerializeField]
    private Image iconImage = null;

    [SerializeField]
    private AnimatedButton activateButton = null;

    [SerializeField]
    private AnimatedButton deactivateButton = null;

    [SerializeField]
    private TimeCountdownWidget timeCountdownWidget = null;

    [SerializeField]
    private GameObject adIcon = null;

    [Space]
    [SerializeField]
    private VisualStateMachine visualStateMachine = null;

#endregion

#region Private Fields

    /// <summary>
    /// Both set only by ShowUpgradeInfo; OnShow and Update read upgrade, so showing the popup
    /// another way would use whatever upgrade was stored last.
    /// </summary>
    private Action<Upgrade> onActivateCallback;
    private Upgrade upgrade;

#endregion

#region Public Methods

    public static void ShowUpgradeInfo(Upgrade upgrade, Action<Upgrade> onBuy)
    {
        Analytics.Service.DispatchUIScreenOpenedUpgradeInfo(upgrade, upgrade.IsActive());

        Instance.upgrade = upgrade;
        Instance.onActivateCallback = onBuy;

        TextMeshProHelper.SetLocalizedText(Instance.titleText, upgrade.Title.Translation);
        TextMeshProHelper.SetLocalizedText(Instance.infoText, Localization.GetTranslation(upgrade.InfoKeyword));

        // UpgradeTimeoutDuration is divided by 60 for the text; 1800 gives "30".
        string time = (Monetization.Instance.UpgradeTimeoutDuration / 60).ToString();
        TextMeshProHelper.SetLocalizedText(Instance.extraInfo, Localization.GetTranslation("upgrade-timeout", "time", time));

        Instance.iconImage.sprite = upgrade.Icon;

        // A delegate is passed, so the widget reads the remaining seconds live rather than a value
        // fixed at show time.
        Instance.timeCountdownWidget.Initialize(() => upgrade.GetTimeoutSeconds());

        Instance.Show();

        // Layout is rebuilt one frame after Show, so the group is measured with the new texts
        // while active.
        CoroutineHelper.DelayFrame(() =>
        {
            UIHelper.ForceUpdateLayout(Instance.layoutGroup);
        });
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

        // Set on show and re-checked every frame in Update, so the popup switches between "Active"
        // and "Inactive" if the upgrade changes while it is open.
        visualStateMachine.SetState(GetCorrectVisualStateId(), true);

        activateButton.OnClick += OnActivateButtonClicked;
        deactivateButton.OnClick += OnDeactivateButtonClicked;
        // The ad icon appears only while no free upgrades are available.
        adIcon.SetActive(!Monetization.Instance.HasFreeUpgrades());
    }

    protected override void OnHide()
    {
        base.OnHide();
        gameObject.SetActive(false);

        activateButton.OnClick -= OnActivateButtonClicked;
        deactivateButton.OnClick -= OnDeactivateButtonClicked;
    }

    protected override void Update()
    {
        base.Update();

        visualStateMachine.SetState(GetCorrectVisualStateId(), false);
    }

#endregion

#region Private Methods

    private void OnActivateButtonClicked()
    {
        // The popup hides before the callback runs, so the callback may open other screens.
        Hide(false);
        onActivateCallback?.Invoke(upgrade);
    }

    private void OnDeactivateButtonClicked()
    {
        Hide(false);
        upgrade.Deactivate();
        Analytics.Service.DispatchUpgradeDeactivated(upgrade);
    }

    private string GetCorrectVisualStateId()
    {
        // These ids must match the states defined in visualStateMachine.
        return upgrade.IsActive() ? "Active" : "Inactive";
    }

#endregion
}
