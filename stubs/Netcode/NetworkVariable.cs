// Stand-in for Unity Netcode's NetworkVariableBase and NetworkVariable<T>: a value with change events, written and read through the fast buffers.
using System;
using System.Runtime.InteropServices;

namespace Unity.Netcode
{
    public enum NetworkVariableReadPermission
    {
        Everyone
    }

    /// <summary>Nothing is sent from this process, so the dirty flag is not kept.</summary>
    public abstract class NetworkVariableBase
    {
        protected NetworkVariableBase(NetworkVariableReadPermission readPermIn = NetworkVariableReadPermission.Everyone)
        {
        }

        public virtual void SetDirty(bool isDirty)
        {
        }

        public virtual void ResetDirty()
        {
        }

        public abstract void WriteDelta(FastBufferWriter writer);

        public abstract void WriteField(FastBufferWriter writer);

        public abstract void ReadField(FastBufferReader reader);

        public abstract void ReadDelta(FastBufferReader reader, bool keepDirtyDelta);
    }

    public class NetworkVariable<T> : NetworkVariableBase where T : unmanaged
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        /// <summary>Raised when a set or a delta read changes the value.</summary>
        public OnValueChangedDelegate OnValueChanged;

        private T _value;

        public NetworkVariable(T value = default)
        {
            _value = value;
        }

        /// <summary>Setting a bitwise-equal value does nothing; a different one raises OnValueChanged.</summary>
        public virtual T Value
        {
            get => _value;
            set
            {
                if (ValueEquals(ref _value, ref value))
                {
                    return;
                }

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
            OnValueChanged?.Invoke(previous, _value);
        }

        private static bool ValueEquals(ref T a, ref T b)
        {
            return MemoryMarshal.AsBytes(new ReadOnlySpan<T>(in a)).SequenceEqual(MemoryMarshal.AsBytes(new ReadOnlySpan<T>(in b)));
        }
    }
}
