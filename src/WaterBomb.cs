/*
 * Runs a dropped water bomb on a 2D rigidbody: Awake spins it, sets air physics, hooks collision
 * listeners and starts its sounds, then Initialize links it to the plane and marks it as falling.
 * Water contacts switch it to floating physics, ground contacts make it explode into a pooled
 * splash, and plane contacts may report a dribble once. A static list of live bombs lets other
 * code check whether any are still falling or remove them all. Bombs that drift too far sideways
 * from the plane destroy themselves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WaterBomb : MonoBehaviour
{
    /// <summary>
    /// Bombs join in Awake and leave in OnDestroy, so the list holds only live bombs.
    /// </summary>
    private static readonly List<WaterBomb> instances = new List<WaterBomb>();

    [Header("Sounds")]
    [SerializeField] private AudioSource unloadSound;
    [SerializeField] private AudioSource wissleSound;
    [SerializeField] private AudioSource impactSound;
    [SerializeField] private AudioSource impactWaterSound;

    [Header("Prefabs")]
    [SerializeField] private WaterBombExplosion explosionPrefab;

    [Header("Physics")]
    [SerializeField] private float floatGravity;
    [SerializeField] private float floatDrag;
    [SerializeField] private float airGravity;
    [SerializeField] private float airDrag;

    [Header("Plane Bounce")]
    [SerializeField] private GameObject planeCollider;
    [SerializeField] private float minAgeToCallDribble;

    [Header("Clean up")]
    [SerializeField] private float autoDeleteDistance;

    private bool isStillFalling;
    private float age;

    private Rigidbody2D myRigidbody;
    private int waterCount;
    private bool hasHitWater;

    private AudioSource playingWissleSound;

    private CollisionDetector collisionDetector;

    private Transform planeTransform;

    private int framesSinceLastCollisionDoubleCheck;

    private bool isAcrobatic;
    private bool isDribbled;

    public event Action<WaterBomb> OnExplode;

    private PlaneControllerSettings settings;

    public static void DestroyAll()
    {
        // The list is copied first because each DestroyImmediate runs OnDestroy, which removes the
        // bomb from instances during the loop.
        new List<WaterBomb>(instances).ForEach(x => DestroyImmediate(x.gameObject));
        instances.Clear();
    }

    public static bool IsAnyBombFalling()
    {
        // The loop counts down from Count - 1 to 0 and returns at the first bomb still falling.
        for (int i = instances.Count; --i > -1;)
        {
            if (instances[i].isStillFalling)
            {
                return true;
            }
        }

        return false;
    }

    public void Initialize(PlaneControllerSettings settings, bool isAcrobatic, PlaneController planeController, Theme obtainedInTheme)
    {
        this.settings = settings;
        this.isAcrobatic = isAcrobatic;
        planeTransform = planeController.transform;

        // The themed visual is made a child of the bomb, so it moves and spins with it.
        WaterBombVisual visual = Instantiate(planeController.Plane.WaterBombVisualPrefab, transform);
        visual.transform.Reset();

        visual.SetTheme(obtainedInTheme);

        // A bomb counts as falling only once Initialize has run.
        isStillFalling = true;
    }

    private void Awake()
    {
        gameObject.AddComponent<LevelElement>();

        transform.rotation = Quaternion.Euler(UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f), 0);

        myRigidbody = GetComponent<Rigidbody2D>();
        myRigidbody.MoveRotation(UnityEngine.Random.Range(0f, 360f));
        // Rigidbody2D angular velocity is in degrees per second, so the bomb spins 4 to 7 degrees
        // per second in a random direction.
        myRigidbody.angularVelocity = MathHelper.OneOrMinusOne() * UnityEngine.Random.Range(4f, 7f);

        myRigidbody.WakeUp();

        collisionDetector = gameObject.AddComponent<CollisionDetector>();
        collisionDetector.AddListener("Water", OnWaterEnter, OnWaterExit);
        collisionDetector.AddListener("Ground", OnGroundEnter);
        collisionDetector.AddListener("Plane", OnPlaneCollision);

        Audio.PlaySound(unloadSound);

        playingWissleSound = Audio.PlaySound(wissleSound);

        // The exit handler sets the air gravity and drag, the starting physics before any water.
        OnWaterExit();

        instances.Add(this);
    }

    private void OnDestroy()
    {
        instances.Remove(this);
    }

    private void Update()
    {
        age += Time.deltaTime;

        // Bombs are deleted only while a plane is linked, and only by horizontal distance.
        if (planeTransform != null)
        {
            float xDistance = Mathf.Abs(transform.position.x - planeTransform.position.x);
            if (xDistance > autoDeleteDistance)
            {
                Destroy(gameObject);
            }
        }
    }

    private void OnGroundEnter(Collider2D collider, Vector2 position, Vector2 normal)
    {
        isStillFalling = false;

        Explode(normal);
    }

    private void OnWaterEnter(Collider2D collider, Vector2 position, Vector2 normal)
    {
        // Touching water ends falling without an explosion; the bomb switches to floating physics.
        isStillFalling = false;

        StopWissleSound();

        myRigidbody.gravityScale = floatGravity;
        myRigidbody.drag = floatDrag;

        // The splash sound plays only the first time, even if the bomb leaves the water and enters
        // again.
        if (!hasHitWater)
        {
            hasHitWater = true;
            Audio.PlaySound(impactWaterSound);
        }
    }

    private void OnWaterExit()
    {
        myRigidbody.gravityScale = airGravity;
        myRigidbody.drag = airDrag;
    }

    private void OnPlaneCollision(Collider2D collider, Vector2 position, Vector2 normal)
    {
        if (isDribbled)
        {
            return;
        }

        // Plane contacts in the first minAgeToCallDribble seconds are ignored.
        if (age < minAgeToCallDribble)
        {
            return;
        }

        // Each bomb reports at most one dribble.
        isDribbled = true;

        LevelRunData.Instance.NotifyDribble();
    }

    private void Explode(Vector2 normal)
    {
        StopWissleSound();
        Audio.PlaySound(impactSound);

        // A zero normal falls back to straight up; halving x then normalizing tilts the splash
        // toward vertical, so (1, 1) becomes about (0.45, 0.89).
        normal = normal == Vector2.zero ? Vector2.up : normal;
        normal.x *= 0.5f;
        normal.Normalize();

        // Forward stays on z and the splash's up axis is turned to follow the contact normal.
        Quaternion normalRotation = Quaternion.LookRotation(Vector3.forward, normal);

        WaterBombExplosion splash = PooledEffect.Play(explosionPrefab, transform.position, normalRotation) as WaterBombExplosion;
        splash.Initialize(settings, isAcrobatic);

        // Listeners are told before the bomb object is destroyed.
        if (OnExplode != null)
            OnExplode(this);

        Destroy(gameObject);
    }

    private void StopWissleSound()
    {
        if (playingWissleSound != null)
        {
            playingWissleSound.Stop();
        }
    }
}
