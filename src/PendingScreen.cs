/*
 * Popup that shows a pending state for an asynchronous action, followed by a success or failure
 * state, with all texts built from one localization key prefix. ShowPending fills the texts of all
 * three states, shows the pending state and runs the given action one second later. FinishPending
 * then picks the state that matches the outcome. Back navigation is suppressed while the popup is
 * shown. Every continue button hides the popup and then runs the callback passed to FinishPending.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class PendingScreen : AbstractPopup<PendingScreen>
{
	//-----
	// Consts
	private const string BACK_SCREEN_SUPPRESS_ID = "PendingScreen";

	//-----
	// Fields

	// References
	[Header("References")]
	[SerializeField] private TextMeshProUGUI titleText;
	
	[Space]
	[SerializeField] private StateReferences pendingState = null;
	[SerializeField] private StateReferences successState = null;
	[SerializeField] private StateReferences failedState = null;

	[Space]
	[SerializeField] private List<AnimatedButton> continueButtons = null;

	// State
	private System.Action onContinueButtonCallback = null;
	/// <summary>
	/// When set, a successful FinishPending skips the success state and acts as if continue had
	/// been clicked.
	/// </summary>
	private bool isAutoFinishEnabled = false;


	//-----
	// Methods

	// Public
	public static void ShowPending(string textKeyPart, System.Action delayedAction, bool autoFinish = false)
	{
		// Each key is built from the prefix, and SetTexts appends "-title" and "-content"; for
		// example, prefix "x" yields "x-pending-title" and "x-pending-content".
		Instance.pendingState.SetTexts(textKeyPart + "-pending");
		Instance.successState.SetTexts(textKeyPart + "-success");
		Instance.failedState.SetTexts(textKeyPart + "-failed");

		Instance.SetState(Instance.pendingState);
		Instance.Show();

        // Set after Show, but still before the delayed action can run one second later.
        Instance.isAutoFinishEnabled = autoFinish;

        CoroutineHelper.Delay(1f, delayedAction);
    }

	public static void FinishPending(bool isSuccess, System.Action onContinue = null, string failedReasonContentKey = null)
	{
		// The callback is stored on both paths, so continue from the failed state runs it too.
		Instance.onContinueButtonCallback = onContinue;

		if (isSuccess)
		{
            if (Instance.isAutoFinishEnabled)
            {
                Instance.OnContinueButtonClicked();
            }
            else
            {
                Instance.SetState(Instance.successState);
            }
		}
		else
		{
            // A failure key replaces only the failed state's content text, with "-content"
            // appended; the title keeps the text from ShowPending.
            if (failedReasonContentKey != null)
            {
                Instance.failedState.OverrideContentText(failedReasonContentKey);
            }

            Instance.SetState(Instance.failedState);
        }
	}

	// Protected
	protected override void OnInitialize()
	{
		// Intentionally left empty.
	}

	protected override void OnShow()
	{
		gameObject.SetActive(true);

		AbstractScreen<BackScreen>.Instance.Suppress(BACK_SCREEN_SUPPRESS_ID);

		continueButtons.ForEach((x) => x.OnClick += OnContinueButtonClicked);
	}

	protected override void OnHide()
	{
		gameObject.SetActive(false);

		AbstractScreen<BackScreen>.Instance.Unsuppress(BACK_SCREEN_SUPPRESS_ID);

		continueButtons.ForEach((x) => x.OnClick -= OnContinueButtonClicked);
	}
	//-----
	// Private
	private void OnContinueButtonClicked()
	{
		// The popup is hidden before the callback runs.
		Instance.Hide();

		if (onContinueButtonCallback != null)
		{
            onContinueButtonCallback();
        }
	}

    /// <summary>
    /// Exactly one state's visuals are active, matched by reference, and the title text comes from
    /// the chosen state.
    /// </summary>
    private void SetState(StateReferences state)
    {
        pendingState.VisualsContainer.SetActive(pendingState == state);
        successState.VisualsContainer.SetActive(successState == state);
        failedState.VisualsContainer.SetActive(failedState == state);

        TextMeshProHelper.SetLocalizedText(titleText, state.Title);
    }

    //-----
    // Helper classes
    [System.Serializable]
	private class StateReferences
	{
		//-----
		// Fields

		// References
		[SerializeField] public GameObject VisualsContainer = null;
		/// <summary>
		/// Content text is optional; a state without it carries only a title.
		/// </summary>
		[SerializeField] private TextMeshProUGUI contentText = null;

		// State
		public string Title { get; private set; }
		
		//-----
		// Methods

		// Other
		public void SetTexts(string keyPart)
		{
			this.Title = Localization.GetTranslation(keyPart + "-title");
			if (this.contentText != null)
			{
				TextMeshProHelper.SetLocalizedText(this.contentText, Localization.GetTranslation(keyPart + "-content"));
			}
        }

        public void OverrideContentText(string key)
        {
			if (this.contentText != null)
			{
				TextMeshProHelper.SetLocalizedText(this.contentText, Localization.GetTranslation(key + "-content"));
			}
        }
	}
}
