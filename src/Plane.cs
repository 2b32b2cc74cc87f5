/*
 * Describes one playable plane as a Unity component that also acts as an unlockable reward. Static
 * lookups gather every plane from the bundles in PlaneBundleLibrary, caching them in play mode and
 * initializing each skin with its owning plane. On Awake the plane spawns its engine trails,
 * pilot, wing trails and landing gears at serialized local positions, then activates the default
 * skin, which snapshots the instance materials of all child renderers. Later calls drive those
 * parts and materials: propeller speed, exhaust and steering only while turned on, a shader water
 * level blended over time, and a crash that swaps in a crash material and animates its progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Plane : MonoBehaviour, IReward, IUniqueID
{
	/// <summary>
	/// Seconds for underwaterColorFactor to rise from 0 to 1 while submerged; the wipe constant
	/// below is the time to fall back from 1 to 0.
	/// </summary>
	private const float UNDERWATER_COLOR_SPREAD_DURATION = 0.3f;
	private const float UNDERWATER_COLOR_WIPE_DURATION = 0.05f;

	/// <summary>
	/// Cache filled by LoadAll and shared by all static lookups; rebuilt on every call outside play
	/// mode.
	/// </summary>
	private static List<Plane> loadedResources;

	[Serializable]
	public class LandingGearLocation
	{
		private const float LOOK_OFFSET = 0.8f;
		public Vector3 Position = Vector3.down;
		public Vector3 LookDirection = Vector3.down;

		public Vector3 GetLookPosition()
		{
			// With the defaults, (0,-1,0) + (0,-1,0) * 0.8 gives (0,-1.8,0); OnDrawGizmos uses
			// this to place the wheel icon.
			return Position + (LookDirection * LOOK_OFFSET);
		}
	}

	[Serializable]
	public class EngineTrailPointer
	{
		[SerializeField, AssetDropdown("Effects/EngineTrails")] public EngineTrail EngineTrailPrefab;
		/// <summary>
		/// Local offset at which Awake places the spawned trail; it is serialized but not shown in
		/// the default inspector.
		/// </summary>
		[HideInInspector] public Vector3 Position;
	}

	#region Fields

	#region General

	[Header("General")]
	[SerializeField] public LocalizedText Title;
	[SerializeField] bool isDefaultPlane = false;
	[SerializeField, AssetDropdown("Creation/Other/PlaneTypes")] public PlaneType PlaneType;
	[SerializeField] private int id;

	[SerializeField, AssetDropdown("Creation/Other/EngineSounds")]
	public EngineSound EngineSound;

	#endregion

	#region Reward

	[Header("Reward")]
	[SerializeField] RewardRequirement rewardRequirement;

	#endregion

	#region Thumbnail

	[Header("Thumbnail")]
	[SerializeField] private float thumbnailCameraSize = 6;
	[SerializeField] private Vector2 thumbnailCameraOffset;
	[SerializeField] private Vector2 thumbnailUIOffset;
	[SerializeField] private float thumbnailUIScale = 1.25f;

	#endregion

	#region Skins

	[Header("Skins")]
	[SerializeField, HideInInspector] private List<PlaneSkin> skins;

	#endregion

	#region Interaction Effects

	[Header("Interaction Effects")]
	public int wingTrailCount = 0;
	[SerializeField, AssetDropdown("Effects/WingTrails")] private WingTrail wingTrailPrefab;

	public List<EngineTrailPointer> EngineTrailPrefabs;

	[SerializeField, AssetDropdown("Effects/WaterSurfaceSplash")]
	public WaterSurfaceSplash WaterSurfaceSplashPrefab;

	public List<LandingGear> LandingGearPrefabs;

	/// <summary>
	/// Runtime instances created in Awake; SetTrailLength, SetEngineTrailEnabled and the landing
	/// gear show and hide calls act only on these lists.
	/// </summary>
	private readonly List<WingTrail> wingTrails = new List<WingTrail>();
	private readonly List<LandingGear> landingGears = new List<LandingGear>();
	private readonly List<EngineTrail> engineTrails = new List<EngineTrail>();

	private Pilot pilot;
	private PlanePropeller[] propellers;
	private PlaneFlipflop[] flipFlops;
	private PlaneJetExhaust[] jetExhausts;

	/// <summary>
	/// Kept in 0..1 by SetWaterLevel and written to every cached material as _WaterLevel.
	/// </summary>
	private float underwaterColorFactor;

	/// <summary>
	/// While false, SetPropellerSpeed, SetIsAccelerating and SetSteeringFactor return without
	/// effect.
	/// </summary>
	private bool isTurnedOn = true;

	private Renderer[] renderers;
	/// <summary>
	/// Instance materials of the renderers array, rebuilt by UpdateCachedMaterials after a skin or
	/// material change; SetWaterLevel, SetCrashProgress and OnDestroy walk this array.
	/// </summary>
	private Material[] cachedMaterials;
	
	#endregion

	#region Pilot

	[Header("Pilot")]
	[SerializeField, AssetDropdown("Effects/Pilot")] private Pilot pilotPrefab;
	[SerializeField] private Color pilotColor;

	#endregion
	
	#region Take off

	[Header("Take Off")]
	[SerializeField, Range(-180.0f, 180.0f)] private float takeOffRideAngleOffset;

	#endregion
	
	#region Landing

	[Header("Landing")]
	[SerializeField, AssetDropdown("Audio/SFX/Gameplay/Survival", typeof(AudioSource))]
	public AudioSource LandingSound;

	[SerializeField, AssetDropdown("Audio/SFX/Gameplay/Survival", typeof(AudioSource))]
	public AudioSource TaxiLoop;

	#endregion
	
	#region Water Bomb

	[Header("Water Bomb")]
	[SerializeField, AssetDropdown("Effects/WaterBomb/Visuals")]
	public WaterBombVisual WaterBombVisualPrefab;

	[SerializeField, AssetDropdown("Effects/WaterBomb/Throw")]
	public PooledEffect ThrowEffectPrefab;

	[SerializeField, AssetDropdown("Audio/SFX/Gameplay", typeof(AudioSource))]
	public AudioSource ThrowSound;

	#endregion

	#region Crash Effects

	[Header("Crash Effects")]
	[SerializeField, AssetDropdown("Effects/PlaneExplosion/Crash/Hit")]
	private PooledEffect crashHitEffectPrefab;
	[SerializeField, AssetDropdown("Effects/PlaneExplosion/Crash/Effect")]
	private PooledEffect crashEffectPrefab;
	[SerializeField, AssetDropdown("Effects/PlaneExplosion/Crash/Curve")]
	private CustomEase crashProgressCurve;
	[SerializeField, AssetDropdown("Effects/PlaneExplosion/Crash/Material")]
	private Material crashMaterial;

	[SerializeField, AssetDropdown("Effects/PlaneExplosion/Explosion/Effect")]
	public PooledEffect ExplosionEffectPrefab;

	[SerializeField, AssetDropdown("Effects/PlaneExplosion/Wreckage", typeof(PlaneWreckage))]
	public PlaneWreckage WreckagePrefab;

	[SerializeField] public AudioSource crashSound;
	[SerializeField] public AudioSource ExplosionSound;

	#endregion

	#region Balancing

	[Header("Balancing")]
	[SerializeField] public PlaneStatsList Stats;

	#endregion

	/// <summary>
	/// Bundle this plane belongs to; Prerequisites returns it as the only prerequisite while plane
	/// bundles are locked.
	/// </summary>
	[SerializeField, HideInInspector] private PlaneBundle bundle;
	[SerializeField, HideInInspector] private int orderInBundleIndex;

	[SerializeField, HideInInspector] public Vector2 WaterTankLocation;
	[SerializeField, HideInInspector] public Vector3 PilotLocation;
	[SerializeField, HideInInspector] public Vector3[] WaterFillLocations;
	[SerializeField, HideInInspector] public List<Vector3> WingTrailLocations;
	/// <summary>
	/// Parallel to LandingGearPrefabs: Awake reads entry i for prefab i, so this list needs at
	/// least as many entries.
	/// </summary>
	[SerializeField, HideInInspector] public List<LandingGearLocation> LandingGearLocations;
	
	#endregion
	
	public bool IsLandingGearVisible { get; private set; }
	
	// IReward implementation
	public RewardStatus RewardStatus { get; set; }
	public LocalizedText RewardTitle
	{
		get { return Title; }
	}
	public Sprite RewardSprite
	{
		get { return Thumbnail; }
	}
	public RewardRequirement RewardRequirement
	{
		get { return rewardRequirement; }
		set { rewardRequirement = value; }
	}
	public RewardWidget RewardWidgetPrefab
	{
		get
		{
			return RewardWidget.Load("Plane");
		}
	}
	public IEnumerable<IReward> RequiredRewardShows { get { return null; } }
	public AudioSource RewardSoundOverride
	{
		get { return Resources.Load<AudioSource>("Audio/SFX/UI/Animation/Rewards/RewardPlaneGain"); }
	}

	public IEnumerable<IReward> Prerequisites
	{
		get
		{
			// No prerequisites once the plane is achieved or plane bundles are unlocked; otherwise
			// the owning bundle must be earned first.
			if (RewardStatus.IsAchieved)
			{
				return null;
			}

			if (Monetization.Instance.ArePlaneBundlesUnlocked())
			{
				return null;
			}
			
			return new IReward[] { bundle };
		}
	}

	public Sprite Thumbnail
	{
		// Uses the default skin lookup: a skin whose keyword is null, else the first skin with no
		// reward requirement.
		get { return GetSkin((string)null).Thumbnail; }
	}
	public PlaneBundle Bundle
	{
		get { return bundle; }
	}

	public bool IsDefaultPlane
	{
		get { return isDefaultPlane; }
	}
	
	public float ThumbnailCameraSize
	{
		get { return thumbnailCameraSize; }
	}
	public Vector2 ThumbnailCameraOffset
	{
		get { return thumbnailCameraOffset; }
	}
	public Vector2 ThumbnailUIOffset
	{
		get { return thumbnailUIOffset; }
	}
	public float ThumbnailUIScale
	{
		get { return thumbnailUIScale; }
	}
	
	public PlaneSkin CurrentSkin { get; private set; }
	public string CurrentSkinKey
	{
		// Null when no skin is active, which SetSkin allows if no skin matches and none is
		// requirement-free.
		get { return CurrentSkin == null ? null : CurrentSkin.Title.Keyword; }
	}
	public IEnumerable<PlaneSkin> Skins
	{
		get { return skins; }
	}
	public bool HasAnySkin
	{
		get { return skins.Count > 0; }
	}

	public PlaneWiggler Wiggler { get; private set; }
	
	public int ID
	{
		get { return id; }
		set { id = value; }
	}
	
	public bool IsTurnedOn
	{
		get { return isTurnedOn; }
	}
	
	public float TakeOffRideAngleOffset
	{
		get { return takeOffRideAngleOffset; }
	}

	/// <summary>
	/// Outside play mode the list is rebuilt on each call, so the result reflects the current
	/// bundles; in play mode it is built once. Planes are added in bundle order, then every skin is
	/// initialized with its owning plane before the list is returned.
	/// </summary>
	public static IEnumerable<Plane> LoadAll()
	{
		if (loadedResources == null || !Application.isPlaying)
		{
			loadedResources = new List<Plane>();
			foreach (PlaneBundle bundle in PlaneBundleLibrary.Instance.Bundles)
			{
				foreach (Plane plane in bundle.Planes)
				{
					loadedResources.Add(plane);
				}
			}

			foreach (Plane plane in loadedResources)
			{
				foreach (PlaneSkin skin in plane.skins)
				{
					skin.Initialize(plane);
				}
			}
		}

		return loadedResources;
	}

	/// <summary>
	/// Returns the first plane flagged as default, in LoadAll order, or null if none is flagged.
	/// </summary>
	public static Plane GetDefault()
	{
		IEnumerable<Plane> loadedResources = LoadAll();
		foreach (Plane loadedResource in loadedResources)
		{
			if (loadedResource.IsDefaultPlane)
			{
				return loadedResource;
			}
		}

		return null;
	}

	/// <summary>
	/// Matches on the title keyword; the first match in bundle order wins, and null means no plane
	/// has that keyword.
	/// </summary>
	public static Plane Load(string planeName)
	{
		IEnumerable<Plane> loadedResources = LoadAll();
		foreach (Plane loadedResource in loadedResources)
		{
			if (loadedResource.Title.Keyword == planeName)
			{
				return loadedResource;
			}
		}

		return null;
	}

	/// <summary>
	/// Same linear search as the keyword overload, keyed on the serialized id.
	/// </summary>
	public static Plane Load(int planeID)
	{
		var loadedResources = LoadAll();
		foreach (var loadedResource in loadedResources)
		{
			var found = loadedResource.id == planeID;
			if (found)
			{
				return loadedResource;
			}
		}

		return null;
	}
	
	/// <summary>
	/// Pools one instance each of the crash hit, crash, explosion and throw effects.
	/// </summary>
	public void PrewarmEffects()
	{
		PooledEffect.Prewarm(crashHitEffectPrefab, 1);
		PooledEffect.Prewarm(crashEffectPrefab, 1);
		PooledEffect.Prewarm(ExplosionEffectPrefab, 1);
		PooledEffect.Prewarm(ThrowEffectPrefab, 1);
	}

	public void TurnOn()
	{
		isTurnedOn = true;
	}
	public void TurnOff()
	{
		// Propellers are stopped before isTurnedOn is cleared, because SetPropellerSpeed returns
		// early once the plane is off.
		SetPropellerSpeed(0.0f, float.MaxValue);
		isTurnedOn = false;
	}
	public void SetPilotVisible(bool visible, bool instant = false, bool highQuality = false)
	{
		// A pilot exists only if pilotPrefab was set when Awake ran.
		if (pilot == null)
		{
			return;
		}

		pilot.SetVisible(visible, instant);
		pilot.SetQuality(highQuality);
	}
	
	/// <summary>
	/// Walks every skin, activating the one whose keyword equals skinKey and deactivating the rest.
	/// With a null or empty key, the first skin without a reward requirement is activated instead;
	/// the success flag stops later requirement-free skins from also activating. Example: key ""
	/// with skins [locked, free A, free B] activates A only.
	/// </summary>
	public void SetSkin(string skinKey)
	{
		CurrentSkin = null;
		
		bool success = false;
		foreach (PlaneSkin dataSkin in skins)
		{
			bool shouldActivate = dataSkin.Title.Keyword == skinKey;
			bool isDefaultAndUnlocked = !success &&
                                        string.IsNullOrEmpty(skinKey) &&
                                        dataSkin.RewardRequirement.RequirementType == RewardRequirement.Type.None;
			if (shouldActivate || isDefaultAndUnlocked)
			{
				dataSkin.Activate();
				CurrentSkin = dataSkin;
				success = true;
			}
			else
			{
				dataSkin.Deactivate();
			}
		}

		// The null check ends the recursion: the fallback call passes null, so it cannot recurse
		// again, even if it also finds nothing and leaves CurrentSkin null.
		if (!success && skinKey != null)
		{
			// If skin didn't exist, fall back to default skin
			SetSkin(null);
		}

		// Refreshes the material cache after activation so later _WaterLevel and _CrashProgress
		// writes reach the renderers' current materials.
		UpdateCachedMaterials();
	}
	
	public PlaneSkin GetSkin(string skinKey)
	{
		// Exact keyword match first; a null key matches a skin whose keyword is null.
		PlaneSkin result = skins.Find(x => x.Title.Keyword == skinKey);
		if (result != null)
		{
			return result;
		}

		/* Pier 30 보상 코드 버그
		 * skinKey와 일치하는 스킨이 없을 경우, 모든 상황에서 기본 스킨을 불러오는 것은 잘못됨
		 * 전달 받은 skinKey와 일치하는 skin이 없더라도 RewardRequirement에 따라 판단해야함
		 */
		return skins.Find(x => x.RewardRequirement.RequirementType == RewardRequirement.Type.None);
	}

	public PlaneSkin GetSkin(int planeSkinID)
	{
		// Returns null when no skin has that ID; unlike the keyword overload there is no default
		// fallback.
		PlaneSkin result = skins.Find(x => x.ID == planeSkinID);
		return result;
	}
	
	public PlaneSkin GetNextSkin(PlaneSkin skin)
	{
		// A null skin starts from the default skin; a skin not in this plane's list yields null.
		// Otherwise the next skin is returned with wraparound, so the last skin leads back to the
		// first.
		if (skin == null)
		{
			skin = GetSkin((string) null);
		}

		if (!skins.Contains(skin))
		{
			return null;
		}

		return ListHelper.GetNext(skins, skin, loop: true);
	}

	public void ShowLandingGear(bool instant)
	{
		IsLandingGearVisible = true;
		landingGears.ForEach(x => x.Show(instant));
	}

	public void HideLandingGear(bool instant)
	{
		IsLandingGearVisible = false;
		landingGears.ForEach(x => x.Hide(instant));
	}

	public void SetCollisionsEnabled(bool enabled)
	{
		// Without includeInactive, only colliders on active objects are toggled, unlike Crash,
		// which also reaches inactive ones.
		Collider2D[] colliders = GetComponentsInChildren<Collider2D>();
		foreach (Collider2D collider in colliders)
		{
			collider.enabled = enabled;
		}
	}

	public void SetTrailLength(float length)
	{
		for (int i = wingTrails.Count - 1; i >= 0; i--)
		{
			wingTrails[i].SetLength(length);
		}
	}

	/// <summary>
	/// Starts false, so a first call with false does nothing; the guard keeps repeated calls from
	/// toggling each trail again.
	/// </summary>
	private bool isEngineTrailsEnabled;
	public void SetEngineTrailEnabled(bool enabled)
	{
		if (isEngineTrailsEnabled == enabled)
		{
			return;
		}

		isEngineTrailsEnabled = enabled;
		for (int i = engineTrails.Count - 1; i >= 0; i--)
		{
			if (enabled)
			{
				engineTrails[i].TurnOn();
			}
			else
			{
				engineTrails[i].TurnOff();
			}
		}
	}

	public void SetPropellerSpeed(float speed, float deltaMax = float.MaxValue)
	{
		if (!IsTurnedOn)
		{
			return;
		}

		for (int i = propellers.Length - 1; i >= 0; i--)
		{
			PlanePropeller propeller = propellers[i];

			// float.MaxValue means snap to the target; any other value moves at most deltaMax per
			// call, e.g. speed 10 toward 0 with deltaMax 2 gives 8.
			if (deltaMax == float.MaxValue)
			{
				propeller.Speed = speed;
			}
			else
			{
				propeller.Speed = Mathf.MoveTowards(propeller.Speed, speed, deltaMax);
			}
		}
	}

	public void SetIsAccelerating(bool isAccelerating)
	{
		if (!IsTurnedOn)
		{
			return;
		}

		for (int i = jetExhausts.Length - 1; i >= 0; i--)
		{
			PlaneJetExhaust jetExhaust = jetExhausts[i];
			// The exhaust receives only full (1) or none (0).
			jetExhaust.SetAccelerationFactor(isAccelerating ? 1.0f : 0.0f);
		}
	}

	public void SetSteeringFactor(float steering)
	{
		if (!IsTurnedOn)
		{
			return;
		}

		for (int i = flipFlops.Length - 1; i >= 0; i--)
		{
			PlaneFlipflop flipFlop = flipFlops[i];
			flipFlop.SetSteeringFactor(steering);
		}
	}

	/// <summary>
	/// Fills toward 1 over 0.3 s while fully submerged (waterLevel &gt;= 1) and drains over 0.05 s
	/// otherwise, with one call per frame. At 60 fps the rise is about 0.056 per frame, about 18
	/// frames, while the drop of about 0.33 per frame takes three frames. Clamping keeps the factor
	/// in 0..1.
	/// </summary>
	public void SetWaterLevel(float waterLevel)
	{
		if (waterLevel >= 1.0f)
		{
			underwaterColorFactor += Time.deltaTime / UNDERWATER_COLOR_SPREAD_DURATION;
		}
		else
		{
			underwaterColorFactor -= Time.deltaTime / UNDERWATER_COLOR_WIPE_DURATION;
		}

		underwaterColorFactor = Mathf.Clamp01(underwaterColorFactor);

		for (int i = cachedMaterials.Length - 1; i >= 0; i--)
		{
			cachedMaterials[i].SetFloat("_WaterLevel", underwaterColorFactor);
		}
	}

	public void ThrowBomb()
	{
		// With no throw effect, the throw sound is skipped as well.
		if (ThrowEffectPrefab == null)
		{
			return;
		}
		
		PooledEffect waterThrowEffect = PooledEffect.Play(ThrowEffectPrefab, Vector3.zero, transform);
		// Parented to the plane, then placed at the water tank's local position; only the plane's
		// z rotation is kept, so x and y tilt are dropped.
		waterThrowEffect.transform.localPosition = WaterTankLocation;
		waterThrowEffect.transform.rotation = Quaternion.Euler(0.0f, 0.0f, transform.rotation.eulerAngles.z);

		Audio.PlaySound(ThrowSound);
	}
	
	/// <summary>
	/// Hides the landing gear instantly, then removes effect children at once. With
	/// onlyStripWorldSpaceEffects, only particle systems simulating in world space are destroyed,
	/// together with their GameObjects; otherwise removal of ParticleSystem children is handed to a
	/// helper, and the same helper handles TrailRenderer children in both cases.
	/// </summary>
	public void Strip(bool onlyStripWorldSpaceEffects = false)
	{
		HideLandingGear(true);
		
		if (onlyStripWorldSpaceEffects)
		{
			ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>(true);
			foreach (ParticleSystem particle in particles)
			{
				if (particle.main.simulationSpace != ParticleSystemSimulationSpace.World)
				{
					continue;
				}
				
				DestroyImmediate(particle.gameObject);
			}
		}
		else
		{
			GameObjectHelper.DestroyImmidiateAllChildrenWithComponent<ParticleSystem>(this.gameObject);
		}
		GameObjectHelper.DestroyImmidiateAllChildrenWithComponent<TrailRenderer>(this.gameObject);
	}

	/// <summary>
	/// Moves all colliders, including inactive ones, to the CrashedPlane layer, shrinks the plane
	/// to 0.9 scale, and swaps every non-effect renderer to a per-slot copy of the crash material
	/// that keeps the old _MainTex. Progress starts at 0 and is animated only when a crash curve is
	/// assigned; otherwise it stays at 0.
	/// </summary>
	public void Crash(float crashDuration, bool playSound, Vector2? hitPosition = null)
	{
		Collider2D[] colliders = GetComponentsInChildren<Collider2D>(true);
		foreach (Collider2D collider in colliders)
		{
			collider.gameObject.layer = LayerMask.NameToLayer("CrashedPlane");
		}

		transform.localScale = Vector3.one * 0.9f;

		Audio.PlaySound(crashSound);

		if (crashEffectPrefab != null)
		{
			PooledEffect.Play(crashEffectPrefab, transform.position, Quaternion.identity, transform, null);
		}

		OverrideRendererMaterials(crashMaterial, skipEffects: true, transferMainTexture: true);

		// Set after the material swap so the new crash materials, now in the cache, start at 0.
		SetCrashProgress(0.0f);
		if (crashProgressCurve != null)
		{
			StartCoroutine(UpdateCrashProgressOverTime(crashDuration));
		}

		// Add an object which allows tranparency through a transparent shader
		if (hitPosition.HasValue && crashHitEffectPrefab != null)
		{
			// The locator is parented to the plane so the hit effect follows it.
			Transform hitLocator = new GameObject("HitLocator").transform;
			hitLocator.SetParent(transform);
			hitLocator.position = hitPosition.Value;

			PooledEffect.Play(crashHitEffectPrefab, hitLocator.position, Quaternion.identity, hitLocator, null);
		}
	}
	
	#region Monobehaviour Callbacks
	
	/// <summary>
	/// Children are spawned before the renderers are collected, so the trails, pilot and gears
	/// spawned here are in the material cache built by SetSkin(null).
	/// </summary>
	private void Awake()
	{
		gameObject.AddComponent<AutoDestroyMaterials>();

		propellers = GetComponentsInChildren<PlanePropeller>(true);
		flipFlops = GetComponentsInChildren<PlaneFlipflop>(true);
		jetExhausts = GetComponentsInChildren<PlaneJetExhaust>(true);

		foreach (EngineTrailPointer pointer in EngineTrailPrefabs)
		{
			EngineTrail trail = Instantiate(pointer.EngineTrailPrefab, transform);
			GameObjectHelper.Reset(trail.transform);
			trail.transform.localPosition = pointer.Position;
			engineTrails.Add(trail);
		}

		if (pilotPrefab != null)
		{
			pilot = Instantiate(pilotPrefab, transform);
			GameObjectHelper.Reset(pilot.transform);
			pilot.transform.localPosition = PilotLocation;
			pilot.Initialize(pilotColor);
		}

		foreach (Vector3 location in WingTrailLocations)
		{
			WingTrail wingTrail = Instantiate(wingTrailPrefab, transform);
			GameObjectHelper.Reset(wingTrail.transform);
			wingTrail.transform.localPosition = location;
			wingTrails.Add(wingTrail);
		}

		for (int i = 0; i < LandingGearPrefabs.Count; i++)
		{
			LandingGear landingGearPrefab = LandingGearPrefabs[i];
			if (landingGearPrefab == null)
			{
				Debug.LogWarning("Can't instantiate landing gear as the given landing gear prefab is null.", this);
				continue;
			}

			LandingGear landingGearInstance = Instantiate(landingGearPrefab, transform);
			landingGearInstance.transform.localPosition = LandingGearLocations[i].Position;

			// Gear up is the reverse of its look direction. With the default look (0,-1,0), up is
			// (0,1,0) and Cross(up, Vector3.right) is (0,0,-1), so the gear's forward points along
			// -z with y up.
			Vector3 up = -LandingGearLocations[i].LookDirection;
			Vector3 forward = Vector3.right;
			Vector3 right = Vector3.Cross(up, forward);
			landingGearInstance.transform.localRotation = Quaternion.LookRotation(right, up);
			
			landingGears.Add(landingGearInstance);
		}
		
		renderers = GetComponentsInChildren<Renderer>(true);
		SetSkin(null);

		Wiggler = gameObject.AddComponent<PlaneWiggler>();
	}

	/// <summary>
	/// The cached materials are per-renderer instances from renderer.materials, so they are
	/// destroyed together with the plane.
	/// </summary>
	private void OnDestroy()
	{
		for (int i = cachedMaterials.Length - 1; i >= 0; i--)
		{
			Material material = cachedMaterials[i];
			
			if (material == null)
			{
				continue;
			}

			Destroy(material);
		}
	}

	/// <summary>
	/// Accumulates frame time and maps time/duration through the crash curve each frame; linear
	/// progress can pass 1 on the last frame, and the final call pins progress to 1. With duration
	/// 2 s, after 1 s the curve is sampled at 0.5. A duration of 0 or less skips the loop and sets
	/// 1 at once.
	/// </summary>
	private IEnumerator UpdateCrashProgressOverTime(float duration)
	{
		float time = 0.0f;
		while (time < duration)
		{
			time += Time.deltaTime;

			float linearProgress = time / duration;
			float curvedProgress = crashProgressCurve.Curve.Evaluate(linearProgress);
			SetCrashProgress(curvedProgress);

			yield return new WaitForEndOfFrame();
		}

		SetCrashProgress(1.0f);
	}

	private void SetCrashProgress(float progress)
	{
		for (int i = cachedMaterials.Length - 1; i >= 0; i--)
		{
			cachedMaterials[i].SetFloat("_CrashProgress", progress);
		}
	}
	
	/// <summary>
	/// Reading renderer.materials gives per-renderer instances, from which the main texture is
	/// copied. Without transferMainTexture every slot shares the single override material; with it
	/// each slot gets its own clone. Particle and trail renderers are left alone when skipEffects
	/// is set. The cache is rebuilt so crash progress reaches the new materials.
	/// </summary>
	private void OverrideRendererMaterials(Material overrideMaterial, bool skipEffects = false,
                                            bool transferMainTexture = false)
	{
		Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
		foreach (Renderer renderer in renderers)
		{
			if (skipEffects)
			{
				if (renderer.GetComponent<ParticleSystem>() != null)
				{
					continue;
				}

				if (renderer.GetComponent<TrailRenderer>() != null)
				{
					continue;
				}
			}

			Material[] sharedMaterials = renderer.sharedMaterials;
			for (int i = 0; i < renderer.materials.Length; i++)
			{
				Material mat = overrideMaterial;
				if (transferMainTexture)
				{
					mat = Instantiate(overrideMaterial);

					if (renderer.materials[i].HasProperty("_MainTex") && mat.HasProperty("_MainTex"))
					{
						mat.SetTexture("_MainTex", renderer.materials[i].GetTexture("_MainTex"));
					}
				}

				sharedMaterials[i] = mat;
			}

			renderer.sharedMaterials = sharedMaterials;
		}

		UpdateCachedMaterials();
	}

	private void UpdateCachedMaterials()
	{
		// Renderers are found lazily if Awake has not set them yet; the array is not refreshed
		// afterwards, so renderers added later are not cached.
		if (renderers == null)
		{
			renderers = GetComponentsInChildren<Renderer>(true);
		}

		List<Material> materialList = new List<Material>();
		for (int i = renderers.Length - 1; i >= 0; i--)
		{
			// Reading materials returns this renderer's own instances, so parameter writes affect
			// only this plane.
			materialList.AddRange(renderers[i].materials);
		}

		cachedMaterials = materialList.ToArray();
	}
	
	/// <summary>
	/// Editor icons at each authored location; landing gear icons sit at the look position, 0.8
	/// along the look direction.
	/// </summary>
	private void OnDrawGizmos()
	{
		if (pilotPrefab != null)
		{
			Gizmos.DrawIcon(transform.TransformPoint(PilotLocation), "PlaneEditor/PilotIcon.png", false);
		}
		Gizmos.DrawIcon(transform.TransformPoint(WaterTankLocation), "PlaneEditor/WaterIcon.png", false);

		foreach (EngineTrailPointer pointer in EngineTrailPrefabs)
		{
			Gizmos.DrawIcon(transform.TransformPoint(pointer.Position), "PlaneEditor/EngineTrailIcon.png", false);
		}
		foreach (Vector3 wingTrailLocation in WingTrailLocations)
		{
			Gizmos.DrawIcon(transform.TransformPoint(wingTrailLocation), "PlaneEditor/WingIcon.png", false);
		}
		foreach (var location in LandingGearLocations)
		{
			Gizmos.DrawIcon(transform.TransformPoint(location.GetLookPosition()), "PlaneEditor/WheelIcon.png", false);
		}
	}
	
	#endregion

}
