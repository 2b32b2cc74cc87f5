using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Component that allows pooling of pieces of particles, such as the explosion of a balloon. After the configurable
/// duration (see variable maxDuration), the particle system component is retired (put back in a large list with
/// dormant and reusable effect components). Now later prewarmed instances and played instances can be reused. This is
/// better for performance compared to Instantiate-ing and Destory-ing them again.
/// </summary>
public class PooledEffect : MonoBehaviour
{
    /// <summary>
    /// List of all instantiated effects that are still playing.
    /// </summary>
    private static readonly List<PooledEffect> activeInstances = new List<PooledEffect>();

    /// <summary>
    /// List of all non-played instantiated effect components.
    /// </summary>
    private static readonly Dictionary<PooledEffect, List<PooledEffect>> retiredInstances = new Dictionary<PooledEffect, List<PooledEffect>>();

    /// <summary>
    /// Created lazily the first time Play is called without a parent.
    /// </summary>
    private static Transform defaultParent;

    private float startTime;
    private PooledEffect prefab;
    private ParticleSystem[] particleSystems;
    private Transform followTarget;
    private bool shouldFollowTarget;

    [SerializeField] protected float maxDuration = 2f;
    
    /// <summary>
    /// How long this effect will last before retiring.
    /// </summary>
    public float MaxDuration => maxDuration;
    
    /// <summary>
    /// Flag that indicates if this effect has been added to the list of non-played effects.
    /// </summary>
    public bool IsRetired { get; private set; }

    /// <summary>
    /// Instantiates a set of a number of dormant effect components. Use for improving the amount of instantiations that
    /// occur at run time.
    /// </summary>
    /// <param name="prefab">The effect prefab that should be instantiated multiple times.</param>
    /// <param name="amount">The amount of effect components to instantiate.</param>
    public static void Prewarm(PooledEffect prefab, int amount)
    {
        if (prefab == null)
        {
            return;
        }
        
        if (!retiredInstances.TryGetValue(prefab, out List<PooledEffect> dormantInstances))
        {
            dormantInstances = new List<PooledEffect>();
            retiredInstances.Add(prefab, dormantInstances);
        }
        
        // Only tops the pool up to the given amount. If the pool already holds that many
        // instances, nothing is created.
        while (dormantInstances.Count < amount)
        {
            PooledEffect instance = Instantiate(prefab);
            instance.gameObject.SetActive(false);
            instance.prefab = prefab;
            instance.particleSystems = instance.GetComponentsInChildren<ParticleSystem>(true);
            dormantInstances.Add(instance);
        }
    }

    /// <summary>
    /// Places an effect at the given position of the world and optionally parents it under a given transform.
    /// </summary>
    /// <param name="prefab">The effect prefab to use to instantiate or reuse the effect in the world.</param>
    /// <param name="position">The position in the world this effect properties will be set to.</param>
    /// <param name="parent">An optional transform the effect will be children of. If not given it will be put under
    /// a shared default parent.</param>
    public static PooledEffect Play(PooledEffect prefab, Vector3 position, Transform parent = null)
    {
        return Play(prefab, position, Quaternion.identity, null, parent);
    }
    
    /// <summary>
    /// Places an effect at the given position and rotation of the world and optionally parents it under a given
    /// transform.
    /// </summary>
    /// <param name="prefab">The effect prefab to use to instantiate or reuse the effect in the world.</param>
    /// <param name="position">The position in the world this effect's transform position will be set to.</param>
    /// <param name="rotation">The rotation this effect's transform will be initially given.</param>
    /// <param name="followTarget">If set this component's transform will be updated in the Update loop to match
    /// the given target's position.</param>
    /// <param name="parent">An optional transform the effect will be children of. If not given it will be put under
    /// a shared default parent.</param>
    public static PooledEffect Play(PooledEffect prefab, Vector3 position, Quaternion rotation, Transform followTarget = null, Transform parent = null)
    {
        if (prefab == null)
        {
            Debug.LogError("Trying to play a pooled effect but given prefab is null.");
            return null;
        }
        
        if (parent == null)
        {
            if (defaultParent == null)
            {
                defaultParent = new GameObject("Pooled Effects").transform;
                defaultParent.Reset();
            }
            
            parent = defaultParent;
        }

        // Also registers the pool for new prefabs, which Retire relies on when it looks up
        // retiredInstances[prefab].
        if (!retiredInstances.TryGetValue(prefab, out List<PooledEffect> dormantInstances))
        {
            dormantInstances = new List<PooledEffect>();
            retiredInstances.Add(prefab, dormantInstances);
        }
        
        PooledEffect effect;

        // Only an empty pool leads to a new instantiation. Otherwise the oldest dormant instance
        // is reused.
        if (dormantInstances.Count == 0)
        {
            effect = Instantiate(prefab, parent);
            effect.prefab = prefab;
            effect.particleSystems = effect.GetComponentsInChildren<ParticleSystem>(true);
        }
        else
        {
            effect = dormantInstances[0];
            dormantInstances.RemoveAt(0);
            effect.gameObject.SetActive(true);
        }
        
        activeInstances.Add(effect);
        
        // Reused instances may have been parented elsewhere. The transform is reset in full on
        // every play.
        effect.transform.SetParent(parent);
        effect.transform.position = position;
        effect.transform.rotation = rotation;
        effect.transform.localScale = Vector3.one;
        effect.startTime = Time.timeSinceLevelLoad;
        // Recorded separately so that losing the target can be told apart from never having one.
        effect.shouldFollowTarget = followTarget != null;
        effect.followTarget = followTarget;
        effect.IsRetired = false;
        
        int index = effect.particleSystems.Length;
        
        // Each system is cleared before it is played, so a reused instance starts without the
        // particles from its previous use.
        while (--index > -1)
        {
            ParticleSystem currentParticleSystem = effect.particleSystems[index];
            currentParticleSystem.Clear();
            currentParticleSystem.Play();
        }

        return effect;
    }

    /// <summary>
    /// Retires all active component effects.
    /// </summary>
    public static void ClearAll()
    {
        // Each Retire removes the entry at index 0, which is what makes this loop end.
        while (activeInstances.Count > 0)
        {
            activeInstances[0].Retire();
        }
    }

    /// <summary>
    /// Takes this effect component from the active (playing) list and adds it back to the dormant list of effect
    /// components. It also removes the gameobject from the scene (is set to inactive).
    /// </summary>
    public void Retire()
    {
        // Guards against retiring twice, which would add the instance to the pool twice.
        if (IsRetired)
        {
            return;
        }
        
        IsRetired = true;
        retiredInstances[prefab].Add(this);
        activeInstances.Remove(this);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Ensures this component can be safely destroyed (for example when a level is reset).
    /// </summary>
    protected virtual void OnDestroy()
    {
        activeInstances.Remove(this);

        // Removes this instance from both lists, so neither pool keeps a reference to a destroyed
        // object.
        if (retiredInstances.TryGetValue(prefab, out List<PooledEffect> dormantInstances))
        {
            dormantInstances.Remove(this);
        }
    }

    /// <summary>
    /// When reaching maximum duration, makes this component retire.
    /// </summary>
    protected virtual void Update()
    {
        if (shouldFollowTarget)
        {
            // The effect retires when its target is destroyed.
            if (followTarget == null)
            {
                Retire();
                return;
            }

            transform.position = followTarget.position;
            transform.rotation = followTarget.rotation;
        }
        
        // A maxDuration of 0 or less means the effect never expires on a timer.
        if (maxDuration > 0)
        {
            float elapsedTime = Time.timeSinceLevelLoad - startTime;

            if (elapsedTime >= maxDuration)
            {
                Retire();
                return;
            }
        }
    }
}
