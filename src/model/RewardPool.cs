using System;

namespace model
{
    /// <summary>
    /// Makes a player's reward for a round, drawn at that player's level; its opponent guards it.
    /// Higher levels give bigger rewards that are harder to take and cost the defender more life.
    /// </summary>
    public class RewardPool
    {
        private readonly Random _rand = new Random();

        /// <summary>
        /// Health is 4 to 7 at level 1 and 22 to 25 at level 10, so the chest size grows with level.
        /// </summary>
        public RewardDef GenerateRewardFor(int playerLevel)
        {
            var type = (RewardType)_rand.Next(0, 3);
            var amount = type == RewardType.Reroll ? 1 + playerLevel / 4 : 2 + playerLevel / 2;
            return new RewardDef
            {
                Type = type,
                Amount = amount,
                Health = 2 + 2 * playerLevel + _rand.Next(0, 4)
            };
        }
    }
}
