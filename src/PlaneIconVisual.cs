/*
 * Draws one plane in the picker as a 2D thumbnail or as a 3D render image, tinting each by unlock
 * and buy state. It owns a new-reward badge fed by the plane and its skins, plus skin widgets
 * cloned from a template. Show3D and Hide3D switch the display and move the skins out of or into
 * the badge. They also toggle whether button clicks raise OnClick with the plane.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PlaneIconVisual : MonoBehaviour
{
	public event Action<Plane> OnClick;

	[Header("References")]

	[SerializeField]
	private AnimatedWidget animatedContainer;

	[SerializeField]
	private AnimatedButton animatedButton;

	[SerializeField]
	private NewRewardWidget newReward;

	[SerializeField]
	private PlaneThumbnailImage planeImage;

	[SerializeField]
	private RawImage renderImage;

	[Space]

	[SerializeField]
	private AnimatedWidget skinsContainer;

	[SerializeField]
	private PlaneIconSkin skinTemplate;

	[Header("Settings")]

	[SerializeField]
	private Color buyColor;

	[SerializeField]
	private Color lockedColor;

	[SerializeField]
	private Color lockedSkinColor;


	private List<IReward> skinRewards = new List<IReward>();
	private List<PlaneIconSkin> skinWidgets = new List<PlaneIconSkin>();
	private Plane plane;

	/// <summary>
	/// Stays None until the first Show3D or Hide3D. While None, UpdateSkinsVisibility passes true
	/// to Hide.
	/// </summary>
	private enum State
	{
		None,
		In3D,
		NotIn3D
	}

	private State state;


	/// <summary>
	/// Meant to run once, because the skin template is destroyed after one widget is cloned per
	/// skin.
	/// </summary>
	public void Initialize(Plane plane)
	{
		this.plane = plane;

		this.planeImage.SetPlane(plane, plane.RewardSprite);
		this.newReward.AddReward(plane, false);

		foreach (var skin in plane.Skins)
		{
			this.newReward.AddReward(skin, false);

			this.skinRewards.Add(skin);

			var widget = Instantiate(this.skinTemplate, this.skinTemplate.transform.parent);
			widget.Initialize(skin);
			this.skinWidgets.Add(widget);
		}

		Destroy(this.skinTemplate.gameObject);

		this.UpdateVisuals();
	}


	public void SetPopinAnimationDelay(float delay)
	{
		this.animatedContainer.ShowDelay = delay;
	}


	/// <summary>
	/// The thumbnail is white when the plane is unlocked, buyColor when it is buyable or a
	/// starter-pack reward, and lockedColor otherwise. The render image follows the plane's state,
	/// or a locked skin's state when the plane is buyable, a starter-pack reward or unlocked.
	/// </summary>
	public void UpdateVisuals(PlaneSkin skin = null)
	{
		var isPlaneUnlocked = RewardHelper.IsUnlocked(this.plane);

		if (isPlaneUnlocked)
		{
			this.planeImage.Color = Color.white;
		}
		else if (RewardHelper.IsBuyable(this.plane) || this.plane.RewardRequirement.IsRewardForStarterPack())
		{
			this.planeImage.Color = this.buyColor;
		}
		else // requirements not met
		{
			this.planeImage.Color = this.lockedColor;
		}

		var setColorOfTargetReward = new Action<IReward>((targetReward) =>
		{
			if (RewardHelper.IsUnlocked(targetReward))
			{
				this.renderImage.color = Color.white;
			}
			else if (targetReward is PlaneSkin)
			{
				this.renderImage.color = this.lockedSkinColor;
			}
			else if (RewardHelper.IsBuyable(targetReward) || targetReward.RewardRequirement.IsRewardForStarterPack())
			{
				this.renderImage.color = this.buyColor;
			}
			else // requirements not met
			{
				this.renderImage.color = this.lockedColor;
			}
		});

		if (skin == null || RewardHelper.IsUnlocked(skin))
		{
			setColorOfTargetReward(this.plane);
		}
		else if (RewardHelper.IsBuyable(this.plane) 
			|| this.plane.RewardRequirement.IsRewardForStarterPack()
			|| RewardHelper.IsUnlocked(this.plane)) // show unlocked skin's active (but not purchased) state if the plane is either buyable, unlocked, or a starter pack
		{
			setColorOfTargetReward(skin);
		}
		else
		{
			this.renderImage.color = this.lockedColor;
		}

		this.skinWidgets.ForEach(x => x.UpdateLocked());
		this.newReward.UpdateVisibility();
		this.UpdateSkinsVisibility();
	}


	public void Show3D()
	{
		this.state = State.In3D;

		this.planeImage.gameObject.SetActive(false);
		this.renderImage.gameObject.SetActive(true);

		// In 3D the skins stop counting toward the badge, and clicks are unhooked so the centered
		// icon raises no OnClick.
		this.skinRewards.ForEach(x => this.newReward.RemoveReward(x, false));
		this.newReward.UpdateVisibility();

		this.UpdateSkinsVisibility();

		this.animatedButton.OnClick -= this.OnButtonClicked;
	}


	public void Hide3D()
	{
		this.state = State.NotIn3D;

		this.renderImage.gameObject.SetActive(false);
		this.planeImage.gameObject.SetActive(true);

		this.skinRewards.ForEach(x => this.newReward.AddReward(x, false));
		this.newReward.UpdateVisibility();

		this.UpdateSkinsVisibility();

		// Removing the handler first keeps repeated Hide3D calls from subscribing it twice.
		this.animatedButton.OnClick -= this.OnButtonClicked;
		this.animatedButton.OnClick += this.OnButtonClicked;
	}


	public void Punch3DScale()
	{
		this.renderImage.transform.DOKill();
		this.renderImage.transform.DOPunchScale(Vector3.one * 0.1f, 0.1f, 5, 1f);
	}


	private void OnButtonClicked()
	{
		if (this.OnClick != null)
			this.OnClick(this.plane);
	}


	/// <summary>
	/// The skins row shows only for an unlocked plane in 2D.
	/// </summary>
	private void UpdateSkinsVisibility()
	{
		var isPlaneUnlocked = RewardHelper.IsUnlocked(this.plane);
		var notIn3D = this.state == State.NotIn3D;
		if (isPlaneUnlocked && notIn3D)
		{
			this.skinsContainer.Show(false);
		}
		else
		{
			this.skinsContainer.Hide(this.state == State.None);
		}
	}
}
