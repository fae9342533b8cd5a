// Stand-in for Unity's UnityEngine.SceneManagement and AsyncOperation (the engine is not rebuilt): scenes
// are the builders the host registers (Player.AddScene); loading one drops the live objects of the last.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal readonly int buildIndex;
        internal int readyFrame;

        internal AsyncOperation(int buildIndex)
        {
            this.buildIndex = buildIndex;
        }

        public bool allowSceneActivation { get; set; } = true;

        public float progress { get; internal set; }

        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal Scene(int buildIndex)
        {
            this.buildIndex = buildIndex;
        }

        public int buildIndex { get; }
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
        internal static bool building;
        static int loaded = -1;
        static readonly List<AsyncOperation> operations = new List<AsyncOperation>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return new Scene(loaded);
        }

        // The progress rises to 0.9 over a few frames; the scene loads in a later frame once activation is allowed.
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            if (!builders.ContainsKey(sceneBuildIndex))
            {
                Debug.LogError("Scene with build index: " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            AsyncOperation operation = new AsyncOperation(sceneBuildIndex);
            operations.Add(operation);
            return operation;
        }

        // As Unity's, the last loaded scene can't be unloaded.
        public static bool UnloadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex != loaded)
            {
                throw new ArgumentException("Scene to unload is invalid");
            }
            Debug.LogError("Unloading the last loaded scene (build index: " + sceneBuildIndex + "), is not supported. Please use SceneManager.LoadScene()/EditorSceneManager.OpenScene() to switch to another scene.");
            return false;
        }

        internal static void Load(int buildIndex)
        {
            Action build;
            if (!builders.TryGetValue(buildIndex, out build))
            {
                Debug.LogError("Scene with build index: " + buildIndex + " couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (GameObject go in GameObject.all.ToArray())
            {
                Object.Destroy(go);
            }
            loaded = buildIndex;
            building = true;
            try
            {
                build();
            }
            finally
            {
                building = false;
            }
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (!go.destroyed)
                {
                    go.AwakeComponents();
                }
            }
            UnityAction<Scene, LoadSceneMode> handler = sceneLoaded;
            if (handler != null)
            {
                // The mode passed is always Single, as this stub has no additive load; Unity
                // passes the mode the scene was loaded with.
                handler(new Scene(buildIndex), LoadSceneMode.Single);
            }
        }

        // The scene-loading step of a frame.
        internal static void Tick()
        {
            if (operations.Count == 0)
            {
                return;
            }
            AsyncOperation operation = operations[0];
            if (operation.progress < 0.9f)
            {
                // Here progress rises by a fixed 0.3 each frame: 0.3, 0.6, then 0.9 on the third
                // Tick, so an allowed scene loads on the fourth Tick at the earliest; in Unity the
                // pace follows the real loading work.
                operation.progress = Math.Min(0.9f, operation.progress + 0.3f);
                operation.readyFrame = Time.frame;
            }
            else if (operation.allowSceneActivation && operation.readyFrame < Time.frame)
            {
                operations.RemoveAt(0);
                Load(operation.buildIndex);
                operation.progress = 1f;
                operation.isDone = true;
            }
        }
    }
}
