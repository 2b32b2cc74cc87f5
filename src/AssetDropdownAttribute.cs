using System;
using UnityEngine;

/// <summary>
/// Inspector only: shows the field as a dropdown of the assets in the folder at path, of
/// type when one is given; allowNone adds an empty choice. It has no effect when the game runs.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class AssetDropdownAttribute : PropertyAttribute
{
    public readonly string Path;
    public readonly Type Type;
    public readonly bool AllowNone;

    public AssetDropdownAttribute(string path, Type type = null, bool allowNone = false)
    {
        Path = path;
        Type = type;
        AllowNone = allowNone;
    }
}
