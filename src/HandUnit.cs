/*
 * On a double click, asks the local game manager to auto-place this unit on the battlefield of the
 * current phase and restores the default cursor.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HandUnit : MonoBehaviour, IPointerClickHandler
{
    private void OnDoubleClick()
    {
        LocalGameManager.Instance.autoplaceUnitOnActiveBattlefield(GetComponent<UnitData>().unit);
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.clickCount == 2)
        {
            OnDoubleClick();
        }
    }
}
