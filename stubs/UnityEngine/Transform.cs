// Stand-in for Unity's UnityEngine.Transform (engine runtime, not rebuilt here): hierarchy and TRS maths.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World,
        Self,
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        internal Vector3 _localPosition;
        internal Quaternion _localRotation = Quaternion.identity;
        internal Vector3 _localScale = Vector3.one;

        internal Transform()
        {
        }

        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent == null ? this : _parent.root;

        public int childCount => _children.Count;

        public Transform GetChild(int index) =>
            index >= 0 && index < _children.Count ? _children[index] : throw new UnityException($"No child at index {index}");

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place in this stub, while Unity's SetSiblingIndex also
            // reorders a root object among the root objects of its scene.
            if (_parent == null)
            {
                return;
            }

            var siblings = _parent._children;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public bool IsChildOf(Transform parent) => ReferenceEquals(this, parent) || _parent != null && _parent.IsChildOf(parent);

        // A child by name, or a path "a/b" of names below this transform.
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/', System.StringSplitOptions.RemoveEmptyEntries))
            {
                t = t?._children.Find(c => c.gameObject.name == part);
            }

            return t;
        }

        // A snapshot, so destroying or moving children inside a foreach is safe.
        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            parent = parent == null ? null : parent;
            if (ReferenceEquals(parent, _parent))
            {
                return;
            }

            if (parent != null && parent.IsChildOf(this))
            {
                Debug.LogError("Refused: the new parent is this object or lies below it");
                return;
            }

            var go = gameObject;
            var wasActive = go.activeInHierarchy;
            var position = this.position;
            var rotation = this.rotation;
            var scale = lossyScale;
            var oldRoot = root.gameObject;
            _parent?._children.Remove(this);
            _parent = parent;
            if (parent != null)
            {
                parent._children.Add(this);
            }
            else
            {
                go._scene = oldRoot._scene;
                go._asset = oldRoot._asset;
            }

            if (worldPositionStays)
            {
                this.position = position;
                this.rotation = rotation;
                var parentScale = parent == null ? Vector3.one : parent.lossyScale;
                _localScale = new Vector3(Div(scale.x, parentScale.x), Div(scale.y, parentScale.y), Div(scale.z, parentScale.z));
            }

            Engine.ActiveChanged(go, wasActive);
        }

        private static float Div(float a, float b) => b == 0f ? a : a / b;

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value.normalized; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
            set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = (_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value).normalized;
        }

        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);
        public Vector3 forward => rotation * Vector3.forward;

        // Local point -> parent space is T * R * S; the chain up to the root gives world space.
        public Vector3 TransformPoint(Vector3 point)
        {
            var inParent = _localPosition + _localRotation * Vector3.Scale(_localScale, point);
            return _parent == null ? inParent : _parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            var inParent = _parent == null ? position : _parent.InverseTransformPoint(position);
            var p = Quaternion.Inverse(_localRotation) * (inParent - _localPosition);
            return new Vector3(Div(p.x, _localScale.x), Div(p.y, _localScale.y), Div(p.z, _localScale.z));
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var direction = worldPosition - position;
            if (direction.sqrMagnitude > 1E-12f)
            {
                rotation = Quaternion.LookRotation(direction, worldUp);
            }
        }

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                localRotation = _localRotation * q;
            }
            else
            {
                rotation = q * rotation;
            }
        }
    }
}
