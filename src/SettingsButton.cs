using System;
using UnityEngine;

/// <summary>
/// A titled button on a settings page; SettingsToggle is its on/off sibling.
/// </summary>
public class SettingsButton : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private LocalizedTextProUI titleText;
    [SerializeField] private AnimatedButton animatedButton;

    public event Action OnClick;

    public void SetTitleKey(string titleKey)
    {
        titleText.LocalizedText.Keyword = titleKey;
    }

    private void Awake()
    {
        animatedButton.OnClick += OnButtonClicked;
    }

    private void OnButtonClicked()
    {
        OnClick?.Invoke();
    }
}
