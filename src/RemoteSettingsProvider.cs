/*
 * Wraps Unity RemoteSettings. Initialize must run once so that server updates are forwarded to
 * SettingsAvailable. Available becomes true at once if the last values came from the server.
 * Otherwise it becomes true after TIMEOUT, whether or not a fetch has happened. Updated only
 * raises SettingsAvailable and never changes Available.
 */
using System;
using UnityEngine;

public static class RemoteSettingsProvider {

	public static Action SettingsAvailable;
	public static bool Available = false;
	
	public static int Version {
		// Returns 0 when no version has been received.
		get { return RemoteSettings.GetInt("Version", 0); }
	}

	public static int TestGroup {
		// Returns -1 when no test group has been received.
		get { return RemoteSettings.GetInt("TestGroupID", -1); }
	}
	
	/// <summary>
	/// How long to wait at most for the server to fetch updated settings.
	/// </summary>
	private const float TIMEOUT = 0.125f;
	
	public static void Initialize() {
		// Calling Initialize twice would subscribe twice and raise SettingsAvailable twice for
		// each update.
		RemoteSettings.Updated += Updated;
		// check if we already got values from the server
		if (RemoteSettings.WasLastUpdatedFromServer()) {
			Available = true;
		}
		// otherwise mark them as available after some time
		else {
			// After 0.125 seconds the cached or default values are treated as usable.
			CoroutineHelper.Delay(TIMEOUT, () => {
				Available = true;
			}, real: true);
		}
	}

	public static bool HasKey(string key) {
		return RemoteSettings.HasKey(key);
	}

	public static int GetInt(string key) {
		return RemoteSettings.GetInt(key);
	}
	
	public static int GetInt(string key, int defaultValue) {
		return RemoteSettings.GetInt(key, defaultValue);
	}

	public static float GetFloat(string key) {
		return RemoteSettings.GetFloat(key);
	}

	public static float GetFloat(string key, float defaultValue) {
		return RemoteSettings.GetFloat(key, defaultValue);
	}

	public static string GetString(string key) {
		return RemoteSettings.GetString(key);
	}

	public static string GetString(string key, string defaultValue) {
		return RemoteSettings.GetString(key, defaultValue);
	}

	private static void Updated() {
		DispatchSettingsAvailable();
	}

	private static void DispatchSettingsAvailable() {
		// The null check covers the case where no listener has subscribed yet.
		if (SettingsAvailable != null) {
			SettingsAvailable();
		}
	}
	
	public static string SHOP_COIN_AMOUNTS_KEY = "Monetization-ShopCoinAmounts";
	public static string LEVEL_MEDAL_COIN_REWARDS_KEY = "Monetization-LevelMedalCoinRewards";
	public static string LEVEL_STAR_COIN_REWARDS_KEY = "Monetization-LevelStarCoinRewards";
	
} // class RemoteSettingsProvider
