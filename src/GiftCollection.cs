/// <summary>
/// Gives JsonUtility the top-level object it needs to read a gifts array.
/// </summary>
public class GiftCollection
{
	public Gift[] gifts;
}
