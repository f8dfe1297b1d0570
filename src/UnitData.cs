/*
 * Holds the unit definition that a scene object represents, for UI components such as LaneUnit to
 * read.
 */
using model;
using UnityEngine;

public class UnitData : MonoBehaviour
{
    public UnitDef unit;
}
