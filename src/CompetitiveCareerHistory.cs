/// <summary>
/// One month-and-year entry of competitive results; stars stay -1 when built without them, and
/// HasPlayed reads -1 as not played.
/// </summary>
public class CompetitiveCareerHistory
{
	public readonly int Stars = -1;

	public bool HasPlayed
	{
		get
		{
			return Stars != -1;
		}
	}

	public readonly int Month;

	public readonly int Year;

	public CompetitiveCareerHistory(int month, int year, int stars)
		: this(month, year)
	{
		Stars = stars;
	}

	public CompetitiveCareerHistory(int month, int year)
	{
		Month = month;
		Year = year;
	}
}
