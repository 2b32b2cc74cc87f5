using UnityEngine;

// Needs Object.DontDestroyOnLoad from the engine's scene stand-in.
public static partial class Audio
{
    static partial void KeepAcrossScenes(GameObject hostObject)
    {
        Object.DontDestroyOnLoad(hostObject);
    }
}
