// Stand-in for Unity's UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour and ScriptableObject (engine runtime, not rebuilt here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private readonly int _id = Interlocked.Increment(ref _nextId);
        private string _name = "";
        internal bool _destroyed;

        public virtual string name { get => _name; set => _name = value; }

        public static bool operator ==(Object x, Object y)
        {
            var xNull = x is null || x._destroyed;
            var yNull = y is null || y._destroyed;
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !(exists == null);

        // Reference identity, as dictionaries and IndexOf in the scripts expect.
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => _id;
        public override string ToString() => _destroyed ? "null" : $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj, float t = 0f) => Engine.QueueDestroy(obj, t);

        /// <summary>
        /// allowDestroyingAssets is ignored here, whereas Unity refuses to destroy an asset unless
        /// it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => Engine.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null && go.transform.parent != null)
            {
                Debug.LogWarning($"DontDestroyOnLoad ignored: '{go.name}' has a parent");
            }
            else if (go != null && !go._asset)
            {
                go._scene = SceneManager.DontDestroyScene;
            }
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloner.Instantiate(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Cloner.Instantiate(original, parent, true, position, rotation);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _asset;
        internal SceneData _scene;
        private string _tag = "Untagged";

        public GameObject(string name)
            : this(name, false)
        {
        }

        internal GameObject(string name, bool asset)
        {
            Engine.EnsureContext();
            this.name = name;
            _asset = asset;
            _scene = asset ? null : SceneManager.TargetScene;
            transform = new Transform { _gameObject = this };
            _components.Add(transform);
            Engine.Objects.Add(this);
        }

        public static GameObject CreatePrefab(string name) => new GameObject(name, true);

        public Transform transform { get; }
        /// <summary>
        /// Keeps any int, whereas Unity rejects a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform._parent == null || transform._parent.gameObject.activeInHierarchy);
        internal GameObject Root => transform.root.gameObject;
        internal bool IsAsset => Root._asset;

        /// <summary>
        /// Accepts any string, and null becomes Untagged. Unity throws for a tag not defined in its
        /// tag manager.
        /// </summary>
        public string tag { get => _tag; set => _tag = value ?? "Untagged"; }
        public bool CompareTag(string tag) => _tag == tag;

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }

            var was = activeInHierarchy;
            _activeSelf = value;
            Engine.ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract ||
                componentType == typeof(Transform))
            {
                Debug.LogError($"'{componentType?.Name}' is not a component type; nothing added to '{name}'");
                return null;
            }

            Engine.EnsureContext();
            var component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            if (component is MonoBehaviour behaviour)
            {
                Engine.RequestAwake(behaviour);
            }

            return component;
        }

        internal void Attach(Component component)
        {
            component._gameObject = this;
            _components.Add(component);
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => _components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => _components.OfType<T>().ToArray();

        // Depth first, this object first; without includeInactive only objects active in the hierarchy.
        internal IEnumerable<GameObject> Subtree(bool includeInactive) =>
            includeInactive || activeInHierarchy
                ? transform._children.ToArray().SelectMany(c => c.gameObject.Subtree(includeInactive)).Prepend(this)
                : Enumerable.Empty<GameObject>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Subtree(includeInactive).SelectMany(go => go._components.OfType<T>()).ToArray();

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t._parent)
            {
                if ((includeInactive || t.gameObject.activeInHierarchy) && t.gameObject.GetComponent<T>() is T found)
                {
                    return found;
                }
            }

            return default;
        }

        // An active scene object by name, or by a path "a/b" of names ending at it ("/a/b": from a root).
        public static GameObject Find(string name) => Engine.SceneObjects().FirstOrDefault(g =>
            g.activeInHierarchy && (name.StartsWith("/") ? PathOf(g) == name : PathOf(g).EndsWith("/" + name)));

        private static string PathOf(GameObject go) => (go.transform._parent == null ? "" : PathOf(go.transform._parent.gameObject)) + "/" + go.name;
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;

        public override string name { get => _gameObject?.name; set => _gameObject.name = value; }
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => _gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag: setting it sends no OnEnable or OnDisable here, unlike Unity.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && _gameObject != null && _gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine) => routine?.Stop();

        public void StopAllCoroutines() => Engine.Coroutines.Where(c => c.Owner == this).ToList().ForEach(c => c.Stop());
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.Assets.Add(instance);
            Engine.Send(instance, "Awake");
            Engine.Send(instance, "OnEnable");
            return instance;
        }
    }
}
