/*
 * Fades a CanvasGroup hint in and out and, while shown, keeps punching its position along
 * punchDirection from a remembered rest position. Show starts the punch coroutine that Hide stops.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A hint frame is some far decoration and highlight for some other elements.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class HintWidget : MonoBehaviour
{
  #region Public Methods

  /// <summary>
  /// Show the hint with fade-in animation.
  /// </summary>
  public void Show(bool instant = false)
  {
    gameObject.SetActive(true);

    canvasGroup.DOKill();
    transform.DOKill();

    // Vector3.zero doubles as "not yet captured", so the first Show records the rest position; a
    // widget whose real rest position is zero is recaptured on every Show.
    if (initialLocalPosition == Vector3.zero)
    {
      initialLocalPosition = transform.localPosition;
    }

    // Resetting after DOKill undoes any half-finished punch offset.
    transform.localPosition = initialLocalPosition;
    punchRoutine = StartCoroutine(PunchOverTime());

    if (instant)
    {
      canvasGroup.alpha = 1;
    }
    else
    {
      canvasGroup.DOFade(1, FADE_DURATION);
    }
  }

  /// <summary>
  /// Hide the hint with fade-out animation.
  /// </summary>
  public void Hide(bool instant = false)
  {
    StopCoroutine(punchRoutine);

    canvasGroup.DOKill();
    transform.DOKill();

    if (instant)
    {
      canvasGroup.alpha = 0;
      gameObject.SetActive(false);
    }
    else
    {
      // Kept active during the fade; the completion callback deactivates it.
      gameObject.SetActive(true);
      canvasGroup.DOFade(0, FADE_DURATION)
        .OnComplete(() =>
        {
          gameObject.SetActive(false);
        });
    }
  }

  #endregion // Public Methods

  // PRIVATE METHODS

  #region Private Methods

  private void Awake()
  {
    canvasGroup = GetComponent<CanvasGroup>();
    canvasGroup.alpha = 0;

    gameObject.SetActive(false);
  }

  private IEnumerator PunchOverTime()
  {
    while (true)
    {
      transform.DOPunchPosition(punchDirection * PUNCH_AMOUNT, PUNCH_DURATION, PUNCH_COUNT);
      // The wait uses real time, so the loop cadence ignores Time.timeScale; each cycle starts a
      // new 0.4 s punch of 10 units along punchDirection, oscillating twice.
      yield return new WaitForSecondsRealtime(PUNCH_DURATION);
    }
  }

  #endregion // Private Methods

  // CONSTANTS

  #region Hint Settings

  private const float PUNCH_AMOUNT = 10;
  private const float PUNCH_DURATION = 0.4f;
  private const int PUNCH_COUNT = 2;
  private const float FADE_DURATION = 0.3f;

  #endregion

  // PRIVATE MEMBERS

  #region Private Members

  [SerializeField]
  private Vector2 punchDirection;

  private Vector3 initialLocalPosition;

  private CanvasGroup canvasGroup;
  private Coroutine punchRoutine;

  #endregion // Private Members

}
