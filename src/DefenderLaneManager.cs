/*
 * Drives the local player's block lanes. It builds a 4-by-5 grid of defender slots on the player's
 * blocker battlefield and previews how the opponent's attack would play against the current
 * defence. When the block lanes change, the lanes refresh first and the preview is recomputed only
 * afterwards, so the preview reads the new layout. During block playback, highlighting stops, the
 * lanes refresh, and the battle replays once that refresh has completed.
 */
using System.Collections;
using System.Collections.Generic;
using combat;
using model;
using Shared;
using UnityEngine;
using static Shared.GamePhaseManager;

public class DefenderLaneManager : LaneManager
{
    public GameObject defenderSlotPrefab;

    protected override IBattlefield BattlefieldState()
    {
        return ActivePlayer().BlockerLaneState();
    }

    protected override IPlayerState ActivePlayer()
    {
        return playerState;
    }

    protected override bool InActivePhase(Phase currentPhase)
    {
        return currentPhase == Phase.Block;
    }

    private void Start()
    {
        DrawSlots();
        // Marks this manager as the defensive side for the shared lane logic; the flag is set
        // right after the slots are drawn.
        defenseLane = true;

        playerState.BuyPhaseStarted += (s, e) => UpdateLanes();

        playerState.BlockPhaseStarted += Highlight;

        playerState.LanesUpdated += CheckRefresh;

        playerState.PlayerLevelChanged += (s, e) => UpdateUnitLimitText();

        playerState.BlockPlaybackStarted += (s, cr) => StartCoroutine(CO_Playback(cr));
    }

    private IEnumerator CO_Playback(CombatResult cr)
    {
        StopHighlighting();
        // UpdateLanes returns a task. The coroutine polls it every frame so that the replay starts
        // only on a finished board.
        var task = UpdateLanes();

        yield return new WaitUntil(() => task.IsCompleted);
        ReplayBattle(cr);
    }

    private IEnumerator Refresh()
    {
        var task = UpdateLanes();

        yield return new WaitUntil(() => task.IsCompleted);
        PreviewCombatResults();
    }

    /// <summary>
    /// Only block-lane updates trigger a refresh; attacker-lane updates are ignored here.
    /// </summary>
    private void CheckRefresh(model.BattlefieldState.Type type, NetworkedBattlefield battlefield)
    {
        if (type == model.BattlefieldState.Type.Block)
        {
            StartCoroutine(Refresh());
        }
    }

    public void PreviewCombatResults()
    {
        // Without opponent attacker lanes there is nothing to simulate, so the preview is skipped.
        if (playerState.OpponentState.AttackerLaneState() == null) return;

        // Runs the opponent as attacker against this player as defender.
        CombatRunner combatRunner = new CombatRunner(
            playerState.OpponentState,
            playerState,
            true
        );
        CombatResult results = combatRunner.CalculateResults();

        ApplyStatChangePreview(results);

        // The same result is also shown on an InvadersManager on this GameObject, if one exists,
        // so both halves of the board show one prediction.
        GetComponent<InvadersManager>()?.ApplyStatChangePreview(results);
    }

    private void DrawSlots()
    {
        for (int lane = 0; lane < 4; lane++)
        {
            List<GameObject> laneRow = new List<GameObject>();
            _laneSlots.Add(laneRow);
            for (int ix = 0; ix < 5; ix++)
            {
                GridPosition pos = new GridPosition(lane, ix);
                GameObject slot = Instantiate(defenderSlotPrefab, grid.cellPos(pos), Quaternion.Euler(0, 0, 0));
                slot.transform.SetParent(transform);

                LaneSlot laneSlot = slot.GetComponent<LaneSlot>();
                laneSlot.laneIx = lane;
                laneSlot.ix = ix;
                laneSlot.battlefieldState = playerState.FullBlockerLaneState();
                laneSlot.slotType = LaneSlot.SlotType.Defence;
                laneRow.Add(slot);
            }
        }
    }

    protected override void registerDragHandler(DragHandler dragHandler)
    {
        // Defenders are draggable from the start of the attack phase until attack playback begins,
        // a window that includes the block phase. The initial value reproduces that window for
        // handlers registered late.
        dragHandler.activeForDrag = playerState.lastKnownPhase == Phase.Attack || playerState.lastKnownPhase == Phase.Block;

        playerState.AttackPhaseStarted += () =>
        {
            dragHandler.activeForDrag = true;
        };

        playerState.AttackPlaybackStarted += (s, e) =>
        {
            dragHandler.activeForDrag = false;
        };
    }

    /// <summary>
    /// Maps a lane and row into the opponent's view; for example lane 0 at row 2 becomes lane 3 at
    /// row 7.
    /// </summary>
    private protected override GridPosition translateLanePosition(GridPosition position)
    {
        // Flip X and Y on view because it makes more sense from the opponent's perspective. 
        return new GridPosition(3 - position.x, 9 - position.y);
    }
}
