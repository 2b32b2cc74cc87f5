using Xunit;
using static PlayerRun;

/// <summary>The title screen and the start-of-session queue, from the player's start.</summary>
public class TitleJobTests
{
    [Fact]
    public void ATouchOnTheTitleGoesToTheMenu() => InFreshGame(() =>
    {
        Start("Returning", "EnterState");
        Touch();
        Until("MenuState");
        AssertClean();
    });
}
