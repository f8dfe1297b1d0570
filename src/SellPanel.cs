/*
 * Drop target that sells the dragged unit, but only when the local player owns it.
 */
using model;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SellPanel : MonoBehaviour, IDropHandler
{
    public void OnDrop(PointerEventData eventData)
    {
        // The unit comes from the UnitData component on DragHandler.itemBeingDragged.
        UnitDef unitToSell = DragHandler.itemBeingDragged.GetComponent<UnitData>().unit;

        var playerState = LocalGameManager.Instance.PlayerState;
        
        if (playerState.UnitOwned(unitToSell))
        {
            playerState.TrySellingUnit(unitToSell);
        }
    }
}
