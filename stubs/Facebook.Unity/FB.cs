// Stand-in for the Facebook SDK for Unity (Facebook.Unity), a sign-in service, which is not
// rebuilt. FB.Init succeeds and calls back; nobody is logged in; a login attempt returns as
// cancelled (no error, no access token). App events are only logged.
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
        public static AccessToken CurrentAccessToken { get; private set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
    }

    public static class FB
    {
        sealed class CancelledLogin : ILoginResult
        {
            public string Error => null;
            public bool Cancelled => true;
            public string RawResult => "{\"cancelled\":true}";
            public AccessToken AccessToken => null;
        }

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
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Debug.Log("Facebook: no sign-in on this machine; login cancelled");
            callback?.Invoke(new CancelledLogin());
        }
    }
}
