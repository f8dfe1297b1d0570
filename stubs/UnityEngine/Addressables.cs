// Stand-in for Unity's Addressables (AssetReference, Addressables, AsyncOperationHandle): keys map to prefabs the host registers; instantiation completes at once.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    // Every operation here is finished when it is handed out.
    public struct AsyncOperationHandle<TObject>
    {
        private readonly Task<TObject> _task;

        internal AsyncOperationHandle(TObject result)
        {
            _task = System.Threading.Tasks.Task.FromResult(result);
        }

        public bool IsDone => _task != null;
        public TObject Result => IsDone ? _task.Result : default;
        public Task<TObject> Task => _task;

        // A handler added to a finished operation is called at once (its exceptions are logged, as the ResourceManager does).
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                try
                {
                    if (IsDone)
                    {
                        value?.Invoke(this);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            // Handlers are never stored, so removing one does nothing.
            remove
            {
            }
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<string, GameObject> Registry = new Dictionary<string, GameObject>();

        // Stand-in only: the prefab a key stands for.
        public static void Register(string key, GameObject prefab) => Registry[key] = prefab;

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false) =>
            Instantiate(key, prefab => Object.Instantiate(prefab, parent, instantiateInWorldSpace));

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Vector3 position, Quaternion rotation, Transform parent = null) =>
            Instantiate(key, prefab => Object.Instantiate(prefab, position, rotation, parent));

        private static AsyncOperationHandle<GameObject> Instantiate(object key, Func<GameObject, GameObject> make)
        {
            if (key == null || !Registry.TryGetValue(key.ToString(), out var prefab) || prefab == null)
            {
                Debug.LogException(new InvalidOperationException($"No prefab is registered under '{key}'"));
                // An unknown key gives a finished handle with a null result and only logs the
                // error, whereas in Unity the handle fails with an invalid-key exception.
                return new AsyncOperationHandle<GameObject>(null);
            }

            return new AsyncOperationHandle<GameObject>(make(prefab));
        }

        internal static void Reset() => Registry.Clear();
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField] private string _key = "";

        public AssetReference()
        {
        }

        public AssetReference(string guid)
        {
            _key = guid;
        }

        public virtual object RuntimeKey => _key;

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false) =>
            Addressables.InstantiateAsync(RuntimeKey, parent, instantiateInWorldSpace);

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null) =>
            Addressables.InstantiateAsync(RuntimeKey, position, rotation, parent);
    }
}
