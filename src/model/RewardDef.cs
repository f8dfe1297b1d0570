using System;

namespace model
{
    /// <summary>
    /// A round reward. Health is the attack needed to take it and the life the defender loses when
    /// it is taken.
    /// </summary>
    [Serializable]
    public struct RewardDef : IEquatable<RewardDef>
    {
        public RewardType Type;
        public int Amount;
        public int Health;

        public bool Equals(RewardDef other)
        {
            return Type == other.Type && Amount == other.Amount && Health == other.Health;
        }

        public override bool Equals(object obj)
        {
            return obj is RewardDef other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Type, Amount, Health);
        }
    }
}
