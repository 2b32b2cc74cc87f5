using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Where all aspects for a Plane to water bombs are handled.
/// Everything relating to the collection, displaying and dropping of water bombs goes through here.
/// </summary>
public class WaterTank : MonoBehaviour
{
    /// <summary>
    /// Invoked when the water tank gains a bomb.
    /// </summary>
    public event Action OnBombGain;

    /// <summary>
    /// Invoked when the water tank has dropped a bomb.
    /// </summary>
    public event Action<WaterBomb> OnBombDrop;

    [Header("Resources")]
    [SerializeField]
    private AudioSource outOfAmmoSound;

    [SerializeField]
    private AudioSource waterBombAdded;

    [SerializeField]
    private WaterBomb waterBombPrefab;

    [SerializeField]
    private WaterBombAmmoVisual waterBombAmmoVisualPrefab;

    [Header("Settings")]
    [SerializeField]
    private float followPlaneSpeedFactor;

    private PlaneControllerSettings settings;
    private PlaneController planeController;
    private WaterBombAmmoVisual ammoVisual;
    private float fillAmount;
    private float timeSinceLastFill;
    private List<WaterBombAmmo> waterBombAmmo = new List<WaterBombAmmo>();

    /// <summary>
    /// Amount of water preserved for the next ammo.
    /// </summary>
    public float FillBombProgress
    {
        // The fractional part is progress toward the next bomb, e.g. a fillAmount of 2.35 gives
        // 0.35.
        get { return fillAmount % 1f; }
    }

    /// <summary>
    /// Amount of water bombs in the tank's inventory.
    /// </summary>
    public int AmmoCount
    {
        get { return waterBombAmmo.Count; }
    }

    /// <summary>
    /// Returns true if max bomb capacity is reached.
    /// </summary>
    public bool IsFull
    {
        // Exact equality; AddBombs and Fill keep the count from going past WaterTankAmmoMax.
        get { return AmmoCount == settings.WaterTankAmmoMax; }
    }

    /// <summary>
    /// Instantiates a WaterTank with the appropriate PlaneController settings.
    /// </summary>
    public static WaterTank Instantiate(PlaneController planeController, PlaneControllerSettings settings)
    {
        // Static factory; the prefab must exist at this Resources path, or Instantiate gets null.
        WaterTank waterTank = Instantiate(Resources.Load<WaterTank>("Other/Components/WaterTank"),
                planeController.Plane.transform);

        waterTank.transform.localPosition = planeController.Plane.WaterTankLocation;
        waterTank.planeController = planeController;
        waterTank.settings = settings;

        waterTank.ammoVisual = Instantiate(waterTank.waterBombAmmoVisualPrefab, waterTank.transform);
        GameObjectHelper.Reset(waterTank.ammoVisual.transform);
        // Passes the live list, so the visual sees every add and remove without copying it.
        waterTank.ammoVisual.Initialize(planeController.Plane.WaterBombVisualPrefab.gameObject, ref waterTank.waterBombAmmo);

        // A kinematic Rigidbody2D parented under the ammo visual, so the bubble emitter colliders
        // move with the visual and are not pushed by physics.
        Rigidbody2D bubbleEmitterRigidbody = new GameObject("Bubble Emitter Rigidbody").AddComponent<Rigidbody2D>();
        bubbleEmitterRigidbody.transform.SetParent(waterTank.ammoVisual.Visual.transform);
        GameObjectHelper.Reset(bubbleEmitterRigidbody.transform);
        bubbleEmitterRigidbody.isKinematic = true;
        
        waterTank.AddBubbleEmitterToGameObject(bubbleEmitterRigidbody.transform, new Vector3(-0.5f, -0.1f, -1f));
        waterTank.AddBubbleEmitterToGameObject(bubbleEmitterRigidbody.transform, new Vector3(0.5f, 0.1f, -1f));

        LiquidEffect liquidEffect = waterTank.ammoVisual.Visual.GetComponentInChildren<LiquidEffect>(true);
        if (liquidEffect != null)
        {
            liquidEffect.Initialize(planeController);
        }

        return waterTank;
    }

    /// <summary>
    /// Fills the bomb ammo by the specified amount of work.
    /// </summary>
    /// <param name="amount"> A unit of work. </param>
    public void Fill(float amount)
    {
        // Scaled by frame time, so a caller passing an amount every frame gets a frame-rate
        // independent fill rate.
        fillAmount += Time.deltaTime * settings.WaterFillSpeed * amount;
        // Caps the fill at max capacity, so the loop below can never add past WaterTankAmmoMax.
        fillAmount = Mathf.Min(fillAmount, settings.WaterTankAmmoMax);
        timeSinceLastFill = 0;

        // A loop, not an if, so a large fill in one frame awards every whole bomb crossed, e.g.
        // going from 0.9 to 3.1 adds three.
        while (Mathf.Floor(fillAmount) > AmmoCount)
        {
            waterBombAmmo.Add(new WaterBombAmmo(Theme.CurrentTheme));
            ammoVisual.NotifyBombGained();
            if (OnBombGain != null)
            {
                OnBombGain();
            }

            Audio.PlaySound(waterBombAdded);
        }
    }

    /// <summary>
    /// Adds the specified amount of water bombs.
    /// </summary>
    public void AddBombs(int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            // Stops at capacity; the requested amount is not all granted when the tank is near
            // full.
            if (AmmoCount >= settings.WaterTankAmmoMax) break;

            waterBombAmmo.Add(new WaterBombAmmo(Theme.CurrentTheme));
            // Keeps fillAmount in step with the count, so Fill does not add the same bomb again.
            fillAmount++;

            if (OnBombGain != null)
            {
                OnBombGain();
            }
        }

        // The visual is notified once after the loop, and even when no bomb was added, as long as
        // ammo exists.
        if (AmmoCount > 0)
        {
            ammoVisual.NotifyBombGained();
        }
    }

    /// <summary>
    /// Sets the suppressed visibility for the ammo visual.
    /// </summary>
    public void SetSuppressAmmoShow(bool suppressAmmoShow, bool instantHide)
    {
        ammoVisual.SetSuppressAmmoShow(suppressAmmoShow, instantHide);
    }

    /// <summary>
    /// Gives the maximum amount of water bombs.
    /// Only useful for testing and such.
    /// </summary>
    public void FillToMax()
    {
        // Negative or zero differences add nothing, because the loop never runs.
        AddBombs((int) settings.WaterTankAmmoMax - AmmoCount);
    }

    /// <summary>
    /// Initializes and throws a single water bomb.
    /// </summary>
    public void DropBomb(Vector3 force, bool isAcrobatic)
    {
        if (AmmoCount == 0)
        {
            Audio.PlaySound(outOfAmmoSound);
            return;
        }

        CameraShaker.Effect.Rumble(0.2f, false);

        // Bombs leave in FIFO order, matching the preview at index 0.
        WaterBombAmmo bombAmmo = waterBombAmmo[0];
        waterBombAmmo.RemoveAt(0);

        WaterBomb waterBomb = Instantiate(waterBombPrefab);
        Vector3 ammoInitialPosition = ammoVisual.AmmoIdleLocator.position;
        waterBomb.Initialize(settings, isAcrobatic, planeController, bombAmmo.ObtainedInTheme);
        // Both the transform and the Rigidbody2D position are set, so the physics body starts at
        // the idle locator in the same frame.
        waterBomb.transform.position = ammoInitialPosition;
        waterBomb.transform.rotation = ammoVisual.AmmoIdleLocator.rotation;

        Rigidbody2D rigidbody = waterBomb.GetComponent<Rigidbody2D>();
        rigidbody.position = ammoInitialPosition;
        // Have some of the previous plane's speed
        rigidbody.velocity = planeController.Speed * followPlaneSpeedFactor;
        // Apply a nudge to the initial direction of the water bomb
        rigidbody.AddForce(force);

        // Removes one whole bomb of water and keeps any fractional progress, clamped so it cannot
        // go negative.
        fillAmount--;
        fillAmount = Mathf.Max(0, fillAmount);

        ammoVisual.NotifyBombDropped();

        if (OnBombDrop != null)
        {
            OnBombDrop(waterBomb);
        }
    }

    private void OnDestroy()
    {
        // Drops subscriber references so listeners are not kept alive or called after the tank is
        // gone.
        OnBombGain = null;
        OnBombDrop = null;
    }

    /// <summary>
    /// Processes water tank idle state.
    /// </summary>
    private void Update()
    {
        if (SingletonMonoBehaviour<PlaneController>.Instance == null)
        {
            return;
        }

        // After WaterFillResetDelay seconds without filling, partial progress is thrown away, e.g.
        // 2.7 becomes 2.
        if (timeSinceLastFill > SingletonMonoBehaviour<PlaneController>.Instance.Settings.WaterFillResetDelay)
        {
            fillAmount = Mathf.Floor(fillAmount);
        }

        timeSinceLastFill += Time.deltaTime;
    }

    private void AddBubbleEmitterToGameObject(Transform parent, Vector3 localOffset)
    {
        BubbleEmitter go = new GameObject("BubbleEmitter").AddComponent<BubbleEmitter>();
        go.transform.SetParent(parent);
        GameObjectHelper.Reset(go.transform);
        go.transform.localPosition = localOffset;
        
        CircleCollider2D c = go.gameObject.AddComponent<CircleCollider2D>();
        // The collider is a component on the same GameObject, so this re-parents the emitter
        // object to the same parent again.
        c.transform.SetParent(parent);
        c.radius = 0.2f;
        // Requires a "WaterBomb" layer in the project; NameToLayer returns -1 if it is missing.
        c.gameObject.layer = LayerMask.NameToLayer("WaterBomb");
    }
}
