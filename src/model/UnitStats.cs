using System;

namespace model
{
    /// <summary>
    /// A unit's stats, or a change to them when used as a buff.
    /// </summary>
    [Serializable]
    public struct UnitStats
    {
        public int attack;
        public int life;
        public int armor;
        public int range;
        public int magicPower;
        public int magicResistance;
        public int manaPerTurn;
    }
}
