/*
 * Popup asking the player to rate the game. Accepting records an analytics click, opens the store
 * page and hides the popup; declining only hides it. The decline button is optional and is wired
 * only when assigned. Handlers are attached on show and removed on hide.
 */
using UnityEngine;
using TMPro;

public class RateUsScreen : AbstractPopup<RateUsScreen>
{
	//-----
	// Fields
	
	// References
	[SerializeField] private AnimatedButton acceptButton;
    [SerializeField] private AnimatedButton declineButton;

    //-----
    // Other
    protected override void OnInitialize()
	{
		// Intentionally left empty.
	}

	protected override void OnShow()
	{
        base.OnShow();

        gameObject.SetActive(true);

        Debug.Log(acceptButton, acceptButton);

        this.acceptButton.OnClick += OnAcceptButtonClicked;

        if (this.declineButton != null)
        {
            this.declineButton.OnClick += OnDeclineButtonClicked;
        }
    }

	protected override void OnHide()
	{
        base.OnHide();

        DeactivateAfterAnimatedHide();

        this.acceptButton.OnClick -= OnAcceptButtonClicked;

        if (this.declineButton != null)
        {
            this.declineButton.OnClick -= OnDeclineButtonClicked;
        }
    }

    //-----
    // Private

    private void OnAcceptButtonClicked()
	{
        // The same store URL is both reported to analytics and opened.
        string url = Game.Instance.StoreURL;

        Analytics.Service.DispatchUIClickedOutOfGame(Analytics.ScreenName.RATE_US, url);

        Application.OpenURL(url);

		Hide();
	}

    private void OnDeclineButtonClicked()
    {
        Hide();
    }
}
