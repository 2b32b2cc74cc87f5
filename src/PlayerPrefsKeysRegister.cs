using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Register of the PlayerPrefs keys written through PlayerPrefsPersistenceService, one list per
/// value type, so a save object can name every key to export (see StoredData for the exported
/// side). PlayerPrefs cannot list its keys, so each list is kept in PlayerPrefs itself under its
/// own string key. Those list keys are registered as string keys too, which puts the register into
/// the save object: loading a save restores the register along with the values.
/// </summary>
public class PlayerPrefsKeysRegister
{
    public class KeyList
    {
        /// <summary>
        /// Keys are joined with a line break, which no key written by Persistence contains.
        /// </summary>
        private const char SEPARATOR = '\n';

        private readonly string storageKey;
        private readonly Action<string> onStored;
        private readonly List<string> keys = new List<string>();
        private readonly HashSet<string> keySet = new HashSet<string>();

        public KeyList(string storageKey, Action<string> onStored)
        {
            this.storageKey = storageKey;
            this.onStored = onStored;

            foreach (var key in PlayerPrefs.GetString(storageKey, string.Empty).Split(SEPARATOR))
            {
                if (key.Length > 0 && keySet.Add(key))
                {
                    keys.Add(key);
                }
            }
        }

        /// <summary>
        /// In registration order, without duplicates.
        /// </summary>
        public IEnumerable<string> Keys { get { return keys; } }

        public void Add(string key)
        {
            // A known key is stored again only when the list is gone from PlayerPrefs, for
            // example after a DeleteAll, so it is not lost on the next start.
            if (keySet.Contains(key) && PlayerPrefs.HasKey(storageKey))
            {
                return;
            }

            if (keySet.Add(key))
            {
                keys.Add(key);
            }

            PlayerPrefs.SetString(storageKey, string.Join(SEPARATOR.ToString(), keys));
            onStored(storageKey);
        }
    }

    private const string STRING_KEYS_KEY = "PlayerPrefsKeysRegister StringKeys";
    private const string INT_KEYS_KEY = "PlayerPrefsKeysRegister IntKeys";
    private const string FLOAT_KEYS_KEY = "PlayerPrefsKeysRegister FloatKeys";

    public KeyList StringKeys { get; private set; }
    public KeyList IntKeys { get; private set; }
    public KeyList FloatKeys { get; private set; }

    /// <summary>
    /// Reads the lists stored by earlier sessions, or by a save object that was just loaded.
    /// </summary>
    public PlayerPrefsKeysRegister()
    {
        // Every stored list is a string value, so its key goes into the string list; adding a
        // key that is already there stops the recursion.
        StringKeys = new KeyList(STRING_KEYS_KEY, key => StringKeys.Add(key));
        IntKeys = new KeyList(INT_KEYS_KEY, key => StringKeys.Add(key));
        FloatKeys = new KeyList(FLOAT_KEYS_KEY, key => StringKeys.Add(key));
    }
}
