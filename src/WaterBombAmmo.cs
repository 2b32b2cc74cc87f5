/// <summary>
/// Represents how water bomb ammunition is saved within the WaterTank visual components.
/// </summary>
public struct WaterBombAmmo
{
    /// <summary>
    /// Records the theme active when the bomb was gained, so a bomb keeps its colors after the
    /// theme changes.
    /// </summary>
    public WaterBombAmmo(Theme obtainedInTheme)
    {
        ObtainedInTheme = obtainedInTheme;
    }

    /// <summary>
    /// The theme in which this water bomb was obtained in.
    /// </summary>
    public Theme ObtainedInTheme { get; private set; }
}
