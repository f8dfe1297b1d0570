/*
 * Pool of unit types split into five tiers. Draws take units out of the pool, and returned units
 * go back into it. Each draw picks a tier using the chance row for the player's level, then
 * removes a random type from that tier's list. Each tier list starts at a fixed size and is
 * refilled with ten random types whenever it runs empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using model;

namespace Server
{
    public class UnitPool
    {
        /// <summary>
        /// Number of unit tiers; unitsPerTier and every row of chances use one slot per tier.
        /// </summary>
        private const int NumTiers = 5;

        private readonly List<List<float>> chances;
        private readonly List<List<UnitType>> unitsPerTier;
        private readonly Random _rand;

        public UnitPool()
        {
            // Holds one row per player level from 1 to 10, read at playerLevel - 1, with one
            // weight per tier.
            chances = new List<List<float>>
            {
                new List<float> {.7f, .3f, 0, 0, 0},
                new List<float> {.4f, .6f, 0, 0, 0},
                new List<float> {.3f, .5f, .2f, 0, 0},
                new List<float> {.2f, .3f, .4f, .1f, 0},
                new List<float> {.1f, .2f, .4f, .2f, .1f},
                new List<float> {.1f, .1f, .4f, .3f, .1f},
                new List<float> {.1f, .1f, .3f, .4f, .1f},
                new List<float> {.1f, .1f, .2f, .4f, .2f},
                new List<float> {.1f, .1f, .1f, .4f, .3f},
                new List<float> {.1f, .1f, .1f, .3f, .4f}
            };
            _rand = new Random();
            unitsPerTier = new List<List<UnitType>>();
            for (var i = 0; i < NumTiers; i++)
            {
                unitsPerTier.Add(new List<UnitType>());
            }

            FillPool(unitsPerTier[0], 60, 1);
            FillPool(unitsPerTier[1], 50, 2);
            FillPool(unitsPerTier[2], 50, 3);
            FillPool(unitsPerTier[3], 40, 4);
            FillPool(unitsPerTier[4], 30, 5);
        }

        private void FillPool(List<UnitType> pool, int capacity, int tier)
        {
            // Adds only enough to reach capacity, so a list that is already that size or larger
            // gets nothing.
            var toFill = capacity - pool.Count;
            for (var j = toFill; j > 0; j--)
            {
                pool.Add(RandomUnitOfTier(tier));
            }
        }

        private UnitType RandomUnitOfTier(int tier)
        {
            // If the database has no units of this tier, indexing the empty list throws.
            var unitsOfTier = UnitDatabase.UnitsOfTier(tier).ToList();

            return unitsOfTier[_rand.Next(0, unitsOfTier.Count)].type;
        }

        public void returnToPool(List<UnitDef> unitsToReturn)
        {
            if (unitsToReturn == null)
            {
                return;
            }

            foreach (var unitDef in unitsToReturn)
            {
                returnToPool(unitDef);
            }
        }

        public void returnToPool(UnitDef unit)
        {
            // TierOf counts tiers from 1, while the list is indexed from 0.
            unitsPerTier[UnitDatabase.TierOf(unit.Type) - 1].Add(unit.Type);
        }

        public List<UnitDef> draw(int numUnits, int playerLevel)
        {
            var list = new List<UnitDef>();
            // playerLevel must be between 1 and 10, or the chances lookup throws.
            while (list.Count < numUnits)
            {
                var tier = 1;
                foreach (var chance in chances[playerLevel - 1])
                {
                    // Each tier is tested against a fresh random number in turn, not cumulatively,
                    // and the first tier that passes is chosen. A zero weight never passes. At
                    // level 1, one pass picks tier 1 with chance 0.7, tier 2 with 0.3 × 0.3 =
                    // 0.09, and nothing with 0.21, in which case the while loop tries again.
                    if (chance > _rand.NextDouble())
                    {
                        // Every drawn unit starts at level 1 with a new Guid.
                        list.Add(new UnitDef {Type = PopRandomUnitOfTier(tier), Level = 1, Id = Guid.NewGuid()});
                        break;
                    }

                    tier++;
                }
            }

            return list;
        }

        private UnitType PopRandomUnitOfTier(int tier)
        {
            var pool = unitsPerTier[tier - 1];
            // Refilling an empty tier with ten random types means draws never run out.
            if (pool.Count == 0)
            {
                FillPool(pool, 10, tier);
            }

            var index = _rand.Next(0, pool.Count);
            var unit = pool[index];
            pool.RemoveAt(index);
            return unit;
        }
    }
}
