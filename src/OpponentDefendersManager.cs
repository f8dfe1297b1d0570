/*
 * Lane manager for the opponent's blocker lanes, shown as a defense lane turned 180 degrees. It
 * draws a grid of four lanes with five slots each. On each attack playback it first syncs the
 * lanes to the opponent's blockers and waits for that, then replays the combat. Each buy phase
 * clears the rendered units.
 */
using System.Collections;
using System.Collections.Generic;
using combat;
using model;
using Shared;
using UnityEngine;

public class OpponentDefendersManager : LaneManager
{
    public GameObject opponentSlotPrefab;

    void Start()
    {
        DrawSlots();
        
        laneRotation = 180;
        defenseLane = true;

        playerState.AttackPlaybackStarted += (s, cr) => StartCoroutine(CO_Playback(cr));
        playerState.BuyPhaseStarted += (s, e) => cleanLanes();
    }

    protected override IBattlefield BattlefieldState()
    {
        return ActivePlayer().BlockerLaneState();
    }

    /// <summary>
    /// Polls once per frame until the lane update finishes, so every unit is in unitObjects before
    /// the replay starts.
    /// </summary>
    private IEnumerator CO_Playback(CombatResult cr)
    {
        var laneUpdateTask = UpdateLanes();
        
        yield return new WaitUntil(() => laneUpdateTask.IsCompleted);
        
        ReplayBattle(cr);
    }

    protected override IPlayerState ActivePlayer()
    {
        return playerState.OpponentState;
    }

    protected override bool InActivePhase(GamePhaseManager.Phase currentPhase)
    {
        return currentPhase == GamePhaseManager.Phase.Attack;
    }

    private void DrawSlots()
    {
        // Lanes are added from x = 3 down to 0 and positions from y = 4 down to 0 at rows y + 5.
        // So laneSlotAt(0, 0) is the cell at GridPosition(3, 9).
        for (int x = 3; x >= 0; x--)
        {
            var laneRow = new List<GameObject>();
            _laneSlots.Add(laneRow);
            
            for (int y = 4; y >= 0; y--)
            {
                var gridPosition = new GridPosition(x, y+5);
                
                var objPos = grid.cellPos(gridPosition);
                const float floorOffset = 0;
                objPos.y -= floorOffset;
                
                GameObject slot = Instantiate(
                    opponentSlotPrefab,
                    objPos, Quaternion.Euler(0, 0, 0));

                slot.transform.SetParent(transform);

                laneRow.Add(slot);
            }
        }
    }

    protected override void registerDragHandler(DragHandler dragHandler)
    {
        // no op for OpponentDefenders
    }

    /// <summary>
    /// Combat positions are used as grid positions without change.
    /// </summary>
    private protected override GridPosition translateLanePosition(GridPosition position)
    {
        return position;
    }
}
