/// <summary>
/// Three transaction kinds: REWARD 0, INTENT 1 and PURCHASE 2.
/// </summary>
public enum TransactionType
{
  REWARD,
  INTENT,
  PURCHASE
}
