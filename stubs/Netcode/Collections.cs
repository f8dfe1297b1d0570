// Stand-in for Unity.Collections' Allocator and FixedString32Bytes (a 32-byte string value holding at most 29 UTF-8 bytes).
using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace Unity.Collections
{
    public enum Allocator
    {
        Temp
    }

    public struct FixedString32Bytes
    {
        public const int UTF8MaxLengthInBytes = 29;

        private ushort _length;
        private Bytes30 _bytes;

        [InlineArray(30)]
        private struct Bytes30
        {
            private byte _element;
        }

        /// <summary>Throws ArgumentException when the text needs more than 29 UTF-8 bytes; null gives an empty string.</summary>
        public FixedString32Bytes(string source)
        {
            _length = 0;
            _bytes = default;
            if (string.IsNullOrEmpty(source))
            {
                return;
            }

            var count = Encoding.UTF8.GetByteCount(source);
            if (count > UTF8MaxLengthInBytes)
            {
                throw new ArgumentException($"\"{source}\" is longer than {UTF8MaxLengthInBytes} UTF-8 bytes");
            }

            Encoding.UTF8.GetBytes(source, _bytes);
            _length = (ushort)count;
        }

        public static implicit operator FixedString32Bytes(string b) => new FixedString32Bytes(b);

        public override string ToString()
        {
            ReadOnlySpan<byte> bytes = _bytes;
            return Encoding.UTF8.GetString(bytes.Slice(0, _length));
        }
    }
}
