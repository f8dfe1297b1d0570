/*
 * A drop target that holds at most one item: its first child is the item, and a dropped object is
 * taken only when the slot is empty.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MarketSlot : MonoBehaviour, IDropHandler
{
    public GameObject item
    {
        get
        {
            if (transform.childCount > 0)
            {
                return transform.GetChild(0).gameObject;
            }
            
            return null;
        }
    }
    
    public void OnDrop(PointerEventData eventData)
    {
        if (!item)
        {
            // This reparenting is what DragHandler's end-of-drag check treats as a successful
            // drop.
            DragHandler.itemBeingDragged.transform.SetParent(transform);
        }
    }
}
