/*
 * Plays the level-up effect and sound when one of the local player's units levels up: the
 * coroutine asks the hand, then the attacker lanes, then the defender lanes to play it, retrying
 * every 0.1 seconds until one of them reports success.
 */
using System.Collections;
using model;
using Shared;
using UnityEngine;

public class LevelUpListener : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private HandManager handManager;
    [SerializeField] private AttackerLaneManager attackerLaneManager;
    [SerializeField] private DefenderLaneManager defenderLaneManager;

    private void Start()
    {
        LocalGameManager.Instance.OnPlayerState(ps=>
        {
            ps.UnitLevelUp += OnUnitLevelUp;
        });
    }

    private void OnDestroy()
    {
        // The player state outlives the scene, so its event lets go of this listener.
        if (LocalGameManager.Instance.PlayerState != null)
            LocalGameManager.Instance.PlayerState.UnitLevelUp -= OnUnitLevelUp;
    }

    private void OnUnitLevelUp(UnitDef unit)
    {
        // Each level-up gets its own coroutine, so several can poll at once.
        StartCoroutine(CO_PlayLevelUp(unit));
    }

    private IEnumerator CO_PlayLevelUp(UnitDef unit)
    {
        while (true)
        {
            if (handManager.PlayUnitLevelUp(unit))
                break;
            if (attackerLaneManager.PlayUnitLevelUp(unit))
                break;
            if (defenderLaneManager.PlayUnitLevelUp(unit))
                break;
            
            // If no manager ever returns true, the loop keeps polling and the sound never plays.
            yield return new WaitForSeconds(0.1f);
        }
        audioSource.Play();

    }
}
