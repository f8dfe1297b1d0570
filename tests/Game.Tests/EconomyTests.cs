/*
 * Runs the player economy of a solo game through PlayerState: buying into the hand or a lane slot,
 * refreshing and locking the market, buying experience and levelling, income, selling by phase,
 * combining alike units, and the lane unit limit. Each test starts a fresh game with
 * StartSoloGame, pins gold with SetGold and the market with Offer, then moves the shared phase
 * clock with Advance or AdvanceTo before reading the player back. The phase order the tests rely
 * on is Buy, Attack, Block, Playback, then Buy again. Error messages are only seen through a list
 * made by ErrorsOf before the action that raises them.
 */
using System.Collections.Generic;
using System.Linq;
using model;
using Shared;
using Xunit;
using static Game.Tests.TestGame;
using static model.UnitType;
using Phase = Shared.GamePhaseManager.Phase;

namespace Game.Tests
{
    /// <summary>
    /// Market, gold, experience, selling, combining and the unit limit on a running solo game.
    /// </summary>
    public class EconomyTests
    {
        /// <summary>
        /// Subscribes a collector to the player's error event and hands back the live list, so
        /// later errors keep arriving in it; messages raised before the call are not captured.
        /// </summary>
        private static List<string> ErrorsOf(PlayerState ps)
        {
            var errors = new List<string>();
            ps.ErrorMessageCaused += (_, message) => errors.Add(message);
            return errors;
        }

        [Fact]
        public void BuyingCostsTheTierAndPutsTheUnitInTheHandOrTheChosenLaneSlot()
        {
            var human = StartSoloGame();
            SetGold(human, 20);
            var (knight, archer) = (Unit(Knight), Unit(Archer)); // tiers 3 and 2
            // Offer replaces the market with exactly these two units, which is why BuyableUnits
            // can be compared against them below.
            Offer(human, knight, archer);

            human.TryBuyingUnit(knight);
            Assert.Equal(20 - 3, human.Gold);
            Assert.Equal(knight, human.UnitsInHand.First());
            // The bought knight leaves the market, so only the archer is still offered.
            Assert.Equal(new[] { archer }, human.BuyableUnits());

            Advance(); // attack phase
            // This buy goes straight into attack lane slot (2, 0) and is charged the archer's
            // tier, just as a buy into the hand would be; the knight stays alone in the hand.
            human.TryBuyingUnitToBattlefield(archer, BattlefieldState.Type.Attack, 2, 0);
            Assert.Equal(archer, human.AttackerLaneState().UnitAt(2, 0));
            Assert.Equal(20 - 3 - 2, human.Gold);
            Assert.Equal(new[] { knight }, Hand(human));
            Assert.Empty(Problems);
        }

        [Fact]
        public void RefreshSpendsAFreeRerollFirstThenTwoGold()
        {
            var human = StartSoloGame();
            // With 3 gold and one free reroll, the first redraw uses the reroll (gold stays 3),
            // the second costs 2 (gold 1), and the third is refused because 1 is below the cost.
            SetGold(human, 3);
            human.AddFreeRerolls(1);
            var errors = ErrorsOf(human);
            var offers = human.BuyableUnits().ToList();

            human.Redraw();
            Assert.Equal((0, 3), (human.FreeRerolls, human.Gold));
            // Each successful redraw deals five offers that share none with the previous set.
            Assert.Empty(human.BuyableUnits().Intersect(offers));
            Assert.Equal(5, human.BuyableUnits().Count());

            offers = human.BuyableUnits().ToList();
            human.Redraw();
            Assert.Equal(1, human.Gold);
            Assert.Empty(human.BuyableUnits().Intersect(offers));

            offers = human.BuyableUnits().ToList();
            human.Redraw();
            // A refused refresh raises exactly one message and leaves both the gold and the offers
            // untouched.
            Assert.Equal(new[] { "Not enough gold to refresh market" }, errors);
            Assert.Equal(1, human.Gold);
            Assert.Equal(offers, human.BuyableUnits());
        }

        [Fact]
        public void LockedMarketKeepsItsOffersThroughOneBuyPhaseThenUnlocks()
        {
            var human = StartSoloGame();
            var offers = human.BuyableUnits().ToList();

            // The lock is set during the first buy phase, so it must survive the move to the next
            // one.
            human.ToggleMarketLocked();
            Assert.True(human.MarketLocked);
            AdvanceTo(Phase.Buy);
            Assert.Equal(offers, human.BuyableUnits());
            // Reaching that buy phase keeps the locked offers and clears the lock, so the buy
            // phase after it draws fresh offers.
            Assert.False(human.MarketLocked);

            AdvanceTo(Phase.Buy);
            Assert.Empty(human.BuyableUnits().Intersect(offers));
        }

        /// <summary>
        /// Level, experience within it and the size of the level, from GameConfig's thresholds.
        /// </summary>
        private static void AssertExperience(PlayerState ps, int exp)
        {
            // The thresholds are cumulative totals, and passed counts how many of them exp has
            // reached. With thresholds {2, 6, 14} and exp 7: passed = 2, start = 6, size = 14 - 6
            // = 8, so the expected values are level 3, 1 experience into the level, and 8 for the
            // whole level.
            var thresholds = GameConfig.ExperiencePerLevel;
            var passed = thresholds.Count(t => t <= exp);
            var start = passed == 0 ? 0 : thresholds[passed - 1];
            // Once every threshold has been passed there is no next level, and its size is
            // expected to be 0.
            var size = passed == thresholds.Length ? 0 : thresholds[passed] - start;
            Assert.Equal((1 + passed, exp - start, size), (ps.Level, ps.ExpInThisLevel(), ps.ExpForNextLevel()));
        }

        [Fact]
        public void BuyingExpCostsFiveGoldForFiveExpAndLevelsUpByTheThresholds()
        {
            var human = StartSoloGame();
            SetGold(human, 12);
            var exp = GameConfig.BaseExpPerRound; // from the first buy phase
            AssertExperience(human, exp);

            // 12 - 5 leaves 7 gold, and the five experience points are added on top of the base
            // amount.
            human.BuyExp();
            Assert.Equal(7, human.Gold);
            AssertExperience(human, exp + 5);
        }

        [Theory]
        [InlineData(9, 9 + 5)]
        [InlineData(10, 10 + 5 + 1)]
        public void IncomeIsFivePlusOnePerFullTenGoldHeld(int held, int next)
        {
            // Worked cases: holding 9 has no full ten, so the next buy phase gives 9 + 5 = 14;
            // holding 10 has one full ten, so it gives 10 + 5 + 1 = 16.
            var human = StartSoloGame();
            SetGold(human, held);

            // AdvanceTo(Buy) crosses exactly one round, so exactly one income payment is applied.
            AdvanceTo(Phase.Buy);
            Assert.Equal(next, human.Gold);
        }

        [Fact]
        public void SellingFollowsThePhaseRules()
        {
            var human = StartSoloGame();
            SetGold(human, 10);
            var (inHand, attacker, blocker) = (Unit(Militia), Unit(Scout), Unit(Acolyte));
            Offer(human, inHand, attacker, blocker);
            human.TryBuyingUnit(inHand);
            human.TryBuyingUnitToBattlefield(attacker, BattlefieldState.Type.Attack, 0, 0);
            human.TryBuyingUnitToBattlefield(blocker, BattlefieldState.Type.Block, 0, 0);

            (bool, bool, bool) Allowed() => (human.SellingAllowed(inHand), human.SellingAllowed(attacker), human.SellingAllowed(blocker));
            // Each tuple holds the sell permission for the hand unit, the attack-lane unit and the
            // block-lane unit, in that order. All three may be sold in the buy and attack phases.
            // The attack-lane unit is locked from the block phase on, and in playback only the
            // hand unit may be sold.
            Assert.Equal((true, true, true), Allowed());
            Advance();
            Assert.Equal((Phase.Attack, (true, true, true)), (CurrentPhase, Allowed()));
            Advance();
            Assert.Equal((Phase.Block, (true, false, true)), (CurrentPhase, Allowed()));
            Advance();
            Assert.Equal((Phase.Playback, (true, false, false)), (CurrentPhase, Allowed()));

            var gold = human.Gold;
            // A refused sale neither removes the unit nor pays anything.
            human.TrySellingUnit(attacker);
            Assert.True(human.UnitOwned(attacker));
            Assert.Equal(gold, human.Gold);
        }

        [Fact]
        public void SellingPaysTheSellPriceAndReturnsTheUnitToThePool()
        {
            var human = StartSoloGame();
            SetGold(human, 10);
            var pikeman = Offer(human, Unit(Pikeman, 2))[0];
            human.TryBuyingUnit(pikeman);
            var gold = human.Gold;
            // Counts Pikeman entries in element 1 of the pool contents. It is recomputed on each
            // call, so the before and after counts differ by the one returned unit.
            int Pooled() => PoolContents(GamePool)[1].Count(t => t == Pikeman);
            var pooled = Pooled();

            human.TrySellingUnit(pikeman);
            Assert.Equal(gold + 5, human.Gold); // tier 2, level 2: 2 * 3 - 1
            Assert.False(human.UnitOwned(pikeman));
            Assert.Equal(pooled + 1, Pooled());
        }

        [Theory]
        [InlineData(Phase.Block)]
        [InlineData(Phase.Playback)]
        public void CombineWaitsWhileTheAlikeUnitsAreInLanesUntilTheNextBuyPhase(Phase phase)
        {
            var human = StartSoloGame();
            SetGold(human, 10);
            // Both militias go into attack lanes before the phase moves to Block or Playback,
            // where lane units are held in place.
            var militias = Offer(human, Unit(Militia), Unit(Militia));
            human.TryBuyingUnitToBattlefield(militias[0], BattlefieldState.Type.Attack, 0, 0);
            human.TryBuyingUnitToBattlefield(militias[1], BattlefieldState.Type.Attack, 1, 0);
            AdvanceTo(phase);

            var third = Offer(human, Unit(Militia))[0];
            human.TryBuyingUnit(third);
            // While two of the three alike units sit in lanes, buying the third leaves all three
            // as separate owned units.
            Assert.Equal(militias.Append(third).ToHashSet(), human.OwnedUnits().ToHashSet());

            AdvanceTo(Phase.Buy);
            // At the next buy phase the three merge into one level-2 militia, which lands in the
            // hand.
            var combined = Assert.Single(human.OwnedUnits());
            Assert.Equal((Militia, 2), (combined.Type, combined.Level));
            Assert.Equal(new[] { combined }, Hand(human));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ExtraLaneUnitsGoBackToTheHandOrAreSoldWhenItIsFull(bool handFull)
        {
            var human = StartSoloGame();
            SetGold(human, 100);
            // The limit comes from the level's slot count, and the test places one unit more than
            // that into the attack lanes.
            var limit = GameConfig.SlotsPerLevel(human.Level);
            // Casting 0, 1, 2, ... to UnitType gives every unit a different type, so no three
            // alike combine and change the counts. Either eight or nine more units follow for the
            // hand, and the test treats nine as filling it.
            var units = Offer(human, Enumerable.Range(0, limit + 1 + (handFull ? 9 : 8)).Select(t => Unit((UnitType)t)).ToArray());
            for (var i = 0; i <= limit; i++)
            {
                // Slots fill lane by lane, then row by row: i % 4 picks the lane and i / 4 the
                // row. With a limit of 3, units 0 to 3 land at (0,0), (1,0), (2,0) and (3,0).
                human.TryBuyingUnitToBattlefield(units[i], BattlefieldState.Type.Attack, i % 4, i / 4);
            }

            foreach (var unit in units.Skip(limit + 1))
            {
                human.TryBuyingUnit(unit);
            }

            var extra = human.AttackerLaneState().AllUnits().First();
            if (handFull)
            {
                // With the hand full the move is refused, and the unit stays in the lane.
                human.MoveUnitFromLaneToHandServerRpc(extra);
                Assert.True(human.AttackerLaneState().ContainsUnit(extra));
            }

            var gold = human.Gold;
            // Reaching the block phase trims the attack lanes to the limit. The extra unit returns
            // to the hand if there is room; otherwise it is sold, leaves the player's units and
            // pays its sell price.
            AdvanceTo(Phase.Block);
            Assert.Equal(limit, human.AttackerLaneState().AllUnits().Count());
            Assert.Equal(!handFull, Hand(human).Contains(extra));
            Assert.Equal(!handFull, human.UnitOwned(extra));
            Assert.Equal(gold + (handFull ? UnitDatabase.SellPrice(extra.Type, extra.Level) : 0), human.Gold);
            Assert.Empty(Exceptions);
        }

        [Fact]
        public void LaneUnitMovedOntoAnEmptyHandSlotLeavesTheLane()
        {
            var human = StartSoloGame();
            SetGold(human, 10);
            var unit = Offer(human, Unit(Knight))[0];
            human.TryBuyingUnitToBattlefield(unit, BattlefieldState.Type.Attack, 1, 0);

            // The second argument is the hand slot index, and the unit is expected exactly at
            // position 4 of UnitsInHand.
            human.MoveUnitFromBattlefieldToHandServerRpc(unit, 4);
            Assert.Equal(unit, human.UnitsInHand.ElementAt(4));
            Assert.False(human.AttackerLaneState().ContainsUnit(unit));
        }
    }
}
