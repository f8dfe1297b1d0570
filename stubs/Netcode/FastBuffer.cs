// Stand-in for Unity Netcode's FastBufferWriter/FastBufferReader: real byte buffers; copies of one struct share the bytes and position.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace Unity.Netcode
{
    /// <summary>The bytes and cursor that every copy of a writer or reader points to.</summary>
    internal sealed class BufferState
    {
        public byte[] Data;
        public int Position;
        public int Length;
        public int MaxCapacity;
    }

    public struct FastBufferWriter
    {
        private BufferState _state;

        /// <summary>The buffer starts at size bytes and grows up to maxSize; a maxSize below size fixes the capacity at size.</summary>
        public FastBufferWriter(int size, Allocator allocator, int maxSize = -1)
        {
            if (size < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(size));
            }

            _state = new BufferState { Data = new byte[size], MaxCapacity = Math.Max(size, maxSize) };
        }

        private BufferState State => FastBufferReader.Check(_state, nameof(FastBufferWriter));

        public void WriteValueSafe<T>(ref readonly T value) where T : unmanaged
        {
            MemoryMarshal.Write(Reserve(Unsafe.SizeOf<T>()), in value);
        }

        /// <summary>Writes the element count as an int, then the elements.</summary>
        public void WriteValueSafe<T>(T[] array) where T : unmanaged
        {
            ArgumentNullException.ThrowIfNull(array);
            var bytes = MemoryMarshal.AsBytes(array.AsSpan());
            var span = Reserve(sizeof(int) + bytes.Length);
            MemoryMarshal.Write(span, array.Length);
            bytes.CopyTo(span.Slice(sizeof(int)));
        }

        public byte[] ToArray() => State.Data.AsSpan(0, State.Length).ToArray();

        private Span<byte> Reserve(int count)
        {
            var state = State;
            var end = (long)state.Position + count;
            if (end > state.Data.Length)
            {
                if (end > state.MaxCapacity)
                {
                    throw new OverflowException("Writing past the end of the buffer");
                }

                var newSize = Math.Min(Math.Max(end, state.Data.Length * 2L), state.MaxCapacity);
                Array.Resize(ref state.Data, (int)newSize);
            }

            var span = state.Data.AsSpan(state.Position, count);
            state.Position = (int)end;
            state.Length = Math.Max(state.Length, state.Position);
            return span;
        }
    }

    public struct FastBufferReader
    {
        private BufferState _state;

        /// <summary>Copies length bytes (all when -1) of buffer from offset.</summary>
        public FastBufferReader(byte[] buffer, Allocator allocator, int length = -1, int offset = 0)
        {
            ArgumentNullException.ThrowIfNull(buffer);
            var data = buffer.AsSpan(offset, length == -1 ? buffer.Length - offset : length).ToArray();
            _state = new BufferState { Data = data, Length = data.Length, MaxCapacity = data.Length };
        }

        /// <summary>Copies what the writer has written so far.</summary>
        public FastBufferReader(FastBufferWriter writer, Allocator allocator, int length = -1, int offset = 0)
            : this(writer.ToArray(), allocator, length, offset)
        {
        }

        public int Position => State.Position;
        public int Length => State.Length;

        private BufferState State => Check(_state, nameof(FastBufferReader));

        public void ReadValueSafe<T>(out T value) where T : unmanaged
        {
            value = MemoryMarshal.Read<T>(Take(Unsafe.SizeOf<T>()));
        }

        /// <summary>Reads an int element count, then that many elements into a new array.</summary>
        public void ReadValueSafe<T>(out T[] array) where T : unmanaged
        {
            ReadValueSafe(out int count);
            if (count < 0 || (long)count * Unsafe.SizeOf<T>() > State.Length - State.Position)
            {
                throw new OverflowException("Reading past the end of the buffer");
            }

            array = new T[count];
            Take(count * Unsafe.SizeOf<T>()).CopyTo(MemoryMarshal.AsBytes(array.AsSpan()));
        }

        private ReadOnlySpan<byte> Take(int count)
        {
            var state = State;
            if (count < 0 || (long)state.Position + count > state.Length)
            {
                throw new OverflowException("Reading past the end of the buffer");
            }

            var span = state.Data.AsSpan(state.Position, count);
            state.Position += count;
            return span;
        }

        internal static BufferState Check(BufferState state, string type)
        {
            if (state == null)
            {
                throw new InvalidOperationException(type + " is not initialized");
            }

            return state;
        }
    }
}
