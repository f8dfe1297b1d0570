using System;

namespace model
{
    /// <summary>
    /// One owned or offered unit. The Id tells apart units of the same type and level.
    /// </summary>
    [Serializable]
    public struct UnitDef : IEquatable<UnitDef>
    {
        public Guid Id;
        public UnitType Type;
        public int Level;

        public bool Equals(UnitDef other)
        {
            return Id == other.Id && Type == other.Type && Level == other.Level;
        }

        public override bool Equals(object obj)
        {
            return obj is UnitDef other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Id, Type, Level);
        }

        public override string ToString()
        {
            return $"{Type} level {Level} ({Id})";
        }
    }
}
