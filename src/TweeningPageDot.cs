/*
 * Puts a page dot into its active or inactive scale and color, either at once or as a tween (0.2 s
 * by default) whose OutBack ease briefly overshoots the target scale. Both tweens take this
 * component as their target, so DOTween.Kill(this) at the start of SetActive and in OnDestroy
 * stops any earlier ones. This keeps two tweens from driving the same scale or color at once.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A page indicator dot that grows and lights up while its page is the current one.
/// </summary>
public class TweeningPageDot : MonoBehaviour
{
    [Header("References")]
    [Tooltip("Optional; without it the dot only scales.")]
    [SerializeField] private Image image;

    [Header("Settings")]
    [SerializeField] private Color activeColor = Color.white;
    [SerializeField] private Color inactiveColor = new Color(1f, 1f, 1f, .5f);
    [SerializeField] private float activeScale = 1.3f;
    [SerializeField] private float inactiveScale = 1f;
    [SerializeField] private float tweenDuration = .2f;

    public virtual void SetActive(bool active, bool instant)
    {
        DOTween.Kill(this);

        Vector3 scale = Vector3.one * (active ? activeScale : inactiveScale);
        Color color = active ? activeColor : inactiveColor;

        if (instant)
        {
            transform.localScale = scale;

            if (image != null)
            {
                image.color = color;
            }

            return;
        }

        // SetUpdate(true) runs on unscaled time, so the dot still animates while Time.timeScale is
        // 0.
        transform.DOScale(scale, tweenDuration).SetEase(Ease.OutBack).SetUpdate(true).SetTarget(this);

        if (image != null)
        {
            image.DOColor(color, tweenDuration).SetUpdate(true).SetTarget(this);
        }
    }

    private void OnDestroy()
    {
        DOTween.Kill(this);
    }
}
