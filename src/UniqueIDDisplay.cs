using System;
using UnityEngine;

/// <summary>
/// Custom PropertyAttribute class for showing unique ID Fields within the Unity Inspector
/// </summary>
public class UniqueIDDisplay : PropertyAttribute
{
    public string ResourcePath { get; private set; }
    public Type ResourceType { get; private set; }
    private bool isUnique;

    /// <summary>
    /// Both values are set only here; ResourceType stays null unless a type is passed.
    /// </summary>
    public UniqueIDDisplay(string path, Type resourceType = null)
    { 
        this.ResourcePath = path;
        this.ResourceType = resourceType;
    }
}
