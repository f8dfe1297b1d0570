/*
 * Base component that spawns reward slots and chest objects, choosing each chest prefab by the
 * reward's health. Subclasses fill RewardObjs with each reward and its placed chest, and
 * MarkRewards and ClearRewards work over that map. Each DrawSlots call adds one slot to a list
 * that rewardSlotAt reads back in creation order.
 */
using System.Collections.Generic;
using model;
using Rewards;
using UnityEngine;

namespace Managers
{
    public abstract class BaseRewardManager : MonoBehaviour
    {
        private readonly List<GameObject> _rewardSlots = new List<GameObject>();

        protected readonly Dictionary<RewardDef, RewardChest> RewardObjs =
            new Dictionary<RewardDef, RewardChest>();

        [SerializeField]
        private Transform rewardContainer;

        [SerializeField]
        private RewardChest[] chestPrefabs;

        public GameObject rewardSlotPrefab;

        protected void DrawSlots()
        {
            _rewardSlots.Add(Instantiate(rewardSlotPrefab, rewardContainer));
        }

        /// <summary>
        /// Sorts health into four bands, so chestPrefabs needs at least four entries: below 5 gives
        /// index 0, 5 to 9 gives index 1, 10 to 19 gives index 2, and 20 or more gives index 3. For
        /// example, health 12 picks index 2.
        /// </summary>
        protected RewardChest PrefabFor(int health)
        {
            if (health < 5)
            {
                return chestPrefabs[0];
            }

            if (health < 10)
            {
                return chestPrefabs[1];
            }

            if (health < 20)
            {
                return chestPrefabs[2];
            }

            return chestPrefabs[3];
        }

        /// <summary>
        /// Indexes slots in the order DrawSlots created them, so an index past the number of
        /// DrawSlots calls throws.
        /// </summary>
        public GameObject rewardSlotAt(int slotIx) { return _rewardSlots[slotIx]; }

        protected RewardChest PlaceReward(RewardDef reward, Quaternion rotation, Transform parent)
        {
            var chest = Instantiate(PrefabFor(reward.Health), parent.position, rotation, parent);
            chest.GetComponent<TooltippableReward>().SetReward(reward);
            return chest;
        }

        /// <summary>
        /// Colours each placed reward's health green or red by whether the previewed attack takes it.
        /// </summary>
        protected void MarkRewards(List<RewardDef> rewardsGained, bool takenIsGreen)
        {
            foreach (var chest in RewardObjs)
            {
                var tooltip = chest.Value.GetComponent<TooltippableReward>();
                // Passing false inverts the colouring, so rewards missing from rewardsGained turn
                // green.
                if (rewardsGained.Contains(chest.Key) == takenIsGreen)
                {
                    tooltip.SetRewardHealthGreen();
                }
                else
                {
                    tooltip.SetRewardHealthRed();
                }
            }
        }

        /// <summary>
        /// Destroys the children of each chest's transform but not the chests themselves, and
        /// leaves RewardObjs unchanged.
        /// </summary>
        protected void ClearRewards()
        {
            foreach (var pair in RewardObjs)
            {
                ClearRewardsOn(pair.Value.transform);
            }
        }

        /// <summary>
        /// Destroys only the children of slot, never slot itself.
        /// </summary>
        protected static void ClearRewardsOn(Transform slot)
        {
            foreach (var child in slot)
            {
                Destroy(((Transform)child).gameObject);
            }
        }
    }
}
