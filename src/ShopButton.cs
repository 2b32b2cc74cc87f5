/*
 * Shop item button that shows a title, info text, a price or custom label and an optional icon,
 * and runs a supplied callback when clicked. The first product overload goes through the label
 * overload with the localized price; the short product overload sets only state and leaves texts
 * as they are. UpdateStatus shows the visual matching the button type, rebinds the label to the
 * live price when a product is set, and marks the item bought, with clicks detached, once its
 * linked quest is completed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShopButton : MonoBehaviour
{
    /// <summary>
    /// Chooses which entry in buttonVisuals is shown.
    /// </summary>
    public enum ButtonType
    {
        Pay,
        Adwatch,
        Visit,
    }

    [Header("References")]
    [SerializeField] private AnimatedWidget animatedWidget;
    [SerializeField] protected AnimatedButton button;
    [SerializeField] private Transform iconContainer;
    [SerializeField] private LocalizedTextProUI titleText;
    [SerializeField] private LocalizedTextProUI infoText;
    [SerializeField] protected LocalizedTextProUI labelText;
    [SerializeField] private GameObject tooltip;
    [SerializeField] private LocalizedTextProUI tooltipText;

    [Header("Optional")]
    [SerializeField] private Transform coinRewardLocator;

    [Header("Buttons")]
    [SerializeField] private List<ButtonVisual> buttonVisuals;

    private Quest linkedQuest;
    private bool isBought;
    private ButtonType buttonType;
    /// <summary>
    /// Set by the product overloads; when true, UpdateStatus binds the label to the product's
    /// localized price.
    /// </summary>
    private bool hasProductId;

    protected InAppPurchases.ProductID productId;

    public AnimatedWidget AnimatedWidget { get { return animatedWidget; } }
    public Transform CoinRewardLocator { get { return coinRewardLocator; } }

    public void Initialize(GameObject iconPrefab, string titleKey, string infoKey, InAppPurchases.ProductID productId, Quest linkedQuest, ButtonType buttonType, Action onClick)
    {
        hasProductId = true;
        this.productId = productId;
        Initialize(iconPrefab, titleKey, infoKey, InAppPurchases.GetLocalizedPrice(productId, false), linkedQuest, buttonType, onClick);
    }

    public void Initialize(GameObject iconPrefab, string titleKey, string infoKey, string labelText, Quest linkedQuest, ButtonType buttonType, Action onClick)
    {
        titleText.LocalizedText.Keyword = titleKey;
        infoText.LocalizedText.Keyword = infoKey;

        // The parameter labelText hides the field, so this.labelText is the widget and the lambda
        // returns the string argument.
        this.labelText.LocalizedText.SetDynamicTranslation(() => labelText);

        if (iconPrefab != null && iconContainer != null)
        {
            var iconVisual = Instantiate(iconPrefab, iconContainer);
            GameObjectHelper.Reset(iconVisual.transform);
        }

        this.linkedQuest = linkedQuest;
        this.onClick = onClick;
        this.buttonType = buttonType;

        UpdateStatus();

        if (tooltip != null)
        {
            tooltip.SetActive(false);
        }
    }

    public void Initialize(InAppPurchases.ProductID productId, Quest linkedQuest, ButtonType buttonType, Action onClick)
    {
        hasProductId = true;
        this.productId = productId;
        this.linkedQuest = linkedQuest;
        this.onClick = onClick;
        this.buttonType = buttonType;

        UpdateStatus();

        if (tooltip != null)
        {
            tooltip.SetActive(false);
        }
    }

    public void SetTooltip(LocalizedText.DynamicTranslationProvider translationProvider)
    {
        if (tooltip == null)
        {
            return;
        }

        tooltip.SetActive(true);
        // Initialize hides the tooltip again, so this should follow it.
        tooltipText.LocalizedText.SetDynamicTranslation(translationProvider);
    }

    public LocalizedTextProUI GetInfoText()
    {
        return infoText;
    }

    public void SetInteractable(bool interactable)
    {
        button.OnClick -= OnButtonClicked;

        if (interactable)
        {
            button.OnClick += OnButtonClicked;
        }

        UpdateStatus();
    }

    public virtual void UpdateStatus()
    {
        buttonVisuals.ForEach(x => x.Update(buttonType));

        if (hasProductId)
        {
            labelText.LocalizedText.SetDynamicTranslation(() => InAppPurchases.GetLocalizedPrice(productId, false));
        }

        // Removing the handler before the conditional add means repeated calls never stack
        // subscriptions and a bought item ends with none.
        button.OnClick -= OnButtonClicked;

        // Quest.None means no linked quest, so such an item stays clickable however quests
        // progress.
        if (linkedQuest != Quest.None && Persistence.IsQuestCompleted(linkedQuest))
        {
            labelText.LocalizedText.Keyword = "iap-bought";
        }
        else
        {
            button.OnClick += OnButtonClicked;
        }
    }

    protected void OnButtonClicked()
    {
        if (onClick != null)
        {
            onClick();
        }
    }

    /// <summary>
    /// Set by assignment in Initialize, so each call replaces the previous callback instead of
    /// adding to it.
    /// </summary>
    private event Action onClick;

    [Serializable]
    private class ButtonVisual
    {
        [SerializeField] private ButtonType type;
        [SerializeField] private GameObject visual;

        public void Update(ButtonType type)
        {
            // Example: a visual typed Adwatch is active only while the button's type is Adwatch;
            // all others are hidden.
            visual.SetActive(this.type == type);
        }
    }
}
