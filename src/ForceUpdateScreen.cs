/*
 * Popup that stores an update action and runs it when its one button is clicked; the click handler
 * is attached in OnShow and removed in OnHide.
 */
using UnityEngine;

/// <summary>
/// Screen which shown when client version is out of date with the server version.
/// </summary>
public class ForceUpdateScreen : AbstractPopup<ForceUpdateScreen>
{
  #region Inspector Fields

  [SerializeField]
  private AnimatedButton updateButton = null;

  #endregion

  #region Private Members

  private event System.Action onUpdateCallback = null;

  #endregion

  /// <summary>
  /// Assignment replaces any earlier callback, so only the latest caller's action runs.
  /// </summary>
  public static void Show(System.Action onUpdate)
  {
    Instance.onUpdateCallback = onUpdate;
    Instance.Show(Analytics.ScreenCategory.GENERAL, Analytics.ScreenName.FORCE_UPDATE);
  }

  protected override void OnInitialize()
  {
  }

  protected override void OnShow()
  {
    base.OnShow();
    gameObject.SetActive(true);
    updateButton.OnClick += OnUpdateClicked;
  }

  protected override void OnHide()
  {
    base.OnHide();
    DeactivateAfterAnimatedHide(null);
    updateButton.OnClick -= OnUpdateClicked;
  }

  private void OnUpdateClicked()
  {
    // Nothing happens if Show received null.
    if (onUpdateCallback != null)
      onUpdateCallback();
  }
}
