using UnityEngine;

// Needs Object.DontDestroyOnLoad from the engine's scene stand-in.
public partial class MusicPlayer
{
    static partial void KeepAcrossScenes(GameObject hostObject)
    {
        Object.DontDestroyOnLoad(hostObject);
    }
}
