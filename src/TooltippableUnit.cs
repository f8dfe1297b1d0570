/*
 * Clicking selects the unit of the nearest UnitData on this object or a parent, if there is one.
 */
using UnityEngine;

public class TooltippableUnit : MonoBehaviour
{
    private void OnMouseDown()
    {
        var unitData = transform.GetComponentInParent<UnitData>();
        if (unitData != null)
        {
            LocalGameManager.Instance.selectUnit(unitData.unit);
        }
    }
}
