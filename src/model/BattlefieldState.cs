/*
 * Holds a 4-by-5 grid of optional UnitDef values indexed [lane][slot] and answers the IBattlefield
 * queries over it. Units are found by value equality through Array.IndexOf, scanning lane 0 to 3
 * and each lane's slots in order, so a lookup finds the first equal unit. Placing and swapping
 * call OnUnitAdded before OnLanesChanged, while removal calls only OnLanesChanged. The indexer,
 * enumerator, AllUnits and UnitsInRow return copies rather than the grid's own arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace model
{
    /// <summary>
    /// The server's grid for one side of a player's board: 4 lanes of 5 slots. Every change raises
    /// LanesChanged.
    /// </summary>
    public class BattlefieldState : NetworkedBattlefield, IBattlefield
    {
        public enum Type
        {
            Attack,
            Block
        }

        private const int LaneCount = 4;
        private const int SlotsPerLane = 5;

        /// <summary>
        /// Outer index is the lane and inner index the slot; a null entry is an empty slot.
        /// </summary>
        private readonly UnitDef?[][] _lanes;

        public BattlefieldState()
        {
            _lanes = new UnitDef?[LaneCount][];
            for (var lane = 0; lane < LaneCount; lane++)
            {
                _lanes[lane] = new UnitDef?[SlotsPerLane];
            }
        }

        private BattlefieldState(UnitDef?[][] lanes)
        {
            // Each lane array is copied, so a duplicate shares no storage with its source; UnitDef
            // values are copied along with them.
            _lanes = lanes.Select(l => l.ToArray()).ToArray();
        }

        public LaneState this[int lane] => new LaneState(_lanes[lane].ToArray());

        public UnitDef? UnitAt(int laneIx, int slotIx)
        {
            return _lanes[laneIx][slotIx];
        }

        public void PlaceUnit(int lane, int slot, UnitDef unit)
        {
            // Whatever was in the slot is overwritten without a check.
            _lanes[lane][slot] = unit;
            OnUnitAdded();
            OnLanesChanged();
        }

        public void PlaceUnit(Tuple<int, int> slot, UnitDef unit)
        {
            PlaceUnit(slot.Item1, slot.Item2, unit);
        }

        /// <summary>
        /// Returns false when the unit is not on this battlefield.
        /// </summary>
        public bool RemoveUnit(UnitDef unit)
        {
            var slot = IndexOfUnit(unit);
            if (slot == null)
            {
                return false;
            }

            _lanes[slot.Item1][slot.Item2] = null;
            OnLanesChanged();
            return true;
        }

        /// <summary>
        /// The replacement takes the slot of the unit on the field.
        /// </summary>
        public void SwapUnits(UnitDef onField, UnitDef replacement)
        {
            // onField must be on this battlefield; otherwise slot is null and the next line throws
            // a NullReferenceException.
            var slot = IndexOfUnit(onField);
            _lanes[slot.Item1][slot.Item2] = replacement;
            OnUnitAdded();
            OnLanesChanged();
        }

        /// <summary>
        /// On a tie the lowest lane index wins.
        /// </summary>
        public int laneWithLeastUnits()
        {
            // OrderBy is a stable sort, so tied lanes keep ascending order: with counts 2, 1, 1, 3
            // the result is lane 1.
            return Enumerable.Range(0, LaneCount).OrderBy(lane => _lanes[lane].Count(u => u.HasValue)).First();
        }

        /// <summary>
        /// Returns (lane, slot) of the first empty slot from 0 to maxSlotIx, or null.
        /// </summary>
        public Tuple<int, int> FirstOpenSlotInLane(int lane, int maxSlotIx)
        {
            // maxSlotIx is inclusive: with slot 0 of lane 2 filled, FirstOpenSlotInLane(2, 1)
            // returns (2, 1).
            for (var slot = 0; slot <= maxSlotIx; slot++)
            {
                if (!_lanes[lane][slot].HasValue)
                {
                    return new Tuple<int, int>(lane, slot);
                }
            }

            return null;
        }

        public bool ContainsUnit(UnitDef unit)
        {
            return IndexOfUnit(unit) != null;
        }

        public IEnumerable<UnitDef> AllUnits()
        {
            // Units come out lane by lane, in slot order within each lane.
            return _lanes.SelectMany(lane => lane).Where(u => u.HasValue).Select(u => u.Value).ToList();
        }

        public IBattlefield deepDup()
        {
            return new BattlefieldState(_lanes);
        }

        public int LaneIndexOfUnit(UnitDef unit)
        {
            return IndexOfUnit(unit)?.Item1 ?? -1;
        }

        public Tuple<int, int> IndexOfUnit(UnitDef unit)
        {
            for (var lane = 0; lane < LaneCount; lane++)
            {
                var slot = Array.IndexOf(_lanes[lane], unit);
                if (slot >= 0)
                {
                    return new Tuple<int, int>(lane, slot);
                }
            }

            return null;
        }

        public IEnumerable<UnitDef?> UnitsInRow(int rowIx)
        {
            // Takes slot rowIx from every lane, giving four entries with empty slots kept as null.
            return _lanes.Select(lane => lane[rowIx]).ToList();
        }

        public IEnumerator<IEnumerable<UnitDef?>> GetEnumerator()
        {
            return _lanes.Select(lane => (IEnumerable<UnitDef?>)lane.ToArray()).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
