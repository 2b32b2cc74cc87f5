using System;
using UnityEngine;
using Xunit;

/// <summary>The game's store, ad, sign-in and cloud-save services over the SDK stand-ins.</summary>
public class ServicesTests : GameDataTest
{
    public ServicesTests()
    {
        // As the splash scene starts the services.
        Analytics.Initialize();
        Monetization.Initialize();
        Experience.Initialize();
    }

    [Fact]
    public void PurchaseTheStoreRefusesGrantsNothing()
    {
        // The store as it stands: unpaid (an earlier test may have made it pay).
        UnityEngine.Purchasing.StandardPurchasingModule.Instance().useFakeStoreAlways = false;
        InAppPurchases.Initialize();
        int bought = Persistence.InAppPurchasesCount;
        string result = null;

        // The store refuses, so the failure callback runs within the three 0.02 s frames and no
        // purchase is counted or quest completed.
        InAppPurchases.Purchase(InAppPurchases.ProductID.double_coins, () => result = "paid", () => result = "refused");
        Engine.RunFrames(3, 0.02f);

        Assert.Equal("refused", result);
        Assert.False(Persistence.IsQuestCompleted(Quest.BuyDoubleCoins));
        Assert.Equal(bought, Persistence.InAppPurchasesCount);
        // The refusal ended the purchase, so the next one is not blocked as "in progress".
        InAppPurchases.Purchase(InAppPurchases.ProductID.coins_10k, null, () => result = "refused again");
        // No frames run between the call and this check, so the second refusal arrives during the
        // call itself.
        Assert.Equal("refused again", result);
    }

    [Fact]
    public void RewardedAdThatIsNotAvailableFailsAndRewardsNothing()
    {
        Advertisement.Initialize();
        Advertisement.FailReason? failed = null;
        bool rewarded = false;

        Advertisement.PlayAd(AdType.Rewarded, AdPlacement.UPGRADE_ACTIVATE, () => rewarded = true, reason => failed = reason);
        Engine.RunFrames(60, 0.05f);

        Assert.False(rewarded);
        Assert.Equal(Advertisement.FailReason.Unknown, failed);
    }

    [Fact]
    public void DeviceLoginSetsTheUserId()
    {
        Authentication.Initialize();
        // Three frames let the device login finish before its result is read.
        Engine.RunFrames(3, 0.02f);

        Assert.True(Authentication.IsInitializedTried);
        Assert.True(Authentication.Service.IsAuthenticated());
        Assert.False(string.IsNullOrEmpty(Authentication.Service.LocalUserId));
    }

    [Fact]
    public void ALoadFromACloudWithNoSaveLeavesTheLocalSaveAsItWas()
    {
        Authentication.Initialize();
        Engine.RunFrames(3, 0.02f);
        // CloudSignedIn reports cloud save enabled and succeeds at once, so 20 frames are enough
        // for cloud save to see a signed-in player.
        Authentication.ConnectToService(new CloudSignedIn(), null, null);
        Engine.RunFrames(20, 0.02f);
        Persistence.Coins = 4321;
        // A fixed UTC stamp keeps the check free of the local time zone; the value read back is
        // converted to UTC before comparing.
        var stamp = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        Persistence.Timestamp = stamp;
        bool? loaded = null;

        CloudSave.LoadFromCloud(ok => loaded = ok);
        Engine.RunFrames(5, 0.02f);

        // The cloud holds no save, so the callback gets false and the local coins and timestamp
        // stay untouched.
        Assert.False(loaded);
        Assert.Equal(4321, Persistence.Coins);
        Assert.Equal(stamp, Persistence.Timestamp.ToUniversalTime());
    }

    [Fact]
    public void PlannedCloudSaveWaitsGameTimeAndSendsOneSaveHoldingTheProgress()
    {
        Authentication.Initialize();
        Engine.RunFrames(3, 0.02f);
        Authentication.ConnectToService(new CloudSignedIn(), null, null);
        Engine.RunFrames(20, 0.02f);
        Persistence.Coins = 777;
        // A save planned in an earlier test died with its world.
        typeof(CloudSave).Set("isCloudSavePlanned", false);
        int sent = GameSparks.Core.GS.SentRequests.Count;
        // At half time scale the 1 s game-time delay needs 2 s of real frames, that is 100 frames
        // of 0.02 s.
        Time.timeScale = 0.5f;

        CloudSave.SaveToCloud(1f);
        // Called while a save is already planned, this zero-delay call sends nothing of its own,
        // as the unchanged count after 95 frames shows.
        CloudSave.SaveToCloud(0f);
        // 95 frames are 1.9 s, only 0.95 s of game time, so the planned save has not gone out yet.
        Engine.RunFrames(95, 0.02f);
        Assert.Equal(sent, GameSparks.Core.GS.SentRequests.Count);

        // Ten more frames make 2.1 s, past the delay: exactly one request follows, holding the
        // coins set above.
        Engine.RunFrames(10, 0.02f);
        var save = Assert.Single(System.Linq.Enumerable.Skip(GameSparks.Core.GS.SentRequests, sent));
        Assert.Contains("SET_SAVE", save);
        Assert.Contains("777", save);
    }

    [Fact]
    public void LoadedSaveObjectRestoresTheProgressAndExportsItAgain()
    {
        Authentication.Initialize();
        Engine.RunFrames(3, 0.02f);
        Persistence.Coins = 500;
        SaveObject save = Persistence.GenerateSaveObject();
        Persistence.Coins = 7;

        // Loading the object generated at 500 coins overwrites the 7 set in between, and a fresh
        // export carries 500 again.
        Persistence.LoadSaveObject(save);

        Assert.Equal(500, Persistence.Coins);
        Assert.Contains(Persistence.GenerateSaveObject().Ints, i => i.Key == "Coins" && i.Value == 500);
    }

    /// <summary>A player signed in with cloud save, with no Facebook login.</summary>
    class CloudSignedIn : IAuthenticationService
    {
        public string LocalUserId => "cloud-player";
        public bool IsCloudSaveEnabled => true;
        public bool IsAuthenticated() => true;
        /// <summary>
        /// Calls the success callback synchronously when one is given; the other members answer in
        /// the same immediate way.
        /// </summary>
        public void Connect(Action onSuccess, Action onFail, string displayName = null) => onSuccess?.Invoke();
        public void Disconnect() { }
        public void Register(string displayName, Action onSuccess, Action onFailed) => onSuccess?.Invoke();
        /// <summary>
        /// Always reports a new user, so no existing device account is found.
        /// </summary>
        public void CheckForExistingDeviceUser(Action<string> onUserExists, Action onIsNewUser, Action onFail) => onIsNewUser?.Invoke();
        public void ChangeDisplayName(string newDisplayName, Action onSuccess, Action onFail) => onSuccess?.Invoke();
    }
}
