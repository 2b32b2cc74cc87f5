/*
 * One page of the pack selector. It holds a fixed list of locator slots that AddPack fills in
 * order, plus pack widgets taken from a pool at those slots on demand.
 * ConstructPackWidgetsIfNeeded and DestructPackWidgetsIfNeeded flip isPacksConstructed, so
 * repeated calls do nothing. Building also reparents the visual container to the locator matching
 * the number of built widgets. Clicks on any pack widget are re-raised as OnLevelPackClicked
 * together with this page. Detach and Replace let another owner remove a widget or insert one
 * while the click subscription is kept in step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelPacksPageWidget : MonoBehaviour
{
    [Header("Resources")]
    [SerializeField]
    private LevelPackWidget levelPackWidgetPrefab = null;

    [Header("References")]
    [Tooltip("Add locator for the visualContainer for each page count. So for add the locator for 3 pages at the third element in this list.")]
    [SerializeField]
    private List<Transform> packCountLocators = null;

    [SerializeField]
    private GameObject visualContainer = null;

    [SerializeField]
    private List<LevelPackLocator> levelPackLocators = null;

    public readonly List<LevelPackWidget> PackWidgets = new List<LevelPackWidget>();

    public bool IsFull
    {
        get
        {
            // Full when no slot is left empty; a page with no locators counts as full.
            return levelPackLocators.Find(x => x.LevelPack == null) == null;
        }
    }

    public event Action<LevelPacksPageWidget, LevelPack> OnLevelPackClicked;

    bool isPacksConstructed;

    public void AddPack(LevelPack levelPack)
    {
        // Takes the first empty slot, so callers check IsFull first, since on a full page Find
        // returns null.
        LevelPackLocator locator = levelPackLocators.Find(x => x.LevelPack == null);
        locator.LevelPack = levelPack;
        locator.TitleText.LocalizedText.Keyword = levelPack.Title.Keyword;
    }

    public void UpdateVisuals()
    {
        PackWidgets.ForEach(x => x.UpdateVisuals());
    }

    public void SetVisible(bool visible)
    {
        visualContainer.SetActive(visible);
    }

    /// <summary>
    /// The widget is unhooked and removed from the list but not destroyed; the caller takes it
    /// over.
    /// </summary>
    public LevelPackWidget DetachLevelPackWidget(LevelPack levelPack)
    {
        // detach pack widget
        LevelPackWidget packWidget = PackWidgets.Find(x => x.LevelPack == levelPack);
        if (packWidget == null)
        {
            Debug.LogError("Can't find LevelPackWidget to detach.", this);
            return null;
        }

        packWidget.OnPackClicked -= OnLevelPackWidgetClicked;
        PackWidgets.Remove(packWidget);
        return packWidget;
    }

    public LevelPackLocator ReplaceLevelPackWidget(LevelPackWidget newPackWidget)
    {
        // Any widget already shown for the same pack is unhooked, removed and returned to the pool
        // before the new one is added.
        LevelPackWidget packWidget = PackWidgets.Find(x => x.LevelPack == newPackWidget.LevelPack);
        if (packWidget != null)
        {
            packWidget.OnPackClicked -= OnLevelPackWidgetClicked;
            PackWidgets.Remove(packWidget);
            packWidget.DestroyPooled(false);
        }

        // Add pack widget
        LevelPackLocator targetLocator = levelPackLocators.Find(x => x.LevelPack == newPackWidget.LevelPack);
        // When no slot holds the pack, the old widget has already been removed and the new one is
        // neither hooked nor added.
        if (targetLocator == null)
        {
            Debug.LogError("No locator could be found in level pack selection screen.");
            return null;
        }

        newPackWidget.OnPackClicked += OnLevelPackWidgetClicked;
        PackWidgets.Add(newPackWidget);

        return targetLocator;
    }

    public bool ContainsPack(LevelPack pack)
    {
        return levelPackLocators.Find(x => x.LevelPack == pack) != null;
    }

    public Theme GetPageTheme()
    {
        // The theme comes from the pack in the first slot; a page with no slots uses the default
        // theme.
        return levelPackLocators.Count == 0 ? Theme.GetDefault() : levelPackLocators[0].LevelPack.Theme;
    }

    private void OnLevelPackWidgetClicked(LevelPackWidget widget)
    {
        OnLevelPackClicked?.Invoke(this, widget.LevelPack);
    }

    public void ConstructPackWidgetsIfNeeded()
	{
        if (isPacksConstructed)
		{
            return;
		}

        foreach (LevelPackLocator locator in levelPackLocators)
		{
            if (locator.LevelPack == null)
			{
                continue;
			}

            LevelPackWidget newLevelPackWidget = LevelPackWidget.InstantiatePooled(locator.LevelPack, locator.Locator);
            newLevelPackWidget.OnPackClicked += OnLevelPackWidgetClicked;
            PackWidgets.Add(newLevelPackWidget);

            // For example, building the third widget with at least three count locators parents
            // the container to packCountLocators[2]. The last assignment wins, so the final
            // placement reflects the total widget count.
            if (PackWidgets.Count <= packCountLocators.Count)
			{
                visualContainer.transform.SetParent(packCountLocators[PackWidgets.Count - 1]);
                visualContainer.transform.Reset();
            }
        }

        isPacksConstructed = true;
    }

    public void DestructPackWidgetsIfNeeded()
	{
        if (!isPacksConstructed)
		{
            return;
		}

        foreach (LevelPackWidget packWidget in PackWidgets)
		{
            packWidget.OnPackClicked -= OnLevelPackWidgetClicked;
            packWidget.DestroyPooled(true);
        }
        PackWidgets.Clear();

        isPacksConstructed = false;
    }

    [Serializable]
    public class LevelPackLocator
    {
        /// <summary>
        /// Not serialized, so the slot's pack exists only at runtime and is assigned by AddPack.
        /// </summary>
        [NonSerialized]
        public LevelPack LevelPack;

        [SerializeField]
        public Transform Locator;

        [SerializeField]
        public LocalizedTextProUI TitleText;

        [SerializeField]
        public AnimatedWidget PopInAnimatedWidget;
    }
}
