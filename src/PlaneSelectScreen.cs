/*
 * Runs a plane and skin selection screen. A scrolling icon strip centers one plane, and this
 * screen rebuilds the info card for that plane and the current skin: title, type, skin buttons,
 * metrics, and one action among select, buy, info or hint. The field displayedSkin is shared
 * state. GotoPlane, centering and skin-button clicks set it, and every update method reads it
 * together with planeIconScroll.CenteredPlane. User choices go out through public Action fields,
 * and the screen refreshes itself after invoking them. OnShow wires the scroll and button handlers
 * and OnHide unwires them, so the two must stay paired.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlaneSelectScreen : AbstractScreen<PlaneSelectScreen>
{
    #region Events

    /// <summary>
    /// Invoked after a newly centered plane's info card has been rebuilt. These are plain Action
    /// fields rather than events, so assigning one replaces every earlier listener.
    /// </summary>
    public Action<Plane> OnPlaneTargeted;

    public Action<Plane, PlaneSkin> OnPlaneSkinSelected;

    public Action<PlaneSkin> OnSkinClicked;

    public Action<Plane, PlaneSkin> OnBuyClicked;

    public Action<Plane, PlaneSkin> OnInfoClicked;

    #endregion

    #region Exposed

    [Header("Resources")]
    [SerializeField, AssetDropdown("Audio/SFX/UI/Animation", typeof(AudioSource), true)]
    private AudioSource showPlaneInfoSound;
    [SerializeField, AssetDropdown("Audio/SFX/UI/Animation", typeof(AudioSource), true)]
    private AudioSource showPlaneInfoNoDetailSound;

    [Header("References")]
    [SerializeField] private PlaneIconScroll planeIconScroll;

    [Space]
    [SerializeField] private List<GameObject> planeInfoContainers;
    [SerializeField] private GameObject skinsContainer;
    [SerializeField] private GameObject metricsContainer;
    [SerializeField] private GameObject planeTitlesContainer;

    [SerializeField] private TextMeshProUGUI planeTitleText;
    [SerializeField] private TextMeshProUGUI planeTypeText;

    [Space]
    [SerializeField] private PlaneSkinButton skinButtonTemplate;

    [Space]
    [SerializeField] private GameObject buyButtonContainer;
	[SerializeField] private AnimatedButton buyButton;
	[SerializeField] private TextMeshProUGUI priceText;

    [Space]
    [SerializeField] private GameObject selectButtonContainer;
    [SerializeField] private AnimatedButton selectButton;

    [Space]
    [SerializeField] private GameObject infoButtonContainer;
    [SerializeField] private AnimatedButton infoButton;

    [Space]
    [SerializeField] private UnlockHint unlockedHint;
    [SerializeField] private GameObject buyPlaneFirstHintVisuals;

    #endregion

    #region Fields

    private readonly List<PlaneSkinButton> skinButtons = new List<PlaneSkinButton>();
    private readonly List<PlaneMetricWidget> metricWidgets = new List<PlaneMetricWidget>();

    /// <summary>
    /// Can be null when the plane yields no skin; the update methods then fall back to deciding by
    /// the plane alone.
    /// </summary>
    private PlaneSkin displayedSkin;

    #endregion

    #region Methods Public

    /// <summary>
    /// ShowInfoContainers reads planeIconScroll.CenteredPlane, so this relies on the GotoPlane call
    /// above having made that plane the centered one.
    /// </summary>
    public void GotoPlane(Plane plane, PlaneSkin skin)
    {
        planeIconScroll.GotoPlane(plane);

        displayedSkin = skin;

        planeIconScroll.UpdateCenteredPlaneColors(skin);

        ShowInfoContainers();
    }

    /// <summary>
    /// Refreshes the widgets in place without rebuilding the skin buttons. Any skin button that is
    /// not showing is then shown again.
    /// </summary>
    public void UpdateWidgetsAfterPlaneBought()
    {
        UpdateHintAndSelectButtons();
        UpdateSkinButtons();
        planeIconScroll.UpdateIconVisuals();
        planeIconScroll.UpdateCenteredPlaneColors(displayedSkin);
        UpdateSkinsAndMetricsVisibility(displayedSkin);

        foreach (var button in skinButtons)
        {
            // Only hidden buttons get Show(), so buttons already on screen are left as they are.
            if (button.AnimatedWidget.IsShowing) continue;

            button.AnimatedWidget.Show();
        }
    }

	#endregion

	#region Main

	/// <summary>
	/// Collects the metric widgets once, inactive ones included because of the true flag, and
	/// reuses them for every plane and skin.
	/// </summary>
	protected override void OnInitialize()
	{
        // Reuse
        metricWidgets.AddRange(metricsContainer.GetComponentsInChildren<PlaneMetricWidget>(true));
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);

        // Construct runs before UpdateIconVisuals so that the icons exist before they are styled.
        planeIconScroll.Construct();
        planeIconScroll.UpdateIconVisuals();

        // All action widgets start hidden; one is chosen by UpdateHintAndSelectButtons once a
        // plane is centered.
        buyButtonContainer.SetActive(false);
        selectButtonContainer.SetActive(false);
        infoButtonContainer.SetActive(false);

        unlockedHint.Hide();

        planeIconScroll.OnScrollBegin += OnPlaneScrollBegin;
        planeIconScroll.OnPlaneCentered += OnPlaneScrollPlaneCentered;

        buyButton.OnClick += OnBuyButtonClicked;
        selectButton.OnClick += OnSelectButtonClicked;
        infoButton.OnClick += OnInfoButtonClicked;
    }

    protected override void OnHide()
    {
        gameObject.SetActive(false);

        // Unsubscribing here mirrors OnShow, so showing the screen again does not attach each
        // handler twice.
        planeIconScroll.Destruct();

        planeIconScroll.OnScrollBegin -= OnPlaneScrollBegin;
        planeIconScroll.OnPlaneCentered -= OnPlaneScrollPlaneCentered;

        buyButton.OnClick -= OnBuyButtonClicked;
        selectButton.OnClick -= OnSelectButtonClicked;
        infoButton.OnClick -= OnInfoButtonClicked;
    }

    #endregion

    #region Event Handling

    private void OnPlaneScrollBegin()
    {
        // Hides the info card while the strip moves; OnPlaneScrollPlaneCentered shows it again.
        planeInfoContainers.ForEach(x => x.SetActive(false));
    }

    private void OnPlaneScrollPlaneCentered(Plane centeredPlane)
    {
        // Resets the displayed skin to whatever the plane returns for a null argument, which may
        // be null, so a skin chosen on the previous plane never carries over.
        displayedSkin = centeredPlane.GetSkin(null);
        planeIconScroll.UpdateCenteredPlaneColors(displayedSkin);

        centeredPlane.RewardStatus.Visit();
        if(displayedSkin != null)
        {
            displayedSkin.RewardStatus.Visit();
        }

        ShowInfoContainers();

        OnPlaneTargeted?.Invoke(centeredPlane);
    }

    private void OnSelectButtonClicked()
    {
        // Listeners run first, then the skin buttons and action widgets are refreshed to reflect
        // what they changed.
        OnPlaneSkinSelected?.Invoke(planeIconScroll.CenteredPlane, displayedSkin);

        UpdateSkinButtons();
        UpdateHintAndSelectButtons();
    }

    private void OnInfoButtonClicked()
    {
        OnInfoClicked?.Invoke(planeIconScroll.CenteredPlane, displayedSkin);
    }

    private void OnBuyButtonClicked()
    {
        Plane plane = planeIconScroll.CenteredPlane;

        OnBuyClicked?.Invoke(plane, displayedSkin);

        // Runs straight after the listeners return, so only changes they made synchronously are
        // shown.
        UpdateWidgetsAfterPlaneBought();
    }

    private void OnSkinButtonClicked(PlaneSkin skin)
    {
        // Compares by reference; clicking the skin already displayed does nothing, with no punch
        // animation and no OnSkinClicked.
        if (skin == displayedSkin) return;

        displayedSkin = skin;
        displayedSkin.RewardStatus.Visit();

        UpdatePlaneTitle();
        UpdateSkinButtons();
        UpdateHintAndSelectButtons();
        UpdateMetrics();

        planeIconScroll.UpdateCenteredPlaneColors(displayedSkin);
        planeIconScroll.PunchRenderImageScale();

        OnSkinClicked?.Invoke(skin);
    }

    #endregion

    #region Metrics

    /// <summary>
    /// Used to start the infocard fade in after scrolling to a new plane.
    /// </summary>
    private void ShowInfoContainers()
    {
        planeInfoContainers.ForEach(x => x.SetActive(true));

        Plane plane = planeIconScroll.CenteredPlane;
        // The title shows only for planes that are unlocked, buyable or a starter-pack reward, and
        // is hidden for all other locked planes.
        bool showTitle = RewardHelper.IsUnlocked(plane) || RewardHelper.IsBuyable(plane) || plane.RewardRequirement.IsRewardForStarterPack();
        planeTitlesContainer.SetActive(showTitle);

        UpdateSkinsAndMetricsVisibility(displayedSkin);
        UpdatePlaneTitle();

        if (plane.PlaneType == null)
        {
            Debug.LogWarning($"Plane '{plane.name}' has no plane type assigned!", plane);
            planeTypeText.SetLocalizedText(string.Empty);
        }
        else
        {
            planeTypeText.SetLocalizedText(plane.PlaneType.Title.Translation);
        }

        UpdateHintAndSelectButtons();
        // Runs after the action widgets are updated; it destroys and recreates one button per skin
        // of the centered plane.
        ReconstructSkinButtons();

        // Unlike UpdateSkinsAndMetricsVisibility, a starter-pack reward is not counted here, so
        // such a plane plays the no-detail sound even when its skins are visible.
        bool showInfo = plane.HasAnySkin && (RewardHelper.IsBuyable(plane) || RewardHelper.IsUnlocked(plane));
        if(showInfo)
        {
            Audio.PlaySound(showPlaneInfoSound);
        }
        else
        {
            Audio.PlaySound(showPlaneInfoNoDetailSound);
        }
    }

    /// <summary>
    /// Show skins + metrics container when plane buyable, starter pack or unlocked. 
    /// </summary>
    private void UpdateSkinsAndMetricsVisibility(PlaneSkin skin)
    {
        // The plane is taken from the skin, or from the centered plane when there is no skin.
        Plane plane = skin != null ? skin.Plane : planeIconScroll.CenteredPlane;

        // Requires at least one skin. A plane with no skins hides both containers even when it is
        // unlocked.
        bool show = plane.HasAnySkin && (RewardHelper.IsBuyable(plane) || plane.RewardRequirement.IsRewardForStarterPack() || RewardHelper.IsUnlocked(plane));
        skinsContainer.SetActive(show);
        metricsContainer.SetActive(show);

        UpdateMetrics();
    }

    private void UpdateMetrics()
    {
        // With no displayed skin the metric widgets keep whatever skin they were last given.
        if (displayedSkin == null) return;

        metricWidgets.ForEach(x => x.SetPlaneSkin(displayedSkin));
    }

    /// <summary>
    /// Update Buy / Select / Info / Hint widgets to the business logic.
    /// Without a displayed skin the plane decides.
    /// If the plane is not unlocked but buyable or part of a starter pack while the displayed skin is not unlocked,
    /// the hint to buy the plane first is shown.
    /// Otherwise the displayed skin decides when the plane is unlocked or the skin is not unlocked, else the plane decides:
    /// 
    /// 1. Unlocked -> show Select Button
    /// 2. Buyable -> show Buy Button
    /// 3. Starter pack reward -> show Info Button + Hint
    /// 4. Otherwise -> show Hint
    /// </summary>
    private void UpdateHintAndSelectButtons()
    {
        // Each delegate below sets every one of the five action widgets, so exactly one
        // presentation is visible whichever runs.
        Action<IReward> showSelect = delegate (IReward displayedReward)
        {
            selectButtonContainer.SetActive(true);

            buyButtonContainer.SetActive(false);
            buyPlaneFirstHintVisuals.SetActive(false);
            infoButtonContainer.SetActive(false);

            unlockedHint.Hide();
        };

        Action<IReward> showBuy = delegate (IReward displayedReward)
        {
            buyButtonContainer.SetActive(true);

            selectButtonContainer.SetActive(false);
            unlockedHint.Hide();
            buyPlaneFirstHintVisuals.SetActive(false);
            infoButtonContainer.SetActive(false);

            // The price comes from the displayed reward's requirement amount, abbreviated by
            // StringHelper.
            priceText.SetLocalizedText(StringHelper.AbbreviateInt(displayedReward.RewardRequirement.Amount, 4));
        };

        Action<IReward> showHint = delegate (IReward displayedReward)
        {
            unlockedHint.Show(displayedReward);

            selectButtonContainer.SetActive(false);
            buyButtonContainer.SetActive(false);
            buyPlaneFirstHintVisuals.SetActive(false);
            infoButtonContainer.SetActive(false);
        };

        Action<IReward> showInfo = delegate (IReward displayedReward)
        {
            selectButtonContainer.SetActive(false);
            buyButtonContainer.SetActive(false);
            buyPlaneFirstHintVisuals.SetActive(false);
            infoButtonContainer.SetActive(true);

            unlockedHint.Show(displayedReward);
        };

        Action showLockedHints = delegate
        {
            unlockedHint.Hide();
            selectButtonContainer.SetActive(false);
            buyButtonContainer.SetActive(false);
            infoButtonContainer.SetActive(false);
            buyPlaneFirstHintVisuals.SetActive(true);
        };

        // Priority order is unlocked, then buyable, then starter pack, then plain hint; the first
        // match wins.
        Action<IReward> showHintsReversed = delegate (IReward displayedReward)
        {
            if (RewardHelper.IsUnlocked(displayedReward))
            {
                showSelect(displayedReward);
                return;
            }

            if (RewardHelper.IsBuyable(displayedReward))
            {
                showBuy(displayedReward);
                return;
            }

            if (displayedReward.RewardRequirement.IsRewardForStarterPack())
            {
                showInfo(displayedReward);
                return;
            }

            showHint(displayedReward);
        };

        Plane plane = planeIconScroll.CenteredPlane;

        if (displayedSkin is null)
        {
            showHintsReversed(plane);
        }
        else if (!RewardHelper.IsUnlocked(plane) && (RewardHelper.IsBuyable(plane) || plane.RewardRequirement.IsRewardForStarterPack()) && !RewardHelper.IsUnlocked(displayedSkin))
        {
            showLockedHints();
        }
        else if (RewardHelper.IsUnlocked(plane) || !RewardHelper.IsUnlocked(displayedSkin))
        {
            showHintsReversed(displayedSkin);
        }
        else
        {
            // Reached only when the plane is locked and the skin is unlocked, so the plane's own
            // reward decides.
            showHintsReversed(plane);
        }
    }

    private void ReconstructSkinButtons()
    {
        foreach (var skinButton in skinButtons)
        {
            // Unsubscribes before Destroy so the destroyed buttons cannot call back into this
            // screen.
            skinButton.OnClicked -= OnSkinButtonClicked;
            Destroy(skinButton.gameObject);
        }

        skinButtons.Clear();

        Plane plane = planeIconScroll.CenteredPlane;

        // Instantiate copies the active state, so the template is switched on to make the clones
        // start active. It is switched off again at the end so the template itself stays hidden.
        skinButtonTemplate.gameObject.SetActive(true);

        int skinButtonIndex = 0;
        foreach (var skin in plane.Skins)
        {
            PlaneSkinButton skinButton = Instantiate(skinButtonTemplate, skinButtonTemplate.transform.parent);
            skinButton.Initialize(skin);
            skinButton.OnClicked += OnSkinButtonClicked;
            // Staggers the entrance: index 0 waits 0.1s, index 1 waits 0.15s, index 2 waits 0.2s.
            skinButton.AnimatedWidget.ShowDelay = 0.1f + skinButtonIndex * 0.05f;
            // Starting from the hidden state makes each new button play its show animation with
            // the delay set above.
            skinButton.AnimatedWidget.Hide(true);
            skinButton.AnimatedWidget.Show();
            skinButtons.Add(skinButton);
            skinButtonIndex++;
        }

        UpdateSkinButtons();

        skinButtonTemplate.gameObject.SetActive(false);
    }

    private void UpdateSkinButtons()
    {
        foreach (var skinButton in skinButtons)
        {
            PlaneSkinButton.State state = PlaneSkinButton.State.Idle;

            // Skins are matched by title keyword rather than by reference; with no displayed skin
            // none is marked.
            if (displayedSkin != null && skinButton.Skin.Title.Keyword == displayedSkin.Title.Keyword)
            {
                state = PlaneSkinButton.State.Displayed;
            }

            skinButton.SetState(state);
            skinButton.UpdateLock();
        }
    }

    /// <summary>
    /// Favor skin name over plane name in case skin selected.
    /// </summary>
    private void UpdatePlaneTitle()
    {
        Plane plane = planeIconScroll.CenteredPlane;

        string title = plane.Title.Translation;
        if (displayedSkin != null)
        {
            string skinTitle = displayedSkin.Title.Translation;
            // An empty or null skin title falls back to the plane title.
            if (!string.IsNullOrEmpty(skinTitle))
            {
                title = skinTitle;
            }
        }
        planeTitleText.SetLocalizedText(title);
    }

    #endregion
}
