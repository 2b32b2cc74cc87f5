/*
 * Shows the title of a checkpoint stage's theme and hands presses of its continue button to
 * OnContinue. Initialize sets the text, so it should be called before the screen is shown.
 */
using System;
using TMPro;
using UnityEngine;

public class CheckpointActivatedScreen : AbstractScreen<CheckpointActivatedScreen>
{
    /// <summary>
    /// A public field rather than an event, so callers can also replace or clear it; it may be null
    /// when the button is pressed.
    /// </summary>
    public Action OnContinue;

#region Inspector

    [Header("References")]
    [SerializeField]
    private TextMeshProUGUI checkpointText = null;

    [SerializeField]
    private AnimatedButton continueButton = null;

#endregion

#region Public Methods

    public void Initialize(SurvivalStage checkpointStage)
    {
        checkpointText.text = checkpointStage.Theme.Title.Translation;
    }

#endregion

#region Unity Callbacks

    protected override void OnInitialize()
    {
        continueButton.OnClick += OnContinueButtonClicked;
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);
    }

    protected override void OnHide()
    {
        gameObject.SetActive(false);
    }

#endregion

#region Private Methods

    private void OnContinueButtonClicked()
    {
        OnContinue?.Invoke();
    }

#endregion
}
