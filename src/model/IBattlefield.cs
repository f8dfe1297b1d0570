using System;
using System.Collections.Generic;

namespace model
{
    /// <summary>
    /// One side of a board: 4 lanes of 5 slots, enumerated lane by lane, null for an empty slot.
    /// </summary>
    public interface IBattlefield : IEnumerable<IEnumerable<UnitDef?>>
    {
        bool ContainsUnit(UnitDef unit);
        IEnumerable<UnitDef> AllUnits();
        IBattlefield deepDup();
        LaneState this[int lane] { get; }
        int LaneIndexOfUnit(UnitDef unit);
        Tuple<int, int> IndexOfUnit(UnitDef unit);
        IEnumerable<UnitDef?> UnitsInRow(int rowIx);
        UnitDef? UnitAt(int laneIx, int slotIx);
    }
}
