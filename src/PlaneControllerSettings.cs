/*
 * Holds the plane's flight tuning as a ScriptableObject asset and turns it into per-plane values.
 * Initialize loads the shared asset from Resources once, and Get then clones it for one skin and
 * fills every public property from the serialized base value plus the matching stat bonus from the
 * skin and any equipped upgrades. SetUpgradeInventory reruns that computation when upgrades
 * change, so properties always reflect the latest skin and inventory pair. The Get helpers that
 * take a water level blend the air and water variants by how submerged the plane is, from 0 (dry)
 * to 1 (fully in water).
 */
using System.Linq;
using UnityEngine;

public class PlaneControllerSettings : ScriptableObject {

    /// <summary>
    /// Shared asset loaded by Initialize and used only as the template for Get, so Initialize must
    /// run before any Get call. Get works on clones, so the values computed for a skin never change
    /// this template.
    /// </summary>
    private static PlaneControllerSettings instancePrefab;

    private delegate float GetPlaneValueDelegate(Plane plane);

    private delegate float GetUpgradeValueDelegate(UpgradeInventory upgradeInventory);

#pragma warning disable 0649   // Disable "this variable is never assigned to" warning because it's set by Unity's Editor.

    /// <summary>
    /// The serialized fields below are the designer's base values. They are read only in
    /// UpdateValues, which copies them or adds stat bonuses to them. Other code reads the public
    /// properties, never these fields.
    /// </summary>
    [Header("Speeds")]
    [SerializeField] private float accelerationFactor;

    [SerializeField] private float autoDeaccelerationFactor;
    [SerializeField] private float drag;
    [SerializeField] private float waterDrag;
    /// <summary>
    /// Passed through to WaterDragCurve unchanged, because no stat modifies a curve.
    /// </summary>
    [SerializeField] private AnimationCurve waterDragCurve;
    [SerializeField] private float minEngineSpeed;
    [SerializeField] private float maxEngineSpeed;
    [SerializeField] private float diveSpeedMin;
    [SerializeField] private float diveSpeedMax;
    [SerializeField] private float waterGainMinSpeed;
    [SerializeField] private float waterGainTopSpeed;
    [SerializeField] private float speedForMostGravity;
    [SerializeField] private float speedForMostLift;

    [Header("Speeds in Water")]
    [SerializeField] private float accelerationFactorInWater;

    [SerializeField] private float autoDeaccelerationFactorInWater;
    [SerializeField] private float minEngineSpeedInWater;
    [SerializeField] private float maxEngineSpeedInWater;
    [SerializeField] private float speedForMostGravityInWater;
    [SerializeField] private float speedForMostLiftInWater;

    [Header("Water Tank")]
    [SerializeField] private float waterFillSpeed;

    [SerializeField] private float waterTankAmmoMax;
    [SerializeField] private float waterFillResetDelay;
    [SerializeField] private float speedBonusPerAmmo;

    [Header("Steering")]
    [SerializeField] private float steerSpeed;
    [SerializeField] private float loopingSpeed;
    [SerializeField] private float steerSpeedInWater;
    [SerializeField] private float loopingSpeedInWater;
    [SerializeField] private float loopingEndAngle;
    [SerializeField] private float loopingWaterLevelThreshold;

    [Header("Gravity")]
    [SerializeField] private float gravitySpeed;
    [SerializeField] private float floatSpeed;

    [Header("Wiggle")]
    [SerializeField] private float wiggleFlyTimeMin;
    [SerializeField] private float minWiggleSpeed;
    [SerializeField] private float maxWiggleSpeed;
    [SerializeField] private float wiggleAmpMin;
    [SerializeField] private float wiggleAmpMax;
    [SerializeField] private float wiggleAmpBasedOnAngle;

    [Header("Altitude")]
    [SerializeField] private float maxAltitude;
    [SerializeField] private float altitudeFalloff;

    [Header("Trail")]
    [SerializeField] private float trailParticleMinSpeed;

    [Header("Propeller")]
    [SerializeField] private float propellerSpeedMin;
    [SerializeField] private float propellerSpeedMax;

    [Header("Bombs")]
    [SerializeField] private float backflipBombThrowSpeed;
    [SerializeField] private float bombSplashColliderRadius;

    [Header("Fire Meter")]
    [SerializeField] private float fireMeterAutoIncrease;
    [SerializeField] private float fireMeterFullDurationMax;
    [SerializeField] private float fireMeterFlushEffect;
    [SerializeField] private float fireMeterMissEffect;

    [Header("Force Input")]
    [SerializeField] private float highlightThrottleNoInputDuration;

    [Header("Landing Gear")]
    [SerializeField] private float landingGearPullInDelay;

    [Header("Crash")]
    [SerializeField] private float crashDuration;

    [Header("Camera Shake")]
    [SerializeField] private float cameraShakeOnDiveMin;
    [SerializeField] private float cameraShakeOnDiveMax;
    [SerializeField] private float cameraShakeInWater;

    [SerializeField] private float cameraShakeOnDeath;
    [SerializeField] private float cameraShakeOnDeathExplosion;

    /// <summary>
    /// Sources of stat bonuses for UpdateValues. Either may be null, and its bonuses are then left
    /// out.
    /// </summary>
    private PlaneSkin skin;
    private UpgradeInventory upgradeInventory;

    public float AccelerationFactor { get; private set; }
    public float AutoDeaccelerationFactor { get; private set; }
    public float AccelerationFactorInWater { get; private set; }
    public float AutoDeaccelerationFactorInWater { get; private set; }
    public float Drag { get; private set; }
    public float WaterDrag { get; private set; }
    public AnimationCurve WaterDragCurve { get; private set; }
    public float MinEngineSpeed { get; private set; }
    public float MaxEngineSpeed { get; private set; }
    public float MinEngineSpeedInWater { get; private set; }
    public float MaxEngineSpeedInWater { get; private set; }
    public float DiveSpeedMin { get; private set; }
    public float DiveSpeedMax { get; private set; }
    public float WaterGainMinSpeed { get; private set; }
    public float WaterGainTopSpeed { get; private set; }
    public float SpeedForMostGravity { get; private set; }
    public float SpeedForMostLift { get; private set; }
    public float SpeedForMostGravityInWater { get; private set; }
    public float SpeedForMostLiftInWater { get; private set; }
    public float WaterFillSpeed { get; private set; }
    public float WaterTankAmmoMax { get; private set; }
    public float WaterFillResetDelay { get; private set; }
    public float SpeedBonusPerAmmo { get; private set; }
    public float SteerSpeed { get; private set; }
    public float LoopingSpeed { get; private set; }
    public float SteerSpeedInWater { get; private set; }
    public float LoopingSpeedInWater { get; private set; }
    public float LoopingEndAngle { get; private set; }
    public float LoopingWaterLevelThreshold { get; private set; }
    public float GravitySpeed { get; private set; }
    public float FloatSpeed { get; private set; }
    public float WiggleFlyTimeMin { get; private set; }
    public float MinWiggleSpeed { get; private set; }
    public float MaxWiggleSpeed { get; private set; }
    public float WiggleAmpMin { get; private set; }
    public float WiggleAmpMax { get; private set; }
    public float WiggleAmpBasedOnAngle { get; private set; }
    public float MaxAltitude { get; private set; }
    public float AltitudeFalloff { get; private set; }
    public float BackflipBombThrowSpeed { get; private set; }
    public float BombSplashColliderRadius { get; private set; }
    public float FireMeterAutoIncrease { get; private set; }
    public float FireMeterFullDurationMax { get; private set; }
    public float FireMeterFlushEffect { get; private set; }
    public float FireMeterMissEffect { get; private set; }
    /// <summary>
    /// Has no serialized base. UpdateValues starts it at 1 and adds the stat total, so a bonus of
    /// 0.25 gives a multiplier of 1.25 and no bonus leaves it at 1.
    /// </summary>
    public float SurvivalScoreMultiplier { get; private set; }
    public float TrailParticleMinSpeed { get; private set; }
    public float PropellerSpeedMin { get; private set; }
    public float PropellerSpeedMax { get; private set; }
    public float HighlightThrottleNoInputDuration { get; private set; }
    public float AutoSteerDownSpeed { get; private set; }
    public float LandingGearPullInDelay { get; private set; }

    // Crash duration needs to be set statically because otherwise settings can't be reached from gamesparks api.
    public static float CrashDuration { get; private set; }

    public float CameraShakeOnDiveMin { get; private set; }
    public float CameraShakeOnDiveMax { get; private set; }
    public float CameraShakeInWater { get; private set; }
    public float CameraShakeOnDeath { get; private set; }
    public float CameraShakeOnDeathExplosion { get; private set; }

    /// <summary>
    /// Must be called once before Get. Get clones whatever this loads.
    /// </summary>
    public static void Initialize()
    {
        instancePrefab = Resources.Load<PlaneControllerSettings>("Other/PlaneControllerSettings");
    }

    public static PlaneControllerSettings Get(PlaneSkin skin)
    {
        // Cloning keeps the per-skin values computed next off the shared asset, so several planes
        // can each hold their own settings at once.
        PlaneControllerSettings settings = Instantiate(instancePrefab);
        settings.skin = skin;
        // At this point only the skin's stats are applied. Upgrade bonuses come in later through
        // SetUpgradeInventory.
        settings.UpdateValues();
        return settings;
    }

    public void SetUpgradeInventory(UpgradeInventory upgradeInventory)
    {
        // UpdateValues rebuilds every value from the base fields, so calling this again replaces
        // the previous upgrade bonuses instead of stacking them. Passing null drops all upgrade
        // bonuses.
        this.upgradeInventory = upgradeInventory;
        UpdateValues();
    }

    /// <summary>
    /// Mathf.Lerp clamps the water level to 0..1. For example, an air factor of 10, a water factor
    /// of 4 and a water level of 0.5 give 7. The other single-argument helpers below blend the same
    /// way.
    /// </summary>
    public float GetAccelerationFactor(float waterLevel)
    {
        return Mathf.Lerp(AccelerationFactor, AccelerationFactorInWater, waterLevel);
    }

    public float GetAutoDeaccelerationFactor(float waterLevel)
    {
        return Mathf.Lerp(AutoDeaccelerationFactor, AutoDeaccelerationFactorInWater, waterLevel);
    }

    /// <summary>
    /// The ammo bonus is added after the air/water blend, so it applies equally in air and water.
    /// For example, an air minimum of 5, a water minimum of 3, a level of 0 and a bonus of 0.5 per
    /// ammo with 3 ammo give 5 + 1.5 = 6.5. GetMaxEngineSpeed uses the same rule.
    /// </summary>
    public float GetMinEngineSpeed(float waterLevel, int ammo)
    {
        return Mathf.Lerp(MinEngineSpeed, MinEngineSpeedInWater, waterLevel) + SpeedBonusPerAmmo * ammo;
    }

    public float GetMaxEngineSpeed(float waterLevel, int ammo)
    {
        return Mathf.Lerp(MaxEngineSpeed, MaxEngineSpeedInWater, waterLevel) + SpeedBonusPerAmmo * ammo;
    }

    public float GetSpeedForMostGravity(float waterLevel)
    {
        return Mathf.Lerp(SpeedForMostGravity, SpeedForMostGravityInWater, waterLevel);
    }

    public float GetSpeedForMostLift(float waterLevel)
    {
        return Mathf.Lerp(SpeedForMostLift, SpeedForMostLiftInWater, waterLevel);
    }

    public float GetSteerSpeed(float waterLevel)
    {
        return Mathf.Lerp(SteerSpeed, SteerSpeedInWater, waterLevel);
    }

    public float GetLoopingSpeed(float waterLevel)
    {
        return Mathf.Lerp(LoopingSpeed, LoopingSpeedInWater, waterLevel);
    }

    /// <summary>
    /// Returns a per-frame step that scales with Time.deltaTime, so the propeller covers its whole
    /// speed range in half a second at any frame rate. For example, with a minimum of 100, a
    /// maximum of 500 and 0.02 s frames, the step is 400 × 0.02 × 2 = 16 per frame, and 400 / 16 =
    /// 25 frames = 0.5 s. Abs keeps the step positive even if the minimum exceeds the maximum.
    /// </summary>
    public float GetPropellerAccelerationWhileNotFlying()
    {
        return Mathf.Abs(PropellerSpeedMax - PropellerSpeedMin) * Time.deltaTime * 2;
    }

    /// <summary>
    /// Recomputes every public property from scratch: it sums the skin's and the upgrades' stats
    /// into one list, then sets each property to its base value plus that list's total for the
    /// matching statistic.
    /// </summary>
    private void UpdateValues()
    {
        // A new list on every call is what keeps repeated updates from accumulating old bonuses.
        PlaneStatsList stats = new PlaneStatsList();

        if (skin != null)
        {
            // CumulativeStats is filled by PlaneSkin.Initialize with both the skin's own stats and
            // its plane's stats, so this one call covers both.
            stats.AddStats(skin.CumulativeStats);
        }

        // Add the equipped upgrades' stats
        if (upgradeInventory != null)
        {
            // The stats of every equipped upgrade are added into the same list as the skin's, so a
            // property's bonus is the combined total for its statistic.
            foreach (Upgrade upgrade in upgradeInventory.Upgrades)
            {
                stats.AddStats(upgrade.Stats);
            }
        }

        // Each assignment of this form is base plus stat total. For example, a base acceleration
        // of 10 and a combined Acceleration stat of 2 give 12.
        AccelerationFactor = accelerationFactor + stats.GetValue(PlaneStatistic.Acceleration);
        AutoDeaccelerationFactor = autoDeaccelerationFactor + stats.GetValue(PlaneStatistic.AutoDeacceleration);
        AccelerationFactorInWater = accelerationFactorInWater + stats.GetValue(PlaneStatistic.AccelerationInWater);
        AutoDeaccelerationFactorInWater = autoDeaccelerationFactorInWater + stats.GetValue(PlaneStatistic.AutoDeaccelerationInWater);
        Drag = drag + stats.GetValue(PlaneStatistic.Drag);
        WaterDrag = waterDrag + stats.GetValue(PlaneStatistic.WaterDrag);
        // Some properties, like this one and the delay, angle, threshold, duration and camera
        // shake values further down, are copied straight from their fields and ignore stats.
        WaterDragCurve = waterDragCurve;
        MinEngineSpeed = minEngineSpeed + stats.GetValue(PlaneStatistic.MinEngineSpeed);
        MaxEngineSpeed = maxEngineSpeed + stats.GetValue(PlaneStatistic.MaxEngineSpeed);
        MinEngineSpeedInWater = minEngineSpeedInWater + stats.GetValue(PlaneStatistic.MinEngineSpeedInWater);
        MaxEngineSpeedInWater = maxEngineSpeedInWater + stats.GetValue(PlaneStatistic.MaxEngineSpeedInWater);
        DiveSpeedMin = diveSpeedMin + stats.GetValue(PlaneStatistic.DiveSpeedMin);
        DiveSpeedMax = diveSpeedMax + stats.GetValue(PlaneStatistic.DiveSpeedMax);
        WaterGainMinSpeed = waterGainMinSpeed + stats.GetValue(PlaneStatistic.WaterGainMinSpeed);
        WaterGainTopSpeed = waterGainTopSpeed + stats.GetValue(PlaneStatistic.WaterGainTopSpeed);
        SpeedForMostGravity = speedForMostGravity + stats.GetValue(PlaneStatistic.SpeedForMostGravity);
        SpeedForMostLift = speedForMostLift + stats.GetValue(PlaneStatistic.SpeedForMostLift);
        SpeedForMostGravityInWater = speedForMostGravityInWater + stats.GetValue(PlaneStatistic.SpeedForMostGravityInWater);
        SpeedForMostLiftInWater = speedForMostLiftInWater + stats.GetValue(PlaneStatistic.SpeedForMostLiftInWater);
        WaterFillSpeed = waterFillSpeed + stats.GetValue(PlaneStatistic.WaterFillSpeed);
        WaterTankAmmoMax = waterTankAmmoMax + stats.GetValue(PlaneStatistic.WaterTankAmmoMax);
        WaterFillResetDelay = waterFillResetDelay;
        SteerSpeed = steerSpeed + stats.GetValue(PlaneStatistic.SteerSpeed);
        LoopingSpeed = loopingSpeed + stats.GetValue(PlaneStatistic.LoopingSpeed);
        SteerSpeedInWater = steerSpeedInWater + stats.GetValue(PlaneStatistic.SteerSpeedInWater);
        LoopingSpeedInWater = loopingSpeedInWater + stats.GetValue(PlaneStatistic.LoopingSpeedInWater);
        LoopingEndAngle = loopingEndAngle;
        LoopingWaterLevelThreshold = loopingWaterLevelThreshold;
        GravitySpeed = gravitySpeed + stats.GetValue(PlaneStatistic.GravitySpeed);
        FloatSpeed = floatSpeed + stats.GetValue(PlaneStatistic.FloatSpeed);
        WiggleFlyTimeMin = wiggleFlyTimeMin;
        MinWiggleSpeed = minWiggleSpeed + stats.GetValue(PlaneStatistic.MinWiggleSpeed);
        MaxWiggleSpeed = maxWiggleSpeed + stats.GetValue(PlaneStatistic.MaxWiggleSpeed);
        WiggleAmpMin = wiggleAmpMin + stats.GetValue(PlaneStatistic.WiggleAmpMin);
        WiggleAmpMax = wiggleAmpMax + stats.GetValue(PlaneStatistic.WiggleAmpMax);
        WiggleAmpBasedOnAngle = wiggleAmpBasedOnAngle + stats.GetValue(PlaneStatistic.WiggleAmpBasedOnAngle);
        MaxAltitude = maxAltitude + stats.GetValue(PlaneStatistic.MaxAltitude);
        AltitudeFalloff = altitudeFalloff + stats.GetValue(PlaneStatistic.AltitudeFalloff);
        BackflipBombThrowSpeed = backflipBombThrowSpeed + stats.GetValue(PlaneStatistic.BackflipBombThrowSpeed);
        BombSplashColliderRadius = bombSplashColliderRadius + stats.GetValue(PlaneStatistic.BombSplashColliderRadius);
        // SpeedBonusPerAmmo can itself be raised by stats, and GetMinEngineSpeed and
        // GetMaxEngineSpeed multiply it by the ammo count.
        SpeedBonusPerAmmo = speedBonusPerAmmo + stats.GetValue(PlaneStatistic.SpeedBonusPerAmmo);
        FireMeterAutoIncrease = fireMeterAutoIncrease + stats.GetValue(PlaneStatistic.FireMeterAutoIncrease);
        FireMeterFullDurationMax = fireMeterFullDurationMax;
        FireMeterFlushEffect = fireMeterFlushEffect + stats.GetValue(PlaneStatistic.FireMeterFlushEffect);
        FireMeterMissEffect = fireMeterMissEffect + stats.GetValue(PlaneStatistic.FireMeterMissEffect);
        SurvivalScoreMultiplier = 1f + stats.GetValue(PlaneStatistic.SurvivalScoreMultiplier);
        TrailParticleMinSpeed = trailParticleMinSpeed + stats.GetValue(PlaneStatistic.TrailParticleMinSpeed);
        PropellerSpeedMin = propellerSpeedMin + stats.GetValue(PlaneStatistic.PropellerSpeedMin);
        PropellerSpeedMax = propellerSpeedMax + stats.GetValue(PlaneStatistic.PropellerSpeedMax);
        HighlightThrottleNoInputDuration = highlightThrottleNoInputDuration;
        LandingGearPullInDelay = landingGearPullInDelay;
        // CrashDuration is static, so every UpdateValues call on any instance overwrites it. It
        // holds the value from whichever clone was updated last.
        CrashDuration = crashDuration;
        CameraShakeOnDiveMin = cameraShakeOnDiveMin;
        CameraShakeOnDiveMax = cameraShakeOnDiveMax;
        CameraShakeInWater = cameraShakeInWater;
        CameraShakeOnDeath = cameraShakeOnDeath;
        CameraShakeOnDeathExplosion = cameraShakeOnDeathExplosion;
    }
}
