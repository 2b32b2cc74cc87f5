/*
 * Holds a snapshot of a player's save for Unity's JsonUtility: a player id, a nested Meta summary,
 * and lists of stored string, int and float entries. Meta keeps its timestamp as text, because
 * JsonUtility cannot serialize DateTime, and TimestampDateTime parses that text back. ToString
 * writes the whole object as indented JSON.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SaveObject
{
    [Serializable]
    public class Meta
    {
        [SerializeField] public string DeviceName;
        [SerializeField] public string Timestamp;
        [SerializeField] public int Level;
        [SerializeField] public int UnlockedPlanes;
        [SerializeField] public int Coins;
        [SerializeField] public int MetaVersion = 1;

        public Meta(DateTime timestamp, string deviceName, int level, int unlockedPlanes, int coins)
        {
            // The "o" round-trip format keeps the DateTime kind and offset, so parsing the text
            // back gives the same instant.
            Timestamp = timestamp.ToString("o");
            DeviceName = deviceName;
            Level = level;
            UnlockedPlanes = unlockedPlanes;
            Coins = coins;
        }
        
        private Meta() { }

        public DateTime TimestampDateTime
        {
            get
            {
                // The parse result is ignored, so unparsable or null text yields
                // default(DateTime), which is DateTime.MinValue.
                DateTime.TryParse(Timestamp, out var parsed);
                return parsed;
            }
        }

        /// <summary>
        /// This is one shared instance whose strings are null and whose numbers are zero, except
        /// MetaVersion, which stays 1.
        /// </summary>
        public static Meta Empty = new Meta();
    }
    
    [SerializeField] public string PlayerId;
    [SerializeField] public Meta Metadata;
    [SerializeField] public List<StoredString> Strings;
    [SerializeField] public List<StoredInt> Ints;
    [SerializeField] public List<StoredFloat> Floats;

    public SaveObject(string playerId, Meta metadata, List<StoredString> strings, List<StoredInt> ints, List<StoredFloat> floats)
    {
        PlayerId = playerId;
        Metadata = metadata;
        Strings = strings;
        Floats = floats;
        Ints = ints;
    }

    private SaveObject()
    {
        
    }

    public bool IsEmpty()
    {
        // Null or empty PlayerId and Timestamp both count as empty; a null
        // Metadata throws.
        return string.IsNullOrEmpty(PlayerId) && string.IsNullOrEmpty(Metadata.Timestamp);
    }

    public override string ToString()
    {
        return JsonUtility.ToJson(this, true);;
    }
}
