using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One tab of an AnimatedTabGroup: a button, the content it opens and the visuals of its selected
/// and unselected looks.
/// </summary>
public class AnimatedTab : MonoBehaviour
{
    public event Action<AnimatedTab> OnClick;

    [Header("Settings")]
    [SerializeField] private string id;

    [Header("References")]
    [SerializeField] private AnimatedButton button;
    [SerializeField] private GameObject content;
    [SerializeField] private List<GameObject> selectedVisuals;
    [SerializeField] private List<GameObject> unselectedVisuals;

    /// <summary>
    /// Names the tab, e.g. in the analytics screen name of a settings page.
    /// </summary>
    public string Id => id;

    /// <summary>
    /// Only the selected tab's content is active.
    /// </summary>
    public void SetSelected(bool selected)
    {
        content.SetActive(selected);

        selectedVisuals.ForEach(x => x.SetActive(selected));
        unselectedVisuals.ForEach(x => x.SetActive(!selected));
    }

    private void Awake()
    {
        button.OnClick += OnButtonClicked;
    }

    private void OnButtonClicked()
    {
        OnClick?.Invoke(this);
    }
}
