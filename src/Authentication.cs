/*
 * Keeps one active authentication service in a static field and switches it between a
 * Facebook-backed service and a device-based GameSparks service. Initialize creates the GameSparks
 * host object and applies build settings. One frame later it picks the service from the persisted
 * Facebook cloud-save flag and connects it. IsInitializedTried turns true when that first attempt
 * ends, on success or failure. ConnectIfNeeded and ConnectToService both dereference the service,
 * so they rely on Initialize's deferred assignment having run first.
 */
using System;
using Facebook.Unity;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Responses;

public class Authentication
{
    // properties
    public static IAuthenticationService Service { get { return service; } }

    /// <summary>
    /// Set only inside the first connect's callbacks, so by the time it is true the service field
    /// has been assigned; CloudSave polls it before reading Service.
    /// </summary>
    public static bool IsInitializedTried { get; private set; }
    
    // private variables
    private static IAuthenticationService service;

    public static void Initialize()
    {
        InstantiateGameSparks();
    }

    public static void ConnectToService (IAuthenticationService newService, Action onSucces, Action onFail)
    {
        // For the Facebook service, disconnecting also resets GameSparks, logs out of Facebook and
        // clears the persisted cloud-save flag.
        service.Disconnect();
        service = newService;
            
        // The closure reads the static field when the quarter-second delay ends, so if another
        // switch happens within that time, the newer service is the one connected.
        CoroutineHelper.Delay (0.25f, ()=> 
        { 
            service.Connect (onSucces, onFail);
        });
    }

    public static void ConnectIfNeeded(Action onSucces, Action onFail)
    {
        if (service.IsAuthenticated())
        {
            if (onSucces != null)
                onSucces();

            return;
        }

        //if we dont want cloud save, force new user with GameSparksAuthentication
        if (service is FacebookAuthenticationService && Persistence.IsFacebookCloudSaveEnabled == false)
        {
            // The Facebook service is replaced with a device service, which disconnects Facebook
            // first and then connects the new service after the delay.
            ConnectToService(new GSAuthenticationService(), onSucces, onFail);
            return;
        }

        // The Facebook service calls its fail callback without a null check, so these wrappers let
        // callers pass null.
        service.Connect(delegate
        {
            if (onSucces != null)
                onSucces();
        }, delegate
        {
            if (onFail != null)
                onFail();
        });
    }

    #region GameSparks

    private static void InstantiateGameSparks()
    {
        GameObject go = new GameObject("GameSparks");
        go.AddComponent<GameSparksUnity>();

        //We don't want Debug_Release builds to connect to the PreviewBuild server. 

        if (PriteTixBuildParameters.DEBUG_BUILD)
        {
            // Debug builds target the preview server and leave DebugBuild as already configured.
            GameSparksSettings.PreviewBuild = true;
        }
        else
        {
            GameSparksSettings.DebugBuild = false;
            GameSparksSettings.PreviewBuild = false;
        }

        // Service selection waits one frame after the GameSparksUnity component is added.
        CoroutineHelper.DelayFrame(() =>
        {
            if (Persistence.IsFacebookCloudSaveEnabled)
            {
                service = new FacebookAuthenticationService();
            }
            else
            {
                service = new GSAuthenticationService();
            }
            
            service.Connect(delegate
            {
                IsInitializedTried = true;
            }, delegate
            {
                IsInitializedTried = true;
            });
        });
    }
    #endregion
}
