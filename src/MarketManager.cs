/*
 * Shows the local player's buy list as unit models in slots under this transform, and highlights
 * units the hand could combine. Once the player state arrives, it renders the list and renders it
 * again on every buy-list change. It rechecks highlights whenever the hand changes. Rendering runs
 * as a coroutine that loads one model at a time, and a new buy list stops the running coroutine
 * first.
 */
using System.Collections;
using System.Collections.Generic;
using model;
using Shared;
using UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using NetworkListEvent = Unity.Netcode.NetworkListEvent<model.UnitDef>;

public class MarketManager : MonoBehaviour
{
    public GameObject slotPrefab;
    public GameObject unitCombinableHighlight;
    public GameObject buyableUnitStatsPrefab;
    private PlayerState _state;
    /// <summary>
    /// Holds only units whose model has finished loading; CheckForCombinable goes over these.
    /// </summary>
    private readonly Dictionary<UnitDef, UnitController> _units = new();
    /// <summary>
    /// Uniform scale given to each market model.
    /// </summary>
    private const int UnitScale = 75;

    [SerializeField] private UnitModelDatabase unitModelDatabase;

    private Coroutine _unitRenderCoroutine;
    /// <summary>
    /// The slot whose model is still loading; it joins the market only once loaded.
    /// </summary>
    private GameObject _renderingSlot;

    void Start()
    {
        LocalGameManager.Instance.OnPlayerState(ps =>
        {
            _state = ps;
            UpdateBuyableUnits();

            _state.OnBuylistChanged((NetworkListEvent s) => UpdateBuyableUnits());

            _state.HandUpdated += _ => CheckForCombinable();
        });
    }

    /// <summary>
    /// Stops any render still running, and drops the slot it was loading, so slots from an old buy
    /// list are not added after the clear.
    /// </summary>
    private void UpdateBuyableUnits()
    {
        if (_unitRenderCoroutine != null)
        {
            StopCoroutine(_unitRenderCoroutine);
            Destroy(_renderingSlot);
        }

        _units.Clear();
        foreach (Transform child in transform) Destroy(child.gameObject);

        _unitRenderCoroutine = StartCoroutine(CO_RenderUnits(_state.BuyableUnits()));
    }

    private IEnumerator CO_RenderUnits(IEnumerable<UnitDef> buyableUnits)
    {
        foreach (var unit in _state.BuyableUnits())
        {
            // The slot is parented under this transform only after its model loads, so a stopped
            // render leaves just _renderingSlot outside the market.
            var slot = Instantiate(slotPrefab, new Vector3(0, 0, -50), Quaternion.identity);
            _renderingSlot = slot;
            slot.GetComponent<UnitData>().unit = unit;

            AssetReference model = unitModelDatabase.FindModel(unit.Type, unit.Level);

            var op = model.InstantiateAsync(new Vector3(0, -35, -50), Quaternion.Euler(0, 180, 0), slot.transform);
            // Checked once per frame until the model load finishes.
            yield return new WaitUntil(() => op.IsDone);

            var unitObj = op.Result.GetComponent<UnitController>();

            _units.Add(unit, unitObj);

            var statsObj = Instantiate(buyableUnitStatsPrefab, new Vector3(0, 0.2f, 1), Quaternion.Euler(new Vector3(0, 180, 0)));
            statsObj.GetComponent<UIUnitStats>().setUnit(unit);
            statsObj.transform.SetParent(unitObj.transform, false);
            statsObj.transform.localScale = new Vector3(1, 1, 1);

            unitObj.transform.localScale = new Vector3(UnitScale, UnitScale, UnitScale);
            slot.transform.SetParent(transform, false);
        }

        CheckForCombinable();

        // Cleared so a later UpdateBuyableUnits does not destroy the last slot, which is then
        // already part of the market.
        _unitRenderCoroutine = null;
    }

    private void CheckForCombinable()
    {
        foreach (var unit in _units)
        {
            unit.Value.SetCombinableHighlight(_state.IsUnitCombinable(unit.Key));
        }
    }

    /// <summary>
    /// Places the highlight 0.07 below the object and parents it while keeping its world pose. It
    /// then sets the highlight's scale to 100.
    /// </summary>
    private void playCombinableFx(Transform obj)
    {
        if (obj == null) return;

        var objPos = obj.position;
        const float floorOffset = 0.07f;
        objPos.y -= floorOffset;
        var combFx = Instantiate(unitCombinableHighlight, objPos, obj.rotation);
        combFx.transform.SetParent(obj, true);
        combFx.transform.position = objPos;

        var fxScale = 100f;
        combFx.transform.localScale = new Vector3(fxScale, fxScale, fxScale);
    }
}
