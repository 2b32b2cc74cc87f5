/*
 * A singleton that renders a preview plane into a render texture through its own camera. Show
 * activates it, creates the texture if needed and reinstantiates the plane only when the prefab
 * name differs or it is forced. It then turns on the pilot, acceleration, engine trail and
 * propeller. Hide releases the texture and deactivates the object.
 */
using UnityEngine;


public class PlaneSelectPreview : SingletonMonoBehaviour<PlaneSelectPreview>
{
	[Header("Resources")]

	[SerializeField]
	private RenderTexture renderTexture;

	[Header("References")]

	[SerializeField]
	private Camera previewCamera;

	[SerializeField]
	private Transform previewParent;

	private Plane previewPlane;


	public void Show(Plane planePrefab, bool forceReinstantiation = false)
	{
		this.gameObject.SetActive(true);

		if (!this.renderTexture.IsCreated())
		{
			this.renderTexture.Create();
			this.previewCamera.targetTexture = this.renderTexture;
		}

		// Instances are matched by name, so the clone's name is reset to the prefab's to drop
		// Unity's (Clone) suffix.
		if (this.previewPlane == null || this.previewPlane.name != planePrefab.name || forceReinstantiation)
		{
			if (this.previewPlane != null)
			{
				Destroy(this.previewPlane.gameObject);
			}

			this.previewPlane = Instantiate(planePrefab);
			this.previewPlane.name = planePrefab.name;

			this.previewPlane.transform.SetParent(this.previewParent, false);
			this.previewPlane.transform.Reset();

			this.previewPlane.gameObject.SetLayerRecursively("PlanePreview");
		}

		this.previewPlane.Strip(true);
		this.previewPlane.SetPilotVisible(true, true, true);
		this.previewPlane.SetIsAccelerating(true);
		this.previewPlane.SetEngineTrailEnabled(true);

		var controllerSettings = PlaneControllerSettings.Get(planePrefab.GetSkin(null));
		// The propeller runs 10% of the way from the minimum to the maximum speed.
		this.previewPlane.SetPropellerSpeed(Mathf.Lerp(controllerSettings.PropellerSpeedMin, controllerSettings.PropellerSpeedMax, 0.1f), float.MaxValue);
		Destroy(controllerSettings);
	}


	public void SetSkin(PlaneSkin skin)
	{
		if (this.previewPlane == null) return;

		var keyword = skin == null ? null : skin.Title.Keyword;

		this.previewPlane.SetSkin(keyword);
	}


	public void Hide()
	{
		if (this.renderTexture.IsCreated())
		{
			this.previewCamera.targetTexture = null;
			this.renderTexture.Release();
		}

		this.gameObject.SetActive(false);
	}


	/// <summary>
	/// Starts inactive with a square camera aspect.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		this.gameObject.SetActive(false);
		this.previewCamera.aspect = 1;
	}
}
