/*
 * Keeps the Facebook SDK initialized and reports app activations. Initialize does this once and
 * then again on each regain of focus, activating at once when already initialized or from
 * FB.Init's callback otherwise.
 */
using UnityEngine;
using Facebook.Unity;

public static class FacebookManager
{
	public static void Initialize()
	{
		InitializeSDKIfNeededAndActivateApp();
		GameEventListener.Instance.OnGameFocusChanged += OnFocusChanged;
	}

	static void OnFocusChanged(bool focus)
	{
		if (focus)
		{
			InitializeSDKIfNeededAndActivateApp();
		}
	}

	
	static void InitializeSDKIfNeededAndActivateApp()
	{
		if (!FB.IsInitialized)
		{
			FB.Init(InitCallback, null);
		}
		else
		{
			// Already initialized, signal an app activation App Event
			FB.ActivateApp();
		}
	}



	static void InitCallback()
	{
		if (FB.IsInitialized)
		{
			FB.ActivateApp();
		}
		else
		{
		}
	}

	static void LogText(string logText)
	{
		logText = FFLogger.Get(logText, FFLogType.Facebook);
		Debug.Log(logText);
	}
}
