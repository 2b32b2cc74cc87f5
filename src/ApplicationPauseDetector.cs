using System;
using UnityEngine;

/// <summary>
/// Passes the engine's application pause message on as an event, for code that is not a
/// MonoBehaviour: true when the application goes to the background, false when it comes back.
/// </summary>
public class ApplicationPauseDetector : MonoBehaviour
{
    public event Action<bool> OnChange;

    private void OnApplicationPause(bool pause)
    {
        if (OnChange != null)
        {
            OnChange(pause);
        }
    }
}
