/*
 * Holds inspector-assigned effect prefabs for curses, buffs, fireballs and lightning strikes.
 */
using UnityEngine;

public class CombatFx : MonoBehaviour
{
    public GameObject curseFxPrefab;
    public GameObject buffFxPrefab;
    public GameObject fireballFxPrefab;
    public GameObject lightningStrikeFxPrefab;
}
