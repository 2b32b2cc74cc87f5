using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs coroutines and delayed actions for code that has no MonoBehaviour of its own, or whose
/// object may be switched off before the action is due. Everything runs on one hidden host object
/// that is created on first use and kept across scene loads.
/// </summary>
public static class CoroutineHelper
{
    private static Host host;

    /// <summary>
    /// Calls action after the given seconds. Scaled game time is used unless real is set, in which
    /// case the delay also runs while Time.timeScale is 0. With pauseWithApplication, the seconds
    /// the application spends paused (in the background, e.g. while a web page or Facebook has
    /// taken over) do not count towards a real-time delay.
    /// </summary>
    public static Coroutine Delay(float seconds, Action action, bool real = false, bool pauseWithApplication = false)
    {
        return Start(DelayOverTime(seconds, action, real, pauseWithApplication));
    }

    /// <summary>
    /// Calls action on the next frame.
    /// </summary>
    public static Coroutine DelayFrame(Action action)
    {
        return Start(DelayFrameOverTime(action));
    }

    public static Coroutine Start(IEnumerator routine)
    {
        return GetHost().StartCoroutine(routine);
    }

    /// <summary>
    /// Stops a coroutine started here; null or finished coroutines are ignored.
    /// </summary>
    public static void Stop(Coroutine routine)
    {
        if (routine == null || host == null)
        {
            return;
        }

        host.StopCoroutine(routine);
    }

    private static Host GetHost()
    {
        if (host == null)
        {
            var hostObject = new GameObject("CoroutineHelper");
            UnityEngine.Object.DontDestroyOnLoad(hostObject);
            host = hostObject.AddComponent<Host>();
        }

        return host;
    }


    private static IEnumerator DelayOverTime(float seconds, Action action, bool real, bool pauseWithApplication)
    {
        if (real)
        {
            float start = Time.realtimeSinceStartup;
            float pausedAtStart = host.PausedSeconds;

            while (true)
            {
                float elapsed = Time.realtimeSinceStartup - start;
                if (pauseWithApplication)
                {
                    if (host.IsApplicationPaused)
                    {
                        yield return null;
                        continue;
                    }
                    elapsed -= host.PausedSeconds - pausedAtStart;
                }

                if (elapsed >= seconds)
                {
                    break;
                }

                yield return null;
            }
        }
        else
        {
            yield return new WaitForSeconds(seconds);
        }

        if (action != null)
        {
            action();
        }
    }

    private static IEnumerator DelayFrameOverTime(Action action)
    {
        yield return null;

        if (action != null)
        {
            action();
        }
    }

    /// <summary>
    /// The object the coroutines run on. It also keeps count of the real time the application
    /// has spent paused.
    /// </summary>
    private class Host : MonoBehaviour
    {
        private float pausedAt;

        public bool IsApplicationPaused { get; private set; }

        public float PausedSeconds { get; private set; }

        private void OnApplicationPause(bool pause)
        {
            if (pause == IsApplicationPaused)
            {
                return;
            }

            IsApplicationPaused = pause;

            if (pause)
            {
                pausedAt = Time.realtimeSinceStartup;
            }
            else
            {
                PausedSeconds += Time.realtimeSinceStartup - pausedAt;
            }
        }
    }
}
