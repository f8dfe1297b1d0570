/*
 * Renders the local player's hand as a row of cards and rebuilds the whole row whenever the hand
 * changes. Empty entries become indexed empty slots, and filled entries become draggable panels
 * whose 3D unit models load asynchronously. Loaded models are recorded by unit so that a level-up
 * effect can be played on them later.
 */
using System.Collections.Generic;
using model;
using Shared;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

public class HandManager : MonoBehaviour
{
    public GameObject slotPrefab;
    public GameObject dragPanelPrefab;
    public GameObject unitStatsPrefab;
    public GameObject levelUpFxPrefab;
    public PlayerState PlayerState;

    /// <summary>
    /// Filled only as models finish loading, so a unit can be in the hand without an entry yet.
    /// Equal unit definitions share one key.
    /// </summary>
    private Dictionary<UnitDef, UnitController> unitObjs = new Dictionary<UnitDef, UnitController>();

    [SerializeField]
    private UnitModelDatabase unitModelDatabase;

    [SerializeField]
    private int slotOffset = 100;

    [SerializeField]
    private float unitScale = 2f;

    private void Start()
    {

        // Subscribes only once a player state exists, and draws once immediately so the hand is
        // correct before the first update.
        LocalGameManager.Instance.OnPlayerState(ps =>
        {
            PlayerState = ps;
            updateHandDisplay();
            PlayerState.HandUpdated += h => updateHandDisplay();
        });
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;

        for (int i = 0; i < 9; ++i)
        {
            Gizmos.DrawSphere(SlotPosition(i), 3);
        }
    }

    private void updateHandDisplay()
    {
        foreach (Transform child in transform)
        {
            // Destroy takes effect at the end of the frame, so old cards can briefly coexist with
            // the new ones.
            Destroy(child.gameObject);
        }

        unitObjs.Clear();

        // i counts every entry, empty or filled, so each card's position matches its index in the
        // hand.
        int i = 0;
        foreach (UnitDef? unit in PlayerState.UnitsInHand)
        {
            GameObject card;

            if (unit == null)
            {
                card = Instantiate(slotPrefab, SlotPosition(i), Quaternion.identity, transform);
                card.GetComponent<HandSlot>().ix = i;
            }
            else
            {
                var unitDef = unit.Value;
                card = Instantiate(dragPanelPrefab, SlotPosition(i), Quaternion.Euler(new Vector3(0f, 180f, 0f)), transform);
                card.AddComponent<HandUnit>();
                card.GetComponent<UnitData>().unit = unitDef;

                card.transform.localScale = new Vector3(unitScale, unitScale, unitScale);

                // The model loads asynchronously; a load that ends after a later redraw replaces
                // the unit's entry instead of adding it twice.
                unitModelDatabase.FindModel(unitDef.Type, unitDef.Level).InstantiateAsync(card.transform, false).Completed += handle =>
                {
                    UnitController unitController = handle.Result.GetComponent<UnitController>();
                    unitObjs[unitDef] = unitController;
                };


            }


            i += 1;
        }
    }

    private Vector3 SlotPosition(int i)
    {
        // Slots run along world right; with slotOffset 100, slot 3 sits 300 units to the right of
        // this object.
        return transform.position + (Vector3.right * i * slotOffset);
    }

    public bool PlayUnitLevelUp(UnitDef unitDef)
    {
        // Returns false when the unit is not in the hand or its model has not finished loading,
        // and leaves handling of that case to the caller.
        if (!unitObjs.ContainsKey(unitDef))
        {
            return false;
        }

        unitObjs[unitDef].PlayLevelUp();

        return true;
    }
}
