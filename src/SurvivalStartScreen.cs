/*
 * Shows the survival start screen: the survival highscore, a title comparing active upgrades with
 * the limit, and all upgrades split into pages of a vertical snap scroller. Pages and their
 * widgets are built once on initialize and kept for the screen's lifetime. The scroller is created
 * on each show and destroyed on each hide, with the pages moved into it and back out. Only the
 * page the scroller has selected listens to its widgets' clicks, and those clicks are forwarded
 * through OnUpgradeClick.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class SurvivalStartScreen : AbstractScreen<SurvivalStartScreen>
{
    private class UpgradePage
    {
        public GameObject PageWidget;
        public readonly List<UpgradeWidget> UpgradeWidgets = new List<UpgradeWidget>();
    }

    public Action<Upgrade> OnUpgradeClick;
    public Action OnStart;

    [Header("Resources")]
    [SerializeField] private VerticalScrollSnap upgradesScrollSnapPrefab;
    [SerializeField] private GameObject upgradePagePrefab;
    [SerializeField] private UpgradeWidget upgradeWidgetPrefab;
    
    [Header("References")]
    [SerializeField] private AnimatedIntText highscoreText;
    [SerializeField] private Transform upgradesContainer;
    [SerializeField] private TextMeshProUGUI boostsTitleText;

    [Header("Settings")]
    [SerializeField] private int upgradesPerPage;

    private readonly List<UpgradePage> pages = new List<UpgradePage>();
    private VerticalScrollSnap upgradesScrollSnap;
    private UpgradePage activePage;

    /// <summary>
    /// Refreshes the widgets on every page, not only the selected one, and then the count shown in
    /// the title.
    /// </summary>
    public void UpdateUpgradeStates()
    {
        pages.ForEach(x => x.UpgradeWidgets.ForEach(y => y.UpdateState(true)));
        
        UpdateBoostsTitle();
    }
    
    protected override void OnInitialize()
    {
        ConstructUpgradePages();
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);
        
        // The scroller is built only when none exists, so showing twice without a hide keeps the
        // current one.
        ReinstantiateScrollSnap();

        // Hard-setting 0 before assigning Value makes the counter start from 0 rather than from
        // the value left over from the last show.
        highscoreText.HardSetValue(0);
        highscoreText.Value = Persistence.GetSurvivalHighscore();

        UpdateBoostsTitle();
    }

    protected override void OnHide()
    {
        DestroyScrollSnap();
        
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Moves click subscriptions from the previously selected page to the newly selected one. An
    /// index of -1 only unsubscribes and leaves activePage pointing at the old page.
    /// </summary>
    private void OnSelectionPageChangedEvent(int pageIndex)
    {
        if (activePage != null)
        {
            activePage.UpgradeWidgets.ForEach(x => x.OnClick -= OnUpgradeClicked);
        }
        
        if (pageIndex == -1)
        {
            return;
        }
        
        activePage = pages[pageIndex];
        
        activePage.UpgradeWidgets.ForEach(x => x.OnClick += OnUpgradeClicked);
    }

    private void OnUpgradeClicked(UpgradeWidget upgradeWidget)
    {
        if (activePage != null && activePage.UpgradeWidgets.Contains(upgradeWidget))
        {
            OnUpgradeClick?.Invoke(upgradeWidget.Upgrade);
            return;
        }

        // Otherwise the scroller snaps to the page holding the widget; unknown widgets and widgets
        // on the selected page do nothing.
        var page = pages.Find(x => x.UpgradeWidgets.Contains(upgradeWidget));

        if (page == null)
        {
            return;
        }
        
        if (page == activePage)
        {
            return;
        }
        
        upgradesScrollSnap.GoToScreen(pages.IndexOf(page));
    }

    private void UpdateBoostsTitle()
    {
        // The key ends in "-unlimited" or "-limited" depending on the monetization state, and the
        // translation gets the active count as "current" and the limit as "limit".
        var keyword = "survival-start-upgrades";

        if (Monetization.Instance.HasUnlimitedUpgrades())
        {
            keyword += "-unlimited";
        }
        else
        {
            keyword += "-limited";
        }
        
        TextMeshProHelper.SetLocalizedText(
            boostsTitleText,
            Localization.GetTranslation(
                keyword,
                "current", Upgrade.GetActiveUpgradesAmount(),
                "limit", Monetization.Instance.UpgradeLimit
            )
        );
    }

    private void ReinstantiateScrollSnap()
    {
        if (upgradesScrollSnap != null)
        {
            return;
        }
        
        upgradesScrollSnap = Instantiate(
            upgradesScrollSnapPrefab,
            upgradesContainer
        );
        
        upgradesScrollSnap.transform.Reset();
        
        pages.ForEach(x => upgradesScrollSnap.AddChild(x.PageWidget));
                    
        upgradesScrollSnap.OnSelectionPageChangedEvent.AddListener(OnSelectionPageChangedEvent);
        
        // The last page holds the first loaded upgrades. With no upgrades this is -1, which only
        // clears subscriptions.
        var startingScreen = pages.Count - 1;
                    
        upgradesScrollSnap.StartingScreen = startingScreen;
        upgradesScrollSnap.CurrentPage = startingScreen; // Needed because of timing
                    
        // Called directly so the starting page gets its click subscriptions without waiting for
        // the scroller's event.
        OnSelectionPageChangedEvent(startingScreen);
    }

    /// <summary>
    /// Splits the loaded upgrades into pages of upgradesPerPage in load order, with the last page
    /// taking the remainder. For example, 7 upgrades at 3 per page give pages of 3, 3 and 1. After
    /// the reverse these become 1, 3 and 3, so starting screen 2 holds the first three upgrades.
    /// </summary>
    private void ConstructUpgradePages()
    {
        var upgradesLeft = new List<Upgrade>(Upgrade.LoadAll());

        while (upgradesLeft.Count > 0)
        {
            var page = new UpgradePage();

            // Parented to this screen at first; the scroller holds the pages only while the screen
            // is shown.
            page.PageWidget = Instantiate(upgradePagePrefab, transform);

            var layout = page.PageWidget.GetComponentInChildren<LayoutGroup>();

            for (var index = 0; index < upgradesPerPage; index++)
            {
                var upgradeWidget = Instantiate(upgradeWidgetPrefab, layout.transform);
                
                upgradeWidget.Initialize(upgradesLeft[0]);
                
                page.UpgradeWidgets.Add(upgradeWidget);
                
                upgradesLeft.RemoveAt(0);

                if (upgradesLeft.Count == 0)
                {
                    break;
                }
            }
        
            pages.Add(page);
        }
        
        // Reverse the page list since ScreenScrollSnap list grows down while labels grow left to right
        pages.Reverse();
    }
    
    private void DestroyScrollSnap()
    {
        if (upgradesScrollSnap == null)
        {
            return;
        }
        
        // Listeners are dropped first so this screen stops receiving page-change events from the
        // scroller being removed.
        upgradesScrollSnap.OnSelectionPageChangedEvent.RemoveAllListeners();
                    
        // Reparenting keeps the page widgets alive when the scroller's object is destroyed, ready
        // for the next show.
        pages.ForEach(x => x.PageWidget.transform.SetParent(transform));
                    
        Destroy(upgradesScrollSnap.gameObject);
        
        OnSelectionPageChangedEvent(-1);
    }
}
