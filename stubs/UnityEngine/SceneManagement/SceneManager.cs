// Stand-in for Unity's SceneManager, Scene and AsyncOperation (plain: a scene is the objects the host makes on sceneLoaded); see README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation
    {
        internal Action run;
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    internal class SceneInfo
    {
        public string name;
        public int buildIndex;
        public bool loaded;
    }

    public struct Scene
    {
        internal SceneInfo info;
        public string name { get { return info != null ? info.name : null; } }
        public int buildIndex { get { return info != null ? info.buildIndex : -1; } }
        public bool isLoaded { get { return info != null && info.loaded; } }
        public static bool operator ==(Scene a, Scene b) { return a.info == b.info; }
        public static bool operator !=(Scene a, Scene b) { return a.info != b.info; }
        public override bool Equals(object other) { return other is Scene && this == (Scene)other; }
        public override int GetHashCode() { return info != null ? info.GetHashCode() : 0; }
    }

    public static class SceneManager
    {
        private static string[] s_Names = new string[0];
        private static readonly List<Scene> s_Loaded = new List<Scene>();
        private static readonly List<AsyncOperation> s_Pending = new List<AsyncOperation>();
        private static Scene s_Active;

        // The scene new GameObjects join, and the one DontDestroyOnLoad moves them to.
        internal static Scene sceneForNewObjects;
        internal static Scene dontDestroyOnLoadScene = New("DontDestroyOnLoad", -1);

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager()
        {
            Start();
            Engine.AfterFrame += RunPending;
        }

        private static Scene New(string name, int index)
        {
            return new Scene { info = new SceneInfo { name = name, buildIndex = index, loaded = true } };
        }

        private static void Start()
        {
            s_Loaded.Clear();
            s_Pending.Clear();
            s_Loaded.Add(s_Active = sceneForNewObjects = New("Untitled", -1));
        }

        // Host side: the scene names in build order; starts again from an empty untitled scene.
        public static void RegisterScenes(params string[] namesInBuildOrder)
        {
            s_Names = namesInBuildOrder;
            Start();
        }

        public static Scene GetActiveScene() { return s_Active; }

        public static Scene GetSceneByName(string name)
        {
            return s_Loaded.FirstOrDefault(s => s.name == name);
        }

        // Loads take effect at the end of the frame, as in Unity.
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { LoadSceneAsync(sceneName, mode); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return LoadSceneAsync(sceneBuildIndex >= 0 && sceneBuildIndex < s_Names.Length ? s_Names[sceneBuildIndex] : "#" + sceneBuildIndex, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            int index = Array.IndexOf(s_Names, sceneName);
            if (index < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            return Queue(() => Load(New(sceneName, index), mode));
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Scene scene = GetSceneByName(sceneName);
            if (!scene.isLoaded)
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            // Unity refuses to unload the last loaded scene, logging an error and returning null;
            // this stub queues the unload anyway, and because Drop only moves the active scene
            // while another stays loaded, the active scene then remains the dropped one.
            return Queue(() =>
            {
                Clear(g => g.scene == scene);
                Drop(scene);
            });
        }

        private static AsyncOperation Queue(Action run)
        {
            var op = new AsyncOperation { run = run };
            s_Pending.Add(op);
            return op;
        }

        // At the end of a frame: operations in order, each waiting (at 0.9) until its activation is allowed.
        private static void RunPending()
        {
            while (s_Pending.Count > 0)
            {
                AsyncOperation op = s_Pending[0];
                if (!op.allowSceneActivation)
                {
                    op.progress = 0.9f;
                    return;
                }
                s_Pending.RemoveAt(0);
                op.run();
                // In this stub, progress goes straight from 0 to 0.9 or 1 at the end of a frame;
                // Unity raises it step by step while the scene loads.
                op.progress = 1f;
                op.isDone = true;
            }
        }

        private static void Load(Scene scene, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                Clear(g => g.scene != dontDestroyOnLoadScene);
                foreach (Scene s in s_Loaded.ToList())
                {
                    Drop(s);
                }
                s_Active = scene;
            }
            s_Loaded.Add(scene);
            sceneForNewObjects = scene;
            try
            {
                if (sceneLoaded != null)
                {
                    sceneLoaded(scene, mode);
                }
            }
            finally
            {
                sceneForNewObjects = s_Active;
            }
        }

        private static void Drop(Scene scene)
        {
            scene.info.loaded = false;
            s_Loaded.Remove(scene);
            if (s_Active == scene && s_Loaded.Count > 0)
            {
                s_Active = sceneForNewObjects = s_Loaded[0];
            }
        }

        // Destroys at once the root objects that match (with their children).
        private static void Clear(Func<GameObject, bool> which)
        {
            foreach (GameObject g in Engine.AllGameObjects.Where(g => g.transform.parent == null && which(g)).ToList())
            {
                Object.DestroyImmediate(g);
            }
        }
    }
}
