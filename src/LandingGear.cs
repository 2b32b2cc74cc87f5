/*
 * Slides a landing-gear visual between its starting local position and a point injectLength above
 * it, scaling it to full size or to zero. Both Show and Hide kill running tweens first, so a new
 * call replaces any move that is still running. The instant flag sets the end state without
 * tweening.
 */
using DG.Tweening;
using UnityEngine;

public class LandingGear : MonoBehaviour
{
    private const float DURATION = 0.4f;

    [SerializeField] private Transform visual;

    private Vector3 startPosition;

    [SerializeField]
    private float injectLength = 0.6f;

    private void Awake()
    {
        startPosition = visual.localPosition;
    }

    private void OnDestroy()
    {
        visual.DOKill();
    }

    public void Show(bool instant)
    {
        // Killing first stops a half-finished Hide from shrinking the gear again after Show.
        visual.DOKill();

        if (instant)
        {
            visual.localPosition = startPosition;
            visual.localScale = Vector3.one;

            return;
        }

        visual.DOLocalMove(startPosition, DURATION);
        visual.DOScale(1, 0.1f);
    }

    public void Hide(bool instant)
    {
        visual.DOKill();

        // The retracted point is straight up in local space from the rest position captured in
        // Awake.
        Vector3 enteringVent = startPosition + Vector3.up * injectLength;

        if (instant)
        {
            visual.localPosition = enteringVent;
            visual.localScale = Vector3.zero;

            return;
        }

        const float FIRST_START_DELAY = 0.1f;
        const float SECOND_START_DELAY = 0.3f;

        visual.DOLocalMove(enteringVent, DURATION);
        // Shrinking begins after 0.3 seconds and lasts 0.1, so it ends at 0.4 seconds, when the
        // slide into the vent finishes.
        visual.DOScale(0, FIRST_START_DELAY).SetDelay(SECOND_START_DELAY);
    }
}
