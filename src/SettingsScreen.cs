/*
 * Settings screen that finds its pages, including inactive ones, and gives each the shared toggle,
 * button and copy-label prefabs on the first Initialize call. Showing and hiding only activate or
 * deactivate the object, and selecting a tab reports a screen-show event named after the tab's Id.
 */
using UnityEngine;

public class SettingsScreen : AbstractScreen<SettingsScreen>
{
    [Header("Resources")]
    [SerializeField] private SettingsToggle simpleTogglePrefab;
    [SerializeField] private SettingsToggle steeringTogglePrefab;
    [SerializeField] private SettingsButton buttonPrefab;
    [SerializeField] private SettingsCopyLabel copyLabelPrefab;

    [Header("References")]
    [SerializeField] private AnimatedTabGroup tabGroup;

    private bool isInitialized;
    private SettingsPage[] pages;

    public void Initialize(AbstractFSM fsm)
    {
        // Later calls return here, so pages build their widgets only once.
        if (isInitialized)
        {
            return;
        }

        isInitialized = true;

        foreach (var page in pages)
        {
            page.Initialize(fsm, simpleTogglePrefab, steeringTogglePrefab, buttonPrefab, copyLabelPrefab);
        }
    }

    protected override void OnInitialize()
    {
        // Passing true includes inactive children, so pages on unselected tabs are found;
        // Initialize loops over this array.
        pages = GetComponentsInChildren<SettingsPage>(true);
        tabGroup.OnTabSelect += OnTabSelected;
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);
    }

    protected override void OnHide()
    {
        gameObject.SetActive(false);
    }

    private void OnTabSelected(AnimatedTab tab)
    {
        // A tab with Id "X" is reported as "SETTINGS_PAGE_X".
        ScreenShowRecorder.DispatchScreenShow(this, Analytics.ScreenCategory.SETTINGS, "SETTINGS_PAGE_" + tab.Id, null);
    }
}
