// Stand-in for Unity's UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode); scenes are built by registered host code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    internal sealed class SceneData(string name)
    {
        public readonly string Name = name;
    }

    public struct Scene
    {
        internal readonly SceneData Data;

        internal Scene(SceneData data)
        {
            Data = data;
        }

        public string name => Data?.Name;

        public GameObject[] GetRootGameObjects()
        {
            var data = Data;
            return Engine.SceneObjects().Where(g => g.transform.parent == null && g._scene == data && data != null).ToArray();
        }
    }

    public class SceneManager
    {
        private static readonly Dictionary<string, Action> Registry = new Dictionary<string, Action>();
        private static readonly List<SceneData> Loaded = new List<SceneData>();
        private static readonly List<(string Name, LoadSceneMode Mode, AsyncOperation Op)> Queue =
            new List<(string, LoadSceneMode, AsyncOperation)>();
        private static SceneData _active;
        private static SceneData _building;
        internal static SceneData DontDestroyScene { get; private set; }

        static SceneManager()
        {
            Reset();
        }

        // Scene the next new GameObject goes to: the one being built, else the active one.
        internal static SceneData TargetScene => _building ?? _active;

        public static int sceneCount => Loaded.Count;
        public static Scene GetSceneAt(int index) => new Scene(Loaded[index]);

        public static void RegisterScene(string name, Action build) => Registry[name] = build;

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (sceneName == null || !Registry.ContainsKey(sceneName))
            {
                Debug.LogError($"No scene named '{sceneName}' is registered");
                return null;
            }

            var op = new AsyncOperation();
            Queue.Add((sceneName, mode, op));
            return op;
        }

        // End of frame: a Single load destroys every scene object not kept by DontDestroyOnLoad, then builds.
        internal static void ProcessQueue()
        {
            while (Queue.Count > 0)
            {
                var (name, mode, op) = Queue[0];
                Queue.RemoveAt(0);
                if (mode == LoadSceneMode.Single)
                {
                    foreach (var root in Engine.SceneObjects().Where(g => g.transform.parent == null && g._scene != DontDestroyScene))
                    {
                        Engine.DestroyNow(root);
                    }

                    Loaded.Clear();
                }

                var data = new SceneData(name);
                Loaded.Add(data);
                if (mode == LoadSceneMode.Single)
                {
                    _active = data;
                }

                Build(data, Registry[name]);
                // The operation is finished within the end-of-frame pass that builds the scene,
                // with no progress in between, whereas Unity's asynchronous loads can span several
                // frames.
                op.isDone = true;
            }
        }

        // Awake of everything the builder makes waits until it returns, as for a loaded scene file.
        private static void Build(SceneData data, Action build)
        {
            var previous = _building;
            _building = data;
            Engine.DeferDepth++;
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                Engine.DeferDepth--;
                _building = previous;
            }

            Engine.FlushAwake();
        }

        internal static void Reset()
        {
            Registry.Clear();
            Loaded.Clear();
            Queue.Clear();
            _building = null;
            _active = new SceneData("");
            Loaded.Add(_active);
            DontDestroyScene = new SceneData("DontDestroyOnLoad");
        }
    }
}
