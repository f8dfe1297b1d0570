/*
 * Records the outcome of a combat as replay data and writes or reads it through Unity Netcode's
 * BufferSerializer. CombatResult holds totals and rewards plus an ordered list of Turn objects,
 * each grouping casts, stat updates, deaths, moves and attacks. ReplayTime sums per-turn durations
 * built from GameConfig phase times. Each NetworkSerialize method runs the same code for writing
 * and for reading, so its field order is the wire format. Lists go through SerializeList for
 * unmanaged values or SerializeNestedList for nested serializable objects; both write a count
 * first and check it on read.
 */
using System.Collections.Generic;
using Unity.Netcode;
using System.Linq;
using model;
using System;

namespace combat
{
    [Serializable]
    public class CombatResult : INetworkSerializable
    {
        public int expForInvader = 0;
        public int expForDefender = 0;
        public int damageToDefender = 0;
        public int bonusGoldForInvader = 0;
        public List<RewardDef> RewardsGained = new();
        public List<Turn> turns = new();
        /// <summary>
        /// Sums TurnDuration over all turns; an empty turns list gives 0.
        /// </summary>
        public float ReplayTime()
        {
            float totalTime = 0f;
            foreach (Turn t in turns)
            {
                totalTime += TurnDuration(t);
            }
            return totalTime;
        }

        /// <summary>
        /// Adds one fixed time for each phase that has any entries, however many entries it has.
        /// Example: two moves and one killing attack take ReplayMoveTime + ReplayAttackTime +
        /// ReplayDeathTime. Stat updates and pre-move deaths add no time.
        /// </summary>
        public static float TurnDuration(Turn t)
        {
            float thisTurnTime = 0;
            if (t.preMoveCasts.Any())
            {
                thisTurnTime += GameConfig.ReplayCastTime + GameConfig.ReplaySpellFxTime;
            }
            if (t.unitMoves.Any())
            {
                thisTurnTime += GameConfig.ReplayMoveTime;
            }
            if (t.unitAttacks.Any())
            {
                thisTurnTime += GameConfig.ReplayAttackTime;
            }
            // Death time is added once even when several targets die.
            if (t.unitAttacks.Any(a => a.TargetKilled))
            {
                thisTurnTime += GameConfig.ReplayDeathTime;
            }

            return thisTurnTime;
        }

        [Serializable]
        public class Turn : INetworkSerializable
        {
            public List<UnitCast> preMoveCasts = new();
            public List<UnitStatUpdate> preMoveStatUpdates = new(); //Buffs / debuffs / global stat change etc
            /// <summary>
            /// Filled by TrackUnitStats with snapshots of each unit's serialized stats.
            /// </summary>
            public List<UnitStatChange> unitStatChanges = new();
            /// <summary>
            /// Serialized with SerializeList, whose unmanaged constraint therefore applies to
            /// UnitDef.
            /// </summary>
            public List<UnitDef> preMoveDeaths= new();
            public List<UnitMove> unitMoves = new();
            public List<UnitAttack> unitAttacks = new();
            public List<UnitStatUpdate> postAttackStatChanges = new();
            internal void TrackUnitStats(CombatUnit unit)
            {
                unitStatChanges.Add(new UnitStatChange()
                {
                    Unit = unit.UnitDef,
                    stats = unit.SerializedStats
                });
            }
            /// <summary>
            /// Creates the cast, appends it to preMoveCasts and returns it so the caller can add
            /// targets afterwards.
            /// </summary>
            internal UnitCast BuildPreMoveCast(CombatUnit source, UnitCast.UnitCastType castType)
            {
                UnitCast unitCast = new UnitCast(source, castType);
                preMoveCasts.Add(unitCast);
                return unitCast;
            }
            /// <summary>
            /// The call order here is the wire order, and reading runs the same sequence.
            /// </summary>
            public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
            {
                SerializeNestedList(serializer, ref preMoveCasts);
                SerializeNestedList(serializer, ref preMoveStatUpdates);
                SerializeNestedList(serializer, ref unitStatChanges);
                SerializeList(serializer, ref preMoveDeaths);
                SerializeNestedList(serializer, ref unitMoves);
                SerializeNestedList(serializer, ref unitAttacks);
                SerializeNestedList(serializer, ref postAttackStatChanges);
            }
        }
        [Serializable]
        public class UnitCast : INetworkSerializable
        {
            public UnitDef Source;
            /// <summary>
            /// Holds at most 20 targets; a 21st AddTarget call throws IndexOutOfRangeException.
            /// Unused slots keep their default value, whose Id is Guid.Empty, which is why Targets
            /// filters them out.
            /// </summary>
            private UnitDef[] _targets = new UnitDef[20];
            public IEnumerable<UnitDef> Targets => _targets.Where(ud => ud.Id != Guid.Empty);
            internal void AddTarget(CombatUnit target)
            {
                // The post-increment writes at the current index and then advances it.
                _targets[_targetIx++] = target.UnitDef;
            }
            /// <summary>
            /// Not serialized, so a deserialized cast starts with _targetIx at 0.
            /// </summary>
            private int _targetIx;
            public enum UnitCastType
            {
                Curse,
                AllyBuff,
                Fireball,
                LightningStrike
            }
            public UnitCastType CastType;

            internal UnitCast(CombatUnit source, UnitCastType castType)
            {
                Source = source.UnitDef;
                CastType = castType;
            }

            /// <summary>
            /// Needed by SerializeNestedList's new() constraint, which creates empty casts before
            /// they are filled by deserialization.
            /// </summary>
            public UnitCast() { }

            public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
            {
                serializer.SerializeValue(ref Source);
                // The whole array is sent, including empty slots.
                serializer.SerializeValue(ref _targets);
                serializer.SerializeValue(ref CastType);
            }
        }

        [Serializable]
        public class UnitMove : INetworkSerializable
        {
            public UnitDef unit;
            public GridPosition From;
            public GridPosition To;
            internal UnitMove(CombatUnit unit, GridPosition from, GridPosition to)
            {
                From = from;
                To = to;
                this.unit = unit.UnitDef;
            }
            public UnitMove() { } //Empty for serialization

            /// <summary>
            /// True only for moves ending in slot 9, the invaders' end slot, so a defender reaching
            /// slot 0 does not count.
            /// </summary>
            public bool EndsInTerminalPosition() => To.y == 9;

            public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
            {
                serializer.SerializeValue(ref unit);
                From.NetworkSerialize(serializer);
                To.NetworkSerialize(serializer);
            }
        }
        [Serializable]
        public class UnitAttack : INetworkSerializable
        {
            public UnitDef source;
            public UnitDef target;
            public int Damage = 0;
            public bool TargetKilled = false;
            public GridPosition TargetPosition;
            internal UnitAttack(CombatUnit target, int damage, bool targetKilled, CombatUnit source, GridPosition targetPosition)
            {
                this.target = target.UnitDef;
                Damage = damage;
                TargetKilled = targetKilled;
                TargetPosition = targetPosition;
                this.source = source.UnitDef;
            }
            public UnitAttack() { } //Empty for serialization

            public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
            {
                serializer.SerializeValue(ref source);
                serializer.SerializeValue(ref target);
                serializer.SerializeValue(ref Damage);
                serializer.SerializeValue(ref TargetKilled);
                TargetPosition.NetworkSerialize(serializer);
            }
        }
        /// <summary>
        /// Writes the count and then each element. On read, it reads the count, checks it, and
        /// replaces the list with a new one of that length. On write, ToArray is called on list, so
        /// list must not be null.
        /// </summary>
        private static void SerializeList<T, T2>(BufferSerializer<T> serializer, ref List<T2> list)
        where T : IReaderWriter
        where T2 : unmanaged
        {
            int count = 0;
            if (serializer.IsWriter)
            {
                count = list.Count;
            }
            // The writer sends its count, and the reader receives the count into the same
            // variable.
            serializer.SerializeValue(ref count);
            CheckReadCount(serializer, count);

            T2[] arr = serializer.IsReader ? new T2[count] : list.ToArray();

            for (int i = 0; i < count; i++)
            {
                serializer.SerializeValue(ref arr[i]);
            }
            if (serializer.IsReader)
            {
                list = arr.ToList();
            }
        }
        /// <summary>
        /// On read, this builds count empty instances with the parameterless constructor and lets
        /// each one deserialize itself; on write, each element serializes in place. Example: a
        /// written count of 3 makes the reader create three new T2 and fill them in order.
        /// </summary>
        private static void SerializeNestedList<T, T2>(BufferSerializer<T> serializer, ref List<T2> list)
        where T : IReaderWriter
        where T2 : INetworkSerializable, new()
        {
            int count = 0;
            if (serializer.IsWriter)
            {
                count = list.Count;
            }
            serializer.SerializeValue(ref count);
            CheckReadCount(serializer, count);

            if (serializer.IsReader)
            {
                list = new List<T2>();
                for (int i = 0; i < count; i++)
                {
                    list.Add(new T2());
                }
            }


            for (int i = 0; i < count; i++)
            {
                list[i].NetworkSerialize(serializer);
            }
        }

        /// <summary>
        /// Rejects a negative count, or one larger than the bytes left in the buffer, before
        /// anything is allocated. Example: count 1000 with 12 bytes remaining throws
        /// OverflowException. Writing is not checked.
        /// </summary>
        private static void CheckReadCount<T>(BufferSerializer<T> serializer, int count)
        where T : IReaderWriter
        {
            if (!serializer.IsReader)
            {
                return;
            }
            FastBufferReader reader = serializer.GetFastBufferReader();
            if (count < 0 || count > reader.Length - reader.Position)
            {
                throw new OverflowException("List count " + count + " does not fit the remaining buffer");
            }
        }

        /// <summary>
        /// The order is four ints, then rewards, then turns, and both ends must follow it.
        /// </summary>
        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref expForInvader);
            serializer.SerializeValue(ref expForDefender);
            serializer.SerializeValue(ref damageToDefender);
            serializer.SerializeValue(ref bonusGoldForInvader);
            SerializeList(serializer, ref RewardsGained);
            SerializeNestedList(serializer, ref turns);
        }
    }
}
