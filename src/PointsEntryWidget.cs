/*
 * Plays a transient line of text: it fades in, stays, then fades out while its height shrinks to
 * zero. At the end it deactivates itself, and PointsScreen treats an inactive entry as free for
 * reuse. The height captured in Awake is restored on every Play.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PointsEntryWidget : MonoBehaviour
{
    #region Exposed

    [Header("References")]
    [SerializeField] private TextMeshProUGUI textMesh;

    [Header("Settings")]
    [SerializeField] private float showDuration;
    [SerializeField] private float stayduration;
    [SerializeField] private float hideDuration;

    #endregion

    #region Fields

    private RectTransform myRectTransform;

    private RectTransform parentRectTransform;

    private float initialHeight;

    #endregion

    #region Methods Public

    public void Play(string text)
    {
        // Activating first makes Awake run on a clone that has never been active, so the rect
        // fields are set before they are used below.
        gameObject.SetActive(true);
        textMesh.SetLocalizedText(text);
        // Moves the entry to the end of its parent's layout, so the newest entry appears last.
        transform.SetAsLastSibling();

        // Kills tweens from an earlier Play, so a reused entry restarts cleanly.
        textMesh.DOKill();
        textMesh.alpha = 0f;
        textMesh.DOFade(1f, showDuration);
        // Both fades start together at Play, and the fade-out waits stayduration. Example: show
        // 0.2, stay 1.5, hide 0.3 means the entry is gone at 1.8s.
        textMesh.DOFade(0f, hideDuration).SetDelay(stayduration);

        myRectTransform.DOKill();
        myRectTransform.sizeDelta = new Vector2(myRectTransform.sizeDelta.x, initialHeight);
        myRectTransform
            .DOSizeDelta(new Vector2(myRectTransform.sizeDelta.x, 0f), hideDuration)
            .SetDelay(stayduration)
            .OnUpdate(() =>
            {
                // Rebuilds the parent layout every frame so sibling entries close the gap as this
                // one shrinks.
                LayoutRebuilder.ForceRebuildLayoutImmediate(parentRectTransform);
            })
            .OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
    }

    #endregion

    #region Main

    private void Awake()
    {
        myRectTransform = GetComponent<RectTransform>();
        // Captured before any shrink tween runs; Play resets to this value.
        initialHeight = myRectTransform.sizeDelta.y;
        parentRectTransform = transform.parent.GetComponent<RectTransform>();
    }

    private void OnDestroy()
    {
        textMesh.DOKill();
        myRectTransform.DOKill();
    }

    #endregion
}
