/*
 * Structs that bundle the settings for starting a run and a survival run. They carry analytics
 * screen labels and Action callbacks for moving between states.
 */
using System;

using Newtonsoft.Json;

public struct RunStartParameters
{
  #region Public Variables

  public int FuelPrice;
  public PlaneSkin SelectedSkin;
  public Analytics.ScreenCategory OutOfFuelScreenCategory;
  public Analytics.ScreenName ShopClickOrigin;
  public bool ShopTransition;
  /// <summary>
  /// In a default-constructed struct every Action field is null, FuelPrice is 0 and ShopTransition
  /// is false.
  /// </summary>
  public System.Action GotoStateAfterSuccess;
  public System.Action QueueStateAfterShop;
  public System.Action OnTransition;
  public System.Action QueueStateAfterPlaneSelect;
  
  #endregion
}

public struct SurvivalStartParameters
{
  #region Public Variables

  public PlaneSkin SelectedSkin;
  public SurvivalStage StartStage;
  public Analytics.ScreenName ShopClickOrigin;
  public bool IsRestart;
  public System.Action OnTransition;
  public System.Action QueueStateAfterPlaneSelect;
  
  #endregion
}
