/*
 * A battlefield lane slot, offence or defence, that is an active drop zone only during its
 * matching phase for the local player. Once the player state is known, Start subscribes to phase
 * and experience events to recheck activation, and to the camera's drag manager to show a
 * highlight while a unit is dragged. A drop on an active slot buys the unit straight into this
 * lane position or sends an owned unit there.
 */
using Shared;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Serialization;
using UnityEngine.EventSystems;
using model;

public class LaneSlot : MonoBehaviour, IDropHandler
{
    public int ix;
    public int laneIx;
    private AudioSource audioSource;
    
    public SlotType        slotType;
    public PlayerState     state;
    public BattlefieldState battlefieldState;
    [SerializeField] private GameObject highlightObject;
    private DragStateManager dragStateManager;
    private bool activeDropZone = false;
    
    public enum SlotType
    {
        Offence, Defence
    }
    
    
    public bool slotOccupied() => battlefieldState.UnitAt(laneIx, ix).HasValue;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    public void Start()
    {
        LocalGameManager.Instance.OnPlayerState(ps =>
        {
            state = ps;
            
            // Checked once right away, because the phase may already be set before any event
            // fires.
            CheckActivation();
            state.ExperienceChanged +=
                CheckActivation;
            state.AttackPhaseStarted += CheckActivation;
            state.BlockPhaseStarted += CheckActivation;
            state.AttackPlaybackStarted += CheckActivation;
            state.BlockPlaybackStarted += CheckActivation;

            dragStateManager = Camera.main.GetComponent<DragStateManager>();
            // The highlight appears only if the slot is active when the drag starts; activating
            // mid-drag does not show it until the next drag.
            dragStateManager.UnitDraggingStarted += (s, e) => HighlightAsDropTarget(e);
            dragStateManager.UnitDraggingStopped += (s, e) => StopHighlightingDropTarget();
        });
    }

    public void CheckActivation()
    {
        if (ShouldBeActive()) activate(); else deactivate();
    }

    /// <summary>
    /// Matches the event handler signature, so the same method group can be added here and removed
    /// in OnDestroy.
    /// </summary>
    private void CheckActivation(object sender, object e) => CheckActivation();

    /// <summary>
    /// The player state outlives the scene, so its events let go of this slot when it is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (state == null) return;
        state.ExperienceChanged -= CheckActivation;
        state.AttackPhaseStarted -= CheckActivation;
        state.BlockPhaseStarted -= CheckActivation;
        state.AttackPlaybackStarted -= CheckActivation;
        state.BlockPlaybackStarted -= CheckActivation;
    }
    
    /// <summary>
    /// Offence slots are active in the Attack phase and defence slots in Block; every other phase,
    /// Playback included, deactivates both.
    /// </summary>
    private bool ShouldBeActive() =>
        slotType == SlotType.Offence ? 
            state.lastKnownPhase == GamePhaseManager.Phase.Attack :
            state.lastKnownPhase == GamePhaseManager.Phase.Block;

    public void activate() {
        activeDropZone = true;
    }

    public void deactivate() {
        activeDropZone = false;
        // Also hides any highlight left over from a drag in progress.
        StopHighlightingDropTarget();
    }

    private void HighlightAsDropTarget(UnitDef unit)
    {
        if (activeDropZone)
        {
            highlightObject.SetActive(true);
        }
    }

    private void StopHighlightingDropTarget()
    {
        highlightObject.SetActive(false);
    }

    public void OnDrop(PointerEventData eventData)
    {
        // The drag is stopped first, so every drop ends it, even one that is then rejected.
        dragStateManager.stopDrag();
        
        if (!activeDropZone)
        {
            Debug.Log("Dropped outside of allowed drop state");
            return;
        }
        
        var unit = DragHandler.itemBeingDragged.GetComponent<UnitData>().unit;

        if (!(state.lastKnownPhase == GamePhaseManager.Phase.Attack || state.lastKnownPhase == GamePhaseManager.Phase.Block))
        {
            Debug.Log("not in a state where you can drop units");
            return;
        }

        // try placing unit in lane
        trySendingUnitToLane(unit);
    }

    private void trySendingUnitToLane(UnitDef unit)
    {
        // BattlefieldType converts this slot's battlefield state into the type the player state
        // uses for placement.
        void TryPlacingOnBattlefield() => state.TrySendUnitToLane(unit, state.BattlefieldType(battlefieldState), laneIx, ix);

        if (!state.UnitOwned(unit))
        {
            state.TryBuyingUnitToBattlefield(unit, state.BattlefieldType(battlefieldState), laneIx, ix);
        }
        else
        {
            TryPlacingOnBattlefield();
        }
    }
}
