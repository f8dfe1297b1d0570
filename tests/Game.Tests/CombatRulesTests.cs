/*
 * Checks CombatRunner's first-turn effects on hand-built sides: faction breakpoints, level
 * scaling, ability range and splash, adjacency buffs and auras, pathing, rewards and shields. Each
 * test places units with Side.Attack or Side.Block, then runs CalculateResults, with null as the
 * defender when there is none. It reads the recorded turns, most often a unit's stats from the
 * first turn's snapshot. xUnit creates a new instance for each test, so the constructor runs
 * TestGame.Reset ahead of every one.
 */
using System.Collections.Generic;
using System.Linq;
using combat;
using model;
using Xunit;
using static model.UnitType;

namespace Game.Tests
{
    /// <summary>
    /// CombatRunner rules. Board cells: an attacker in lane l, slot s stands at (l, s); a blocker
    /// in lane d, slot s stands at (3 - d, 9 - s), so blocker slot 4 faces attacker slot 4.
    /// </summary>
    public class CombatRulesTests
    {
        public CombatRulesTests()
        {
            TestGame.Reset();
        }

        /// <summary>
        /// Single throws when the unit has no entry, or more than one, in the first turn's
        /// unitStatChanges, so a missing snapshot fails the test instead of passing quietly.
        /// </summary>
        private static UnitStats FirstSnapshot(CombatResult result, UnitDef unit)
        {
            return result.turns[0].unitStatChanges.Single(c => c.Unit.Equals(unit)).stats;
        }

        [Theory]
        [InlineData(2, 1, 35)] // Squire, Knight: 15 base armor + 20
        [InlineData(6, 3, 110)] // + Militia, Pikeman: 15 + 80, and Macareans (Militia, Pikeman) level 1: + 15
        public void EarthenGuardiansBreakpointsGiveTheirArmorInTheFirstSnapshot(int types, int factionLevel, int squireArmor)
        {
            var side = new Side();
            // Take keeps the listed order, so the Earthen Guardians count grows first and Militia
            // and Pikeman only arrive with the larger case.
            var kinds = new[] { Squire, Knight, Juggernaut, Champion, Militia, Pikeman }.Take(types).ToList();
            // Units fill slot 0 across lanes 0 to 3, then slot 1: with six kinds, Militia lands at
            // (0, 1) and Pikeman at (1, 1).
            var units = kinds.Select((k, i) => side.Attack(k, i % 4, i / 4)).ToList();

            Assert.Equal(factionLevel, side.ActiveFactions()[Faction.EarthenGuardians]);
            // With no defender, the armor read comes only from the faction bonuses applied before
            // the first snapshot.
            var result = new CombatRunner(side, null).CalculateResults();
            Assert.Equal(squireArmor, FirstSnapshot(result, units[0]).armor);
        }

        [Fact]
        public void UnitLevelScalesItsStats()
        {
            var side = new Side();
            var militia = side.Attack(Militia, 0, 0, 2); // base 15 / 180 / 20

            var stats = FirstSnapshot(new CombatRunner(side, null).CalculateResults(), militia);
            // Level 2 is one step above level 1: 15 × 1.4 = 21 attack, 180 × 1.4 = 252 life, 20 ×
            // 2 = 40 armor.
            Assert.Equal((21, 252, 40), (stats.attack, stats.life, stats.armor)); // attack and life +40% per level, armor +100%
        }

        [Fact]
        public void SilvershotExtraRangeLetsAScoutShootWithoutMoving()
        {
            var invader = new Side();
            var scout = invader.Attack(Scout, 0, 4); // range 2, + 1 from Silvershot (Scout, Archer)
            invader.Attack(Archer, 3, 0);
            var defender = new Side();
            defender.Block(Militia, 3, 2); // at (0, 7): 3 away from the scout

            var turn = new CombatRunner(invader, defender).CalculateResults().turns[0];
            // The blocker is 3 cells away and the Scout's own range is 2, so only the Silvershot
            // bonus lets it attack from (0, 4) with no move.
            Assert.DoesNotContain(turn.unitMoves, m => m.unit.Equals(scout));
            Assert.Contains(turn.unitAttacks, a => a.source.Equals(scout));
        }

        [Fact]
        public void FireBoltSplashHitsTheUnitBehindTheTargetSeenFromTheCaster()
        {
            var invader = new Side();
            var pyromancer = invader.Attack(Pyromancer, 0, 3);
            var ally = invader.Attack(Militia, 0, 4); // between caster and target
            var defender = new Side();
            var target = defender.Block(Slinger, 3, 4); // (0, 5)
            var behind = defender.Block(Slinger, 3, 3); // (0, 6)

            var result = new CombatRunner(invader, defender).CalculateResults();
            var cast = result.turns[0].preMoveCasts.Single(c => c.Source.Equals(pyromancer));
            // Targets is compared in order: the struck unit first, then the one behind it at (0,
            // 6), on the far side from the caster.
            Assert.Equal(new[] { target, behind }, cast.Targets);
            Assert.Equal(100 - 25, FirstSnapshot(result, behind).life); // half of the 50 hit
            // The ally at (0, 4) stands on the caster's side of the target, so the splash skips it
            // and it keeps its base life of 180.
            Assert.Equal(180, FirstSnapshot(result, ally).life);
        }

        [Fact]
        public void NoShoesNoShirtNoProblemsBuffsOnlyAlliesNextToTheCaster()
        {
            var side = new Side();
            var brawler = side.Attack(Brawler, 1, 2);
            var sameLane = side.Attack(Slinger, 1, 3);
            var diagonal = side.Attack(Archer, 2, 3);
            side.Attack(Scout, 1, 4); // same lane, two slots on
            side.Attack(Acolyte, 3, 2); // same slot, two lanes on

            var result = new CombatRunner(side, null).CalculateResults();
            var cast = result.turns[0].preMoveCasts.Single(c => c.Source.Equals(brawler));
            // (1, 3) and (2, 3) are one cell from the Brawler at (1, 2), straight or diagonal; (1,
            // 4) and (3, 2) are two cells off and get nothing. The set comparison ignores target
            // order.
            Assert.Equal(new HashSet<UnitDef> { sameLane, diagonal }, cast.Targets.ToHashSet());
        }

        [Fact]
        public void UnitStepsOntoTheShortestPathToTheEnemy()
        {
            // Militia at (3, 1) walled in by Slingers at (2, 0), (2, 4), (3, 4) that already reach
            // the enemy at (3, 6) and stay. From (2, 2) the enemy is 4 steps away, from (2, 1) 5;
            // a depth-first search rated both 5 and took (2, 1).
            var invader = new Side();
            var militia = invader.Attack(Militia, 3, 1);
            invader.Attack(Slinger, 2, 0);
            invader.Attack(Slinger, 2, 4);
            invader.Attack(Slinger, 3, 4);
            var defender = new Side();
            // Blocker lane 0, slot 3 puts the enemy at (3 - 0, 9 - 3) = (3, 6).
            defender.Block(Militia, 0, 3);

            var turn = new CombatRunner(invader, defender).CalculateResults().turns[0];
            var move = turn.unitMoves.First(m => m.unit.Equals(militia));
            Assert.Equal(new GridPosition(3, 1), move.From);
            // The move is a single step to the neighbour with the shorter remaining path, 4
            // against 5.
            Assert.Equal(new GridPosition(2, 2), move.To);
        }

        [Fact]
        public void SurvivorsTakeRewardsGreedilyAndMinelayersAddGoldOnAnUndefendedBoard()
        {
            var invader = new Side();
            invader.Attack(Miner, 0, 4, level: 2); // attack 30 * 1.4 = 42, Minelayer
            RewardDef Chest(RewardType type, int health) => new RewardDef { Type = type, Amount = 3, Health = health };
            invader.RewardList.AddRange(new[] { Chest(RewardType.Gold, 30), Chest(RewardType.Exp, 20), Chest(RewardType.Reroll, 10) });

            var result = new CombatRunner(invader, null).CalculateResults();
            // Against no defender the fight ends after its first turn.
            Assert.Single(result.turns);
            // The rewards are taken greedily in list order: the 42 attack covers Gold's 30 health,
            // and the 12 left falls short of Exp's 20 but covers Reroll's 10.
            Assert.Equal(new[] { invader.RewardList[0], invader.RewardList[2] }, result.RewardsGained);
            Assert.Equal(40, result.damageToDefender);
            Assert.Equal(2, result.bonusGoldForInvader);
        }

        [Fact]
        public void ShadowBoxersStackWhenInvadingAndDefendersWhenDefending()
        {
            var invader = new Side();
            invader.Attack(Assassin, 0, 2);
            var shadowBoxer = invader.Attack(Assassin, 0, 3); // two ShadowBoxers next to it
            var endBoxer = invader.Attack(Assassin, 0, 4);
            var invadingDefender = invader.Attack(Militia, 1, 4); // next to a defending Militia
            var defender = new Side();
            defender.Block(Militia, 2, 2);
            var guard = defender.Block(Militia, 2, 3); // (1, 6), two Defenders next to it
            defender.Block(Militia, 2, 4);
            var defendingBoxer = defender.Block(Assassin, 3, 4); // (0, 5), next to a ShadowBoxer

            var result = new CombatRunner(invader, defender).CalculateResults();
            (int, int) Stats(UnitDef u) => (FirstSnapshot(result, u).attack, FirstSnapshot(result, u).life);
            // Each adjacent allied ShadowBoxer adds 20 attack and 10 life. The Assassin at (0, 3)
            // has two, and the one at (0, 4) has one, because the enemy Assassin at (0, 5) does
            // not count.
            Assert.Equal((60 + 2 * 20, 240 + 2 * 10), Stats(shadowBoxer));
            Assert.Equal((60 + 20, 240 + 10), Stats(endBoxer));
            // The guard at (1, 6) has defending Militia at (1, 5) and (1, 7), and each adds 10
            // attack and 20 life.
            Assert.Equal((15 + 2 * 10, 180 + 2 * 20), Stats(guard));
            // An invading Militia gets no Defender bonus, even with a defending Militia at (1, 5)
            // beside it.
            Assert.Equal((15, 180), Stats(invadingDefender));
            // A defending Assassin gets no ShadowBoxer bonus from the invading Assassin beside it.
            Assert.Equal((60, 240), Stats(defendingBoxer));
        }

        [Fact]
        public void EvasionShieldAbsorbsTheFirstHit()
        {
            var invader = new Side();
            invader.Attack(Slinger, 0, 4); // hits for 20
            var defender = new Side();
            var ranger = defender.Block(Ranger, 3, 4); // life 260, EvasionShield

            var result = new CombatRunner(invader, defender).CalculateResults();
            var lifeAfterHits = result.turns.SelectMany(t => t.postAttackStatChanges)
                .Where(s => s.unit.Equals(ranger)).Select(s => s.newValue);
            // Life stays at 260 after the first hit, which the shield takes, and drops by the
            // Slinger's 20 after the second.
            Assert.Equal(new[] { 260, 240 }, lifeAfterHits);
        }
    }
}
