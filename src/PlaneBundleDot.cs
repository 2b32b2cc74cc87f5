/*
 * Marks one plane bundle as a page dot. It registers each plane in the bundle and each plane's
 * skins with a new-reward badge, and shows that badge only while the dot is inactive.
 */
using UnityEngine;

public class PlaneBundleDot : TweeningPageDot
{
	public PlaneBundle Bundle { get; private set; }

	[SerializeField]
	private NewRewardWidget newRewardWidget;


	public void Initialize(PlaneBundle bundle)
	{
		this.Bundle = bundle;

		foreach (var plane in bundle.Planes)
		{
			this.newRewardWidget.AddReward(plane, false);

			foreach (var skin in plane.Skins)
			{
				this.newRewardWidget.AddReward(skin, false);
			}
		}

		this.newRewardWidget.UpdateVisibility();
	}


	public override void SetActive(bool active, bool instant)
	{
		base.SetActive(active, instant);
		// The badge is hidden on the current bundle's dot and shown on all other dots.
		this.newRewardWidget.gameObject.SetActive(!active);
	}
}
