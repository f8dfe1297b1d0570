/*
 * Stores a network-serializable battlefield of 4 lanes by 5 slots in two flat parallel arrays: the
 * units and an occupancy mask. A slot holds a unit only where its mask entry is true. The
 * battlefield is filled from another IBattlefield or by deserialization. It is read through lane
 * enumeration, lane indexing, row queries and unit lookups, all of which apply the mask. deepDup
 * copies both arrays so the duplicate can change independently.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using model;
using Unity.Netcode;
using UnityEngine;

namespace combat
{
    public class SerializableBattlefield : INetworkSerializable, IBattlefield
    {
        const int battlefieldLength = 4;
        const int battlefieldHeight = 5;
        
        /// <summary>
        /// Lane-major layout: slot s of lane l sits at index l * 5 + s, so lane 2, slot 3 is index
        /// 13.
        /// </summary>
        UnitDef[] _units = new UnitDef[battlefieldLength * battlefieldHeight];
        /// <summary>
        /// False marks an empty slot; _units at that index keeps whatever value was last written
        /// there and is ignored.
        /// </summary>
        bool[] _mask = new bool[battlefieldLength * battlefieldHeight];

        public SerializableBattlefield()
        {

        }
        
        /// <summary>
        /// Takes the arrays as given without copying; deepDup passes fresh copies.
        /// </summary>
        SerializableBattlefield(UnitDef[] units, bool[] mask)
        {
            _units = units;
            _mask = mask;
        }
        
        /// <summary>
        /// Walks the other battlefield lane by lane and slot by slot, setting the mask only for
        /// slots that hold a unit. A source with more than 4 lanes or 5 slots per lane makes
        /// ConvertedIx throw.
        /// </summary>
        public SerializableBattlefield(IBattlefield other)
        {
            int laneIx = 0;
            foreach (IEnumerable<UnitDef?> lane in other)
            {
                int slotIx = 0;
                foreach (UnitDef? unit in lane)
                {
                    int index = ConvertedIx(laneIx, slotIx);
                    
                    if (unit.HasValue)
                    {
                        _mask[ index ] = true;
                        _units[index] = unit.Value;
                    }
                    
                    slotIx += 1;
                }
                
                laneIx += 1;
            }
        }
        
        /// <summary>
        /// Units are written before the mask, and the reader reads them in the same order, so both
        /// sides must keep this sequence.
        /// </summary>
        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            SerializeArray( serializer, ref _units );
            SerializeArray( serializer, ref _mask ); 
        }

        /// <summary>
        /// The writer sends the array length followed by each element. The reader reads the length,
        /// rejects anything other than 20, allocates a new array, and then fills it element by
        /// element.
        /// </summary>
        private static void SerializeArray<T, T2> (BufferSerializer<T> serializer, ref T2[] ary) where T : IReaderWriter where T2 : unmanaged
        {
            int length = 0;
            if( !serializer.IsReader )
                length = ary.Length;
            
            serializer.SerializeValue( ref length );

            if (serializer.IsReader)
            {
                if (length != battlefieldLength * battlefieldHeight)
                    throw new FormatException("Invalid battlefield array length " + length);
                ary = new T2[length];
            }

            for (int n = 0; n < length; ++n)
                serializer.SerializeValue(ref ary[n]);     
        }
        
        public IEnumerator<IEnumerable<UnitDef?>> GetEnumerator()
        {
            return new MaskedBattlefieldEnum( _units, _mask );
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        
        public bool ContainsUnit(UnitDef unit)
        {
            return AllUnits().Contains( unit );
        }

        /// <summary>
        /// Finds the first array position equal to the unit and counts it only when the slot is
        /// occupied. Index 13 gives lane 13 / 5 = 2; an empty slot or no match gives -1.
        /// </summary>
        public int LaneIndexOfUnit(UnitDef unit)
        {
            int index = System.Array.IndexOf( _units, unit );
            
            if( ( index >= 0 ) && ( _mask[index] ) )
                return index / battlefieldHeight;
            return -1;
        }

        /// <summary>
        /// Yields occupied slots in array order: lane 0's slots first, then lane 1's, and so on.
        /// </summary>
        public IEnumerable<UnitDef> AllUnits()
        {
            for (int i = 0; i < _mask.Length; i++)
            {
                if( _mask[i] )
                    yield return _units[i];
            }
        }
        
        /// <summary>
        /// UnitDef is serialized through an unmanaged constraint, so it is a value type. CopyTo
        /// therefore produces independent element copies.
        /// </summary>
        public IBattlefield deepDup()
        {
            UnitDef[] unitCpy = new UnitDef[battlefieldLength * battlefieldHeight];
            _units.CopyTo( unitCpy, 0 );
            bool[] maskCpy = new bool[battlefieldLength * battlefieldHeight];
            _mask.CopyTo( maskCpy, 0 );
            
            return new SerializableBattlefield( unitCpy, maskCpy );
        }

        /// <summary>
        /// Builds the five slots of the lane eagerly with ToArray, so the LaneState is a snapshot
        /// with null for empty slots.
        /// </summary>
        public LaneState this[int lane]
        {
            get
            {
                return new LaneState( _units.Skip( lane * battlefieldHeight ).Take( battlefieldHeight ).Select( (u, i) =>
                {
                    if (!_mask[ lane * battlefieldHeight + i ])
                        return (UnitDef?)null;
                    return u;
                } ).ToArray() );
            }
        }

        /// <summary>
        /// Splits the flat index into lane and slot: index 13 becomes (2, 13 - 10) = (2, 3).
        /// Returns null when the unit is absent or its slot is empty.
        /// </summary>
        public Tuple<int, int> IndexOfUnit(UnitDef unit)
        {
            int lane = LaneIndexOfUnit( unit );

            if (lane >= 0)
            {
                int index = System.Array.IndexOf( _units, unit );
                if( _mask[index] )
                    return new Tuple<int, int>( lane, index-(lane*battlefieldHeight) );
            }
                

            return null;
        }

        /// <summary>
        /// A row is the same slot index taken across all 4 lanes, so it always has 4 entries, with
        /// null for empty slots.
        /// </summary>
        public IEnumerable<UnitDef?> UnitsInRow(int rowIx)
        {
            List<UnitDef?> row = new List<UnitDef?>();
            for( int i = 0; i < battlefieldLength; i++ )
                row.Add( UnitAt( i, rowIx ) );

            return row;
        }

        public UnitDef? UnitAt(int laneIx, int slotIx)
        {
            int index = ConvertedIx( laneIx, slotIx );
            if (_mask[index])
                return _units[index];
            return null;
        }

        /// <summary>
        /// Rejects lane or slot indexes at or above the grid size before flattening them to laneIx
        /// * 5 + slotIx.
        /// </summary>
        int ConvertedIx(int laneIx, int slotIx)
        {
            if(laneIx >= battlefieldLength)
                throw new ArgumentException("Invalid lane ix "+laneIx);
            if(slotIx >= battlefieldHeight)
                throw new ArgumentException("Invalid slot ix "+slotIx);

            return laneIx * battlefieldHeight + slotIx;
        }
            
        /// <summary>
        /// Enumerates the 4 lanes, one sequence of 5 nullable units per lane. It reads the
        /// battlefield's own arrays rather than copies.
        /// </summary>
        public class MaskedBattlefieldEnum : IEnumerator<IEnumerable<UnitDef?>>
        {
            public UnitDef[] _units;
            readonly bool[] _mask;
            int position = -1;
            
            public MaskedBattlefieldEnum(UnitDef[] units, bool[] mask) {
                _units = units;
                _mask = mask;
            }

            public bool MoveNext()
            {
                position++;
                // Position runs 0 through 3; the fifth call returns false.
                return (position < battlefieldLength); 
            }

            public void Reset() { position = -1; }
            object IEnumerator.Current => Current;
                
            public IEnumerable<UnitDef?> Current 
            { 
                get {
                    // The returned sequence is lazy: the units and mask are read only when it is
                    // enumerated, so later changes to the arrays show up in it.
                    try {
                        int laneStart = position * battlefieldHeight;
                        return _units.Skip(laneStart).Take( battlefieldHeight ).Select( (u, i) =>
                        {
                            if (!_mask[laneStart + i])
                                return (UnitDef?)null;
                            return u;
                        } );
                    }
                    catch( IndexOutOfRangeException )
                    {
                        throw new InvalidOperationException();
                    }
                } 
            }

            public void Dispose()  {
            }
            }
        }
        
        // =====================================================================================================================
        [Serializable]
        public class UnitStatChange : INetworkSerializable
        {
            public UnitStats stats;
            public UnitDef Unit;
            /// <summary>
            /// Sends the full stats and then the unit; readers must use the same order.
            /// </summary>
            public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
            {
                serializer.SerializeValue(ref stats);
                serializer.SerializeValue(ref Unit);
            }
        }
        
         [Serializable]
        public class UnitStatUpdate : INetworkSerializable
        {
            public StatType statType;
            public int newValue;
            public UnitDef unit;
            public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
            {
                // Sends the stat type, then the new value, then the unit, in this fixed order.
                serializer.SerializeValue(ref statType);
                serializer.SerializeValue(ref newValue);
                serializer.SerializeValue(ref unit);
            }

            /// <summary>
            /// Life is the only stat that can be updated this way.
            /// </summary>
            public enum StatType { Life }
        }
    }
