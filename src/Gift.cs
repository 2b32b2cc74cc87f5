/*
 * Represents one gift from the server, which can carry coins, a reward keyword or both, and Redeem
 * grants each part that is present. Coins go through a reward Transaction, followed by the top
 * bar's coin tween when that screen exists. The keyword is looked up across planes, plane skins,
 * profile titles and avatars, and the first match is unlocked through analytics and Persistence.
 */
using System.Linq;
using UnityEngine;

[System.Serializable]
public class Gift
{
	public int Coins;
	public string RewardKey;
	public bool IsRedeemed;

	public void Redeem ()
	{
		// A gift already flagged as redeemed grants nothing. Zero or negative Coins skip the coin
		// part, and a null or empty key skips the reward part.
		if (IsRedeemed) return;
		if (Coins > 0) GiftCoins();
		if (!string.IsNullOrEmpty(RewardKey)) GiftReward(RewardKey);
	}

	private void GiftCoins ()
	{
		Transaction trans = new Transaction(TransactionName.CUSTOMER_SERVICE_GIFT, 0, Coins);
		trans.Process(TransactionType.REWARD);
		if (AbstractScreen<TopBarScreen>.Instance != null) AbstractScreen<TopBarScreen>.Instance.TweenCoins();
	}

	private void GiftReward (string reward)
	{
		var planes = Plane.LoadAll();

		// The search order settles overlaps: a keyword shared by a plane and a skin unlocks only
		// the plane. When nothing matches, the code only logs an error.
		var plane = planes.FirstOrDefault(p => p.RewardTitle.Keyword == RewardKey);
		if (plane != null) { GiftPlane(plane); return; }

		var skin = planes.SelectMany(p => p.Skins).FirstOrDefault(s => s.RewardTitle.Keyword == RewardKey);
		if (skin != null) { GiftPlaneSkin(skin); return; }

		var title = ProfileTitle.LoadAll().FirstOrDefault(p => p.RewardTitle.Keyword == RewardKey);
		if (title != null) { GiftProfileTitle(title); return; }

		var avatar = ProfileAvatar.LoadAll().FirstOrDefault(p => p.RewardTitle.Keyword == RewardKey);
		if (avatar != null) { GiftProfileAvatar(avatar); return; }

		Debug.LogError("Gifts reward key (" + RewardKey + ") is not a plane nor a plane skin");
	}

	private void GiftProfileAvatar (ProfileAvatar avatar)
	{
		Analytics.Service.DispatchProfileAvatarUnlocked(avatar);
		Persistence.BuyReward(avatar);
		Persistence.SetRewardAchievement(avatar.RewardTitle.Keyword, true);
	}

	private void GiftProfileTitle (ProfileTitle title)
	{
		Analytics.Service.DispatchProfileTitleUnlocked(title);
		Persistence.BuyReward(title);
		Persistence.SetRewardAchievement(title.RewardTitle.Keyword, true);
	}

	private void GiftPlane (Plane plane)
	{
		Analytics.Service.DispatchPlaneUnlocked(plane);
		Persistence.BuyReward(plane);
		Persistence.SetRewardAchievement(plane.RewardTitle.Keyword, true);
	}

	private void GiftPlaneSkin (PlaneSkin skin)
	{
		Analytics.Service.DispatchSkinUnlocked(skin);
		Persistence.BuyReward(skin);
		Persistence.SetRewardAchievement(skin.RewardTitle.Keyword, true);
	}
}
