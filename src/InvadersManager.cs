/*
 * Shows the opponent's attackers on the far half of this player's board, rotated to face this
 * player, and previews how they would fare against this player's defence. The lanes refresh
 * whenever the opponent's attackers change and before block playback, and the preview or replay
 * waits for that refresh to finish. The buy phase clears them.
 */
using System.Collections;
using model;
using Shared;
using UnityEngine;
using combat;
using static model.BattlefieldState;

public class InvadersManager : LaneManager
{
    public GameObject opponentSlotPrefab;

    private void Start()
    {
        DrawSlots();
        // Turns the units 180 degrees so the invaders face the defender.
        laneRotation = 180;

        playerState.OpponentState.AttackersUpdated += () => StartCoroutine(UpdateInvaders(playerState.OpponentState, playerState));

        playerState.BlockPlaybackStarted += (s, cr) => StartCoroutine(CO_Playback(cr));

        playerState.BuyPhaseStarted += (s, e) =>
        {
            cleanLanes();
        };
    }

    private IEnumerator UpdateInvaders(IPlayerState invader, IPlayerState defender)
    {
        var task = UpdateLanes();

        yield return new WaitUntil(() => task.IsCompleted);
        // Uses the opponent as invader and the local player as defender, the same pairing as the
        // defender preview.
        CombatRunner combatRunner = new CombatRunner(
            invader,
            defender,
            true
        );
        var results = combatRunner.CalculateResults();

        ApplyStatChangePreview(results);

    }

    private IEnumerator CO_Playback(CombatResult cr)
    {
        var task = UpdateLanes();

        yield return new WaitUntil(() => task.IsCompleted);

        ReplayBattle(cr);
    }

    protected override IBattlefield BattlefieldState()
    {
        return ActivePlayer().AttackerLaneState();
    }

    protected override IPlayerState ActivePlayer()
    {
        return playerState.OpponentState;
    }

    protected override bool InActivePhase(GamePhaseManager.Phase currentPhase)
    {
        return currentPhase == GamePhaseManager.Phase.Block;
    }

    private void DrawSlots()
    {
        // Slots are added from lane 3 down to 0 and from row 9 down to 5. As a result,
        // _laneSlots[0][0] sits at cell (3, 9), which is where translateLanePosition sends
        // position (0, 0).
        for (int lane = 3; lane >= 0; lane--)
        {
            var laneRow = new System.Collections.Generic.List<GameObject>();
            _laneSlots.Add(laneRow);

            for (int ix = 4; ix >= 0; ix--)
            {
                GridPosition pos = new GridPosition(lane, ix + 5);
                var slot = Instantiate(opponentSlotPrefab, grid.cellPos(pos), Quaternion.Euler(0, 0, 0));
                slot.transform.SetParent(transform);
                laneRow.Add(slot);
            }
        }
    }

    /// <summary>
    /// Invaders belong to the opponent, so no drag handler is ever enabled here.
    /// </summary>
    protected override void registerDragHandler(DragHandler dragHandler) { }

    private protected override model.GridPosition translateLanePosition(GridPosition position)
    {
        // Opponent flips at y & x because it's the opponents POV
        return new GridPosition(3 - position.x, 9 - position.y);
    }
}
