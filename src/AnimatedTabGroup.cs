using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A row of tabs of which one is selected. Each enable selects a tab again (the last one, or the
/// start tab the first time) and raises OnTabSelect for it.
/// </summary>
public class AnimatedTabGroup : MonoBehaviour
{
    public event Action<AnimatedTab> OnTabSelect;

    [Header("References")]
    [SerializeField] private List<AnimatedTab> tabs;

    [Header("Settings")]
    [SerializeField] private int startTabIndex;

    private AnimatedTab selectedTab;

    private void Awake()
    {
        tabs.ForEach(x => x.OnClick += OnTabClicked);
    }

    private void OnEnable()
    {
        if (tabs.Count == 0)
        {
            return;
        }

        Select(selectedTab != null ? selectedTab : tabs[Mathf.Clamp(startTabIndex, 0, tabs.Count - 1)]);
    }

    /// <summary>
    /// Clicking the tab that is already selected changes nothing.
    /// </summary>
    private void OnTabClicked(AnimatedTab tab)
    {
        if (tab == selectedTab)
        {
            return;
        }

        Select(tab);
    }

    private void Select(AnimatedTab tab)
    {
        selectedTab = tab;

        tabs.ForEach(x => x.SetSelected(x == tab));

        OnTabSelect?.Invoke(tab);
    }
}
