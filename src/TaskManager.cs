using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// TaskManager splits processing into chunks with smooth progress
public static class TaskManager
{
    const float MAX_PROCESS_TIME_PER_FRAME = 1f / 60f; // The amount of seconds to use for one frame (60FPS).
    public static event Action OnDone; // A callback that is called when all tasks are done
    public static float Progress { get; private set; }
    public static float TimeProcessing { get; private set; }
    public static bool IsProcessing { get; private set; }
    static readonly List<Action> tasks = new List<Action>(); // List of tasks to do

    static Coroutine processRoutine; // Used to keep track of an active routine that is currently running
    static int totalTaskCount; // The amount of tasks to process 
    static float timeScaleAtProcessStart; // The initial time scale value before we processed all tasks (all tasks are processed with a time scale of zero)
    static int tasksProcessed;
    static float previousProgress;
    static int previousTasksProcessed;
    /// <summary>
    /// Add a task to do
    /// </summary>
    /// <param name="task">The task to add</param>
    /// <param name="instertAtFirst">If this should be the first step to do</param>
    public static void AddTask(Action task, bool instertAtFirst = false)
    {
        // Outside play mode a task runs immediately instead of being queued; a null task is
        // skipped.
        if (Application.isPlaying)
        {
            // While processing, new tasks go to the front, so a task added by a running task runs
            // next.
            if (IsProcessing || instertAtFirst)
                tasks.Insert(0, task);
            else
                tasks.Add(task);
        }
        else
        {
            if (task!=null)
                task();
        } 
    }
    /// <summary>
    /// Manually start the processing of all tasks
    /// </summary>
    public static void Process()
    {
        // A second call while processing is ignored. Time scale stays at zero until
        // ProcessOverTime restores it.
        if (IsProcessing)
            return;

        IsProcessing = true;
        tasksProcessed = 0;
        timeScaleAtProcessStart = Time.timeScale;
        TimeProcessing = 0;
        previousProgress = 0;
        previousTasksProcessed = 0;
        Time.timeScale = 0f;

        // Unload unused assets at the very beginning as we may be freeing lots of memory 
        tasks.Insert(0, () => Resources.UnloadUnusedAssets());

        processRoutine = CoroutineHelper.Start(ProcessOverTime());
    }

    /// <summary>
    /// Runs every queued task in one call, with no time scale change and no progress updates.
    /// </summary>
    public static void ProcessInstant()
    {
        if (IsProcessing)
            return;

        IsProcessing = true;

        while (tasks.Count > 0)
        {
            var task = tasks[0];
            tasks.RemoveAt(0);

            if (task == null)
                continue;

            task();
        }

        IsProcessing = false;
        DispatchDoneAndForget();
    }

    /// <summary>
    /// Remaining tasks are kept, so a later Process call continues them.
    /// </summary>
    public static void Pause()
    {
        if (processRoutine != null)
        {
            CoroutineHelper.Stop(processRoutine);
            if (IsProcessing)
                Time.timeScale = timeScaleAtProcessStart;
        }
        
        processRoutine = null;
        IsProcessing = false;
    }

    public static void Clear()
    {
        Pause();
        tasks.Clear();
    }

    static IEnumerator ProcessOverTime()
    {
        var timeFrameStart = Time.realtimeSinceStartup;
        var totalTaskCount = tasks.Count;

        while (tasks.Count > 0)
        {
            var task = tasks[0];
            tasks.RemoveAt(0);

            if (task != null)
                task();

            tasksProcessed++;

            if (tasks.Count == 0) // We don't want to wait a whole frame after executing the last task
                break;

            float timeSinceFrameStart = Time.realtimeSinceStartup - timeFrameStart;
            // Tasks keep running until 1/60 s of real time has passed, then the routine yields a
            // frame.
            if (timeSinceFrameStart >= MAX_PROCESS_TIME_PER_FRAME)
            {
                timeFrameStart = Time.realtimeSinceStartup;

                // Calculate this frame's progress
                totalTaskCount = tasksProcessed + tasks.Count;
                // The total is recomputed each frame because tasks may be added during processing.
                // Only the remaining share of progress is split, so Progress never goes back.
                // Example: previous 0.5 at 10 tasks, now 20 done with 20 left gives 10/30 × 0.5 ≈
                // 0.167, so Progress is about 0.667.
                var progressMade = (float) (tasksProcessed - previousTasksProcessed) / (totalTaskCount - previousTasksProcessed) * (1f - previousProgress);
                Progress = previousProgress + progressMade;
                previousTasksProcessed = tasksProcessed;
                previousProgress = Progress;
                TimeProcessing += Time.unscaledDeltaTime;

                yield return new WaitForEndOfFrame();
            }
        }

        Progress = 1f;
        IsProcessing = false;
        tasksProcessed = tasks.Count;
        Time.timeScale = timeScaleAtProcessStart;
        DispatchDoneAndForget();
    }

    /// <summary>
    /// OnDone is cleared before it is invoked, so each subscriber fires once, and handlers added
    /// during the callback wait for the next run.
    /// </summary>
    static void DispatchDoneAndForget()
    {
        if (OnDone == null)
            return;

        var action = OnDone;
        OnDone = null; // Forget the old OnDone jobs
        action(); // Dispatch 
    }
}
