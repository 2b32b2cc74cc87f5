/*
 * Checks TaskManager's queue: the order of insertion, tasks added while it runs, timeScale held at
 * 0 during processing and restored afterwards, and OnDone firing only once.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class TaskManagerTests : EngineTest
{
    [Fact]
    public void QueuedTasksRunInOrderWithTimeStoppedThenOnDoneFiresOnce()
    {
        var log = new List<string>();
        float scaleDuringTasks = -1f;
        Time.timeScale = 0.5f;
        // Clear is called first because the queue is static.
        TaskManager.Clear();

        TaskManager.AddTask(() => log.Add("second"));
        // Jumps ahead of "second", which was queued earlier.
        TaskManager.AddTask(() => log.Add("first"), instertAtFirst: true);
        TaskManager.AddTask(() =>
        {
            scaleDuringTasks = Time.timeScale;
            log.Add("third");
            // Expected to run before "last" even though it is added later.
            TaskManager.AddTask(() => log.Add("added while running"));
        });
        TaskManager.AddTask(() => log.Add("last"));
        TaskManager.OnDone += () => log.Add("done at " + Time.timeScale);

        TaskManager.Process();
        Engine.RunFrames(3, 0.02f);
        // The second Process call must not run the tasks again or fire OnDone a second time.
        TaskManager.Process();
        Engine.RunFrames(3, 0.02f);

        Assert.Equal(new[] { "first", "second", "third", "added while running", "last", "done at 0.5" }, log);
        // Tasks run with time stopped, while OnDone sees the earlier 0.5 already restored.
        Assert.Equal(0f, scaleDuringTasks);
        Assert.Equal(1f, TaskManager.Progress);
        Assert.False(TaskManager.IsProcessing);
    }
}
