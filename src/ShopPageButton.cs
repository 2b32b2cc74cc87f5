/*
 * Tab button for a shop page: Initialize stores the page, sets every title text's keyword to the
 * page key and forwards clicks as OnClick with this button as sender. SetActive changes only the
 * visual state, not the GameObject's active flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShopPageButton : MonoBehaviour
{
    public event Action<ShopPageButton> OnClick;

    public ShopPage Page { get; private set; }

    [SerializeField] private AnimatedButton button;
    [SerializeField] private List<LocalizedTextProUI> titleTexts;
    [SerializeField] private VisualStateMachine visualStateMachine;

    public void Initialize(ShopPage page)
    {
        Page = page;
        titleTexts.ForEach(x => x.LocalizedText.Keyword = page.PageKey);

        // Subscribes on every call, so calling Initialize twice would raise OnClick twice per
        // click.
        button.OnClick += OnButtonClicked;
    }

    public void SetActive(bool isActive)
    {
        visualStateMachine.SetState(isActive ? "Active" : "Inactive", false);
    }

    private void OnDestroy()
    {
        // Clears subscribers so handlers are no longer referenced after destruction.
        OnClick = null;
    }

    private void OnButtonClicked()
    {
        if (OnClick != null)
        {
            OnClick(this);
        }
    }
}
