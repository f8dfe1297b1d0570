/*
 * Places reward chests in battlefield slots from the local player's reward list and rebuilds them
 * whenever that list changes. When attack playback starts, it schedules the chests for rewards the
 * attack gained to open, each with a floating text and a particle effect. The opening time is the
 * replay length minus the configured death time. Starting a buy phase clears the rewards.
 */
using System.Collections.Generic;
using System.Linq;
using ExtensionMethods;
using Managers;
using model;
using Rewards;
using Shared;
using TimeLogic;
using Unity.Netcode;
using UnityEngine;

public class RewardManager : BaseRewardManager
{
    public LocalGameManager LocalGameManager;
    public GameObject rewardTextPrefab;
    public GameObject rewardFxPrefab;

    /// <summary>
    /// Looked up again on each use rather than cached.
    /// </summary>
    private BattlefieldGrid grid => GetComponent<BattlefieldGrid>();

    /// <summary>
    /// Read each time, so it follows whichever state the local game manager holds; Start uses it
    /// without a check, so it must already be set.
    /// </summary>
    private static PlayerState playerState => LocalGameManager.Instance.PlayerState;

    // Start is called before the first frame update
    void Start()
    {
        DrawSlots();
        
        playerState.OnRewardsChanged(delegate(NetworkListEvent<RewardDef> s)
        {
            UpdateRewards();
        });
        
        playerState.AttackPlaybackStarted += delegate(object s, combat.CombatResult e)
        {
            // For example, a 6 s replay with a 1 s death time opens the chests 5 s after playback
            // starts.
            OpenRewards(e.ReplayTime() - GameConfig.ReplayDeathTime);
        };
        
        playerState.BuyPhaseStarted += delegate(object s, System.EventArgs e)
        {
            ClearRewards();
        };
    }
    
    private void OpenRewards(float time) {
        Timer.Register(time, () => {           
            foreach (KeyValuePair<RewardDef,RewardChest> chest in RewardObjs)
            {
                
                // Only chests whose reward is in the last attack's gained list open; the rest stay
                // closed.
                if (!playerState.LastAttackCombatResult.RewardsGained.Contains(chest.Key)) {
                    continue;
                }
                
                chest.Value.Open();
                
                // setup chest text
                GameObject rewardText = Instantiate(rewardTextPrefab, new Vector3(0,1.5f,0), Quaternion.identity);
                rewardText.GetComponent<FloatingText>().SetText(chest.Key.FullRewardText()+" gained");
                // Parenting with false keeps the local offset, so the text sits 1.5 units above
                // the chest.
                rewardText.transform.SetParent(chest.Value.transform, false);
                rewardText.transform.rotation = Camera.main.transform.rotation; // face text at the camera
                
                playRewardAnimation(chest.Value);
            }
        });
    }

    /// <summary>
    /// Green marks the rewards this player's attack would take, red the ones it would miss.
    /// </summary>
    public void setRewardedPreview(List<RewardDef> rewardsGained)
    {
        MarkRewards(rewardsGained, true);
    }
    
    private void UpdateRewards()
    {
        var i = 0;
        // The map is rebuilt from scratch, with slot i getting the i-th reward, so slots follow
        // the order of the player's reward list.
        RewardObjs.Clear();
        foreach (var reward in playerState.Rewards())
        {
            Transform rewardSlot = rewardSlotAt(i).transform;

            // Removes whatever the slot held before the new chest is placed.
            ClearRewardsOn(rewardSlot);

            RewardChest rewardObj = PlaceReward(
                reward, 
                Quaternion.Euler(0,180,0),
                rewardSlot);
            // Dictionary.Add throws on a key that is already present, so the reward list must not
            // hold the same reward twice.
            RewardObjs.Add(reward, rewardObj);


            i++;
        }
    }

    void playRewardAnimation(RewardChest chest) {
        // Unity's overloaded null check also skips chests that have been destroyed.
        if (chest == null)
        {
            return;
        }
        
        GameObject fx = Instantiate(rewardFxPrefab, new Vector3(0,0,0), Quaternion.Euler(new Vector3(0,0,0)));
        // Parented without keeping its world position, so the effect is centred on the chest, then
        // shown at double scale.
        fx.transform.SetParent(chest.transform, false);
        fx.transform.localScale = new Vector3(2,2,2);

        fx.GetComponent<ParticleSystem>().Play();
    }
}
