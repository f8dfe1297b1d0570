/*
 * Shows the opponent's rewards in slots for the local player to defend, and opens the ones the
 * opponent won as block playback nears its end. Rewards are placed when the block phase starts and
 * kept in RewardObjs, keyed by reward. They are opened by a timer started at block playback and
 * cleared when the buy phase starts.
 */
using Managers;
using model;
using Rewards;
using Shared;
using System.Collections.Generic;
using TimeLogic;
using UnityEngine;
using combat;

public class DefenseRewardManager : BaseRewardManager
{

    public GameObject rewardTextPrefab;

    private static PlayerState playerState => LocalGameManager.Instance.PlayerState;

    private void Start()
    {
        DrawSlots();

        playerState.BlockPhaseStarted += UpdateRewards;

        // Opening is scheduled 2 seconds before the death time at the end of the replay. For a 10
        // s replay and a 1 s death time, the timer fires after 7 s.
        var OpenRewardsPlaybackTime = 2f;

        playerState.BlockPlaybackStarted += (s, e) =>
        {

            OpenRewards(e.ReplayTime() - GameConfig.ReplayDeathTime - OpenRewardsPlaybackTime);

        };

        playerState.BuyPhaseStarted += (s, e) =>
        {
            ClearRewards();
        };



    }

    private void OpenRewards(float time)
    {
        Timer.Register(
                duration: time,
                onComplete: () =>
                {

                    // LastBlockCombatResult is read when the timer fires, not when it is
                    // scheduled.
                    foreach (var pair in RewardObjs)
                    {
                        if (playerState.LastBlockCombatResult.RewardsGained.Contains(pair.Key))
                        {
                            pair.Value.Open();

                            GameObject rewardText = Instantiate(
                            rewardTextPrefab,
                            new Vector3(0, 1.5f, 0),
                            Quaternion.identity);

                            rewardText.GetComponent<FloatingText>().SetText(pair.Key.Health.ToString() + " health lost");
                            // Parenting without keeping world position turns the prefab's (0, 1.5,
                            // 0) into a local offset above the reward.
                            rewardText.transform.SetParent(pair.Value.transform, false);

                            // Set the rotation of the reward text so that it faces the camera
                            rewardText.transform.rotation = Camera.main.transform.rotation;
                        }
                    }
                }
                );
    }


    private void UpdateRewards()
    {
        var i = 0;
        // Rewards are dictionary keys, so two equal rewards would make Add throw.
        RewardObjs.Clear();
        foreach (var reward in playerState.OpponentState.Rewards())
        {
            // Slot i receives the i-th reward, and anything already on that slot is removed first.
            var rewardSlot = rewardSlotAt(i).transform;
            ClearRewardsOn(rewardSlot);

            var rewardObj = PlaceReward(reward, Quaternion.identity, rewardSlot);
            RewardObjs.Add(reward, rewardObj);

            i += 1;

        }
    }

    /// <summary>
    /// Red marks the rewards the opponent's attack would take, green the ones this defence keeps.
    /// </summary>
    public void setRewardedPreview(List<RewardDef> rewardsGained)
    {
        MarkRewards(rewardsGained, false);
    }
}
