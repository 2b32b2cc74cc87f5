/*
 * Stores typed settings in Unity PlayerPrefs behind one in-memory cache per type, and can export
 * or import them as a SaveObject. Each getter reads PlayerPrefs once per key and caches the
 * result, so later reads come from memory even if PlayerPrefs changes by another route. Setters
 * update the cache, write through to PlayerPrefs and record the key in keysRegister.
 * GenerateSaveObject exports only those recorded keys. LoadSaveObject replaces everything and
 * starts a fresh register.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using UnityEngine;

using Object = System.Object;

public class PlayerPrefsPersistenceService : IPersistenceService {

	private PlayerPrefsKeysRegister keysRegister = new PlayerPrefsKeysRegister();

	private readonly Dictionary<string, bool> cachedBools = new Dictionary<string, bool>();
	private readonly Dictionary<string, int> cachedInts = new Dictionary<string, int>();
	private readonly Dictionary<string, float> cachedFloats = new Dictionary<string, float>();
	private readonly Dictionary<string, DateTime> cachedDateTimes = new Dictionary<string, DateTime>();
	private readonly Dictionary<string, String> cachedStrings = new Dictionary<string, String>();

	public string GetString(string name, string defaultValue = null) {
		string value;
		// The default is cached too when the key is missing, so a later call with a different
		// default still returns the first one.
		if (!cachedStrings.TryGetValue(name, out value) ) {
			value = PlayerPrefs.GetString(name, defaultValue);
			cachedStrings.Add(name, value);
		}
		return value;
	}

	public void SetString(string name, string value) {
		if (cachedStrings.ContainsKey(name)) {
			cachedStrings[name] = value;
		} else {
			cachedStrings.Add(name, value);
		}
		// Recording the key is what makes GenerateSaveObject export it; values written by any
		// other route are not exported.
		keysRegister.StringKeys.Add(name);
		PlayerPrefs.SetString(name, value);
	}

	public bool GetBool(string name, bool defaultValue = false) {
		bool value;
		if (!cachedBools.TryGetValue(name, out value)) {
			// Bools are stored as ints, and only a stored 1 reads as true, so a stored 2 reads as
			// false.
			value = PlayerPrefs.GetInt(name, defaultValue ? 1 : 0) == 1;
			cachedBools.Add(name, value);
		}
		return value;
	}

	public void SetBool(string name, bool value) {
		if (cachedBools.ContainsKey(name)) {
			cachedBools[name] = value;
		} else {
			cachedBools.Add(name, value);
		}
		// Bools share the int key register because they are saved as ints, but they keep a cache
		// separate from cachedInts.
		keysRegister.IntKeys.Add(name);
		PlayerPrefs.SetInt(name, value ? 1 : 0);
	}

	public int GetInt(string name, int defaultValue = 0) {
		int value;
		if (!cachedInts.TryGetValue(name, out value)) {
			value = PlayerPrefs.GetInt(name, defaultValue);
			cachedInts.Add(name, value);
		}
		return value;
	}

	public void SetInt(string name, int value) {
		if (cachedInts.ContainsKey(name)) {
			cachedInts[name] = value;
		} else {
			cachedInts.Add(name, value);
		}
		keysRegister.IntKeys.Add(name);
		PlayerPrefs.SetInt(name, value);
	}

	public float GetFloat(string name, float defaultValue = 0) {
		float value;
		if (!cachedFloats.TryGetValue(name, out value) ) {
			value = PlayerPrefs.GetFloat(name, defaultValue);
			cachedFloats.Add(name, value);
		}
		return value;
	}

	public void SetFloat(string name, float value) {
		if (cachedFloats.ContainsKey(name)) {
			cachedFloats[name] = value;
		} else {
			cachedFloats.Add(name, value);
		}
		keysRegister.FloatKeys.Add(name);
		PlayerPrefs.SetFloat(name, value);
	}

	public DateTime GetDateTime(string name, DateTime defaultValue) {
		DateTime value;
		if (!cachedDateTimes.TryGetValue(name, out value) ) {
			string rawString = PlayerPrefs.GetString(name);
			// A missing or empty string returns the default without caching it, so a value written
			// later by another route can still be read.
			if (string.IsNullOrEmpty(rawString)) {
				return defaultValue;
			}
			DateTime parsedDateTime;
			if (DateTime.TryParse(rawString, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out parsedDateTime)) {
				value = parsedDateTime;
			} else {
				// An unparsable string caches the default, so it is not parsed again on every
				// read.
				value = defaultValue;
			}
			cachedDateTimes.Add(name, value);
		}
		return value;
	}

	public void SetDateTime(string name, DateTime value) {
		if (cachedDateTimes.ContainsKey(name)) {
			cachedDateTimes[name] = value;
		} else {
			cachedDateTimes.Add(name, value);
		}
		keysRegister.StringKeys.Add(name);
		// The "o" round-trip format, parsed back with RoundtripKind and the invariant culture,
		// keeps the DateTimeKind and full precision whatever the device culture.
		PlayerPrefs.SetString(name, value.ToString("o"));
	}

	public SaveObject GenerateSaveObject() {
		List<StoredString> stringRegister = new List<StoredString>();
		List<StoredInt> intRegister = new List<StoredInt>();
		List<StoredFloat> floatRegister = new List<StoredFloat>();
		foreach (var key in keysRegister.StringKeys.Keys) {
			// HasKey drops keys that were registered but have since been deleted from PlayerPrefs.
			if (PlayerPrefs.HasKey(key)) {
				stringRegister.Add(new StoredString(key));
			}
		}
		foreach (var key in keysRegister.IntKeys.Keys) {
			if (PlayerPrefs.HasKey(key)) {
				intRegister.Add(new StoredInt(key));
			}
		}
		foreach (var key in keysRegister.FloatKeys.Keys) {
			if (PlayerPrefs.HasKey(key)) {
				floatRegister.Add(new StoredFloat(key));
			}
		}
		var metadata = GenerateSaveObjectMetadata();
		var saveObject = new SaveObject(Authentication.Service.LocalUserId, metadata, stringRegister, intRegister, floatRegister);
		return saveObject;
	}

	public void LoadSaveObject(SaveObject saveObject) {
		// clear set values
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		cachedBools.Clear();
		cachedDateTimes.Clear();
		cachedInts.Clear();
		cachedFloats.Clear();
		cachedStrings.Clear();
		// set all stored values
		foreach (var item in saveObject.Strings) {
			// Values are written straight to PlayerPrefs, not through the setters, so the loaded
			// keys are neither cached nor registered.
			PlayerPrefs.SetString(item.Key, item.Value);
		}
		foreach (var item in saveObject.Ints) {
			PlayerPrefs.SetInt(item.Key, item.Value);
		}
		foreach (var item in saveObject.Floats) {
			PlayerPrefs.SetFloat(item.Key, item.Value);
		}
		// reset key keysRegister
		keysRegister = new PlayerPrefsKeysRegister();
		PlayerPrefs.Save();
	}

	public SaveObject.Meta GenerateSaveObjectMetadata() {
		string devicename = SystemInfo.deviceName;
		// GetInt caches these reads, so building metadata also fills cachedInts.
		int experienceLevel = GetInt("ExperienceLevel", 1);
		int coins = GetInt("Coins", 0);
		int unlockedPlanesCount = Plane.LoadAll().Count(RewardHelper.IsUnlocked);
		SaveObject.Meta metadata = new SaveObject.Meta(Persistence.Timestamp, devicename, experienceLevel, unlockedPlanesCount, coins);
		return metadata;
	}
} // class PlayerPrefsPersistenceService
