// Stand-in for UnityEngine.SceneManagement. What a scene holds is the player's part: the player
// program (or a test) registers, per scene name, what to create when that scene loads
// (SceneManager.RegisterScene). LoadScene loads at the end of the current frame, as the engine
// does; LoadSceneAsync reports progress over a few frames, then creates the scene and completes
// its AsyncOperation. A Single load destroys the objects of the scenes loaded before and makes the
// new scene the active one (the one new objects are created in); an Additive load keeps them and
// leaves the active scene as it was. A scene that was never registered is not in the build:
// loading it logs an error, and LoadSceneAsync answers null.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public static class SceneManager
    {
        // Frames an asynchronous load takes before the scene is created.
        const int AsyncLoadFrames = 3;

        sealed class PendingLoad
        {
            public string name;
            public LoadSceneMode mode;
            public AsyncOperation operation;
            public int framesLeft;
        }

        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<PendingLoad> pending = new List<PendingLoad>();
        static readonly HashSet<string> loadedScenes = new HashSet<string>();

        static SceneManager()
        {
            Engine.FrameUpdated += Progress;
            Engine.WorldReset += () =>
            {
                pending.Clear();
                loadedScenes.Clear();
            };
        }

        /// <summary>Tells what to create when the scene of this name loads (its objects are made in
        /// that scene). Registering again replaces it.</summary>
        public static void RegisterScene(string sceneName, Action createContents)
        {
            scenes[sceneName] = createContents;
        }

        public static void LoadScene(string sceneName)
        {
            Queue(sceneName, LoadSceneMode.Single, null, 0);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var operation = new AsyncOperation();
            return Queue(sceneName, mode, operation, AsyncLoadFrames) ? operation : null;
        }

        static bool Queue(string sceneName, LoadSceneMode mode, AsyncOperation operation, int frames)
        {
            if (sceneName == null || !scenes.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return false;
            }
            pending.Add(new PendingLoad { name = sceneName, mode = mode, operation = operation, framesLeft = frames });
            return true;
        }

        static void Progress()
        {
            foreach (var load in pending.ToArray())
            {
                if (load.framesLeft > 0)
                {
                    load.framesLeft--;
                    if (load.operation != null)
                        load.operation.progress = 0.9f * (AsyncLoadFrames - load.framesLeft) / AsyncLoadFrames;
                    continue;
                }
                if (load.operation != null && !load.operation.allowSceneActivation)
                    continue;
                pending.Remove(load);
                Load(load.name, load.mode);
                load.operation?.Complete();
            }
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            string active = Engine.CurrentScene;
            if (mode == LoadSceneMode.Single)
            {
                loadedScenes.Add(active);
                foreach (var scene in loadedScenes)
                    foreach (var go in Engine.RootObjects(scene))
                        Object.DestroyImmediate(go);
                loadedScenes.Clear();
            }
            loadedScenes.Add(sceneName);
            Engine.CurrentScene = sceneName;
            try
            {
                scenes[sceneName]();
            }
            finally
            {
                if (mode == LoadSceneMode.Additive)
                    Engine.CurrentScene = active;
                else
                    Time.LevelLoaded();
            }
        }
    }
}
