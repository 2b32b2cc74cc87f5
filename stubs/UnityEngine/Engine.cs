// Stand-in for the engine's player loop. It calls the message methods (Awake, OnEnable, Start,
// FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy) by name, runs coroutines and advances
// Time. Engine.RunFrames is the one public way for the player program and the tests to run
// frames; Engine.Reset clears the world between tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Engine
    {
        const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly List<MonoBehaviour> running = new List<MonoBehaviour>();
        static readonly HashSet<MonoBehaviour> awoken = new HashSet<MonoBehaviour>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<GameObject> sceneObjects = new List<GameObject>();
        static float fixedAccumulator;
        static bool inFrame;

        /// <summary>The scene that new objects are created in.</summary>
        public static string CurrentScene { get; set; } = "";

        /// <summary>Called every fixed step, after FixedUpdate, with the step's length (physics).</summary>
        public static event Action<float> FixedStepped;

        /// <summary>Called every frame after Update and the coroutines (tweens and other library loops).</summary>
        public static event Action FrameUpdated;

        /// <summary>Called at the end of Reset, so the other parts of the stand-in (scenes, input,
        /// physics answers) drop what they hold.</summary>
        internal static event Action WorldReset;

        /// <summary>Runs the given number of frames, each of the given length in real seconds.</summary>
        public static void RunFrames(int count, float frameSeconds)
        {
            for (int i = 0; i < count; i++)
                Step(frameSeconds);
        }

        /// <summary>Destroys every object and sets the clock back to zero.</summary>
        public static void Reset()
        {
            foreach (var go in sceneObjects.ToArray())
                if (go.transform.parent == null)
                    Object.DestroyImmediate(go);
            foreach (var o in Object.live.ToArray())
                o.DestroyNow();
            running.Clear();
            awoken.Clear();
            started.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            sceneObjects.Clear();
            fixedAccumulator = 0f;
            Time.ResetClock();
            WorldReset?.Invoke();
        }

        static void Step(float dt)
        {
            inFrame = true;
            Time.Advance(dt);
            fixedAccumulator += Time.deltaTime;
            // This stub runs as many fixed steps as the accumulated time holds, so a 0.1 s frame
            // with fixedDeltaTime 0.02 gives five, whereas Unity also caps a frame's fixed steps
            // through Time.maximumDeltaTime, which this stub lacks.
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                // A behaviour that started running since the last frame gets FixedUpdate here
                // before its Start further down, whereas Unity calls Start before a behaviour's
                // first FixedUpdate.
                foreach (var mb in Snapshot())
                    Send(mb, "FixedUpdate");
                FixedStepped?.Invoke(Time.fixedDeltaTime);
                Time.inFixedStep = false;
            }
            foreach (var mb in Snapshot())
                StartIfNeeded(mb);
            foreach (var mb in Snapshot())
                Send(mb, "Update");
            ResumeCoroutines(false);
            FrameUpdated?.Invoke();
            foreach (var mb in Snapshot())
                Send(mb, "LateUpdate");
            ResumeCoroutines(true);
            inFrame = false;
            ProcessDestroys();
        }

        static List<MonoBehaviour> Snapshot()
        {
            return running.ToList();
        }

        static void StartIfNeeded(MonoBehaviour mb)
        {
            if (started.Contains(mb) || !running.Contains(mb))
                return;
            started.Add(mb);
            var result = Send(mb, "Start");
            if (result is IEnumerator routine)
                StartCoroutine(mb, routine, null);
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var found))
                return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                found = t.GetMethods(InstanceMembers).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 0);
                if (found != null)
                    break;
            }
            methods[(type, name)] = found;
            return found;
        }

        static MethodInfo FindMethod(Type type, string name, Type argument)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(name, InstanceMembers, null, new[] { argument }, null);
                if (m != null)
                    return m;
            }
            return null;
        }

        static object Send(Object target, string message)
        {
            var method = FindMethod(target.GetType(), message);
            if (method == null)
                return null;
            try
            {
                return method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogUncaught(e.InnerException ?? e);
                return null;
            }
        }

        /// <summary>Sends a message method with no arguments to an object, as the engine does.</summary>
        public static void SendMessage(Object target, string message)
        {
            Send(target, message);
        }

        /// <summary>Wakes an asset as the engine does when it is created or loaded: a
        /// ScriptableObject gets Awake, then OnEnable.</summary>
        internal static void WakeAsset(Object o)
        {
            if (!(o is ScriptableObject))
                return;
            Send(o, "Awake");
            Send(o, "OnEnable");
        }

        /// <summary>Sends a message method with one argument (OnApplicationPause(bool), OnTriggerEnter2D(Collider2D), ...)
        /// to every running behaviour of a game object, or of every object when gameObject is null.</summary>
        public static void SendMessage(GameObject gameObject, string message, object argument)
        {
            var targets = gameObject == null ? Snapshot() : gameObject.GetComponents<MonoBehaviour>().Where(running.Contains).ToList();
            foreach (var mb in targets)
            {
                var method = FindMethod(mb.GetType(), message, argument?.GetType() ?? typeof(object));
                if (method == null && argument != null)
                    method = FindMethod(mb.GetType(), message, argument.GetType().BaseType);
                try
                {
                    method?.Invoke(mb, new[] { argument });
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogUncaught(e.InnerException ?? e);
                }
            }
        }

        internal static void AddToScene(GameObject go)
        {
            go.sceneName = CurrentScene;
            sceneObjects.Add(go);
        }

        internal static void RemoveFromScene(GameObject go)
        {
            sceneObjects.Remove(go);
        }

        /// <summary>The root objects of a scene.</summary>
        public static GameObject[] RootObjects(string scene)
        {
            return sceneObjects.Where(g => g.sceneName == scene && g.transform.parent == null).ToArray();
        }

        internal static void OnComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy)
                Activate(mb);
        }

        static void Activate(MonoBehaviour mb)
        {
            if (mb.destroyed)
                return;
            if (awoken.Add(mb))
                Send(mb, "Awake");
            if (!mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy && !running.Contains(mb))
            {
                running.Add(mb);
                Send(mb, "OnEnable");
            }
        }

        static void Deactivate(MonoBehaviour mb, bool stopCoroutines)
        {
            if (running.Remove(mb))
                Send(mb, "OnDisable");
            if (stopCoroutines)
                StopCoroutines(mb, null);
        }

        internal static void OnActiveChanged(Behaviour b, bool wasActiveAndEnabled)
        {
            if (!(b is MonoBehaviour mb))
                return;
            if (b.isActiveAndEnabled && !wasActiveAndEnabled)
                Activate(mb);
            else if (!b.isActiveAndEnabled && wasActiveAndEnabled)
                Deactivate(mb, false);
        }

        internal static void OnHierarchyActiveChanged(GameObject go, bool wasActive)
        {
            var behaviours = new List<MonoBehaviour>();
            Collect(go, behaviours);
            if (go.activeInHierarchy)
            {
                foreach (var mb in behaviours)
                    if (mb.gameObject.activeInHierarchy)
                        Activate(mb);
            }
            else
            {
                foreach (var mb in behaviours)
                    Deactivate(mb, true);
            }
        }

        static void Collect(GameObject go, List<MonoBehaviour> into)
        {
            into.AddRange(go.GetComponents<MonoBehaviour>());
            foreach (var child in go.transform.children.ToArray())
                Collect(child.gameObject, into);
        }

        internal static void ActivateClone(GameObject root)
        {
            if (root.activeInHierarchy)
                OnHierarchyActiveChanged(root, false);
        }

        internal static void OnComponentDestroyed(Component c)
        {
            if (!(c is MonoBehaviour mb))
                return;
            Deactivate(mb, true);
            if (awoken.Remove(mb))
                Send(mb, "OnDestroy");
            started.Remove(mb);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (pendingDestroys.Any(p => ReferenceEquals(p.Key, obj)))
                return;
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void ProcessDestroys()
        {
            if (pendingDestroys.Count == 0)
                return;
            var due = pendingDestroys.Where(p => p.Value <= Time.time).ToList();
            foreach (var p in due)
            {
                pendingDestroys.Remove(p);
                if (p.Key)
                    p.Key.DestroyNow();
            }
        }

        // Coroutines.

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            var co = new Coroutine(owner, routine, methodName);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!", owner);
                co.done = true;
                return co;
            }
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co, IEnumerator routine)
        {
            foreach (var c in coroutines.ToArray())
                if (c.owner == owner && (c == co || (routine != null && c.Root == routine)))
                    Stop(c);
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (var c in coroutines.ToArray())
                if (ReferenceEquals(c.owner, owner) && (methodName == null || c.methodName == methodName))
                    Stop(c);
        }

        static void Stop(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || co.startedFrame == Time.frameCount && !endOfFrame)
                    continue;
                if (IsReady(co, endOfFrame))
                    Advance(co);
            }
        }

        static bool IsReady(Coroutine co, bool endOfFrame)
        {
            switch (co.waitingOn)
            {
                case null:
                    return !endOfFrame;
                case WaitForEndOfFrame _:
                    return endOfFrame;
                case WaitForSeconds w:
                    return !endOfFrame && Time.time >= co.waitStart + w.seconds;
                case Coroutine other:
                    return !endOfFrame && other.done;
                case AsyncOperation op:
                    return !endOfFrame && op.isDone;
                default:
                    return !endOfFrame;
            }
        }

        static void Advance(Coroutine co)
        {
            co.startedFrame = inFrame ? Time.frameCount : -1;
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogUncaught(e);
                    Stop(co);
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        Stop(co);
                        return;
                    }
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitingOn = current;
                co.waitStart = Time.time;
                return;
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly string methodName;
        internal object waitingOn;
        internal float waitStart;
        internal int startedFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.methodName = methodName;
            stack.Push(routine);
            Root = routine;
        }

        internal IEnumerator Root { get; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0f)
                    until = Time.realtimeSinceStartup + waitTime;
                return Time.realtimeSinceStartup < until;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> completedHandlers;

        public bool isDone { get; private set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                    value(this);
                else
                    completedHandlers += value;
            }
            remove { completedHandlers -= value; }
        }

        internal void Complete()
        {
            progress = 1f;
            isDone = true;
            completedHandlers?.Invoke(this);
        }
    }

    public static class Time
    {
        static float frameDeltaTime;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDeltaTime;
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        internal static bool inFixedStep;
        static float levelLoadTime;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            // deltaTime is the frame length times timeScale with no upper bound in this stub,
            // whereas Unity clamps it to Time.maximumDeltaTime after a long frame.
            frameDeltaTime = dt * timeScale;
            time += frameDeltaTime;
            unscaledTime += dt;
            // Real time is simulated here: it only moves by the frame lengths passed to RunFrames,
            // whereas Unity's realtimeSinceStartup follows the wall clock.
            realtimeSinceStartup += dt;
            timeSinceLevelLoad = time - levelLoadTime;
        }

        internal static void LevelLoaded()
        {
            levelLoadTime = time;
            timeSinceLevelLoad = 0f;
        }

        internal static void ResetClock()
        {
            frameDeltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = timeSinceLevelLoad = levelLoadTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
