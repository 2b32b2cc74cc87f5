using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using UnityEngine;
using Xunit;

/// <summary>
/// A job test's run of the game, from the player's start: its scenes and Resources/, a copy of a
/// save, frames of 1/60 s, and a finger. Each run loads the game, the stand-ins, the player and
/// these tests anew (the game's static state starts fresh, as on a device); the body given to
/// InFreshGame runs there, so it captures nothing.
/// </summary>
public static class PlayerRun
{
    const float FrameSeconds = 1f / 60f;
    const string SaveKey = "PlayerRun.Save";
    /// <summary>Start's save: the one that the test's previous run left, as the app starts again.</summary>
    public const string Again = "";
    static readonly string[] Isolated = { "Game", "Stubs", "Player", "Tests" };

    /// <summary>The exceptions and errors the game logged in this run.</summary>
    public static List<string> Logged { get; } = new List<string>();

    public static void InFreshGame(Action body)
    {
        var context = new Run();
        var tests = context.LoadFromAssemblyPath(typeof(PlayerRun).Assembly.Location);
        var method = tests.ManifestModule.ResolveMethod(body.Method.MetadataToken);
        try
        {
            method.Invoke(method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType, true), null);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
        finally
        {
            // The app quits: the engine writes the player's prefs away.
            context.Assemblies.First(a => a.GetName().Name == "Stubs").GetType("UnityEngine.PlayerPrefs").GetMethod("Save").Invoke(null, null);
        }
    }

    // The game's own assemblies loaded anew; the libraries (xunit, Json.NET) shared.
    sealed class Run : AssemblyLoadContext
    {
        public Run() : base("run")
        {
        }

        protected override Assembly Load(AssemblyName name)
        {
            return Isolated.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
        }
    }

    /// <summary>Starts the player on a copy of the save in player/Saves/&lt;save&gt; (null: a fresh
    /// save; Again: the save the previous run left) and runs frames until the FSM is in the given state.</summary>
    public static void Start(string save, string state)
    {
        string folder = save == Again ? (string)AppContext.GetData(SaveKey) : Path.Combine(Path.GetTempPath(), "job-save-" + Guid.NewGuid().ToString("N"));
        AppContext.SetData(SaveKey, folder);
        Directory.CreateDirectory(folder);
        if (save != null && save != Again)
            foreach (var file in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(Resources.rootPath), "player", "Saves", save)))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        Application.persistentDataPath = folder;
        Application.logMessageReceived += (condition, stackTrace, type) =>
        {
            if (type == LogType.Exception || type == LogType.Error || type == LogType.Assert)
                Logged.Add(condition + "\n" + stackTrace);
        };
        GameScenes.Register();
        GameScenes.Start();
        Until(state);
    }

    public static void Frames(int count)
    {
        Engine.RunFrames(count, FrameSeconds);
        // The splash turns the game's log off, as in a release build: the tests read it.
        Debug.unityLogger.logEnabled = true;
    }

    /// <summary>Runs frames until the FSM is in the named state (at most 20 s of game time).</summary>
    public static void Until(string state)
    {
        for (int i = 0; i < 1200 && State != state; i++)
            Frames(1);
        Assert.True(State == state, "In " + State + ", not " + state + "\n" + string.Join("\n", Logged));
    }

    public static string State => UnityEngine.Object.FindObjectOfType<GameFSM>()?.CurrentState?.GetType().Name;

    /// <summary>A finger touching the screen for a frame.</summary>
    public static void Touch()
    {
        Input.SetMouseButton(0, true);
        Frames(1);
        Input.SetMouseButton(0, false);
        Frames(1);
    }

    /// <summary>Whether the part shows: a finger touches only what does.</summary>
    public static bool Shows(Component part) => part.gameObject.activeInHierarchy;

    /// <summary>A part that a finger reaches.</summary>
    public static T Shown<T>(T part) where T : Component
    {
        Assert.True(Shows(part), part.name + " is hidden");
        return part;
    }

    /// <summary>A tap on the button, then the frames its press animation takes.</summary>
    public static void Press(this AnimatedButton button)
    {
        Shown(button).Tap();
        Frames(30);
    }

    public static T Screen<T>() where T : AbstractScreen<T> => AbstractScreen<T>.Instance;

    /// <summary>Starts on the save, touches the title and waits for the menu (after the queue).</summary>
    public static void ToMenu(string save)
    {
        Start(save, "EnterState");
        Touch();
        Until("MenuState");
    }

    /// <summary>A tap on the back button.</summary>
    public static void Back() => Screen<BackScreen>().Button("backButton").Press();

    /// <summary>The run-start screen's start: the first tap opens the plane slider, the second starts.</summary>
    public static void PressStart()
    {
        Screen<RunStartScreen>().Button("startButton").Press();
        Screen<RunStartScreen>().Button("startButton").Press();
    }

    public static string Text(Component screen, string field) => ((Component)screen.Get(field)).GetComponent<TMPro.TMP_Text>().text;

    /// <summary>Once the register popup shows its form, types the name, submits it and continues.</summary>
    public static void Register(string name)
    {
        Frames(60);
        var register = Screen<RegisterScreen>();
        Shown((TMPro.TMP_InputField)register.Get("displayNameInputField")).text = name;
        register.Button("submitButton").Press();
        Frames(60);
        register.Button("continueButton").Press();
    }

    /// <summary>Once the pending popup shows its success or failure, a tap on its continue button.</summary>
    public static void ContinuePending()
    {
        Frames(60);
        Assert.True(Screen<PendingScreen>().IsShowing);
        ((List<AnimatedButton>)Screen<PendingScreen>().Get("continueButtons")).First(Shows).Press();
    }

    /// <summary>No exception or error was logged.</summary>
    public static void AssertClean() => Assert.True(Logged.Count == 0, string.Join("\n", Logged));
}
