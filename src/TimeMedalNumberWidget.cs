/*
 * Shows a number in the colour of its time medal, with a scale pop-in or a fade-out done by
 * DOTween.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TimeMedalNumberWidget : MonoBehaviour
{
    [SerializeField] private Color goldMedalColor;
    [SerializeField] private Color silverMedalColor;
    [SerializeField] private Color bronzeMedalColor;
    [SerializeField] private Color noMedalColor;
    
    private bool isInitialized;
    private TextMeshProUGUI text;
    private TimeMedal medal;
    
    public void Show(int number, TimeMedal medal, bool instant = true)
    {
        InitializeIfNeeded();
        
        TextMeshProHelper.SetLocalizedText(text, number.ToString());
        
        switch (medal)
        {
            case TimeMedal.Gold:
                text.color = goldMedalColor;
                break;
            case TimeMedal.Silver:
                text.color = silverMedalColor;
                break;
            case TimeMedal.Bronze:
                text.color = bronzeMedalColor;
                break;
            default:
                text.color = noMedalColor;
                break;
        }
        
        // Running tweens on the text and transform are killed before starting over, so an
        // unfinished fade from Hide cannot keep lowering the alpha set next.
        text.DOKill(false);
        
        text.alpha = 1f;
        
        transform.DOKill(false);
        
        if (instant)
        {
            transform.localScale = Vector3.one;
        }
        else
        {
            transform.localScale = Vector3.zero;
            // A non-instant show grows the number from scale 0 to 1 over 0.2 seconds with an
            // overshooting ease.
            transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack);
        }
    }

    public void Hide(bool instant = true)
    {
        InitializeIfNeeded();
        
        text.DOKill(false);
        
        transform.DOKill(false);
        
        // Hide changes only alpha, either instantly or over 0.2 seconds; the scale is left as it
        // is.
        if (instant)
        {
            text.alpha = 0;
        }
        else
        {
            text.DOFade(0, 0.2f);
        }
    }

    private void Awake()
    {
        InitializeIfNeeded();
    }
    
    /// <summary>
    /// Lazy setup lets Show or Hide work even when they are called before Awake, which Unity does
    /// not run on objects that have never been active.
    /// </summary>
    private void InitializeIfNeeded()
    {
        if (isInitialized)
        {
            return;
        }

        isInitialized = true;
        
        text = GetComponent<TextMeshProUGUI>();
    }
}
