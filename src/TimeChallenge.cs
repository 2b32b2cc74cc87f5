/// <summary>
/// Time medals valued from Gold 0 to None 3, plus a contract that maps durations to medals, with
/// checkIfUnlocked defaulting to true.
/// </summary>
public enum TimeMedal
{
  Gold,
  Silver,
  Bronze,
  None
}

public interface ITimeChallenge
{
  TimeMedal GetTimeMedal(float duration, bool checkIfUnlocked = true);

  float GetMedalDuration(TimeMedal medal);
}
