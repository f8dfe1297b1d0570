/*
 * Drives the local player's attack lanes. It builds a 4-by-5 grid of attacker slots, points the
 * shared lane logic at the player's attacker battlefield, and reacts to phase events from the
 * player state. Lanes redraw on the buy phase, on lane updates and on attack playback.
 * Highlighting runs from the start of the attack phase to the start of the block phase, and
 * dragging is enabled only during the attack phase.
 */
using System.Collections.Generic;
using combat;
using model;
using Shared;
using UnityEngine;
using static Shared.GamePhaseManager;

public class AttackerLaneManager : LaneManager
{
    public GameObject attackerSlotPrefab;

    protected override IBattlefield BattlefieldState()
    {
        return ActivePlayer().AttackerLaneState();
    }

    protected override IPlayerState ActivePlayer()
    {
        return playerState;
    }

    /// <summary>
    /// Hides the base refresh. Once that refresh finishes, it starts the stat-change preview
    /// coroutine for this player, passing null as the second argument.
    /// </summary>
    async void UpdateLanes()
    {
        await base.UpdateLanes();
        StartCoroutine(CO_ApplyStatChangePreview(playerState, null));
    }

    protected override bool InActivePhase(Phase currentPhase)
    {
        return currentPhase == Phase.Attack;
    }

    private void Start()
    {
        DrawSlots();

        playerState.BuyPhaseStarted += (s, e) => UpdateLanes();

        playerState.AttackPhaseStarted += Highlight;

        playerState.BlockPhaseStarted += StopHighlighting;

        playerState.LanesUpdated += (s, e) => UpdateLanes();

        playerState.PlayerLevelChanged += (s, e) => UpdateUnitLimitText();

        playerState.AttackPlaybackStarted += (s, cr) =>
        {
            // UpdateLanes is async void, so ReplayBattle starts without waiting for the lane
            // refresh to finish.
            UpdateLanes();
            ReplayBattle(cr);
        };
    }

    private void DrawSlots()
    {
        // Each row of _laneSlots is one lane, so a slot is found as _laneSlots[lane][ix]; 4 lanes
        // of 5 give 20 slots.
        for (int lane = 0; lane < 4; lane++)
        {
            List<GameObject> laneRow = new List<GameObject>();
            _laneSlots.Add(laneRow);
            for (int ix = 0; ix < 5; ix++)
            {
                GridPosition pos = new GridPosition(lane, ix);
                GameObject slot = Instantiate(attackerSlotPrefab, grid.cellPos(pos), Quaternion.Euler(0, 0, 0));
                slot.transform.SetParent(transform);

                LaneSlot laneSlot = slot.GetComponent<LaneSlot>();
                laneSlot.laneIx = lane;
                laneSlot.ix = ix;
                laneSlot.battlefieldState = playerState.FullAttackerLaneState();
                laneSlot.slotType = LaneSlot.SlotType.Offence;
                laneRow.Add(slot);
            }
        }
    }

    protected override void registerDragHandler(DragHandler dragHandler)
    {
        // The flag is seeded from the current phase so that a handler registered mid-phase starts
        // correct. The two event handlers then keep it in step.
        dragHandler.activeForDrag = GameState.Instance.gamePhaseManager.inAttackPhase();

        playerState.AttackPhaseStarted += () =>
        {
            dragHandler.activeForDrag = true;
        };

        playerState.BlockPhaseStarted += () =>
        {
            dragHandler.activeForDrag = false;
        };
    }


    private protected override GridPosition translateLanePosition(GridPosition position)
    {
        // Attacker cells are already in this player's view, so positions pass through unchanged.
        return position;
    }
}
