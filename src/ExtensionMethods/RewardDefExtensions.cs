/*
 * Builds display text for a reward definition and applies it to a player, both by switching on its
 * Type: gold, exp or free rerolls. Each method throws ArgumentOutOfRangeException for any other
 * type, so a new reward type needs a case in both.
 */
using System;
using Shared;

namespace ExtensionMethods
{
    public static class RewardDefExtensions
    {
        /// <summary>
        /// The text is the amount followed by a unit word; for example, Amount 3 of type Reroll
        /// gives "3 free rerolls".
        /// </summary>
        public static string FullRewardText(this model.RewardDef rewardDef) {
            switch (rewardDef.Type) {
                case model.RewardType.Gold:
                    return rewardDef.Amount.ToString() + " gold";
                case model.RewardType.Exp:
                    return rewardDef.Amount.ToString() + " exp";
                case model.RewardType.Reroll:
                    return rewardDef.Amount.ToString() + " free rerolls";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static void ApplyTo(this model.RewardDef rewardDef, PlayerState player) {
            switch (rewardDef.Type) {
                case model.RewardType.Gold:
                    player.AddGold(rewardDef.Amount);
                    break;
                case model.RewardType.Exp:
                    player.AddExp(rewardDef.Amount);
                    break;
                case model.RewardType.Reroll:
                    player.AddFreeRerolls(rewardDef.Amount);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
