/*
 * Moves a unit from its lane back to the player's hand when its object is double-clicked, reading
 * the unit from the sibling UnitData component.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace UI
{
    public class LaneUnit : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData) {
            if (eventData.clickCount == 2) {
                OnDoubleClick();
            }
        }

        private void OnDoubleClick() {
            var unit = GetComponent<UnitData>().unit;
            LocalGameManager.Instance.PlayerState.TryMovingUnitFromLaneToHand(unit);
            // Resets the cursor to the system default after the move attempt.
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }
}
