/*
 * Enums that name plane statistic keys and three display metrics: Speed, Agility and Fill.
 */
using System;

[Serializable]
public enum PlaneStatistic
{
  /// <summary>
  /// Values are implicit, so inserting or reordering a member renumbers every later one. That
  /// changes the meaning of any integer already stored for them.
  /// </summary>
  Acceleration,
  AutoDeacceleration,
  Drag,
  MinEngineSpeed,
  MaxEngineSpeed,
  SpeedForMostGravity,
  SpeedForMostLift,
  /// <summary>
  /// The seven water members repeat the first seven in the same order, valued 7 to 13 against 0 to
  /// 6.
  /// </summary>
  AccelerationInWater,
  AutoDeaccelerationInWater,
  WaterDrag,
  MinEngineSpeedInWater,
  MaxEngineSpeedInWater,
  SpeedForMostGravityInWater,
  SpeedForMostLiftInWater,
  DiveSpeedMin,
  DiveSpeedMax,
  WaterGainMinSpeed,
  WaterGainTopSpeed,
  WaterFillSpeed,
  WaterTankAmmoMax,
  SteerSpeed,
  LoopingSpeed,
  SteerSpeedInWater,
  LoopingSpeedInWater,
  GravitySpeed,
  FloatSpeed,
  MinWiggleSpeed,
  MaxWiggleSpeed,
  WiggleAmpMin,
  WiggleAmpMax,
  WiggleAmpBasedOnAngle,
  MaxAltitude,
  AltitudeFalloff,
  TrailParticleMinSpeed,
  PropellerSpeedMin,
  PropellerSpeedMax,
  BackflipBombThrowSpeed,
  BombSplashColliderRadius,
  FireMeterAutoIncrease,
  FireMeterFlushEffect,
  FireMeterMissEffect,
  StartAmmoBonus,
  SurvivalScoreMultiplier,
  SpeedBonusPerAmmo
}

public enum PlaneStatisticMetric
{
  Speed,
  Agility,
  Fill
}
