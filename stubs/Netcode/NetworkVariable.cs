// Stand-in for Unity Netcode's NetworkVariableBase and NetworkVariable<T>: a dirty-tracked value with change events, written and read through the fast buffers.
using System;
using System.Runtime.InteropServices;

namespace Unity.Netcode
{
    public enum NetworkVariableReadPermission
    {
        Everyone,
        Owner
    }

    public abstract class NetworkVariableBase : IDisposable
    {
        public readonly NetworkVariableReadPermission ReadPerm;
        private bool _isDirty;

        protected NetworkVariableBase(NetworkVariableReadPermission readPermIn = NetworkVariableReadPermission.Everyone)
        {
            ReadPerm = readPermIn;
        }

        public virtual void SetDirty(bool isDirty)
        {
            _isDirty = isDirty;
        }

        public virtual void ResetDirty()
        {
            _isDirty = false;
        }

        public virtual bool IsDirty() => _isDirty;

        public abstract void WriteDelta(FastBufferWriter writer);

        public abstract void WriteField(FastBufferWriter writer);

        public abstract void ReadField(FastBufferReader reader);

        public abstract void ReadDelta(FastBufferReader reader, bool keepDirtyDelta);

        public virtual void Dispose()
        {
        }
    }

    public class NetworkVariable<T> : NetworkVariableBase where T : unmanaged
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        /// <summary>Raised when a set or a delta read changes the value.</summary>
        public OnValueChangedDelegate OnValueChanged;

        private T _value;

        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone)
            : base(readPerm)
        {
            _value = value;
        }

        /// <summary>Setting a bitwise-equal value does nothing; a different one marks dirty and raises OnValueChanged.</summary>
        public virtual T Value
        {
            get => _value;
            set
            {
                if (ValueEquals(ref _value, ref value))
                {
                    return;
                }

                SetDirty(true);
                var previous = _value;
                _value = value;
                OnValueChanged?.Invoke(previous, _value);
            }
        }

        public override void WriteDelta(FastBufferWriter writer)
        {
            WriteField(writer);
        }

        public override void WriteField(FastBufferWriter writer)
        {
            writer.WriteValueSafe(in _value);
        }

        /// <summary>Takes the value without raising OnValueChanged (the initial synchronisation).</summary>
        public override void ReadField(FastBufferReader reader)
        {
            reader.ReadValueSafe(out _value);
        }

        public override void ReadDelta(FastBufferReader reader, bool keepDirtyDelta)
        {
            var previous = _value;
            reader.ReadValueSafe(out _value);
            if (keepDirtyDelta)
            {
                SetDirty(true);
            }

            OnValueChanged?.Invoke(previous, _value);
        }

        private static bool ValueEquals(ref T a, ref T b)
        {
            return MemoryMarshal.AsBytes(new ReadOnlySpan<T>(in a)).SequenceEqual(MemoryMarshal.AsBytes(new ReadOnlySpan<T>(in b)));
        }
    }
}
