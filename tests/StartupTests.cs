using System;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>The real start-up chain, from the first scene to the first state, run by the player in a
/// process of its own (the game's static state starts fresh, as on a device).</summary>
public class StartupTests
{
    [Fact]
    public void ReturningPlayerStartsOnTheTitleScreen()
    {
        string root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "player", "Saves")))
            root = Path.GetDirectoryName(root);
        var start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardOutput = true,
        };
        foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Player.dll"), "--frames", "120", "--save-from", Path.Combine(root, "player", "Saves", "Returning") })
            start.ArgumentList.Add(arg);
        using var player = Process.Start(start);
        string output = player.StandardOutput.ReadToEnd();
        player.WaitForExit();

        Assert.Equal(0, player.ExitCode);
        Assert.Contains("state: EnterState", output);
        Assert.Contains("Current state: EnterState", output);
        Assert.Contains("EnterScreen", output.Substring(output.IndexOf("Screens showing:", StringComparison.Ordinal)));
        Assert.Contains("analytics: gameInitialized", output);
        Assert.Contains("Exceptions logged: 0,", output);
    }
}
