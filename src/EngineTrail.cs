/*
 * Toggles particle emission for one engine trail and keeps a static list of all live trails, so
 * Clear can wipe the particles of every trail at once. A trail is added to that list only when
 * Awake finds a particle system assigned.
 */
using System.Collections.Generic;
using UnityEngine;

public class EngineTrail : MonoBehaviour
{
    private static readonly List<EngineTrail> instances = new List<EngineTrail>();

    [SerializeField] private ParticleSystem trailParticle;
    /// <summary>
    /// Unity modules are handles to the particle system, so setting enabled on this stored copy
    /// changes the live system.
    /// </summary>
    private ParticleSystem.EmissionModule emission;

    public static void Clear()
    {
        // Destroyed trails, or trails whose particle system has gone, are removed before clearing
        // so the ForEach does not touch dead objects.
        instances.RemoveAll(x => x == null || x.trailParticle == null);
        instances.ForEach(x => x.trailParticle.Clear());
    }

    private void Awake()
    {
        if (trailParticle == null)
        {
            return;
        }

        emission = trailParticle.emission;
        emission.enabled = false;

        trailParticle.Clear();

        instances.Add(this);
    }

    private void OnDestroy()
    {
        instances.Remove(this);
    }

    public void TurnOn()
    {
        if (trailParticle == null)
            return;

        emission.enabled = true;
    }

    public void TurnOff()
    {
        if (trailParticle == null)
            return;

        emission.enabled = false;
    }
}
