/*
 * Crash screen that forwards quit, retry and settings clicks to its public events and picks its
 * title by comparing the selected plane's title keyword with rektPlane's. Button handlers are
 * attached in OnShow and detached in OnHide, so clicks are forwarded only while the screen is
 * shown.
 */
using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Screen shown on top of the UI when the player has crashed with the plane.
/// </summary>
public class IntroductionCrashedScreen : AbstractScreen<IntroductionCrashedScreen>
{

  // PUBLIC EVENTS

  #region Public Events

  public event Action OnQuit;
  public event Action OnRetry;
  public event Action OnSettings;

  #endregion // Public Events

  // PUBLIC MEMBERS AND METHODS

  #region Public Members and Methods

  public void SetQuitEnabled(bool quitEnabled)
  {
    // Toggles only the container; the quit handler stays subscribed while the screen is shown.
    quitContainer.SetActive(quitEnabled);
  }

  #endregion // Public Members and Methods

  // OVERRIDE METHODS

  #region Override

  protected override void OnInitialize()
  {
  }

  protected override void OnShow()
  {
    gameObject.SetActive(true);

    quitButton.OnClick += OnQuitButtonClicked;
    retryButton.OnClick += OnRetryButtonClicked;
    settingsButton.OnClick += OnSettingsButtonClicked;

    // Compares keywords rather than references, so a different Plane instance with the same title
    // keyword also gets the alternate title.
    string titleLocalizationConstant = Persistence.SelectedPlane.Title.Keyword == rektPlane.Title.Keyword ?
                                       "level-crashed-title-rekt" :
                                       "level-crashed-title";
    TextMeshProHelper.SetLocalizedText(crashedTitleText, Localization.GetTranslation(titleLocalizationConstant));
  }

  protected override void OnHide()
  {
    gameObject.SetActive(false);

    // Matching unsubscription keeps repeated show and hide cycles from adding duplicate handlers.
    quitButton.OnClick -= OnQuitButtonClicked;
    retryButton.OnClick -= OnRetryButtonClicked;
    settingsButton.OnClick -= OnSettingsButtonClicked;
  }

  #endregion // Override

  // PRIVATE METHODS

  #region Private Methods

  void OnQuitButtonClicked()
  {
    // The null check covers the case where no listener is subscribed.
    if (OnQuit != null)
    {
      OnQuit();
    }
  }

  void OnRetryButtonClicked()
  {
    if (OnRetry != null)
    {
      OnRetry();
    }
  }

  void OnSettingsButtonClicked()
  {
    if (OnSettings != null)
    {
      OnSettings();
    }
  }

  #endregion // Private Methods

  // PRIVATE MEMBERS

  #region Private Members

  [SerializeField]
  private AnimatedButton quitButton = null;

  [SerializeField]
  private AnimatedButton retryButton = null;

  [SerializeField]
  private AnimatedButton settingsButton = null;

  [SerializeField]
  private TextMeshProUGUI crashedTitleText = null;

  [Space]
  [SerializeField]
  private GameObject quitContainer = null;

  [SerializeField]
  private Plane rektPlane = null;

  #endregion // Private Members

}
