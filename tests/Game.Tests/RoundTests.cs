/*
 * Plays a solo game of one real player and seven bots through TestGame's helpers. StartSoloGame
 * runs frames until the first buy phase, and Hold pushes the wall-clock deadline an hour away.
 * Advance skips exactly one phase and steps frames until the phase changes, so each test controls
 * every transition. The tests cover phase order and the player's phase events, per-round rewards,
 * life-ordered matchups, when combat outcomes take effect, elimination places, and a full game
 * played to its end.
 */
using System;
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
    /// The phase machine, rewards, matchups, damage and elimination on a running solo game.
    /// </summary>
    public class RoundTests
    {
        [Fact]
        public void PhasesRunBuyAttackBlockPlaybackBuyAndTellThePlayer()
        {
            var human = StartSoloGame();
            var events = new List<string>();
            human.BuyPhaseStarted += (_, _) => events.Add("Buy");
            human.AttackPhaseStarted += () => events.Add("Attack");
            human.BlockPhaseStarted += () => events.Add("Block");
            human.AttackPlaybackStarted += (_, _) => events.Add("AttackPlayback");
            human.BlockPlaybackStarted += (_, _) => events.Add("BlockPlayback");
            // The game state's phase and the player's own lastKnownPhase both start at Buy.
            Assert.Equal((Phase.Buy, Phase.Buy), (CurrentPhase, human.lastKnownPhase));

            foreach (var next in new[] { Phase.Attack, Phase.Block, Phase.Playback, Phase.Buy })
            {
                // Advance returns the new phase, and pairing it with lastKnownPhase checks that
                // the player learns of each change by the time frames stop.
                Assert.Equal((next, next), (Advance(), human.lastKnownPhase));
            }

            // Entering Playback raises two events, attack playback and then block playback, so
            // four advances yield five events.
            Assert.Equal(new[] { "Attack", "Block", "AttackPlayback", "BlockPlayback", "Buy" }, events);
            Assert.Empty(Problems);
        }

        [Fact]
        public void EveryPlayerGetsOneRewardARoundAtTheAttackPhase()
        {
            StartSoloGame();
            var players = State.allPlayerStates();
            Assert.All(players, p => Assert.Empty(p.Rewards()));

            for (var round = 0; round < 2; round++)
            {
                AdvanceTo(Phase.Attack);
                Assert.All(players, p => Assert.Single(p.Rewards()));
                // The opponent view's rewards must equal the real opponent's, which shows the copy
                // is refreshed each round.
                Assert.All(players, p => Assert.Equal(p.OpponentState.RealState.Rewards(), p.OpponentState.Rewards()));
            }
        }

        [Fact]
        public void MatchupsPairNeighboursByLifeAndTellTheOpponentsName()
        {
            var human = StartSoloGame();
            var players = State.allPlayerStates();
            // All eight damages differ, so the lives are all different and sorting by life has
            // only one order. Damage 0 ranks first, 1 second, 2 third, and so on.
            var damage = new[] { 5, 0, 7, 1, 6, 2, 4, 3 };
            for (var i = 0; i < players.Count; i++)
            {
                players[i].takeDamage(damage[i]);
            }

            var names = new List<string>();
            human.OpponentChanged += (name, _) => names.Add(name);

            // Going from Buy to Attack makes the matchups.
            Advance();
            var byLife = players.OrderByDescending(p => p.Life).ToList();
            // After sorting by life, 1st faces 2nd, 3rd faces 4th, and so on. For example, the
            // players that took damage 0 and 1 must face each other.
            for (var i = 0; i < byLife.Count; i += 2)
            {
                Assert.Same(byLife[i + 1], byLife[i].OpponentState.RealState);
                Assert.Same(byLife[i], byLife[i + 1].OpponentState.RealState);
            }

            // The human sees exactly one OpponentChanged event, and it carries the new opponent's
            // name.
            Assert.Equal(new[] { human.OpponentState.RealState.Name }, names);
        }

        [Fact]
        public void CombatRewardsExpGoldAndDamageApplyOnlyWhenPlaybackEnds()
        {
            var human = StartSoloGame();
            SetGold(human, 30);
            Advance(); // attack phase: matchups are known
            var reaper = Unit(Reaper);
            var miner = Unit(Miner);
            // The units must be on offer before the buy can succeed. With 30 gold, both go onto
            // the human's attack battlefield.
            Offer(human, reaper, miner);
            human.TryBuyingUnitToBattlefield(reaper, BattlefieldState.Type.Attack, 0, 4);
            human.TryBuyingUnitToBattlefield(miner, BattlefieldState.Type.Attack, 1, 4);
            var opponent = human.OpponentState.RealState;
            SetGold(opponent, 10);
            var raider = Offer(opponent, Unit(Reaper))[0];
            // The opponent's Reaper attacks the human, so the human's block result has damage to
            // apply.
            opponent.TryBuyingUnitToBattlefield(raider, BattlefieldState.Type.Attack, 3, 4);
            Advance(); // block phase

            var players = State.allPlayerStates();
            // Snapshots taken before Playback. Entering Playback must leave life, experience, gold
            // and rerolls unchanged even though the combat results already exist.
            var life = players.Select(p => p.Life).ToList();
            var exp = players.Select(Exp).ToList();
            var (gold, rerolls) = (human.Gold, human.FreeRerolls);
            Assert.Equal(Phase.Playback, Advance());
            Assert.Equal(life, players.Select(p => p.Life));
            Assert.Equal(exp, players.Select(Exp));
            Assert.Equal((gold, rerolls), (human.Gold, human.FreeRerolls));
            var attack = human.LastAttackCombatResult;
            Assert.NotEmpty(attack.RewardsGained);
            Assert.True(human.LastBlockCombatResult.damageToDefender > 0);

            Advance(); // buy phase
            int Gained(PlayerState p, RewardType type) =>
                p.LastAttackCombatResult.RewardsGained.Where(r => r.Type == type).Sum(r => r.Amount);
            for (var i = 0; i < players.Count; i++)
            {
                var p = players[i];
                // Life falls by the block damage but is clamped at zero.
                Assert.Equal(Math.Max(0, life[i] - p.LastBlockCombatResult.damageToDefender), p.Life);
                // Experience rises by the reward experience, the invader and defender experience,
                // and the base amount per round.
                Assert.Equal(exp[i] + Gained(p, RewardType.Exp) + p.LastAttackCombatResult.expForInvader +
                             p.LastBlockCombatResult.expForDefender + GameConfig.BaseExpPerRound, Exp(p));
            }

            var beforeIncome = gold + Gained(human, RewardType.Gold) + attack.bonusGoldForInvader;
            // Round income is 5 plus a tenth of the gold held, rounded down by integer division.
            // For example, 40 gold before income becomes 40 + 5 + 4 = 49.
            Assert.Equal(beforeIncome + 5 + beforeIncome / 10, human.Gold);
            Assert.Equal(rerolls + Gained(human, RewardType.Reroll), human.FreeRerolls);
        }

        [Fact]
        public void EliminatedPlayersArePlacedAmongThoseNotYetOut()
        {
            var human = StartSoloGame();
            // A second player that is told its place: a seat without the bot's brain.
            var other = State.allPlayerStates().Last();
            other.AI = null;

            AdvanceTo(Phase.Playback);
            // The damage is taken during Playback, and the Advance out of Playback settles
            // eliminations.
            human.takeDamage(human.Life);
            Advance();
            Assert.True(human.Dead);
            // The first player out of eight takes eighth place. The next one out takes seventh,
            // because only players still in are counted.
            Assert.Equal(8, human.EliminatedInPlace);

            AdvanceTo(Phase.Playback);
            other.takeDamage(other.Life);
            Advance();
            Assert.True(other.Dead);
            Assert.Equal(7, other.EliminatedInPlace);
        }

        [Fact]
        public void ASoloGameAdvancedPhaseByPhaseEndsWithTheLastOneStanding()
        {
            // Two bots at the unit cap whose blockers always win can hold out for ever (about one
            // game in seventy): such a game is set aside and another one played.
            var ended = false;
            // Up to five games are tried, each capped at 1200 phase steps. The loop stops at the
            // first game that reaches Ended.
            for (var game = 0; game < 5 && !ended; game++)
            {
                StartSoloGame();
                for (var step = 0; step < 1200 && CurrentPhase != Phase.Ended; step++)
                {
                    Advance();
                }

                // An exception logged in any game fails the test, even if that game ended.
                Assert.Empty(Exceptions);
                ended = CurrentPhase == Phase.Ended;
            }

            Assert.True(ended);
            // At most one: the last players may fall together.
            var standing = State.alivePlayerStates().ToList();
            Assert.InRange(standing.Count, 0, 1);
        }
    }
}
