/*
 * Netcode variable holding nine optional unit slots. It is serialised as a count followed by one
 * index and unit pair for each occupied slot. Local changes through PlaceUnit, the indexer setter
 * or Swap mark it dirty and raise OnValueChanged. Receivers build a fresh array in ReadField and
 * raise the same event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using model;
using Unity.Netcode;

namespace NetworkedCollections
{
    /// Network var that represents the current locations of all units on a board side.
    /// Specifically maintains an array of size 9 encoding their current positions.
    /// Syncs the whole array+nullables everytime for simplicity.
    public class NetworkedUnitList : NetworkVariableBase, IEnumerable<UnitDef?>
    {
        private UnitDef?[] _units = new UnitDef?[9];

        public NetworkedUnitList() : base(NetworkVariableReadPermission.Everyone)
        { }

        public event Action<IEnumerable<UnitDef?>> OnValueChanged;

        public override void WriteDelta(FastBufferWriter writer) { WriteField(writer); }

        public override void WriteField(FastBufferWriter writer)
        {
            // The count comes first so ReadField knows how many pairs follow. For units at slots 0
            // and 4, this writes 2, then (0, unit), then (4, unit).
            var numOccupied = (ushort)_units.Count(u => u != null);

            writer.WriteValueSafe(ref numOccupied);

            for (var i = 0; i < _units.Length; i++)
            {
                var unitDef = _units[i];
                if (unitDef != null)
                {
                    // The index is written as an int, matching the int that ReadField reads back.
                    writer.WriteValueSafe(ref i);
                    var def = unitDef.Value;
                    writer.WriteValueSafe(ref def);
                }
            }
        }

        public override void ReadField(FastBufferReader reader)
        {
            var units = new UnitDef?[9];
            reader.ReadValueSafe(out ushort numOccupied);
            for (var i = 0; i < numOccupied; i++)
            {
                reader.ReadValueSafe(out int index);
                reader.ReadValueSafe(out UnitDef unit);
                // A pair with an out-of-range index is still read in full, which keeps the stream
                // aligned, and is then dropped.
                if (index >= 0 && index < units.Length)
                {
                    units[index] = unit;
                }
            }

            // The whole array is replaced, so any slot missing from the message becomes empty.
            _units = units;
            OnValueChanged?.Invoke(this);
        }

        public override void ReadDelta(FastBufferReader reader, bool keepDirtyDelta)
        {
            ReadField(reader);
            // After the received state is applied, the variable is marked not dirty.
            ResetDirty();
        }

        public List<UnitDef?> ToList() { return _units.ToList(); }

        public IEnumerator<UnitDef?> GetEnumerator() { return ((IEnumerable<UnitDef?>)_units).GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        /// <summary>
        /// Returns true when the slot is occupied.
        /// </summary>
        public bool IsFull(int ix) { return _units[ix] != null; }

        public void PlaceUnit(int ix, UnitDef? unit)
        {
            // Uses value equality, so the same unit cannot be placed twice, even into its current
            // slot. Null always passes and clears the slot.
            if (unit != null && _units.Contains(unit))
            {
                throw new ArgumentException("Unit already in hand");
            }

            _units[ix] = unit;
            SetDirty(true);
            OnValueChanged?.Invoke(this);
        }

        public int IndexOf(UnitDef unit)
        {
            for (var i = 0; i < _units.Length; i++)
            {
                if (_units[i] != null && _units[i].Equals(unit))
                {
                    return i;
                }
            }

            // Returns -1 when no slot holds an equal unit.
            return -1;
        }

        public int FirstFreeIndex()
        {
            for (var i = 0; i < _units.Length; i++)
            {
                if (_units[i] == null)
                {
                    return i;
                }
            }

            // Returns -1 when all nine slots are occupied.
            return -1;
        }

        public UnitDef? this[int ix]
        {
            get => _units[ix];
            set => PlaceUnit(ix, value);
        }

        /// <summary>
        /// Skips the duplicate check because it only reorders existing entries.
        /// </summary>
        public void Swap(int oldIx, int ix)
        {
            var temp = _units[oldIx];
            _units[oldIx] = _units[ix];
            _units[ix] = temp;
            SetDirty(true);
            OnValueChanged?.Invoke(this);
        }
    }
}
