/*
 * Tracks the plane's physical contacts on a separate GameObject that carries the Rigidbody2D.
 * Instantiate builds that object from a PlaneController, adds small water-sensing circles at the
 * plane's water fill points and moves the plane's polygon collider under it. Each frame, Update
 * derives WaterLevel from how many sensors touch water, then reads the collider's layers to set
 * the landing, finish, take-off and ground flags and raise enter events. Ground and finish hits
 * latch until ResetCollisions, and the object destroys itself once its controller is gone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Passive component that handles collisions and water level.
/// </summary>
public class PlanePhysics : MonoBehaviour {

    /// <summary>
    /// These events fire from Update only on state changes, not on every frame the state holds.
    /// </summary>
    public event Action OnWaterEnter;
    public event Action OnWaterExit;
    public event Action<LandingStrip> OnLandingEnter;
    public event Action OnCaveOpeningEnter;

    private CollisionDetector planeCollisionDetector;

    public float WaterLevel { get; private set; }
    /// <summary>
    /// Last frame's WaterLevel, used to detect the moment the plane enters and leaves water.
    /// </summary>
    private float previousWaterLevel;

    public bool IsHittingGround { get; private set; }
    public Vector2 GroundHitPosition { get; private set; }
    public Collider2D GroundHitCollider { get; private set; }
    public bool IsHittingFinish { get; private set; }
    public bool IsInTakeOffLane { get; private set; }

    public Rigidbody2D Rigidbody { get; private set; }
    public PlaneController PlaneController { get; private set; }

    /// <summary>
    /// One detector per water fill location. The share of them touching the "Water" layer becomes
    /// WaterLevel.
    /// </summary>
    private readonly List<CollisionDetector> waterFillers = new List<CollisionDetector>();

    public LandingStrip CurrentLandingStrip { get; private set; }
    /// <summary>
    /// Starts true, so a plane that spawns already inside a landing area fires no OnLandingEnter
    /// until it leaves and comes back in.
    /// </summary>
    private bool previousIsInLanding = true;

    public static PlanePhysics Instantiate(PlaneController planeController)
    {
        // AddComponent runs Awake at once, so the Rigidbody exists before the controller reference
        // and pose are set below.
        PlanePhysics script = new GameObject("Plane Physics").AddComponent<PlanePhysics>();
        script.PlaneController = planeController;
        script.gameObject.layer = planeController.gameObject.layer;
        script.transform.position = planeController.transform.position;
        script.transform.rotation = planeController.transform.rotation;

        foreach (Vector3 fillerLocation in planeController.Plane.WaterFillLocations)
        {
            // create a gameobject for the water filler
            GameObject bubbleObject = new GameObject("WaterFiller");
            // Sensors sit on their own layer, so they register water zones separately from the
            // plane's main collider.
            bubbleObject.layer = LayerMask.NameToLayer("WaterTouch");
            bubbleObject.transform.SetParent(script.transform);
            GameObjectHelper.Reset(bubbleObject.transform);
            bubbleObject.transform.localPosition = fillerLocation;

            // add collider
            CircleCollider2D circleCollider = bubbleObject.AddComponent<CircleCollider2D>();
            // The radius is in the sensor's local units, and the sensor sits at its fill location
            // relative to the physics object.
            circleCollider.radius = 0.4f;

            // add bubbles to the filler, to show the planes interaction with water zones
            bubbleObject.AddComponent<BubbleEmitter>();

            // add collision detector
            script.waterFillers.Add(bubbleObject.AddComponent<CollisionDetector>());
        }

        // setup collisions for the plane itself
        PolygonCollider2D planePhysicsCollider = planeController.Plane.GetComponentInChildren<PolygonCollider2D>();
        // Moving the plane's collider under this object makes it follow the Rigidbody. The reset
        // puts it at the parent's origin.
        planePhysicsCollider.transform.SetParent(script.transform);
        GameObjectHelper.Reset(planePhysicsCollider.transform);
        script.planeCollisionDetector = planePhysicsCollider.gameObject.AddComponent<CollisionDetector>();
        script.planeCollisionDetector.AddListener("Ground", script.OnGroundEnterHandler);
        script.planeCollisionDetector.AddListener("CaveOpening", script.OnCaveOpeningEnterHandler);
        // SingleCollider mode applies to the cave opening layer only. Ground and other layers keep
        // the detector's default mode.
        script.planeCollisionDetector.SetLayerCollisionDetectionMode("CaveOpening", CollisionDetector.DetectionMode.SingleCollider);

        return script;
    }

    public static Rigidbody2D AddRigidbodyTo(GameObject target)
    {
        Rigidbody2D rb = target.AddComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Dynamic;
        // Continuous detection keeps a fast plane from passing through thin colliders between
        // steps, and NeverSleep keeps contacts updating while the plane is slow.
        rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        rb.sleepMode = RigidbodySleepMode2D.NeverSleep;
        rb.interpolation = RigidbodyInterpolation2D.Interpolate;
        // Unity applies no gravity to this body, so any falling must come from velocities set by
        // other code.
        rb.gravityScale = 0;
        return rb;
    }

    /// <summary>
    /// The only place the latched ground and finish flags are cleared. The detector's stored
    /// contacts are cleared as well, so the next frame rebuilds them from fresh collisions.
    /// </summary>
    public void ResetCollisions()
    {
        IsHittingGround = false;
        IsHittingFinish = false;
        IsInTakeOffLane = false;
        planeCollisionDetector.ResetStates();
    }

    public void Teleport(Vector2 position, float angle)
    {
        Rigidbody.position = position;
        Rigidbody.rotation = angle;
    }

    private void Awake()
    {
        // The plane starts counted as on the take-off lane until the first collision update reads
        // the real layer.
        IsInTakeOffLane = true;
        Rigidbody = AddRigidbodyTo(gameObject);
    }

    private void Update()
    {
        // Unity's null check also matches a destroyed controller, so the physics object is removed
        // along with its plane.
        if (PlaneController == null)
        {
            Destroy(gameObject);
            return;
        }

        UpdateWaterLevel();
        UpdatePlaneCollisions();
    }

    private void UpdatePlaneCollisions()
    {
        // OnLandingEnter fires only on the frame the plane goes from outside to inside a landing
        // area, using the first collider that has a LandingStrip parent.
        bool isInLanding = planeCollisionDetector.IsInLayer("LandingArea");
        if (isInLanding && previousIsInLanding == false)
        {
            IEnumerable<Collider2D> colliders = planeCollisionDetector.GetCollidersInLayer("LandingArea");

            // find the LandingStrip to set the current one
            foreach (Collider2D collider in colliders)
            {
                CurrentLandingStrip = collider.GetComponentInParent<LandingStrip>();
                if (CurrentLandingStrip != null)
                {
                    if (OnLandingEnter != null)
                        OnLandingEnter(CurrentLandingStrip);
                    break;
                }
            }
        }

        // CurrentLandingStrip stays set while the plane remains in the area and clears once it
        // leaves.
        if (!isInLanding)
            CurrentLandingStrip = null;

        previousIsInLanding = isInLanding;

        if (planeCollisionDetector.IsInLayer("Finish"))
            IsHittingFinish = true;

        bool isGround = planeCollisionDetector.IsInLayer("Ground");
        bool isCaveOpening = planeCollisionDetector.IsInLayer("CaveOpening");
        IsInTakeOffLane = planeCollisionDetector.IsInLayer("TakeOffLane");
        // Touching ground counts as a hit only outside landing areas, the take-off lane and cave
        // openings. Once set, the flag stays true until ResetCollisions, even after contact ends.
        if (isGround && !isInLanding && !IsInTakeOffLane && !isCaveOpening)
            IsHittingGround = true;

        // Debug: Disable the plane's ground collisions when pressing a key
        if (Application.isEditor && Input.GetKey(KeyCode.LeftControl))
        {
            // Only in the editor, and only while the key is held. Any earlier latched hit is
            // cleared too.
            IsHittingGround = false;
        }
    }

    private void UpdateWaterLevel()
    {
        // With no sensors, WaterLevel stays at its last value, which is 0 unless it was set
        // before, and no water events fire.
        if (waterFillers.Count == 0)
            return;

        int waterFillersInWater = 0;
        foreach (var filler in waterFillers)
        {
            if (filler.IsInLayer("Water"))
                waterFillersInWater++;
        }

        previousWaterLevel = WaterLevel;
        // For example, 3 of 4 sensors in water give 0.75, and the getters in
        // PlaneControllerSettings use that value as their blend factor.
        WaterLevel = waterFillersInWater / (float)waterFillers.Count;

        // Enter fires when the level rises from 0, and exit fires when it returns to 0. Changes
        // between partial levels fire neither.
        if (previousWaterLevel == 0 && WaterLevel > 0 && OnWaterEnter != null)
            OnWaterEnter();
        if (previousWaterLevel > 0 && WaterLevel == 0 && OnWaterExit != null)
            OnWaterExit();
    }

    /// <summary>
    /// Records where the ground contact happened, even inside landing or take-off areas, and does
    /// not change IsHittingGround.
    /// </summary>
    void OnGroundEnterHandler(Collider2D collider, Vector2 position, Vector2 normal)
    {
        GroundHitCollider = collider;
        GroundHitPosition = position;
    }

    void OnCaveOpeningEnterHandler(Collider2D collider, Vector2 position, Vector2 normal)
    {
        if (OnCaveOpeningEnter != null)
            OnCaveOpeningEnter();
    }
}
