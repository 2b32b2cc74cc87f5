using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// In Unity, even if you set bubble particles life time to 0, it will still have generated a point in world space.
/// This causes bubbles sometimes remaining in place longer than you would expect. Therefor we have added custom logic
/// that manually spawns a new particle given a position and speed.
/// </summary>
public class BubblesParticleSystem : MonoBehaviour
{
    private static BubblesParticleSystem instance;

    [Header("References")]
    [SerializeField] private ParticleSystem bubblesInWaterSystem;
    [SerializeField] private ParticleSystem bubblesOnWaterSystem;

    [Header("Values")]
    [SerializeField] private float followOriginSpeedMin;
    [SerializeField] private float followOriginSpeedMax;

    /// <summary>
    /// Both lists are reused between frames to avoid allocations in the collision callback.
    /// </summary>
    private readonly List<ParticleCollisionEvent> collisionEvents = new List<ParticleCollisionEvent>();
    /// <summary>
    /// Bounces are collected during collision callbacks and emitted later in Update, not inside the
    /// callback.
    /// </summary>
    private readonly List<ParticleSystem.EmitParams> bouncePlans = new List<ParticleSystem.EmitParams>();

    public static void AddBubble(Vector3 position, Vector2 speed)
    {
        InitializeIfNeeded();

        // Each bubble follows the plane at a random fraction of its speed, between the min and max
        // values.
        speed *= UnityEngine.Random.Range(instance.followOriginSpeedMin, instance.followOriginSpeedMax);

        ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams
        {
            position = position,
            velocity = speed
        };
        
        instance.bubblesInWaterSystem.Emit(emitParams, 2);
    }

    public static void Clear()
    {
        InitializeIfNeeded();

        instance.bubblesInWaterSystem.Stop();
        instance.bubblesInWaterSystem.Clear();
        instance.bubblesInWaterSystem.Play();

        instance.bubblesOnWaterSystem.Stop();
        instance.bubblesOnWaterSystem.Clear();
        instance.bubblesOnWaterSystem.Play();

        instance.collisionEvents.Clear();
        instance.bouncePlans.Clear();
    }

    /// <summary>
    /// Lazily spawns the single shared instance from Resources on first use.
    /// </summary>
    private static void InitializeIfNeeded()
    {
        if (instance != null)
        {
            return;
        }
        
        BubblesParticleSystem prefab = Resources.Load<BubblesParticleSystem>("Effects/Bubbles/BubblesParticleSystem");
        instance = Instantiate(prefab);
    }

    private void Update()
    {
        // Emits and drains the bounce queue in FIFO order.
        while (bouncePlans.Count > 0)
        {
            ParticleSystem.EmitParams bounce = bouncePlans[0];
            bubblesOnWaterSystem.Emit(bounce, 1);
            bouncePlans.RemoveAt(0);
        }
    }

    /// <summary>
    /// This method is called by Unity when a particle hits a collider with a collider module attached.
    /// </summary>
    private void OnParticleCollision(GameObject other)
    {
        // Only hits on the water surface produce a surface bubble. All other collisions are
        // ignored.
        if (other.layer != LayerMask.NameToLayer("WaterEdge"))
        {
            return;
        }
        
        // Fills the reused list in place, replacing its previous contents.
        bubblesInWaterSystem.GetCollisionEvents(other, collisionEvents);

        for (int i = 0; i < collisionEvents.Count; i++)
        {
            Vector3 collisionPoint = collisionEvents[i].intersection;
            Vector2 collisionForce = collisionEvents[i].velocity;

            bouncePlans.Add(new ParticleSystem.EmitParams
            {
                position = collisionPoint,
                velocity = collisionForce * 0.8f
            });
        }
    }
}
