// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction) and UnityEngine.EventSystems (pointer/drag handlers), plus the host's EventDispatcher.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> _calls = new List<Delegate>();

        protected void AddCall(Delegate call)
        {
            if (call != null)
            {
                _calls.Add(call);
            }
        }

        protected void RemoveCall(Delegate call) => _calls.RemoveAll(c => c.Equals(call));
        protected T[] Calls<T>() where T : Delegate => _calls.Cast<T>().ToArray();

        // Instantiate: listeners on objects (as the editor wires them) follow into the clone; closures are runtime-only and dropped.
        internal UnityEventBase CloneFor(Func<Object, Object> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var call in _calls)
            {
                // Any listener whose target is an Object follows into the clone, including ones
                // added with AddListener at runtime. Unity's Instantiate copies only the
                // persistent listeners set in the editor.
                if (call.Target is Object target)
                {
                    var mapped = remap(target);
                    copy._calls.Add(ReferenceEquals(mapped, target) ? call : Delegate.CreateDelegate(call.GetType(), mapped, call.Method));
                }
            }

            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// Unity's UnityEvent also has RemoveListener and RemoveAllListeners; here a listener, once
        /// added, cannot be removed.
        /// </summary>
        public void AddListener(UnityAction call) => AddCall(call);
        public void Invoke() => Array.ForEach(Calls<UnityAction>(), call => call());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0) => Array.ForEach(Calls<UnityAction<T0>>(), call => call(arg0));
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void Invoke(T0 arg0, T1 arg1) => Array.ForEach(Calls<UnityAction<T0, T1>>(), call => call(arg0, arg1));
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IDropHandler : IEventSystemHandler
    {
        void OnDrop(PointerEventData eventData);
    }

    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
    }

    public class PointerEventData
    {
        /// <summary>
        /// The event system argument is not stored, while Unity's event data keep it.
        /// </summary>
        public PointerEventData(EventSystem eventSystem)
        {
        }

        public int clickCount { get; set; }
        public GameObject pointerDrag { get; set; }
    }

    // Stand-in only: the pointer events Unity's EventSystem would raise for a host gesture.
    public static class EventDispatcher
    {
        // IPointerClickHandler on the first object up the parent chain that has one.
        public static bool Click(GameObject target, int clickCount = 1)
        {
            var data = new PointerEventData(EventSystem.current) { clickCount = clickCount };
            return ExecuteHierarchy<IPointerClickHandler>(target, h => h.OnPointerClick(data)) != null;
        }

        // Begin-drag and drag on the source's drag handler, drop up the target's chain, then end-drag.
        public static bool Drag(GameObject source, GameObject target)
        {
            var dragged = HandlerObject<IDragHandler>(source) ?? HandlerObject<IBeginDragHandler>(source);
            if (dragged == null)
            {
                return false;
            }

            var data = new PointerEventData(EventSystem.current) { pointerDrag = dragged };
            Execute<IBeginDragHandler>(dragged, h => h.OnBeginDrag(data));
            Execute<IDragHandler>(dragged, h => h.OnDrag(data));
            ExecuteHierarchy<IDropHandler>(target, h => h.OnDrop(data));
            Execute<IEndDragHandler>(dragged, h => h.OnEndDrag(data));
            return true;
        }

        // The OnMouseDown message on the target's behaviours, when it has an enabled collider to click on.
        public static bool MouseDown(GameObject target)
        {
            if (target == null || !target.activeInHierarchy || !target._components.OfType<Collider>().Any(c => c.enabled))
            {
                return false;
            }

            Engine.EnsureContext();
            var sent = false;
            foreach (var behaviour in target._components.OfType<MonoBehaviour>().ToArray())
            {
                if (!behaviour._destroyed && Engine.FindMessage(behaviour.GetType(), "OnMouseDown") != null)
                {
                    Engine.Send(behaviour, "OnMouseDown");
                    sent = true;
                }
            }

            return sent;
        }

        private static T[] Handlers<T>(GameObject go) =>
            go == null || !go.activeInHierarchy
                ? Array.Empty<T>()
                : go._components.Where(c => !(c is Behaviour b) || b.isActiveAndEnabled).OfType<T>().ToArray();

        private static GameObject HandlerObject<T>(GameObject go)
        {
            for (var t = go == null ? null : go.transform; t != null; t = t.parent)
            {
                if (Handlers<T>(t.gameObject).Length > 0)
                {
                    return t.gameObject;
                }
            }

            return null;
        }

        private static bool Execute<T>(GameObject go, Action<T> call)
        {
            Engine.EnsureContext();
            var handlers = Handlers<T>(go);
            foreach (var handler in handlers)
            {
                try
                {
                    call(handler);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            return handlers.Length > 0;
        }

        private static GameObject ExecuteHierarchy<T>(GameObject root, Action<T> call)
        {
            var go = HandlerObject<T>(root);
            return go != null && Execute(go, call) ? go : null;
        }
    }
}
