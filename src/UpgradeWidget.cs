/*
 * Shows one upgrade's title, description, images and countdown, plus a locked, inactive or active
 * state. It raises OnClick with itself when the get button is pressed, or the active button while
 * the upgrade is active. State is recomputed on enable and again every frame, so it follows unlock
 * and activation changes without outside calls.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeWidget : MonoBehaviour
{
    public Upgrade Upgrade { get; private set; }

    public event Action<UpgradeWidget> OnClick;
    
    [Header("References")]
    [SerializeField] private AnimatedButton getButton;
    [SerializeField] private AnimatedButton activeButton;
            
    [SerializeField] private GameObject lockedVisuals;
    [SerializeField] private GameObject inactiveVisuals;
    [SerializeField] private GameObject activeVisuals;
    
    [SerializeField] private LocalizedTextProUI titleText;
    [SerializeField] private List<LocalizedTextProUI> descriptionTexts;
    
    [SerializeField] private TimeCountdownWidget timeCountdownWidget;
    
    [SerializeField] private TextMeshProUGUI unlockHintLevelTitleText;
    [SerializeField] private TextMeshProUGUI unlockHintLevelNumberText;
    
    [SerializeField] private List<Image> upgradeImages;
    [SerializeField] private List<RawImage> rawUpgradeImages;

    public void Initialize(Upgrade upgrade)
    {
        Upgrade = upgrade;
        
        titleText.LocalizedText.Keyword = upgrade.Title.Keyword;
        
        descriptionTexts.ForEach(
            x => x.LocalizedText.Keyword = upgrade.InfoKeyword
        );

        // Small thumbnails are set here; once the upgrade is unlocked, UpdateState replaces the
        // Image sprites with the upgrade's Icon, while raw images keep the thumbnail.
        upgradeImages.ForEach(x => x.sprite = upgrade.ThumbnailSmall);
        rawUpgradeImages.ForEach(x => x.texture = upgrade.ThumbnailSmall.texture);
                
        // The countdown gets a getter rather than a value, so it can read the remaining timeout
        // itself.
        timeCountdownWidget.Initialize(() => upgrade.GetTimeoutSeconds());
                
        UpdateState(true);
    }
    
    public void UpdateState(bool forceUpdate = false)
    {
        // OnEnable can run on a freshly instantiated widget before Initialize has set Upgrade.
        if (Upgrade == null)
        {
            return;
        }

        // The level hint is shown only for experience-level requirements, using the requirement's
        // amount as the level number.
        if (Upgrade.RewardRequirement.RequirementType == RewardRequirement.Type.ExperienceLevel)
        {
            unlockHintLevelTitleText.gameObject.SetActive(true);
            unlockHintLevelNumberText.gameObject.SetActive(true);

            TextMeshProHelper.SetLocalizedText(unlockHintLevelTitleText, Localization.GetTranslation("upgrade-level-title"));
            TextMeshProHelper.SetLocalizedText(unlockHintLevelNumberText, Upgrade.RewardRequirement.Amount.ToString());
        }
        else
        {
            unlockHintLevelTitleText.gameObject.SetActive(false);
            unlockHintLevelNumberText.gameObject.SetActive(false);
        }
        
        var isUnlocked = RewardHelper.IsUnlocked(Upgrade);

        if (!isUnlocked)
        {
            inactiveVisuals.SetActive(false);
            activeVisuals.SetActive(false);
            lockedVisuals.SetActive(true);

            return;
        }
        
        var upgrade = Upgrade;
        var sprite = Upgrade.Icon;
        
        upgradeImages.ForEach(x => x.sprite = sprite);
        
        var isActive = upgrade.IsActive();
        
        lockedVisuals.SetActive(false);
        inactiveVisuals.SetActive(!isActive);
        activeVisuals.SetActive(isActive);
        
        activeButton.OnClick -= OnButtonClicked; // Prevent double subscription

        // The active button forwards clicks only while the upgrade is active.
        if (isActive)
        {
            activeButton.OnClick += OnButtonClicked;
        }
    }
        
    private void Awake()
    {
        // The get button is subscribed once for the widget's lifetime; only the active button is
        // rewired per state.
        getButton.OnClick += OnButtonClicked;
    }

    private void Update()
    {
        UpdateState();
    }
    
    private void OnEnable()
    {
        UpdateState(true);
    }

    private void OnButtonClicked()
    {
        OnClick?.Invoke(this);
    }
}
