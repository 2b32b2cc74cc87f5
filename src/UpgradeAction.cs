/// <summary>
/// Single upgrade action, ResetFireMeter, valued 0.
/// </summary>
public enum UpgradeAction
{
  ResetFireMeter
}
