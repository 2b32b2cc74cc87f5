/*
 * Popup for choosing a display name, either at first registration or when renaming. Show stores
 * the mode and callbacks and then shows the popup. OnShow either prefills the current name
 * (rename) or checks for an existing device user before entering the register state. Submit checks
 * the name length, blocks back navigation and, after half a second, calls the register or rename
 * service, which leads to a success or warning state. The continue button passes the entered name
 * to the success callback.
 */
using UnityEngine;
using TMPro;

public class RegisterScreen : AbstractPopup<RegisterScreen>
{
	//-----
	// Consts
	private const int DISPLAY_NAME_CHARACTER_LIMIT = 3;
	private const string BACK_SCREEN_SUPPRESS_ID = "RegisterScreen";

	//-----
	// Fields

	// References
	[Header("References")]
	[SerializeField] private AnimatedButton submitButton = null;
    [SerializeField] private AnimatedButton continueButton = null;
	[Space]
	[SerializeField] private TMP_InputField displayNameInputField = null;
	[SerializeField] private TextMeshProUGUI displayNameWarningText = null;
	[Space]
	[SerializeField] private VisualStateMachine visualStateMachine = null;

	// State
	private string initialDisplayName;
	private bool isRenameScreen;
    private System.Action<string> onSuccessCallback;
    private System.Action onCancelCallback;

	//-----
	// Methods

	// Public
    public static void Show(bool isRename, System.Action<string> onSuccess = null, System.Action onCancel = null)
	{
		Instance.isRenameScreen = isRename;

        Instance.onSuccessCallback = onSuccess;
		Instance.onCancelCallback = onCancel;

        Instance.Show(Analytics.ScreenCategory.REGISTER, isRename ? Analytics.ScreenName.RENAME_FORM : Analytics.ScreenName.REGISTER_FORM);
    }

    /// <summary>
    /// Switches to the warning state and sets its text; the submit and device-check failure paths
    /// use it as well.
    /// </summary>
    public void ShowWarning(string warning)
    {
        Instance.visualStateMachine.SetState("warning", false);

        TextMeshProHelper.SetLocalizedText(displayNameWarningText, warning);
    }

    // Protected
    protected override void OnInitialize()
	{
		// Intentionally left empty.
	}

	protected override void OnShow()
	{
        base.OnShow();

        gameObject.SetActive(true);

        // Clears any warning left over from an earlier showing.
        TextMeshProHelper.SetLocalizedText(displayNameWarningText, string.Empty);

        this.submitButton.OnClick += OnSubmitButtonClicked;
        this.continueButton.OnClick += OnContinueButtonClicked;

		// Pending while we look for any reason to show warnings.
		if (this.isRenameScreen)
		{
			// Rename starts from the stored display name, so the field shows it for editing.
			Instance.visualStateMachine.SetState("rename", true);
			Instance.initialDisplayName = Persistence.DisplayName;
			Instance.displayNameInputField.text = Instance.initialDisplayName;
        }
		else
		{
			// Registration waits in the pending state while the device is checked for an existing
			// user, which starts after half a second.
			Instance.visualStateMachine.SetState("pending", true);

            CoroutineHelper.Delay(0.5f, () =>
            {
                // The first callback gets an existing user name and prefills the field, the second
                // enters the register state and leaves the field as is, and the third shows the
                // error warning.
                Authentication.Service.CheckForExistingDeviceUser((string existingUserName) =>
                {
                    Instance.visualStateMachine.SetState("register", false);
                    Instance.displayNameInputField.text = existingUserName; // Prepopulate if device alredy has a user.

                }, () =>
                {
                    Instance.visualStateMachine.SetState("register", false);

                }, () =>
                {
                    Instance.ShowWarning(Localization.GetTranslation("register-warning-error-info"));
                });
            });
		}
	}

	protected override void OnHide()
	{
        base.OnHide();

        DeactivateAfterAnimatedHide();

        // The cancel callback runs on every hide unless it was cleared first.
        if (onCancelCallback != null)
		{
            onCancelCallback();
        }

        this.submitButton.OnClick -= OnSubmitButtonClicked;
        this.continueButton.OnClick -= OnContinueButtonClicked;
    }

    //-----
    // Private
    private void OnSubmitButtonClicked()
	{
		string displayName = displayNameInputField.text;

		// The constant acts as a minimum length: "ab" fails against the limit of 3 and records an
		// invalid-name screen, while "abc" passes on to the service.
		if (displayName.Length < DISPLAY_NAME_CHARACTER_LIMIT)
		{
            ScreenShowRecorder.DispatchScreenShow(this, Analytics.ScreenCategory.REGISTER, Analytics.ScreenName.ERROR_INVALID_NAME);

            ShowWarning(Localization.GetTranslation("register-warning-character-limit-info", "character-limit", DISPLAY_NAME_CHARACTER_LIMIT));
		}
		else
		{
            // From here back navigation stays blocked until a service failure or the continue
            // button lifts it; on success it stays blocked until continue is clicked.
            AbstractScreen<BackScreen>.Instance.Suppress(BACK_SCREEN_SUPPRESS_ID);

            Instance.visualStateMachine.SetState("pending", false);

            CoroutineHelper.Delay(0.5f, () =>
            {
                // The mode is read when the delay ends, not when submit was clicked.
                if (isRenameScreen)
                {
                    Authentication.Service.ChangeDisplayName(displayName, () =>
                    {
                        ScreenShowRecorder.DispatchScreenShow(this, Analytics.ScreenCategory.REGISTER, Analytics.ScreenName.SUCCESS);

                        Instance.visualStateMachine.SetState("rename-success", false);
                    }, () =>
                    {
                        // Any failure is recorded as a no-internet screen and shows the generic
                        // error warning.
                        ScreenShowRecorder.DispatchScreenShow(this, Analytics.ScreenCategory.REGISTER, Analytics.ScreenName.NO_INTERNET);

                        AbstractScreen<BackScreen>.Instance.Unsuppress(BACK_SCREEN_SUPPRESS_ID);

                        ShowWarning(Localization.GetTranslation("register-warning-error-info"));
                    });
                }
                else
                {
                    Authentication.Service.Register(displayName, () =>
                    {
                        ScreenShowRecorder.DispatchScreenShow(this, Analytics.ScreenCategory.REGISTER, Analytics.ScreenName.SUCCESS);

                        Instance.visualStateMachine.SetState("register-success", false);
                    }, () =>
                    {
                        ScreenShowRecorder.DispatchScreenShow(this, Analytics.ScreenCategory.REGISTER, Analytics.ScreenName.NO_INTERNET);

                        AbstractScreen<BackScreen>.Instance.Unsuppress(BACK_SCREEN_SUPPRESS_ID);

                        ShowWarning(Localization.GetTranslation("register-warning-error-info"));
                    });
                }
            });
		}
	}

    private void OnContinueButtonClicked()
    {
        string displayName = displayNameInputField.text;

		// Clearing the cancel callback before Hide stops OnHide from reporting a cancel after a
		// successful registration or rename.
		this.onCancelCallback = null;

		Hide();

		// Lifts the back-navigation block set on submit.
		AbstractScreen<BackScreen>.Instance.Unsuppress(BACK_SCREEN_SUPPRESS_ID);

        if (this.onSuccessCallback != null)
		{
            this.onSuccessCallback(displayName);
        }
    }
}
