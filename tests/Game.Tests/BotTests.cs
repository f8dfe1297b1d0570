/*
 * Checks that the bot, after buying units from an offered hand and learning of attackers in lanes
 * 0 and 2, places at least one blocker, and every blocker it places stands in a lane facing one of
 * those attacks.
 */
using System.Linq;
using combat;
using model;
using Xunit;
using static Game.Tests.TestGame;
using static model.UnitType;

namespace Game.Tests
{
    public class BotTests
    {
        [Fact]
        public void BotBlocksOppositeTheAttackedLanes()
        {
            StartSoloGame();
            var bot = State.allPlayerStates().First(p => p.isAI());
            SetGold(bot, 20);
            foreach (var unit in Offer(bot, Unit(Militia), Unit(Scout), Unit(Acolyte), Unit(Brawler), Unit(Slinger)))
            {
                bot.TryBuyingUnit(unit);
            }

            var attackers = new BattlefieldState();
            attackers.PlaceUnit(0, 0, Unit(Squire));
            attackers.PlaceUnit(2, 1, Unit(Archer));
            bot.OpponentState.UpdateAttackers(new SerializableBattlefield(attackers));

            // Each lane is taken on a coin flip: try until a blocker is placed.
            for (var i = 0; i < 20 && !bot.BlockerLaneState().AllUnits().Any(); i++)
            {
                bot.AI.simulateBlocks();
            }

            var blockers = bot.BlockerLaneState();
            var lanes = blockers.AllUnits().Select(blockers.LaneIndexOfUnit).ToList();
            Assert.NotEmpty(lanes);
            // A blocker in lane d faces attacker lane 3 - d, so the attacks in lanes 0 and 2 are
            // met only from blocker lanes 3 and 1.
            Assert.All(lanes, lane => Assert.Contains(lane, new[] { 3 - 0, 3 - 2 }));
        }
    }
}
