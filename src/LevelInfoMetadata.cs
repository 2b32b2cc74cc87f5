/*
 * Fills a level-info panel with a level's fire count, rounded distance, pack-locked message and
 * gold, silver and bronze medal timers, then manages its tabs. SetLevel enables the "Info" and
 * "Medals" tabs and unhooks every tab's button. It rehooks the buttons to OnTabClicked only when
 * more than one tab is enabled. It selects Medals when time trials are unlocked and Info
 * otherwise, and shows the locked or unlocked medal container to match. Selecting a tab shows the
 * content and selected visuals of each matching tab and hides those of every other tab.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelInfoMetadata : MonoBehaviour
{
    [SerializeField]
    private TMPro.TextMeshProUGUI firesText = null;

    [SerializeField]
    private TMPro.TextMeshProUGUI distanceText = null;

    [Space]
    [SerializeField]
    private GameObject medalsLockedContainer = null;

    [SerializeField]
    private GameObject medalsUnlockedContainer = null;

    [SerializeField]
    private TMPro.TextMeshProUGUI unlockMedalsText = null;

    [SerializeField]
    private TMPro.TextMeshProUGUI goldTimerText = null;

    [SerializeField]
    private TMPro.TextMeshProUGUI silverTimerText = null;

    [SerializeField]
    private TMPro.TextMeshProUGUI bronzeTimerText = null;

    [Space]
    [SerializeField]
    private List<Tab> tabs = null;

    public void SetLevel(Level levelPrefab)
    {
        TextMeshProHelper.SetLocalizedText(firesText, levelPrefab.GetFireCount().ToString());
        TextMeshProHelper.SetLocalizedText(distanceText, Localization.GetTranslation("level-info-distance-value", "distance", Mathf.RoundToInt(levelPrefab.GetLevelDistance())));

        TextMeshProHelper.SetLocalizedText(unlockMedalsText, Localization.GetTranslation("level-info-medals-locked", "pack", levelPrefab.Pack.Title.Translation));
        TextMeshProHelper.SetLocalizedText(goldTimerText, StringHelper.GetTimerText(levelPrefab.GetMedalDuration(TimeMedal.Gold), 3));
        TextMeshProHelper.SetLocalizedText(silverTimerText, StringHelper.GetTimerText(levelPrefab.GetMedalDuration(TimeMedal.Silver), 3));
        TextMeshProHelper.SetLocalizedText(bronzeTimerText, StringHelper.GetTimerText(levelPrefab.GetMedalDuration(TimeMedal.Bronze), 3));

        // The list must hold tabs with both ids: Find returns null for a missing id, and the
        // SetEnabled calls below would then fail.
        Tab infoTab = tabs.Find(x => x.Id == "Info");
        Tab medalsTab = tabs.Find(x => x.Id == "Medals");
        infoTab.SetEnabled(true);
        medalsTab.SetEnabled(true);

        // Every tab is unhooked before any is rehooked, so calling SetLevel again does not stack a
        // second click subscription on each button.
        tabs.ForEach(x => x.RemoveListener());
        // Both tabs were just enabled, so with the two "Info" and "Medals" entries the count is 2
        // and the click handlers are added; tabs never enabled keep IsEnabled false and are not
        // counted.
        bool moreThanOneTabActive = tabs.FindAll(x => x.IsEnabled).Count > 1;
        if (moreThanOneTabActive)
        {
            tabs.ForEach(x => x.AddListener(OnTabClicked));
        }

        bool timeTrialsUnlocked = levelPrefab.IsTimeTrialsUnlocked(true);
        // For example, a level with time trials unlocked opens on Medals with the unlocked
        // container active; otherwise Info is selected and the locked container is shown.
        Tab tabToSelect = timeTrialsUnlocked ? medalsTab : infoTab;
        tabs.ForEach(x => x.SetSelected(x == tabToSelect));

        medalsLockedContainer.SetActive(!timeTrialsUnlocked);
        medalsUnlockedContainer.SetActive(timeTrialsUnlocked);
    }

    /// <summary>
    /// Tabs are matched by id, so an id that matches no tab deselects every tab.
    /// </summary>
    public void SetSelected(string tabId)
    {
        tabs.ForEach(x => x.SetSelected(x.Id == tabId));
    }

    private void OnTabClicked(Tab tab)
    {
        tabs.ForEach(x => x.SetSelected(x == tab));
    }

    [Serializable]
    public class Tab
    {
        [SerializeField]
        private string id = null;

        [SerializeField]
        private GameObject container = null;

        [SerializeField]
        private GameObject selectedVisuals = null;

        [SerializeField]
        private GameObject unselectedVisuals = null;

        [SerializeField]
        private GameObject contentContainer = null;

        [SerializeField]
        private AnimatedButton animatedButton = null;

        /// <summary>
        /// Set by AddListener. RemoveListener leaves it in place, but it is no longer reached
        /// because the button handler has been unsubscribed.
        /// </summary>
        private Action<Tab> onClickCallback = null;

        public string Id => id;

        public bool IsEnabled { get; private set; }

        /// <summary>
        /// The content and selected visuals follow the flag, and the unselected visuals take the
        /// opposite state.
        /// </summary>
        public void SetSelected(bool selected)
        {
            contentContainer.SetActive(selected);
            selectedVisuals.SetActive(selected);
            unselectedVisuals.SetActive(!selected);
        }

        /// <summary>
        /// IsEnabled is what SetLevel counts to decide whether tab clicks are wired at all.
        /// </summary>
        public void SetEnabled(bool isEnabled)
        {
            IsEnabled = isEnabled;
            container.SetActive(isEnabled);
        }

        /// <summary>
        /// Replaces any earlier callback but adds one more button subscription per call, so calls
        /// are paired with RemoveListener, as SetLevel does.
        /// </summary>
        public void AddListener(Action<Tab> onClick)
        {
            this.onClickCallback = onClick;
            animatedButton.OnClick += OnButtonClicked;
        }

        public void RemoveListener()
        {
            animatedButton.OnClick -= OnButtonClicked;
        }

        private void OnButtonClicked()
        {
            onClickCallback?.Invoke(this);
        }
    }
}
