/*
 * Runs the horizontal plane picker. Awake builds one visual icon per loaded plane, plus one title
 * and one dot per bundle. Construct adds a hidden scroll item per icon as a page of an
 * instantiated HorizontalScrollSnap. Each LateUpdate copies those items' positions onto the
 * visible icons and adds a tweened OffsetX that spreads neighbours and separates bundles. While a
 * drag or click is active, the icon nearest the centre becomes current. Once input stops and the
 * scroll slows, the current icon turns 3D and OnPlaneCentered fires. allPlanes and planeIcons are
 * filled in the same order, so one index addresses both.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI.Extensions;


public class PlaneIconScroll : MonoBehaviour
{
	public event Action OnScrollBegin;
	public event Action<Plane> OnPlaneCentered;

	public Plane CenteredPlane
	{
		get
		{
			return this.allPlanes[this.currentPlaneIndex];
		}
	}

	/// <summary>
	/// ScrollPosition is the hidden item's point in the icon parent's space, refreshed every
	/// LateUpdate. OffsetX is the tweened extra shift added to it.
	/// </summary>
	private class PlaneIcon
	{
		public Plane Plane;
		public PlaneIconVisual VisualIcon;
		public RectTransform ScrollItem;
		public Vector2 ScrollPosition;
		public float OffsetX;
	}

	[Header("Resources")]

	[SerializeField]
	private GameObject hiddenPlaneScrollItemPrefab;

	[SerializeField]
	private HorizontalScrollSnap scrollSnapPrefab;

	[SerializeField]
	[AssetDropdown("Audio/SFX/UI/Dial", typeof(AudioSource), true)]
	private AudioSource scrollTickSound;

	[Header("References")]

	[SerializeField]
	private Transform planeIconsContainer;

	[SerializeField]
	private PlaneIconVisual planeIconVisualTemplate;

	[SerializeField]
	private PlaneBundleTitle bundleTitleTemplate;

	[SerializeField]
	private PlaneBundleDot bundleDotTemplate;

	[Header("Settings")]

	[SerializeField]
	private float defaultScale;

	[SerializeField]
	private float hoveredPadding;

	[SerializeField]
	private float hoveredScale;

	[SerializeField]
	private float selectedPadding;

	[SerializeField]
	private float selectedScale;

	/// <summary>
	/// Horizontal scroll speed below which a released scroll counts as settled.
	/// </summary>
	[SerializeField]
	private float settleSpeedThreshold;

	private HorizontalScrollSnap scrollSnap;

	/// <summary>
	/// Index of the centered plane, shared by allPlanes and planeIcons.
	/// </summary>
	private int currentPlaneIndex;

	private readonly List<PlaneIcon> planeIcons = new List<PlaneIcon>();

	private readonly List<PlaneBundleTitle> bundleTitles = new List<PlaneBundleTitle>();

	private readonly List<Plane> allPlanes = new List<Plane>();

	private readonly List<PlaneBundleDot> bundleDots = new List<PlaneBundleDot>();

	/// <summary>
	/// Set from a drag start or an icon click until the scroll settles. It selects hovered rather
	/// than selected padding and scale, and it keeps every icon in 2D.
	/// </summary>
	private bool isSelecting;

	private float timeNotSelecting;


	/// <summary>
	/// Returns early when a snap exists. It needs Awake to have filled planeIcons, since it gives
	/// each icon its scroll item.
	/// </summary>
	public void Construct()
	{
		if (this.scrollSnap != null)
		{
			return;
		}

		this.scrollSnap = Instantiate(this.scrollSnapPrefab, this.transform);
		this.scrollSnap.OnDragStart += this.OnScrollSnapDragStart;

		foreach (var icon in this.planeIcons)
		{
			icon.ScrollItem = Instantiate(this.hiddenPlaneScrollItemPrefab, this.transform).GetComponent<RectTransform>();
			this.scrollSnap.AddChild(icon.ScrollItem.gameObject);
		}

		// The visible icons live under the snap while it exists.
		this.planeIconsContainer.SetParent(this.scrollSnap.transform);
	}


	public void Destruct()
	{
		// The container is reparented first so the icons are not destroyed along with the snap.
		this.planeIconsContainer.SetParent(this.transform);

		if (this.scrollSnap != null)
		{
			Destroy(this.scrollSnap.gameObject);
		}
	}


	/// <summary>
	/// Jumps to a plane without animating. It sets offsets, scales and dots instantly and runs
	/// LateUpdate once so the icons are placed this frame. It then gives each icon a pop-in delay
	/// based on its distance from the target.
	/// </summary>
	public void GotoPlane(Plane plane)
	{
		this.currentPlaneIndex = this.allPlanes.IndexOf(plane);
		this.scrollSnap.StartingScreen = this.currentPlaneIndex;
		this.scrollSnap.GoToScreen(this.currentPlaneIndex);

		this.UpdatePlaneIconsOffsets(true);
		this.UpdateBundleDots(true);

		this.LateUpdate();

		const float visualPopinDuration = 0.05f;

		int targetPlaneIndex = this.allPlanes.IndexOf(plane);
		for (int i = 0; i < this.planeIcons.Count; i++)
		{
			// Example: with target 2, icons 0, 2 and 7 get delays of 0.1, 0 and 0.15 seconds.
			int distanceToTargetPlane = Mathf.Min(3, Mathf.Abs(i - targetPlaneIndex)); // cap at last visible plane
			float delay = distanceToTargetPlane * visualPopinDuration;

			this.planeIcons[i].VisualIcon.gameObject.SetActive(false);
			this.planeIcons[i].VisualIcon.SetPopinAnimationDelay(delay);
			this.planeIcons[i].VisualIcon.gameObject.SetActive(true);
		}

		this.bundleTitles.ForEach(x => x.AnimatedWidget.Hide(false));
	}


	public void UpdateIconVisuals()
	{
		this.planeIcons.ForEach(x => x.VisualIcon.UpdateVisuals());
	}


	public void PunchRenderImageScale()
	{
		this.planeIcons[this.currentPlaneIndex].VisualIcon.Punch3DScale();
	}


	public void UpdateCenteredPlaneColors(PlaneSkin skin)
	{
		this.planeIcons[this.currentPlaneIndex].VisualIcon.UpdateVisuals(skin);
	}


	/// <summary>
	/// Titles gather their icons by bundle, so the icons must be built first.
	/// </summary>
	private void Awake()
	{
		this.ConstructPlaneVisualIcons();
		this.ConstructBundleTitles();
		this.ConstructBundleDots();
	}


	private void LateUpdate()
	{
		foreach (var icon in this.planeIcons)
		{
			// Takes the world point half the item's width to the right of its pivot. That point is
			// then expressed in the icon parent's space so it can be written to localPosition.
			Vector2 predDocked = icon.ScrollItem.TransformPoint(Vector3.right * 0.5f * icon.ScrollItem.sizeDelta.x);

			var iconTransform = icon.VisualIcon.transform;
			var parentTransform = iconTransform.parent;

			icon.ScrollPosition = parentTransform.InverseTransformPoint(predDocked);
		}

		// The icon whose scroll x is closest to zero becomes current. The strict comparison means
		// a tie keeps the lower index.
		if (this.isSelecting)
		{
			var closestPlaneIndex = 0;
			var smallestDeltaFromCenter = float.MaxValue;
			for (int i = 0; i < this.planeIcons.Count; i++)
			{
				var planeIcon = this.planeIcons[i];
				var deltaFromCenter = Mathf.Abs(planeIcon.ScrollPosition.x);
				if (deltaFromCenter < smallestDeltaFromCenter)
				{
					closestPlaneIndex = i;
					smallestDeltaFromCenter = deltaFromCenter;
				}
			}

			if (this.currentPlaneIndex != closestPlaneIndex)
			{
				// Crossing into another bundle lengthens the offset tween from 0.1 s to 0.3 s.
				var switchedBundle = this.planeIcons[closestPlaneIndex].Plane.Bundle != this.planeIcons[this.currentPlaneIndex].Plane.Bundle;

				this.currentPlaneIndex = closestPlaneIndex;

				this.UpdateBundleDots(false);
				this.UpdatePlaneIconsOffsets(false, switchedBundle);

				this.PlayScrollTickSound();
			}
		}

		// Only x follows the scroll; each icon keeps its y and z.
		for (int i = 0; i < this.planeIcons.Count; i++)
		{
			var planeIcon = this.planeIcons[i];
			var targetX = planeIcon.ScrollPosition.x + planeIcon.OffsetX;

			planeIcon.VisualIcon.transform.localPosition = planeIcon.VisualIcon.transform.localPosition.SetX(targetX);
		}

		if (this.isSelecting)
		{
			// Settling needs both the snap pointer and mouse button 0 to be up for more than 0.4
			// s, and the scroll's x speed to be under the threshold. Any press resets the timer.
			if (!this.scrollSnap._pointerDown && !Input.GetMouseButton(0))
			{
				this.timeNotSelecting += Time.deltaTime;
				if (this.timeNotSelecting > 0.4f)
				{
					if (Mathf.Abs(this.scrollSnap._scroll_rect.velocity.x) < this.settleSpeedThreshold)
					{
						// With isSelecting cleared, the rerun shows the current icon in 3D with
						// the selected padding and scale.
						this.isSelecting = false;
						this.UpdatePlaneIconsOffsets();
						this.bundleTitles.ForEach(x => x.AnimatedWidget.Hide(false));
						if (this.OnPlaneCentered != null)
							this.OnPlaneCentered(this.CenteredPlane);
					}
				}
			}
			else
			{
				this.timeNotSelecting = 0.0f;
			}
		}
	}


	private void OnScrollSnapDragStart()
	{
		this.isSelecting = true;
		this.UpdatePlaneIconsOffsets();
		this.ShowAllBundleTitles();

		if (this.OnScrollBegin != null)
			this.OnScrollBegin();
	}


	/// <summary>
	/// Acts like a drag start, then scrolls the snap to the clicked plane's page. LateUpdate makes
	/// it current once it is nearest the centre.
	/// </summary>
	private void OnVisualPlaneIconClicked(Plane clickedPlane)
	{
		this.isSelecting = true;
		this.timeNotSelecting = 0f;
		this.UpdatePlaneIconsOffsets();
		this.ShowAllBundleTitles();

		if (this.OnScrollBegin != null)
			this.OnScrollBegin();

		int targetPlaneIndex = this.allPlanes.IndexOf(clickedPlane);
		this.scrollSnap.GoToScreen(targetPlaneIndex);
	}


	/// <summary>
	/// Both lists grow in the same order here. The template is destroyed once every plane has been
	/// cloned.
	/// </summary>
	private void ConstructPlaneVisualIcons()
	{
		this.allPlanes.AddRange(Plane.LoadAll());

		foreach (var plane in this.allPlanes)
		{
			var icon = new PlaneIcon();
			icon.Plane = plane;

			icon.VisualIcon = Instantiate(this.planeIconVisualTemplate, this.planeIconsContainer);
			icon.VisualIcon.Initialize(plane);
			icon.VisualIcon.OnClick += this.OnVisualPlaneIconClicked;

			this.planeIcons.Add(icon);
		}
		Destroy(this.planeIconVisualTemplate.gameObject);
	}


	/// <summary>
	/// One title per library bundle, given the icons whose plane is in that bundle.
	/// </summary>
	private void ConstructBundleTitles()
	{
		foreach (var bundle in PlaneBundleLibrary.Instance.Bundles)
		{
			var title = Instantiate(this.bundleTitleTemplate, this.planeIconsContainer);

			var associatedIcons = new List<PlaneIconVisual>();
			this.planeIcons.FindAll(x => x.Plane.Bundle == bundle).ForEach(x => associatedIcons.Add(x.VisualIcon)); // collect the plane visual icons

			title.Initialize(bundle, associatedIcons);

			this.bundleTitles.Add(title);
		}
		Destroy(this.bundleTitleTemplate.gameObject);
	}


	/// <summary>
	/// One dot per bundle in library order, cloned beside the template under its parent.
	/// </summary>
	private void ConstructBundleDots()
	{
		foreach (var bundle in PlaneBundleLibrary.Instance.Bundles)
		{
			var dot = Instantiate(this.bundleDotTemplate, this.bundleDotTemplate.transform.parent);

			dot.Initialize(bundle);

			this.bundleDots.Add(dot);
		}
		Destroy(this.bundleDotTemplate.gameObject);
	}


	/// <summary>
	/// Icons left of the current one get minus padding and icons right of it get plus padding.
	/// Every icon also shifts 150 per bundle index away from the centered bundle, and the current
	/// icon stays at 0. Example: with padding 20 and the centre in bundle 1, a right-hand icon in
	/// bundle 2 gets 170 and a left-hand icon in bundle 0 gets -170.
	/// </summary>
	private void UpdatePlaneIconsOffsets(bool instant = false, bool switchedBundle = false)
	{
		for (int i = 0; i < this.planeIcons.Count; i++)
		{
			var icon = this.planeIcons[i];

			// Only the current icon is in 3D, and only outside selection.
			if (i == this.currentPlaneIndex && !this.isSelecting)
			{
				icon.VisualIcon.Show3D();
			}
			else
			{
				icon.VisualIcon.Hide3D();
			}

			var padding = this.isSelecting ? this.hoveredPadding : this.selectedPadding;

			var bundleIndexOfCentered = this.planeIcons[currentPlaneIndex].Plane.Bundle.BundleIndex;
			var bundleIndexOfIcon = this.planeIcons[i].Plane.Bundle.BundleIndex;
			var bundleIndexDifference = bundleIndexOfIcon - bundleIndexOfCentered;

			const float padingBetweenBundles = 150f;

			var targetOffsetX = 0f;
			if (i < currentPlaneIndex)
			{
				targetOffsetX = -padding + (bundleIndexDifference * padingBetweenBundles);
			}
			else if (i > currentPlaneIndex)
			{
				targetOffsetX = padding + (bundleIndexDifference * padingBetweenBundles);
			}

			var targetScale = this.defaultScale;
			if (i == this.currentPlaneIndex)
			{
				targetScale = this.isSelecting ? this.hoveredScale : this.selectedScale;
			}

			// Killing this icon's tweens first lets a new call replace running offset and scale
			// tweens instead of competing with them.
			DOTween.Kill(icon);
			if (!instant)
			{
				var duration = switchedBundle ? 0.3f : 0.1f;

				DOTween.To(
					() => icon.OffsetX,
					newOffsetX => icon.OffsetX = newOffsetX,
					targetOffsetX,
					duration)
					.SetTarget(icon)
					.SetEase(Ease.OutSine);

				DOTween.To(
					() => icon.VisualIcon.transform.localScale.x,
					newScale => icon.VisualIcon.transform.localScale = Vector3.one * newScale,
					targetScale,
					0.1f)
					.SetTarget(icon)
					.SetEase(Ease.OutSine);
			}
			else
			{
				icon.OffsetX = targetOffsetX;
				icon.VisualIcon.transform.localScale = Vector3.one * targetScale;
			}
		}
		// Drawing the current icon last puts it on top of its siblings.
		this.planeIcons[this.currentPlaneIndex].VisualIcon.transform.SetAsLastSibling();
	}


	private void ShowAllBundleTitles()
	{
		this.bundleTitles.ForEach(x => x.AnimatedWidget.Show(false));
	}


	/// <summary>
	/// Only the dot of the current plane's bundle is active.
	/// </summary>
	private void UpdateBundleDots(bool instant)
	{
		var targetPlane = this.planeIcons[this.currentPlaneIndex].Plane;

		for (int i = 0; i < this.bundleDots.Count; i++)
		{
			var isTargetBundle = targetPlane.Bundle == this.bundleDots[i].Bundle;

			this.bundleDots[i].SetActive(isTargetBundle, instant);
		}
	}


	[SerializeField]
	private float minimalTimeBetweenTicks = 0.01f;

	private float timeLastTick;

	/// <summary>
	/// Caps ticks at one per minimalTimeBetweenTicks seconds when the index changes several times
	/// in quick succession.
	/// </summary>
	private void PlayScrollTickSound()
	{
		if (Time.time < this.timeLastTick + this.minimalTimeBetweenTicks)
		{
			return;
		}

		Audio.PlaySound(this.scrollTickSound);

		this.timeLastTick = Time.time;
	}
}
