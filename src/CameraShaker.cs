using UnityEngine;

/// <summary>
/// Component that can receive a ShakeEffect component and use it to shake the camera.
/// </summary>
[RequireComponent(typeof(ShakeEffect))]
public class CameraShaker : MonoBehaviour
{
    /// <summary>
    /// Cached across calls. Awake overwrites it, so the most recently woken shaker wins.
    /// </summary>
    private static ShakeEffect effect;

    /// <summary>
    /// ShakeEffect used by the MainCamera.
    /// </summary>
    public static ShakeEffect Effect
    {
        get
        {
            if (effect == null)
            {
                // Fallback for callers that ask before any shaker's Awake has run.
                effect = FindObjectOfType<CameraShaker>().GetComponent<ShakeEffect>();
            }

            return effect;
        }
    }

    private void Awake()
    {
        effect = GetComponent<ShakeEffect>();
    }
}
