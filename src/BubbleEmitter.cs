/*
 * While the collision detector reports the object in the Water layer, Update counts time
 * underwater and spawns bubbles at random intervals into the shared bubble particle system, using
 * a fraction of the plane's speed as their velocity. Leaving the water is handled one deferred
 * frame later. If the object is still out by then, a child drops emitter is switched on for a time
 * that grows with how long it was underwater, and the underwater timer is reset.
 */
using System;
using UnityEngine;

/// <summary>
/// We instantiate a prefab with the bubble emitter (BubblesParticleSystem.prefab), this contains a ParticleSystem and
/// spits out water bubbles the faster we move. Therefor we don't need to instantiate a new object each frame. Which
/// should be cheaper. Note, there should be only one instance of this in the game.
/// </summary>
public class BubbleEmitter : MonoBehaviour
{
    /// <summary>
    /// Underwater time at which the drop burst reaches its full length; staying under longer adds
    /// nothing.
    /// </summary>
    private const float UNDERWATER_DURATION_DROP_MAX = 2f;
    /// <summary>
    /// Longest drop burst, reached after UNDERWATER_DURATION_DROP_MAX seconds underwater.
    /// </summary>
    private const float DROP_DURATION_MAX = 0.5f;

    private float timeTillNextBubble;
    /// <summary>
    /// Stays null if neither a PlaneController nor a PlanePhysics is found, in which case bubbles
    /// get zero velocity.
    /// </summary>
    private PlaneController planeController;
    private CollisionDetector collisionDetector;
    private ParticleSystem.EmissionModule dropsEmitter;
    /// <summary>
    /// Kept so a newer water exit can cancel pending enable or disable work, and so OnDestroy can
    /// stop both.
    /// </summary>
    private Coroutine dropsEnableRoutine;
    private Coroutine dropsDisableRoutine;
    /// <summary>
    /// Only reset when a drop burst actually starts, so a quick exit and re-entry keeps
    /// accumulating.
    /// </summary>
    private float timeUnderwater;

    private void Start()
    {
        planeController = GetComponentInParent<PlaneController>();
        
        if (planeController == null)
        {
            PlanePhysics planePhysics = GetComponentInParent<PlanePhysics>();
            
            if (planePhysics != null)
            {
                planeController = planePhysics.PlaneController;
            }
        }
        
        collisionDetector = GameObjectHelper.AddOrGetComponent<CollisionDetector>(gameObject);
        
        // Random first delay of 0 to 0.15 s before the first bubble.
        timeTillNextBubble = UnityEngine.Random.Range(0f, 0.15f);
        
        // No enter callback is needed because Update polls the Water layer itself.
        collisionDetector.AddListener("Water", null, OnWaterExit);
        
        // Only the emission module is kept; toggling its enabled flag turns the drops on and off.
        dropsEmitter = Instantiate(Resources.Load<ParticleSystem>("Effects/Drops/WaterDropsEffect"), transform).emission;
        dropsEmitter.enabled = false;
    }

    private void OnDestroy()
    {
        CoroutineHelper.Stop(dropsEnableRoutine);
        CoroutineHelper.Stop(dropsDisableRoutine);
    }

    private void Update()
    {
        if (!collisionDetector.IsInLayer("Water"))
        {
            return;
        }

        timeUnderwater += Time.deltaTime;
        
        timeTillNextBubble -= Time.deltaTime;
        int maxBubblesPerFrame = 10;
        
        // Pays off the time owed in steps of 0.09 to 0.19 s, one bubble each; with the timer at
        // -0.4 after a long frame, about three bubbles spawn.
        while (timeTillNextBubble < 0)
        {
            timeTillNextBubble += UnityEngine.Random.Range(0.09f, 0.19f);
            
            // Near ground the method returns with the timer possibly still negative, so spawning
            // resumes on a later frame.
            if (Physics2D.OverlapCircle(transform.position, 0.5f, 1 << LayerMask.NameToLayer("Ground")) != null)
            {
                return;
            }
            
            Vector3 randomOffset = new Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f));
            // 30% of the plane speed, scaled again by the bubble system's random follow factor.
            Vector2 speed = planeController == null ? Vector2.zero : (Vector2) planeController.Speed * 0.3f;
            Vector3 position = transform.position + randomOffset;
            
            BubblesParticleSystem.AddBubble(position, speed);

            maxBubblesPerFrame--;
            
            if (maxBubblesPerFrame <= 0)
            {
                // Drops any remaining backlog so a very long frame can't pile up bubbles across
                // later frames.
                timeTillNextBubble = 0;
                break;
            }
        }
    }

    private void OnWaterExit()
    {
        CoroutineHelper.Stop(dropsEnableRoutine);
        
        // Deferred so that leaving and re-entering the water between frames doesn't trigger drops.
        dropsEnableRoutine = CoroutineHelper.DelayFrame(() =>
        {
            if (collisionDetector.IsInLayer("Water"))
            {
                return;
            }

            // Example: 1 s underwater gives 0.5 × 0.5 = 0.25 s of drops; 3 s clamps to 1 and gives
            // 0.5 s.
            float dropDuration = Mathf.Clamp01(timeUnderwater / UNDERWATER_DURATION_DROP_MAX) * DROP_DURATION_MAX;
            timeUnderwater = 0;
            
            dropsEmitter.enabled = true;
                
            // A new burst restarts the disable timer instead of letting an older one cut it short.
            CoroutineHelper.Stop(dropsDisableRoutine);
                
            dropsDisableRoutine = CoroutineHelper.Delay(dropDuration, () =>
            {
                dropsEmitter.enabled = false;
            });
        });
    }
}
