// Stand-in for Unity Netcode's NetworkList<T> and NetworkListEvent<T>: a list that raises one event per change and writes/reads itself whole.
using System;
using System.Collections.Generic;

namespace Unity.Netcode
{
    /// <summary>No handler reads what changed, so the event carries nothing.</summary>
    public struct NetworkListEvent<T>
    {
    }

    public class NetworkList<T> : NetworkVariableBase where T : unmanaged, IEquatable<T>
    {
        public delegate void OnListChangedDelegate(NetworkListEvent<T> changeEvent);

        public event OnListChangedDelegate OnListChanged;

        private readonly List<T> _list = new List<T>();

        public NetworkList(IEnumerable<T> values = null)
        {
            if (values != null)
            {
                _list.AddRange(values);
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
            Changed();
        }

        public bool Contains(T item) => _list.Contains(item);

        public bool Remove(T item)
        {
            var index = _list.IndexOf(item);
            if (index == -1)
            {
                return false;
            }

            _list.RemoveAt(index);
            Changed();
            return true;
        }

        public void Clear()
        {
            _list.Clear();
            Changed();
        }

        /// <summary>Deltas carry the whole list.</summary>
        public override void WriteDelta(FastBufferWriter writer)
        {
            WriteField(writer);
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

        /// <summary>Replaces the contents and raises one event.</summary>
        public override void ReadField(FastBufferReader reader)
        {
            _list.Clear();
            reader.ReadValueSafe(out ushort count);
            for (var i = 0; i < count; i++)
            {
                reader.ReadValueSafe(out T item);
                _list.Add(item);
            }

            Changed();
        }

        public override void ReadDelta(FastBufferReader reader, bool keepDirtyDelta)
        {
            ReadField(reader);
        }

        private void Changed() => OnListChanged?.Invoke(new NetworkListEvent<T>());
    }
}
