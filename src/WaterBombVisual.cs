using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The visual component of the playable water bomb.
/// </summary>
public class WaterBombVisual : MonoBehaviour
{
    /// <summary>
    /// The renderer for the outer bomb visual.
    /// </summary>
    [SerializeField]
    private Renderer waterOuterRenderer;

    /// <summary>
    /// The renderer for the inner bomb visual.
    /// </summary>
    [SerializeField]
    private Renderer waterInnerRenderer;

    /// <summary>
    /// Caches created Materials for eventual destruction.
    /// </summary>
    private readonly List<Material> generatedMaterials = new List<Material>();

    /// <summary>
    /// Associates the given theme colors with this WaterBombVisual.
    /// </summary>
    public void SetTheme(Theme obtainedInTheme)
    {
        // Reading Renderer.material makes a per-renderer Material instance, so each call creates
        // instances that this component owns and must destroy.
        waterOuterRenderer.material.SetColor("_EdgeColor", obtainedInTheme.WaterBombEdgeColor);
        waterOuterRenderer.material.SetColor("_Color", obtainedInTheme.WaterBombFillColor);
        // The same instance is added on every SetTheme call, so repeated theming puts duplicates
        // in the list.
        generatedMaterials.Add(waterOuterRenderer.material);

        waterInnerRenderer.material.SetColor("_Color", obtainedInTheme.WaterBombTopColor);
        waterInnerRenderer.material.SetColor("_EdgeColor", obtainedInTheme.WaterBombTopColor);
        generatedMaterials.Add(waterInnerRenderer.material);
    }

    /// <summary>
    /// Cleans up any created Materials.
    /// </summary>
    private void OnDestroy()
    {
        // Destroys the instanced materials, which are not freed with the GameObject; duplicate
        // entries mean Destroy can run more than once on one material.
        generatedMaterials.ForEach(x => Destroy(x));
    }
}
