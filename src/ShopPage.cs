using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One swipe page of the shop, holding its buttons. ShopPageButton is the tab that leads to it.
/// </summary>
public class ShopPage : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform buttonContainer;

    private readonly List<ShopButton> buttons = new List<ShopButton>();

    /// <summary>
    /// Localization key of the page's title.
    /// </summary>
    public string PageKey { get; private set; }
    public ShopScreen.PageIndex PageIndex { get; private set; }

    public void Initialize(string pageKey, ShopScreen.PageIndex pageIndex)
    {
        PageKey = pageKey;
        PageIndex = pageIndex;
    }

    /// <summary>
    /// Moves the button into the page, in the order added.
    /// </summary>
    public void AddButton(ShopButton button)
    {
        button.transform.SetParent(buttonContainer != null ? buttonContainer : transform, false);
        buttons.Add(button);
    }

    public void SetButtonsInteractable(bool interactable)
    {
        buttons.ForEach(x => x.SetInteractable(interactable));
    }
}
