// Stand-in for Unity.Collections' Allocator and FixedString32Bytes (a 32-byte string value holding at most 29 UTF-8 bytes).
using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4
    }

    public struct FixedString32Bytes : IEquatable<FixedString32Bytes>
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
                throw new ArgumentException($"FixedString32Bytes: Truncation while copying \"{source}\"");
            }

            Encoding.UTF8.GetBytes(source, _bytes);
            _length = (ushort)count;
        }

        public int Length => _length;
        public int Capacity => UTF8MaxLengthInBytes;
        public bool IsEmpty => _length == 0;
        public string Value => ToString();

        public static implicit operator FixedString32Bytes(string b) => new FixedString32Bytes(b);

        public override string ToString()
        {
            ReadOnlySpan<byte> bytes = _bytes;
            return Encoding.UTF8.GetString(bytes.Slice(0, _length));
        }

        public bool Equals(FixedString32Bytes other)
        {
            ReadOnlySpan<byte> mine = _bytes;
            ReadOnlySpan<byte> theirs = other._bytes;
            return _length == other._length && mine.Slice(0, _length).SequenceEqual(theirs.Slice(0, _length));
        }

        public override bool Equals(object obj) => obj is FixedString32Bytes other && Equals(other) || obj is string s && ToString() == s;

        public override int GetHashCode() => ToString().GetHashCode();

        public static bool operator ==(FixedString32Bytes a, FixedString32Bytes b) => a.Equals(b);

        public static bool operator !=(FixedString32Bytes a, FixedString32Bytes b) => !a.Equals(b);
    }
}
