/*
 * Each entry reads one PlayerPrefs key once, when it is constructed, so it holds a snapshot rather
 * than a live value. The key and value are serialized fields, so JsonUtility writes them inside
 * SaveObject's lists, and each subclass uses the PlayerPrefs getter for its type.
 */
using System;
using UnityEngine;

[Serializable]
public abstract class StoredData<T>
{
    [SerializeField] protected string keyName;
    [SerializeField] protected T value;

    public string Key => keyName;
    
    public abstract T Value { get; }

    public StoredData(string key)
    {
        keyName = key;
    }
}

[Serializable]
public class StoredString : StoredData<string>
{    
    public StoredString(string key) : base(key)
    {
        value = PlayerPrefs.GetString(key);
    }

    public override string Value => value;
}

[Serializable]
public class StoredInt : StoredData<int>
{
    public StoredInt(string key) : base(key)
    {
        // A missing key reads as 0, so an absent key and a stored zero cannot be told apart.
        value = PlayerPrefs.GetInt(key);
    }

    public override int Value => value;
}

[Serializable]
public class StoredFloat : StoredData<float>
{
    public StoredFloat(string key) : base(key)
    {
        value = PlayerPrefs.GetFloat(key);
    }

    public override float Value => value;
}
