/*
 * Round-trips the game's network formats through FastBufferWriter and FastBufferReader, then feeds
 * hand-altered byte streams to check how bad input is handled. Write serializes one value into a
 * byte array. Read deserializes it into a new instance and requires every byte to be consumed.
 * Sample data comes from SomeBattlefield and from a real combat that CombatRunner computes between
 * two Side setups. Describe flattens a CombatResult into strings so that two results can be
 * compared field by field.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using combat;
using model;
using NetworkedCollections;
using Unity.Collections;
using Unity.Netcode;
using Xunit;
using static model.UnitType;

namespace Game.Tests
{
    /// <summary>
    /// The game's own wire formats through the Netcode stand-in's buffers.
    /// </summary>
    public class WireFormatTests
    {
        public WireFormatTests()
        {
            TestGame.Reset();
        }

        private static byte[] Write<T>(T value) where T : INetworkSerializable
        {
            // The buffer starts at 256 bytes and may grow up to 1 << 20 = 1,048,576 bytes.
            var writer = new FastBufferWriter(256, Allocator.Temp, 1 << 20);
            value.NetworkSerialize(new BufferSerializer<BufferSerializerWriter>(new BufferSerializerWriter(writer)));
            return writer.ToArray();
        }

        private static T Read<T>(byte[] bytes) where T : INetworkSerializable, new()
        {
            var reader = new FastBufferReader(bytes, Allocator.Temp);
            var value = new T();
            value.NetworkSerialize(new BufferSerializer<BufferSerializerReader>(new BufferSerializerReader(reader)));
            // Ending exactly on the last byte catches a format that leaves bytes unread.
            Assert.Equal(bytes.Length, reader.Position);
            return value;
        }

        /// <summary>
        /// Three units on different lanes, slots and levels, including lane 3 and slot 4, reach the
        /// far edges of the 4 by 5 grid.
        /// </summary>
        private static BattlefieldState SomeBattlefield()
        {
            var battlefield = new BattlefieldState();
            battlefield.PlaceUnit(0, 0, TestGame.Unit(Militia));
            battlefield.PlaceUnit(1, 3, TestGame.Unit(Archmage, 2));
            battlefield.PlaceUnit(3, 4, TestGame.Unit(Reaper, 3));
            return battlefield;
        }

        [Fact]
        public void SerializableBattlefieldRoundTrips()
        {
            var battlefield = SomeBattlefield();

            var copy = Read<SerializableBattlefield>(Write(new SerializableBattlefield(battlefield)));
            // All twenty cells are compared, so empty cells must also stay empty in the copy.
            for (var lane = 0; lane < 4; lane++)
            {
                for (var slot = 0; slot < 5; slot++)
                {
                    Assert.Equal(battlefield.UnitAt(lane, slot), copy.UnitAt(lane, slot));
                }
            }
        }

        private static IEnumerable<string> Describe(CombatResult r)
        {
            string Stat(string kind, UnitStatUpdate s) => $"{kind} {s.statType} {s.newValue} {s.unit}";
            // Each item becomes its own string in order, so a dropped, extra or reordered turn,
            // cast, stat change, move or attack shows up as a sequence difference.
            return new[] { $"{r.expForInvader} {r.expForDefender} {r.damageToDefender} {r.bonusGoldForInvader}" }
                .Concat(r.RewardsGained.Select(x => $"reward {x.Type} {x.Amount} {x.Health}"))
                .Concat(r.turns.SelectMany(t => new[] { "turn" }
                    .Concat(t.preMoveCasts.Select(c => $"cast {c.Source} {c.CastType} {string.Join(",", c.Targets)}"))
                    .Concat(t.preMoveStatUpdates.Select(s => Stat("pre", s)))
                    .Concat(t.unitStatChanges.Select(c => $"stats {c.Unit} {c.stats.attack} {c.stats.life} {c.stats.armor} " +
                                                          $"{c.stats.range} {c.stats.magicPower} {c.stats.magicResistance} {c.stats.manaPerTurn}"))
                    .Concat(t.preMoveDeaths.Select(d => "death " + d))
                    .Concat(t.unitMoves.Select(m => $"move {m.unit} {m.From} {m.To}"))
                    .Concat(t.unitAttacks.Select(a => $"attack {a.source} {a.target} {a.Damage} {a.TargetKilled} {a.TargetPosition}"))
                    .Concat(t.postAttackStatChanges.Select(s => Stat("post", s)))));
        }

        /// <summary>
        /// A combat with opening casts (a lightning kill, a fire bolt with its splash), moves,
        /// attacks, snapshots, hits and a captured reward, plus a hand-made pre-move stat update.
        /// </summary>
        private static CombatResult SomeCombatResult()
        {
            var invader = new Side();
            invader.Attack(Stormcaller, 0, 4, level: 2);
            invader.Attack(Pyromancer, 1, 4);
            invader.Attack(Militia, 2, 4);
            invader.RewardList.Add(new RewardDef { Type = RewardType.Gold, Amount = 3, Health = 5 });
            var defender = new Side();
            var slinger = defender.Block(Slinger, 3, 4);
            defender.Block(Militia, 2, 4);
            defender.Block(Militia, 2, 3);
            defender.Block(Knight, 0, 0);
            var result = new CombatRunner(invader, defender).CalculateResults();
            // A pre-move stat update is added by hand so that list has at least one entry to
            // serialize.
            result.turns[0].preMoveStatUpdates.Add(new UnitStatUpdate { statType = UnitStatUpdate.StatType.Life, newValue = 7, unit = slinger });

            var turns = result.turns;
            // These checks ensure the sample fills every list Describe prints, so the round trip
            // runs on non-empty data. A cast with more than one target is a splash.
            Assert.Contains(turns, t => t.preMoveCasts.Any(c => c.Targets.Count() > 1));
            Assert.Contains(turns, t => t.unitStatChanges.Any());
            Assert.Contains(turns, t => t.preMoveDeaths.Any());
            Assert.Contains(turns, t => t.unitMoves.Any());
            Assert.Contains(turns, t => t.unitAttacks.Any());
            Assert.Contains(turns, t => t.postAttackStatChanges.Any());
            Assert.NotEmpty(result.RewardsGained);
            return result;
        }

        [Fact]
        public void CombatResultRoundTrips()
        {
            var result = SomeCombatResult();

            var copy = Read<CombatResult>(Write(result));
            Assert.Equal(Describe(result), Describe(copy));
        }

        [Fact]
        public void NetworkedUnitListRoundTrips()
        {
            var list = new NetworkedUnitList();
            list.PlaceUnit(0, TestGame.Unit(Scout));
            list.PlaceUnit(4, TestGame.Unit(Titan, 3));
            list.PlaceUnit(8, TestGame.Unit(Cleric, 2));
            var writer = new FastBufferWriter(64, Allocator.Temp, 1024);
            // WriteField writes the list's placed units, and ReadField into a non-empty list then
            // tests that it overwrites rather than merges.
            list.WriteField(writer);

            var copy = new NetworkedUnitList();
            copy.PlaceUnit(5, TestGame.Unit(Militia)); // replaced, not merged
            copy.ReadField(new FastBufferReader(writer, Allocator.Temp));
            // ToList includes empty positions, so a Militia left at index 5 would make this
            // comparison fail.
            Assert.Equal(list.ToList(), copy.ToList());
        }

        [Fact]
        public void BattlefieldArrayOfAnotherLengthThanTwentyIsRejected()
        {
            var bytes = Write(new SerializableBattlefield(SomeBattlefield()));
            // The first four bytes hold the battlefield array's length, which is normally 20 (4
            // lanes by 5 slots). Writing 21 there must make Read throw FormatException.
            BinaryPrimitives.WriteInt32LittleEndian(bytes.AsSpan(0, 4), 21);

            Assert.Throws<FormatException>(() => Read<SerializableBattlefield>(bytes));
        }

        [Fact]
        public void ListCountBeyondTheRemainingBytesIsRejectedBeforeAllocating()
        {
            var bytes = Write(SomeCombatResult());
            // After the four ints comes the count of RewardsGained; a count this big would make
            // the array allocation itself fail.
            BinaryPrimitives.WriteInt32LittleEndian(bytes.AsSpan(16, 4), int.MaxValue);

            // An OverflowException here means the count was checked against the remaining bytes
            // before any array was made.
            Assert.Throws<OverflowException>(() => Read<CombatResult>(bytes));
        }

        [Fact]
        public void NetworkedUnitListDropsOutOfRangePairsAndStaysAligned()
        {
            var kept = TestGame.Unit(Knight);
            var writer = new FastBufferWriter(64, Allocator.Temp, 1024);
            // This stream is built by hand: a ushort count, then three index and UnitDef pairs.
            // Index 2 is within the list's nine positions, while 9 and -1 fall outside it.
            ushort count = 3;
            writer.WriteValueSafe(ref count);
            foreach (var (index, unit) in new[] { (9, TestGame.Unit(Scout)), (2, kept), (-1, TestGame.Unit(Titan)) })
            {
                var ix = index;
                var def = unit;
                writer.WriteValueSafe(ref ix);
                writer.WriteValueSafe(ref def);
            }

            // A marker after the pairs shows that ReadField consumed all three pairs, including
            // the dropped ones, and left the reader aligned.
            var marker = 12345;
            writer.WriteValueSafe(ref marker);

            var list = new NetworkedUnitList();
            var reader = new FastBufferReader(writer, Allocator.Temp);
            list.ReadField(reader);
            reader.ReadValueSafe(out int after);
            Assert.Equal(12345, after);
            // Only the in-range pair is kept, giving nine entries that are empty except for the
            // Knight at index 2.
            var expected = new UnitDef?[9];
            expected[2] = kept;
            Assert.Equal(expected, list.ToList());
        }
    }
}
