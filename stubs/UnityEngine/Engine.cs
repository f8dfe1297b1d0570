// Stand-in for Unity's player loop (engine runtime, not rebuilt here): frame stepping, messages, lifecycle, destroy, coroutines, main-thread SynchronizationContext.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<ScriptableObject> Assets = new List<ScriptableObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> PendingAwake = new List<MonoBehaviour>();
        private static readonly List<(Object Target, double Due)> PendingDestroy = new List<(Object, double)>();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly MainThreadContext Context = new MainThreadContext();
        private static Thread _mainThread;
        private static bool _stepping;
        internal static int DeferDepth;

        // One frame: deferred Awakes, Starts, Updates, coroutines, async continuations, destroys, then scene loads.
        public static void Step(float deltaTime)
        {
            if (_stepping)
            {
                throw new InvalidOperationException("Engine.Step called from inside a frame");
            }

            _stepping = true;
            try
            {
                _mainThread = Thread.CurrentThread;
                SynchronizationContext.SetSynchronizationContext(Context);
                Time.Advance(deltaTime);
                Input.BeginFrame();
                FlushAwake();
                for (var i = 0; i < Behaviours.Count; i++)
                {
                    var b = Behaviours[i];
                    if (!b._started && !b._destroyed && b.isActiveAndEnabled)
                    {
                        b._started = true;
                        Send(b, "Start");
                    }
                }

                foreach (var b in Behaviours.ToArray())
                {
                    if (b._started && !b._destroyed && b.isActiveAndEnabled)
                    {
                        Send(b, "Update");
                    }
                }

                foreach (var co in Coroutines.ToArray())
                {
                    if (!co.Done && (co.Owner._destroyed || !co.Owner.gameObject.activeInHierarchy))
                    {
                        co.Done = true;
                    }
                    else if (!co.Done && co.Ready)
                    {
                        co.Advance();
                    }
                }

                Coroutines.RemoveAll(c => c.Done);
                Context.RunPending();
                for (var i = 0; i < PendingDestroy.Count; i++)
                {
                    if (PendingDestroy[i].Due <= Time.Now + 1E-6)
                    {
                        var target = PendingDestroy[i].Target;
                        PendingDestroy.RemoveAt(i--);
                        DestroyNow(target);
                    }
                }

                SceneManager.ProcessQueue();
                Objects.RemoveAll(g => g._destroyed);
                Behaviours.RemoveAll(b => b._destroyed);
            }
            finally
            {
                _stepping = false;
            }
        }

        // Destroys everything without calling game code and empties every queue (between tests).
        public static void Reset()
        {
            foreach (var obj in Objects.SelectMany(g => g._components.Append<Object>(g)).Concat(Assets))
            {
                obj._destroyed = true;
            }

            Coroutines.ForEach(c => c.Done = true);
            Objects.Clear();
            Assets.Clear();
            Behaviours.Clear();
            Coroutines.Clear();
            PendingAwake.Clear();
            PendingDestroy.Clear();
            DeferDepth = 0;
            Context.Clear();
            _mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(Context);
            Time.Reset();
            Input.Reset();
            SceneManager.Reset();
            Addressables.Reset();
            LocalizationSettings.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            Screen.Reset();
        }

        // Also called when game code first runs, so awaits made before the first Step queue here too.
        internal static void EnsureContext()
        {
            _mainThread ??= Thread.CurrentThread;
            if (_mainThread == Thread.CurrentThread && SynchronizationContext.Current != Context)
            {
                SynchronizationContext.SetSynchronizationContext(Context);
            }
        }

        internal static IEnumerable<GameObject> SceneObjects() => Objects.Where(g => !g._destroyed && !g.IsAsset).ToArray();

        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (!Messages.TryGetValue((type, name), out var method))
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (var t = type; t != null && method == null && t != typeof(Object); t = t.BaseType)
                {
                    method = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                }

                Messages[(type, name)] = method;
            }

            return method;
        }

        // Calls a message method by name (private or public, inherited too); an IEnumerator result runs as a coroutine.
        internal static void Send(Object target, string message)
        {
            var method = FindMessage(target.GetType(), message);
            try
            {
                if (method?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null) is IEnumerator routine &&
                    target is MonoBehaviour behaviour)
                {
                    StartCoroutine(behaviour, routine);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void RequestAwake(MonoBehaviour b)
        {
            if (DeferDepth > 0)
            {
                PendingAwake.Add(b);
            }
            else if (!b._awoken && !b._destroyed && b.gameObject.activeInHierarchy && !b.gameObject.IsAsset)
            {
                b._awoken = true;
                Behaviours.Add(b);
                Send(b, "Awake");
            }
        }

        internal static void FlushAwake()
        {
            for (var i = 0; DeferDepth == 0 && i < PendingAwake.Count; i++)
            {
                RequestAwake(PendingAwake[i]);
            }

            if (DeferDepth == 0)
            {
                PendingAwake.Clear();
            }
        }

        // Awake for a subtree that became active; its coroutines end when it becomes inactive.
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (!wasActive && go.activeInHierarchy && !go.IsAsset)
            {
                foreach (var b in go.Subtree(false).SelectMany(g => g._components.OfType<MonoBehaviour>()).ToArray())
                {
                    RequestAwake(b);
                }
            }
            else if (wasActive && !go.activeInHierarchy)
            {
                Coroutines.Where(c => c.Owner.gameObject == null || !c.Owner.gameObject.activeInHierarchy).ToList().ForEach(c => c.Done = true);
            }
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (obj != null)
            {
                PendingDestroy.Add((obj, Time.Now + Math.Max(0f, delay)));
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
            {
                return;
            }

            if (obj is Transform)
            {
                Debug.LogError("A Transform is removed only with its GameObject");
                return;
            }

            var go = obj as GameObject;
            var all = go == null ? new Object[] { obj } : go.Subtree(true).SelectMany(g => g._components.Append<Object>(g)).ToArray();
            foreach (var target in all)
            {
                if (!(target is MonoBehaviour b) || b._awoken)
                {
                    Send(target, "OnDestroy");
                }
            }

            if (go != null)
            {
                go.transform._parent?._children.Remove(go.transform);
                go.transform._parent = null;
            }

            (obj as Component)?.gameObject._components.Remove((Component)obj);
            foreach (var target in all)
            {
                target._destroyed = true;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null || owner._destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"No coroutine started: the routine is null or '{owner.name}' is inactive");
                return null;
            }

            EnsureContext();
            var co = new Coroutine(owner, routine);
            Coroutines.Add(co);
            co.Advance();
            return co;
        }

        // Posted continuations are queued and run on the frame loop's thread.
        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback Callback, object State)> _queue =
                new ConcurrentQueue<(SendOrPostCallback, object)>();

            /// <summary>
            /// Send is left to the base class, so a Send from another thread runs the callback at
            /// once on that thread. Unity's main-thread context instead queues it and blocks the
            /// caller until the frame loop has run it.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));
            public override SynchronizationContext CreateCopy() => this;

            public void RunPending()
            {
                for (var n = _queue.Count; n > 0 && _queue.TryDequeue(out var item); n--)
                {
                    try
                    {
                        item.Callback(item.State);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            public void Clear() => _queue.Clear();
        }
    }

    public class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }
        /// <summary>
        /// Counts from when the Stopwatch field is initialized, not from engine start as in Unity,
        /// and Reset does not restart it.
        /// </summary>
        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;
        internal static double Now { get; private set; }

        /// <summary>
        /// Game time moves by exactly the step given. There is no timeScale or maximumDeltaTime as
        /// in Unity, so deltaTime and WaitForSeconds follow the caller's steps unscaled.
        /// </summary>
        internal static void Advance(float dt)
        {
            deltaTime = dt;
            Now += dt;
            frameCount++;
        }

        internal static void Reset()
        {
            deltaTime = 0;
            Now = 0;
            frameCount = 0;
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour Owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private readonly List<Coroutine> _waiters = new List<Coroutine>();
        private int _resumeFrame;
        private double _resumeTime;
        private Coroutine _waitFor;
        private AsyncOperation _waitOp;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            _stack.Push(routine);
        }

        internal void Stop() => Done = true;

        internal bool Ready =>
            _waitFor != null ? _waitFor.Done : _waitOp != null ? _waitOp.isDone : Time.frameCount >= _resumeFrame && Time.Now + 1E-6 >= _resumeTime;

        // Runs to the next yield; nested enumerators (and CustomYieldInstructions) run in place. Null and
        // anything else wait a frame, WaitForSeconds waits game time, a Coroutine or AsyncOperation until done.
        internal void Advance()
        {
            _waitFor = null;
            _waitOp = null;
            _resumeTime = 0;
            while (!Done)
            {
                var top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Done = true;
                    return;
                }

                if (!moved)
                {
                    _stack.Pop();
                    if (_stack.Count == 0)
                    {
                        Finish();
                    }

                    continue;
                }

                switch (top.Current)
                {
                    case IEnumerator nested:
                        _stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        _resumeTime = Time.Now + wait.Seconds;
                        break;
                    case Coroutine other:
                        _waitFor = other;
                        other._waiters.Add(this);
                        break;
                    case AsyncOperation op:
                        _waitOp = op;
                        break;
                }

                _resumeFrame = Time.frameCount + 1;
                return;
            }
        }

        // A coroutine that yielded this one resumes as soon as it finishes.
        private void Finish()
        {
            Done = true;
            foreach (var waiter in _waiters.Where(w => !w.Done && w._waitFor == this && w.Owner && w.Owner.gameObject.activeInHierarchy).ToArray())
            {
                waiter.Advance();
            }

            _waiters.Clear();
        }
    }

    public sealed class WaitForSeconds(float seconds)
    {
        internal readonly float Seconds = seconds;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime(float time) : CustomYieldInstruction
    {
        private float _waitUntil = -1;

        // The wait starts when first checked and resets when it ends, so one instance can be yielded again.
        public override bool keepWaiting
        {
            get
            {
                if (_waitUntil < 0)
                {
                    _waitUntil = Time.realtimeSinceStartup + time;
                }

                var waiting = Time.realtimeSinceStartup < _waitUntil;
                _waitUntil = waiting ? _waitUntil : -1;
                return waiting;
            }
        }
    }

    public sealed class WaitUntil(Func<bool> predicate) : CustomYieldInstruction
    {
        public override bool keepWaiting => !predicate();
    }

    // Done once its scene load has happened (end of frame).
    public class AsyncOperation
    {
        /// <summary>
        /// Unlike Unity's AsyncOperation, this has no progress, allowSceneActivation or completed
        /// event, so isDone is its only state.
        /// </summary>
        public bool isDone { get; internal set; }
    }
}
