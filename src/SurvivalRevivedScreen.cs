/*
 * Screen shown after a revive with one button whose click raises OnContinue; the handler is
 * attached on show and detached on hide.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

public class SurvivalRevivedScreen : AbstractScreen<SurvivalRevivedScreen>
{
  #region Exposed Fields

  [SerializeField]
  private AnimatedButton continueButton;

  #endregion

  #region Public Events

  public event Action OnContinue;

  #endregion

  #region High Level Interface

  protected override void OnInitialize()
  {
  }

  protected override void OnShow()
  {
    gameObject.SetActive(true);

    continueButton.OnClick += OnContinueClicked;
  }

  protected override void OnHide()
  {
    gameObject.SetActive(false);

    continueButton.OnClick -= OnContinueClicked;
  }

  #endregion

  #region Utilities

  private void OnContinueClicked()
  {
    OnContinue?.Invoke();
  }

  #endregion
}
