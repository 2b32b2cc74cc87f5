/*
 * Sets up a pilot figure: Initialize tints every material on the listed renderers, SetVisible
 * slides the visual to a show or hide locator, and SetQuality switches between low and high detail
 * models. The tinted materials are kept in a list so they can be destroyed along with the pilot.
 * Awake starts the pilot in low quality.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Pilot : MonoBehaviour
{
    [Header("Show/hide references")]
    [SerializeField] private Transform visual;
    [SerializeField] private Transform hideLocator;
    [SerializeField] private Transform showLocator;
    [SerializeField] private float duration;

    [Header("Coloring references")]
    [SerializeField] private Renderer[] coloredPilotRenderers;

    [Header("Quality References")]
    [SerializeField] private GameObject lowQualityVisual;
    [SerializeField] private GameObject highQualityVisual;

    private readonly List<Material> generatedMaterials = new List<Material>();

    public void Initialize(Color color)
    {
        foreach (Renderer pilotRenderers in coloredPilotRenderers)
        {
            // Renderer.materials hands back per-renderer material copies; each copy is recorded so
            // OnDestroy can destroy it.
            foreach (var pilotRendererMaterial in pilotRenderers.materials)
            {
                pilotRendererMaterial.SetColor("_Color", color);

                generatedMaterials.Add(pilotRendererMaterial);
            }
        }
    }

    public void SetVisible(bool visible, bool instant = false)
    {
        // Only the locator's local position is copied, so the visual lands on the locator only
        // when both share the same parent space.
        Transform locator = visible ? showLocator : hideLocator;

        if (instant)
        {
            visual.localPosition = locator.localPosition;
            return;
        }

        visual.DOLocalMove(locator.localPosition, 0.4f);
    }

    public void SetQuality(bool highQuality)
    {
        lowQualityVisual.SetActive(!highQuality);
        highQualityVisual.SetActive(highQuality);
    }

    private void Awake()
    {
        // Low quality is the default until a caller asks for high.
        SetQuality(false);
    }

    private void OnDestroy()
    {
        generatedMaterials.ForEach(x => Destroy(x));
    }
}
