// Stand-in for Unity Netcode's NetworkList<T> and NetworkListEvent<T>: a list that raises one event per change and writes/reads itself (full or as change events).
using System;
using System.Collections.Generic;

namespace Unity.Netcode
{
    public struct NetworkListEvent<T>
    {
        public enum EventType : byte
        {
            Add,
            Insert,
            Remove,
            RemoveAt,
            Value,
            Clear,
            Full
        }

        public EventType Type;
        public T Value;
        public T PreviousValue;
        public int Index;
    }

    public class NetworkList<T> : NetworkVariableBase where T : unmanaged, IEquatable<T>
    {
        public delegate void OnListChangedDelegate(NetworkListEvent<T> changeEvent);

        public event OnListChangedDelegate OnListChanged;

        private readonly List<T> _list = new List<T>();
        private readonly List<NetworkListEvent<T>> _dirtyEvents = new List<NetworkListEvent<T>>();

        public NetworkList()
        {
        }

        public NetworkList(IEnumerable<T> values = null, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone)
            : base(readPerm)
        {
            if (values != null)
            {
                _list.AddRange(values);
            }
        }

        public int Count => _list.Count;

        public T this[int index]
        {
            get => _list[index];
            set
            {
                var previous = _list[index];
                _list[index] = value;
                Changed(new NetworkListEvent<T> { Type = NetworkListEvent<T>.EventType.Value, Index = index, Value = value, PreviousValue = previous });
            }
        }

        /// <summary>Walks by index, so changing the list while enumerating does not throw (as with Netcode's native list).</summary>
        public IEnumerator<T> GetEnumerator()
        {
            for (var i = 0; i < _list.Count; i++)
            {
                yield return _list[i];
            }
        }

        public void Add(T item)
        {
            _list.Add(item);
            Changed(new NetworkListEvent<T> { Type = NetworkListEvent<T>.EventType.Add, Index = _list.Count - 1, Value = item });
        }

        public void Insert(int index, T item)
        {
            _list.Insert(index, item);
            Changed(new NetworkListEvent<T> { Type = NetworkListEvent<T>.EventType.Insert, Index = index, Value = item });
        }

        public bool Contains(T item) => _list.Contains(item);

        public int IndexOf(T item) => _list.IndexOf(item);

        public bool Remove(T item)
        {
            var index = _list.IndexOf(item);
            if (index == -1)
            {
                return false;
            }

            _list.RemoveAt(index);
            Changed(new NetworkListEvent<T> { Type = NetworkListEvent<T>.EventType.Remove, Index = index, Value = item });
            return true;
        }

        public void RemoveAt(int index)
        {
            var value = _list[index];
            _list.RemoveAt(index);
            Changed(new NetworkListEvent<T> { Type = NetworkListEvent<T>.EventType.RemoveAt, Index = index, Value = value });
        }

        public void Clear()
        {
            _list.Clear();
            Changed(new NetworkListEvent<T> { Type = NetworkListEvent<T>.EventType.Clear });
        }

        public override bool IsDirty() => base.IsDirty() || _dirtyEvents.Count > 0;

        public override void ResetDirty()
        {
            base.ResetDirty();
            _dirtyEvents.Clear();
        }

        /// <summary>A ushort count, then the elements.</summary>
        public override void WriteField(FastBufferWriter writer)
        {
            var count = (ushort)_list.Count;
            writer.WriteValueSafe(in count);
            foreach (var item in _list)
            {
                writer.WriteValueSafe(in item);
            }
        }

        /// <summary>Replaces the contents and raises one Full event.</summary>
        public override void ReadField(FastBufferReader reader)
        {
            _list.Clear();
            reader.ReadValueSafe(out ushort count);
            for (var i = 0; i < count; i++)
            {
                reader.ReadValueSafe(out T item);
                _list.Add(item);
            }

            OnListChanged?.Invoke(new NetworkListEvent<T> { Type = NetworkListEvent<T>.EventType.Full });
        }

        /// <summary>A ushort event count, then per event its type byte and the index/value it needs; a whole-list dirty flag sends one Full event with the list.</summary>
        public override void WriteDelta(FastBufferWriter writer)
        {
            if (base.IsDirty())
            {
                ushort one = 1;
                var full = NetworkListEvent<T>.EventType.Full;
                writer.WriteValueSafe(in one);
                writer.WriteValueSafe(in full);
                WriteField(writer);
                return;
            }

            var count = (ushort)_dirtyEvents.Count;
            writer.WriteValueSafe(in count);
            foreach (var e in _dirtyEvents)
            {
                var type = e.Type;
                var index = e.Index;
                var value = e.Value;
                writer.WriteValueSafe(in type);
                if (type is NetworkListEvent<T>.EventType.Insert or NetworkListEvent<T>.EventType.RemoveAt or NetworkListEvent<T>.EventType.Value)
                {
                    writer.WriteValueSafe(in index);
                }

                if (type is NetworkListEvent<T>.EventType.Add or NetworkListEvent<T>.EventType.Insert or NetworkListEvent<T>.EventType.Remove or NetworkListEvent<T>.EventType.Value)
                {
                    writer.WriteValueSafe(in value);
                }
            }
        }

        /// <summary>Applies the events WriteDelta wrote, raising OnListChanged for each; keepDirtyDelta queues them again.</summary>
        public override void ReadDelta(FastBufferReader reader, bool keepDirtyDelta)
        {
            reader.ReadValueSafe(out ushort count);
            for (var i = 0; i < count; i++)
            {
                reader.ReadValueSafe(out NetworkListEvent<T>.EventType type);
                var e = new NetworkListEvent<T> { Type = type };
                switch (type)
                {
                    case NetworkListEvent<T>.EventType.Add:
                        reader.ReadValueSafe(out e.Value);
                        _list.Add(e.Value);
                        e.Index = _list.Count - 1;
                        break;
                    case NetworkListEvent<T>.EventType.Insert:
                        reader.ReadValueSafe(out e.Index);
                        reader.ReadValueSafe(out e.Value);
                        _list.Insert(e.Index, e.Value);
                        break;
                    case NetworkListEvent<T>.EventType.Remove:
                        reader.ReadValueSafe(out e.Value);
                        e.Index = _list.IndexOf(e.Value);
                        if (e.Index >= 0)
                        {
                            _list.RemoveAt(e.Index);
                        }

                        break;
                    case NetworkListEvent<T>.EventType.RemoveAt:
                        reader.ReadValueSafe(out e.Index);
                        e.Value = _list[e.Index];
                        _list.RemoveAt(e.Index);
                        break;
                    case NetworkListEvent<T>.EventType.Value:
                        reader.ReadValueSafe(out e.Index);
                        reader.ReadValueSafe(out e.Value);
                        e.PreviousValue = _list[e.Index];
                        _list[e.Index] = e.Value;
                        break;
                    case NetworkListEvent<T>.EventType.Clear:
                        _list.Clear();
                        break;
                    case NetworkListEvent<T>.EventType.Full:
                        ReadField(reader);
                        if (keepDirtyDelta)
                        {
                            SetDirty(true);
                        }

                        continue;
                    default:
                        throw new FormatException("Unknown NetworkList event type " + type);
                }

                if (keepDirtyDelta)
                {
                    _dirtyEvents.Add(e);
                }

                OnListChanged?.Invoke(e);
            }
        }

        public override void Dispose()
        {
            _list.Clear();
            _dirtyEvents.Clear();
        }

        private void Changed(NetworkListEvent<T> e)
        {
            _dirtyEvents.Add(e);
            OnListChanged?.Invoke(e);
        }
    }
}
