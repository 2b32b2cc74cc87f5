/*
 * Describes a placeable landmark with a localized title, a pack thumbnail and a discoverable flag,
 * plus particle effects that Awake stops and Highlight replays. LoadAll keeps one shared list of
 * every Landmark found under the Creation/Themes resources path.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Landmark : MonoBehaviour
{
    /// <summary>
    /// Filled on the first LoadAll call and reused afterwards, so every later call returns the same
    /// list instance.
    /// </summary>
    private static List<Landmark> loadedResources;

    [Header("General")]
    [SerializeField] private LocalizedText title;
    [SerializeField] private bool isDiscoverable = true;

    [Header("Resources")]
    [SerializeField] private Sprite packThumbnail;

    [Header("References")]
    [SerializeField] private GameObject highlightEffectContainer;

    /// <summary>
    /// Stays null when the landmark is not discoverable or its container is missing, and in that
    /// case Highlight does nothing.
    /// </summary>
    private List<ParticleSystem> highlightParticleSystems;

    public LocalizedText Title { get { return this.title; } }
    public Sprite PackThumbnail { get { return this.packThumbnail; } }
    public bool IsDiscoverable { get { return this.isDiscoverable; } }

    public static IEnumerable<Landmark> LoadAll()
    {
        if (Landmark.loadedResources == null)
        {
            Landmark.loadedResources = new List<Landmark>(Resources.LoadAll<Landmark>("Creation/Themes"));
        }

        return Landmark.loadedResources;
    }

    public void Highlight()
    {
        if (highlightParticleSystems == null)
        {
            return;
        }

        highlightParticleSystems.ForEach(x => x.Play());
    }

    void Awake()
    {
        if (isDiscoverable == false)
        {
            return;
        }

        if (highlightEffectContainer == null)
        {
            Debug.LogWarning("Landmark '" + name + "' does not have its highlight effect container assigned.", this);
            return;
        }

        highlightParticleSystems = new List<ParticleSystem>(highlightEffectContainer.GetComponentsInChildren<ParticleSystem>());
        // Stopped here so the effects stay off until Highlight plays them.
        highlightParticleSystems.ForEach(x => x.Stop());
    }
}
