// Stand-in for SRDebugger's entry point (SRDebug.Init) and the SRDebugger type the in-src fragment
// src/SRDebugger/Services/ServiceTypes.cs needs (PinAlignment). The debug panel is not rebuilt:
// Init only logs. The types already in src/SRDebugger are not repeated here.
public static class SRDebug
{
    public static bool IsInitialized { get; private set; }

    public static void Init()
    {
        IsInitialized = true;
        UnityEngine.Debug.Log("SRDebugger: no debug panel on this machine");
    }
}

namespace SRDebugger
{
    public enum PinAlignment
    {
        TopLeft = 0,
        TopRight = 1,
        BottomLeft = 2,
        BottomRight = 3,
        CenterLeft = 4,
        CenterRight = 5,
        TopCenter = 6,
        BottomCenter = 7
    }
}
