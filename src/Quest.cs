/// <summary>
/// Quest identifiers that mix explicit and implicit values; None is -1.
/// </summary>
public enum Quest {
  None = -1,
  CompleteIntroduction,
  FlushFire,
  SeenNotificationPermission = 200,
  /// <summary>
  /// Implicit members count up from the one before, so AchieveMaxStarsOnAnyLevel is 3 and so on up
  /// to OpenShop at 6.
  /// </summary>
  FinishAnyLevel = 2,
  AchieveMaxStarsOnAnyLevel,
  UnlockPlane,
  SwitchPlane,
  OpenShop,
  OpenSettings = 8,
  OpenMissions = 105,
  /// <summary>
  /// Counting resumes from 9, so VisitAnyPackReward through SeenStarterPackOffer take 10 to 13.
  /// </summary>
  PlaySurvival = 9,
  VisitAnyPackReward,
  CompleteIntroductionCinematic,
  AchieveMaxStarsOnAnyPack,
  SeenStarterPackOffer,
  SeenSwitchControls = 107,
  /// <summary>
  /// PlayCompetitive follows SeenSwitchControls (107), so its value is 108.
  /// </summary>
  PlayCompetitive,
  BuyDoubleCoins = 100,
  BuyUnlimitedFuel = 201,
  BuyFirstReviveFree = 202,
  BuyStarterPack = 102,
  SeenRateOurGame = 103,
  SeenCloudSaveReminder = 109,
  Subscribe = 104,
  VisitedFacebook = 106,
}
