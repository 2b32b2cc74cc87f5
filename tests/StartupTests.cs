using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The real start-up chain, from the first scene to the first state, over the player's scenes.</summary>
public class StartupTests : EngineTest
{
    [Fact]
    public void ReturningPlayerStartsOnTheTitleScreen()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Persistence.CompleteQuest(Quest.CompleteIntroduction);
        var logged = new List<string>();
        Application.LogCallback onLog = (condition, stack, type) =>
        {
            if (type == LogType.Exception || type == LogType.Error)
                logged.Add(condition + "\n" + stack);
        };
        Application.logMessageReceived += onLog;
        try
        {
            GameScenes.Register();
            GameScenes.Start();
            Engine.RunFrames(120, 1f / 60f);
        }
        finally
        {
            Application.logMessageReceived -= onLog;
        }

        Assert.Empty(logged);
        Assert.IsType<EnterState>(Object.FindObjectOfType<GameFSM>().CurrentState);
        Assert.True(EnterScreen.Instance.IsShowing);
        Assert.Contains(DeltaDNA.DDNA.Instance.RecordedEvents, e => e.Key == "gameInitialized");
    }
}
