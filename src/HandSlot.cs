/*
 * A hand slot that takes dropped units; the local player state, set once known, decides whether
 * the drop moves an owned unit off the battlefield, swaps it within the hand, or buys it into slot
 * ix.
 */
using model;
using Shared;
using UI;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;

public class HandSlot : MonoBehaviour, IDropHandler
{
    public int ix;
    public PlayerState state;
    /// <summary>
    /// Counts as holding an item only with more than one child, so a single child reads as empty.
    /// </summary>
    public GameObject item => transform.childCount > 1 ? transform.GetChild(0).gameObject : null;

    private void Start()
    {
        LocalGameManager.Instance.OnPlayerState(ps => { state = ps; });
    }

    public void OnDrop(PointerEventData eventData)
    {
        if (item) return;

        var unit = DragHandler.itemBeingDragged.GetComponent<UnitData>().unit;

        if (state.UnitOwned(unit))
        {
            if (state.IsUnitOnBattlefield(unit))
            {
                state.TryMovingUnitFromBattlefieldToHand(unit, ix);
            }
            else
            {
                state.TrySwapUnitInHand(unit, ix);
            }
        }
        else
        {
            state.TryBuyingUnit(unit, ix);
        }
    }
}
