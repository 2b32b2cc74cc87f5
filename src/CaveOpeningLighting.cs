/*
 * Tints every material on every renderer under this object, inactive ones included, by writing the
 * shader property _LightColor. Awake sets the tint to white, and it stays white until CaveOpening
 * assigns a theme colour.
 */
using UnityEngine;

public class CaveOpeningLighting : MonoBehaviour
{
    private bool isInitialized = false;

    public void SetColor(Color color)
    {
        Initialize();

        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);

        foreach (Renderer renderer in renderers)
        {
            // These are per-renderer material instances, so the colour change affects only this entrance.
            foreach (Material mat in renderer.materials)
            {
                // Empty material slots are skipped.
                if (mat == null)
                {
                    continue;
                }

                mat.SetColor("_LightColor", color);
            }
        }
    }
    
    private void Awake()
    {
        SetColor(Color.white);
    }

    private void Initialize()
    {
        if (isInitialized)
        {
            return;
        }
        
        isInitialized = true;
    }
}
