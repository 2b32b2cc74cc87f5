/*
 * Shows one plane skin as locked or unlocked. UpdateLocked switches between two visuals using
 * RewardHelper's unlocked check, so Initialize must set the skin first.
 */
using UnityEngine;


public class PlaneIconSkin : MonoBehaviour
{
	public PlaneSkin Skin { get; private set; }

	[Header("References")]

	[SerializeField]
	private GameObject lockedVisual;

	[SerializeField]
	private GameObject unlockedVisual;


	public void Initialize(PlaneSkin skin)
	{
		this.Skin = skin;
	}


	public void UpdateLocked()
	{
		var isUnlocked = RewardHelper.IsUnlocked(this.Skin);

		this.lockedVisual.SetActive(!isUnlocked);
		this.unlockedVisual.SetActive(isUnlocked);
	}
}
