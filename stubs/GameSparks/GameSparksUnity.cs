// Stand-in for the GameSparks SDK's Unity entry points (GameSparksUnity, the component that starts
// the SDK, and GameSparksSettings, its settings asset). No connection is made (see GS.cs).
using UnityEngine;

public class GameSparksUnity : MonoBehaviour
{
}

public class GameSparksSettings : ScriptableObject
{
    public static bool PreviewBuild { get; set; }
    public static bool DebugBuild { get; set; }
}
