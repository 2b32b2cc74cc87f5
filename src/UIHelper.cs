using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Unity UI helpers.
/// </summary>
public static class UIHelper
{
    /// <summary>
    /// Sets the image's alpha and keeps its color.
    /// </summary>
    public static void SetAlpha(this Image image, float alpha)
    {
        Color color = image.color;
        color.a = alpha;
        image.color = color;
    }

    /// <summary>
    /// Lays the group's children out now instead of at the end of the frame.
    /// </summary>
    public static void ForceUpdateLayout(this HorizontalOrVerticalLayoutGroup layoutGroup)
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(layoutGroup.GetComponent<RectTransform>());
    }

    /// <summary>
    /// Moves the scroll rect's content so target sits in the middle of the viewport, and stops
    /// any scrolling motion.
    /// </summary>
    public static void ScrollTo(ScrollRect scrollRect, Transform target)
    {
        Canvas.ForceUpdateCanvases();

        RectTransform content = scrollRect.content;
        RectTransform viewport = scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)scrollRect.transform;
        Transform space = content.parent != null ? content.parent : content;

        Vector3 viewportCenter = viewport.TransformPoint(viewport.rect.center);
        Vector2 offset = space.InverseTransformPoint(viewportCenter) - space.InverseTransformPoint(target.position);

        content.anchoredPosition += offset;
        scrollRect.velocity = Vector2.zero;
    }
}
