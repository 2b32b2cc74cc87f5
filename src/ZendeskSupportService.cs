using UnityEngine;
using ZendeskSDK;

public class ZendeskSupportService : ISupportService {
	// See project settings in the Zendesk admin dashboard
    private const string ZENDESK_URL = "https://helpdesk.example";

	// The application ID associated with the SDK in your Zendesk Support instance    
    private const string APPLICATION_ID = "YOUR_ZENDESK_APPLICATION_ID";

	// Consumer ID associated with your SDK in the Admin Dashboard
    private const string OAUTH_CLIENT_ID = "YOUR_ZENDESK_OAUTH_CLIENT_ID";

	public ZendeskSupportService() {
	}
	
	/// <summary>
	/// The listener must exist before ZDKConfig.Initialize, which is given its GameObject.
	/// </summary>
	public void Initialize() {
		// Create the listener for the return callback API from the request list or request creation
		GameObject listenerGameObject = new GameObject("Zendesk Callback Listener");
		var listener = listenerGameObject.AddComponent<ZendeskCallbackListener>();
		listener.Callback += OnZendeskCallback;
		// ZDKConfig.Initialize is called before the anonymous identity is set.
		ZDKConfig.Initialize(listenerGameObject, ZENDESK_URL, APPLICATION_ID, OAUTH_CLIENT_ID);
		ZDKConfig.AuthenticateAnonymousIdentity();
	}

	public void ShowInbox() {
		ZDKRequests.ShowRequestList();
	}

	public void ShowFAQ() {
        ZDKHelpCenter.ShowHelpCenter();
	}

	public void ShowRequestCreation() {
        var requestCreationConfig = new ZDKRequestCreationConfig();
		var cloudsavestring = "";
		// Cloud save status and player id go into the request so support can find the player's
		// save.
		if (Authentication.Service.IsCloudSaveEnabled) {
			cloudsavestring = "Cloud save is enabled with player id: " + Authentication.Service.LocalUserId;
		} else {
			cloudsavestring = "Cloud save is not enabled.";
		}
		requestCreationConfig.AdditionalRequestInfo = cloudsavestring;
        ZDKRequests.ShowRequestCreationWithConfig(requestCreationConfig);
	}

	/// <summary>
	/// Returns the native results to the SDK.
	/// </summary>
	private void OnZendeskCallback(string results) {
		ZDKConfig.CallbackResponse(results);
    }
} // class ZendeskSupportService
