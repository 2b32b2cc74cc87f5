/*
 * Authenticates by logging in to Facebook and then exchanging the access token with GameSparks. It
 * counts as authenticated, and as cloud-save enabled, only while both are logged in. Connect goes
 * through LoginToFacebook, which initializes the Facebook SDK if needed.
 * ConnectGameSparksToGameSparks then requests read permissions if not yet logged in.
 * DoGameSparksFacebookRequest sends the token. Success stores the user id, writes a shortened
 * display name and turns the persisted cloud-save flag on. A failure or Disconnect turns the flag
 * off, so the next startup chooses the device service.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;

using GSResponse = GameSparks.Core.GSData;

public class FacebookAuthenticationService : IAuthenticationService
{
    // properties
    public string LocalUserId { get { return localUserID; } }
    // private variables
    const int TIMEOUT_TIME = 5;

    /// <summary>
    /// Null until a Facebook connect succeeds; Disconnect does not clear it.
    /// </summary>
    private string localUserID;

    // IAuthenticationService methods
    public bool IsAuthenticated()
    {
        return FB.IsLoggedIn && GS.Authenticated;
    }

    public bool IsCloudSaveEnabled
    {
        get { return IsAuthenticated(); }
    }

    public void Connect(Action onSuccess, Action onFail, string displayName = null)
    {
        LoginToFacebook(onSuccess, onFail, displayName);
    }

    public void Disconnect()
    {
        // Resets GameSparks, logs out of Facebook and clears the persisted flag that
        // Authentication reads when it picks a service at startup.
        GS.Reset();
        FB.LogOut();
        Persistence.IsFacebookCloudSaveEnabled = false;
    }

    public void ChangeDisplayName(string newDisplayName, Action onSuccess, Action onFail)
    {
        Action changeDisplayName = () =>
        {
            ChangeUserDetailsRequest request = new ChangeUserDetailsRequest();
            request.SetDisplayName(newDisplayName);
            request.Send((response) =>
            {
                if (response.HasErrors)
                {
                    Debug.LogWarning("[GS.UpdateDisplayName] Error: " + response.Errors.JSON);
                    if (onFail != null)
                        onFail();
                }
                else
                {
                    Persistence.DisplayName = newDisplayName;
                    if (onSuccess != null)
                        onSuccess();
                }
            });
        };

        // When not authenticated, a full Facebook connect runs first and its failure goes to
        // onFail.
        if (IsAuthenticated())
            changeDisplayName();
        else
            Connect(() => changeDisplayName(), onFail);
    }

    public void CheckForExistingDeviceUser(Action<string> onUserExists, Action onIsNewUser, Action onFail)
    {
        Connect(() =>
        {
            // A successful connect has just written the Facebook name, so this is true unless that
            // name was empty or only spaces.
            bool isUserRegistered = string.IsNullOrEmpty(Persistence.DisplayName) == false;
            if (isUserRegistered)
            {
                if (onUserExists != null)
                    onUserExists(Persistence.DisplayName);
            }
            else
            {
                if (onIsNewUser != null)
                    onIsNewUser();
            }
        }, onFail);
    }

    public void Register(string displayName, Action onSuccess, Action onFailed)
    {
        // Compared before connecting, because the connect overwrites Persistence.DisplayName with
        // the Facebook name.
        bool registerAsNewUser = displayName != Persistence.DisplayName;

        Connect(() =>
        {
            if (onSuccess != null)
                onSuccess();

            // The rename runs after onSuccess with no callbacks, so its outcome is not reported.
            if (registerAsNewUser)
                ChangeDisplayName(displayName, null, null);
            
        }, onFailed, displayName);
    }

    #region FB GameSparks

    private void LoginToFacebook(Action onSuccess, Action onFail, string displayName = null)
    {
        Debug.Log("Connecting Facebook With GameSparks...");
        // A first call initializes the SDK and continues in the FB.Init callback. Later calls mark
        // the app active and continue directly.
        if (!FB.IsInitialized)
        {
            Debug.Log("Initializing Facebook...");
            FB.Init(() => ConnectGameSparksToGameSparks(onSuccess, onFail, displayName));

        }
        else
        {
            FB.ActivateApp();
            ConnectGameSparksToGameSparks(onSuccess, onFail, displayName);
        }
    }

    private void ConnectGameSparksToGameSparks(Action onSuccess, Action onFail, string displayName = null)
    {
        if (FB.IsInitialized)
        {
            Debug.Log("Logging Into Facebook...");

            if (FB.IsLoggedIn)
            {
                Debug.Log("Already logged in to Facebook. Doing login request directly to GameSparks");
                DoGameSparksFacebookRequest(onSuccess, onFail, displayName);
            }
            else
            {
                // Only the public profile and email read permissions are requested.
                var permissions = new List<string>() { "public_profile", "email" };
                FB.LogInWithReadPermissions(permissions, result =>
                {
                    // Success is judged by FB.IsLoggedIn, not by the result object, so a cancel
                    // and an error both take the failure branch.
                    if (FB.IsLoggedIn)
                    {
                        DoGameSparksFacebookRequest(onSuccess, onFail, displayName);
                    }
                    else
                    {
                        Debug.LogWarning("Facebook Login Failed:" + result.Error);
                        Persistence.IsFacebookCloudSaveEnabled = false;
                        // onFail is invoked without a null check, so callers of Connect must pass
                        // a non-null fail callback.
                        onFail();
                    }
                });
            }
        }
        else
        {
            // When the SDK is still not initialized, control returns to LoginToFacebook, which
            // calls FB.Init again.
            LoginToFacebook(onSuccess, onFail, displayName);
            return;
        }
    }

    private void DoGameSparksFacebookRequest(Action onSuccess, Action onFail, string displayName = null)
    {
        Debug.Log("Logged In, Connecting GS via FB..");

        // Links the Facebook account to the current GameSparks player, or switches to an existing
        // player if possible. The response must arrive within TIMEOUT_TIME * 1000 = 5000 ms.
        new FacebookConnectRequest()
        .SetAccessToken(AccessToken.CurrentAccessToken.TokenString)
        .SetDoNotLinkToCurrentPlayer(false)
        .SetSwitchIfPossible(true)
        .SetMaxResponseTimeInMillis(TIMEOUT_TIME * 1000)
        .Send((AuthenticationResponse fbauth_response) =>
        {
            if (!fbauth_response.HasErrors)
            {
                Debug.Log("FacebookAuthenticationServer: Logged in succesfully with id: " + fbauth_response.UserId);
                localUserID = fbauth_response.UserId;

                //Remove whitespaces
                string strippedName = fbauth_response.DisplayName.Replace(" ", String.Empty);
                // Removes only space characters, then keeps at most 15 characters. Example: "Sam
                // Van Der Berg" becomes "SamVanDerBerg" (13, kept whole). "Sam Van Der Berg
                // Junior" becomes "SamVanDerBergJunior" (19), which is cut to "SamVanDerBergJu".
                Persistence.DisplayName = strippedName.Substring(0, Math.Min(strippedName.Length, 15));
                Persistence.IsFacebookCloudSaveEnabled = true;
                onSuccess();
            }
            else
            {
                Debug.LogWarning(fbauth_response.Errors.JSON);
                Persistence.IsFacebookCloudSaveEnabled = false;
                onFail();
            }
        });
    }

    #endregion
}
