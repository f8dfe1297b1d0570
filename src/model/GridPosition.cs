/*
 * A board cell held by value and compared field by field, so positions with equal x and y are
 * equal and hash alike and can serve as dictionary keys. NetworkSerialize passes x, then y,
 * through whichever reader or writer the serializer wraps.
 */
using System;
using Unity.Netcode;

namespace model
{
    /// <summary>
    /// A cell of the combat board: x is the lane (0..3), y the position along it (0..9).
    /// </summary>
    [Serializable]
    public struct GridPosition : IEquatable<GridPosition>
    {
        public int x;
        public int y;

        public GridPosition(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public bool Equals(GridPosition other)
        {
            return x == other.x && y == other.y;
        }

        public override bool Equals(object obj)
        {
            return obj is GridPosition other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y);
        }

        public override string ToString()
        {
            return $"({x}, {y})";
        }

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            // Reading must use the same order as writing: x first, then y, one int each.
            serializer.SerializeValue(ref x);
            serializer.SerializeValue(ref y);
        }
    }
}
