/*
 * Checks that UnitPool draws and returns units against its private per-tier lists. Each test
 * starts from TestGame.Reset with a new pool. It draws at a given player level and reads each
 * tier's remaining types through TestGame.PoolContents.
 */
using System.Linq;
using Server;
using Xunit;

namespace Game.Tests
{
    public class PoolTests
    {
        public PoolTests()
        {
            TestGame.Reset();
        }

        [Fact]
        public void DrawsFollowTheChancesOfThePlayersLevel()
        {
            var pool = new UnitPool();

            // At level 1, every one of three hundred draws has to come from tier 1 or 2.
            var low = pool.draw(300, 1);
            Assert.Equal(300, low.Count);
            Assert.All(low, u => Assert.InRange(UnitDatabase.TierOf(u.Type), 1, 2));

            // Tier 5 is about one draw in twenty at level 5.
            Assert.Contains(pool.draw(300, 5), u => UnitDatabase.TierOf(u.Type) == 5);
        }

        [Fact]
        public void DrawnUnitsLeaveThePoolAndReturnedOnesComeBack()
        {
            var pool = new UnitPool();
            var before = TestGame.PoolContents(pool);

            var drawn = pool.draw(5, 1);
            var after = TestGame.PoolContents(pool);
            for (var tier = 1; tier <= 5; tier++)
            {
                var drawnOfTier = drawn.Where(u => UnitDatabase.TierOf(u.Type) == tier).Select(u => u.Type);
                // Sorting both sides makes the check ignore order. For each tier, the old contents
                // must equal what is left plus the types drawn from that tier, so each drawn unit
                // removes exactly one entry.
                Assert.Equal(before[tier - 1].OrderBy(t => t), after[tier - 1].Concat(drawnOfTier).OrderBy(t => t));
            }

            pool.returnToPool(drawn);
            var returned = TestGame.PoolContents(pool);
            for (var tier = 1; tier <= 5; tier++)
            {
                // After returnToPool, each tier holds the same multiset of types it had before the
                // draw.
                Assert.Equal(before[tier - 1].OrderBy(t => t), returned[tier - 1].OrderBy(t => t));
            }
        }
    }
}
