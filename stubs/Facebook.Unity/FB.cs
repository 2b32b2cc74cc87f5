// Stand-in for the Facebook SDK for Unity (Facebook.Unity), a sign-in service, which is not
// rebuilt. FB.Init succeeds and calls back; nobody is logged in; a login attempt returns as
// cancelled (no error, no access token). Only a test's (or run's) own call,
// FB.StandInLoginAccepted = true, lets the login through: one user (StandInUserId, named
// StandInUserName) is then logged in with an access token, until LogOut. App events are only
// logged.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; internal set; }
        public string UserId { get; internal set; }
    }

    public static class FB
    {
        // A login's result: cancelled when it brings no access token.
        sealed class LoginResult : ILoginResult
        {
            public string Error => null;
            public bool Cancelled => AccessToken == null;
            public string RawResult => Cancelled ? "{\"cancelled\":true}" : "{\"access_token\":\"" + AccessToken.TokenString + "\"}";
            public AccessToken AccessToken { get; set; }
        }

        internal const string StandInUserId = "100000000000001";
        internal const string StandInUserName = "Facebook Pilot";

        /// <summary>False: a login is cancelled. Only a test or run sets it.</summary>
        public static bool StandInLoginAccepted { get; set; }

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp()
        {
            Debug.Log("Facebook: app activated");
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            if (StandInLoginAccepted)
            {
                AccessToken.CurrentAccessToken = new AccessToken { TokenString = "stand-in-token-" + StandInUserId, UserId = StandInUserId };
                Debug.Log("Facebook: logged in as " + StandInUserName);
            }
            else
                Debug.Log("Facebook: no sign-in on this machine; login cancelled");
            callback?.Invoke(new LoginResult { AccessToken = AccessToken.CurrentAccessToken });
        }
    }
}
