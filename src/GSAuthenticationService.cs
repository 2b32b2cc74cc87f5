/*
 * Authenticates the device with GameSparks DeviceAuthenticationRequest and never enables cloud
 * save. Connect waits one frame, then uses CheckForExistingDeviceUser when no display name is
 * persisted and TryConnect otherwise. Both routes end in TryConnect, which stores the user id and
 * overwrites the persisted display name with the server's. Register and ChangeDisplayName also run
 * through TryConnect before changing the name with ChangeUserDetailsRequest.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;

public class GSAuthenticationService : IAuthenticationService
{
    // properties
    public string LocalUserId { get { return localUserID; } }

    /// <summary>
    /// Always empty, for any authentication state.
    /// </summary>
    public string LocalUsername { get { return string.Empty; } }

    // private variables
    const int TIMEOUT_TIME = 5;

    private string localUserID;

    // IAuthenticationService methods
    public bool IsAuthenticated()
    {
        return GS.Authenticated;
    }

    public bool IsCloudSaveEnabled { get { return false; } }

    public void Connect(Action onSuccess, Action onFail, string displayName = null)
    {
        // The choice waits one frame, so Persistence.DisplayName is read after the current frame's
        // code has run.
        CoroutineHelper.DelayFrame(() =>
        {
            if (string.IsNullOrEmpty(Persistence.DisplayName))
            {
                // Both the existing-user and new-user outcomes go to onSuccess, so a first connect
                // succeeds whether or not the server returns a name.
                CheckForExistingDeviceUser((existingUserName) =>
                {
                    if (onSuccess != null)
                        onSuccess();
                }, onSuccess, onFail);
            }
            else
            {
                TryConnect(onSuccess, onFail);
            }
        });
    }

    public void Disconnect()
    {
        GS.Reset();
    }

    public void CheckForExistingDeviceUser(Action<string> onUserExists, Action onIsNewUser, Action onFail)
    {
        TryConnect(() =>
        {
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

    public void Register(string displayName, Action onSuccess, Action onFail)
    {
        // Compared before connecting, because TryConnect overwrites Persistence.DisplayName with
        // the server's name.
        bool registerAsNewUser = displayName != Persistence.DisplayName;

        TryConnect(() =>
        {
            if (onSuccess != null)
                onSuccess();

            // The rename runs after onSuccess with null callbacks, so a failed rename is only
            // logged.
            if (registerAsNewUser)
                ChangeDisplayName(displayName, null, null);
            
        }, onFail, displayName);
    }

    public void TryConnect(Action onSuccess, Action onFail, string displayName = null)
    {
        DeviceAuthenticationRequest request = new DeviceAuthenticationRequest();

        // A non-empty name is sent along with an isRegisterAuthentication script-data flag. Null
        // or empty sends a plain device authentication.
        bool isRegisterPlayerAuthentication = !string.IsNullOrEmpty(displayName);
        if (isRegisterPlayerAuthentication)
        {
            request.SetDisplayName(displayName);
            GSRequestData scriptData = new GSRequestData();
            scriptData.Add("isRegisterAuthentication", true);
            request.SetScriptData(scriptData);
        }
        
        // The second argument sets the response timeout to TIMEOUT_TIME * 1000 = 5000 ms.
        request.Send((response) =>
        {
            if (response.HasErrors)
            {
                Debug.LogWarning("[GameSparks.AuthenticateWithDevice] Failed to authenticate device: " + response.Errors.JSON);
                
                if (onFail != null)
                    onFail();
            }
            else
            {
                string message = FFLogger.Get("[GameSparks.AuthenticateWithDevice] Succesfully authenticated as: " + response.DisplayName + " with id: " + response.UserId);
                Debug.Log(message);

                localUserID = response.UserId;
                // The server's name replaces the local one even when it is empty, which makes the
                // next Connect take the CheckForExistingDeviceUser route again.
                Persistence.DisplayName = response.DisplayName;

                if (onSuccess != null)
                    onSuccess();
            }
        }, TIMEOUT_TIME * 1000);
    }

    //When we want to manually change your name.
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

        // When not authenticated, TryConnect runs first without a name, and its failure goes to
        // onFail.
        if (IsAuthenticated())
            changeDisplayName();
        else
            TryConnect(() => changeDisplayName(), onFail);
    }
}
