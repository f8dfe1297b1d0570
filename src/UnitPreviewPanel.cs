/*
 * Shows a detail panel for the unit selected through LocalGameManager's UnitSelected event: name,
 * tier icon, level markers, stat text and an asynchronously loaded 3D model. Hide fades the panel
 * out through its CanvasGroup, removes the model and clears the selection. While a unit stays
 * selected, each frame shows the sell button and price only when the player owns that unit and may
 * sell it. Selling through sellSelectedUnit hides the panel afterwards.
 */
using System;
using combat;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using model;
using System.Linq;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;

public class UnitPreviewPanel : MonoBehaviour
{ 
    [SerializeField] private Image[] tierIcons;
    [SerializeField] private Text txtName;
    [SerializeField] private Text txtStats;
    [SerializeField] private Transform unitModelContainer;
    [SerializeField] private GameObject sellButton;
    [SerializeField] private GameObject cost;
    [SerializeField] private GameObject levels;
    [SerializeField] private Text costText;
    /// <summary>
    /// Null while nothing is selected; Update and the model-load callback both check it before
    /// acting.
    /// </summary>
    private UnitDef? _selectedUnit;
    private StringTable _keywordStringTable;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private UnitModelDatabase unitModelDatabase;
    /// <summary>
    /// Uniform scale given to a loaded model once it is parented under the container.
    /// </summary>
    private int _unitScale = 80;
    
    void Start()
    {
        Hide();
        LocalGameManager.Instance.UnitSelected += displayUnit;
    }

    public void Show()
    {
        canvasGroup.alpha = 1f;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
    }

    public void Hide()
    {
        canvasGroup.alpha = 0f;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        ClearUnitModel();
        _selectedUnit = null;
    }

    private void Update() {
        if (!_selectedUnit.HasValue) return;
        var selectedUnit = _selectedUnit.Value;
        var playerState = LocalGameManager.Instance.PlayerState;
        if(playerState.UnitOwned(selectedUnit) && playerState.SellingAllowed(selectedUnit)) {
            sellButton.SetActive(true);
            cost.SetActive(true);
            costText.text = UnitDatabase.SellPrice(selectedUnit.Type, selectedUnit.Level).ToString();
        }
        else {
            sellButton.SetActive(false);
            cost.SetActive(false);
        }
    }

    private void displayUnit(object sender, UnitDef unit) {
        _selectedUnit = unit;
        txtName.text = unit.Type.ToString();
        var unitInfo = UnitDatabase.Instance.GetByType(unit.Type);
        ShowTierIcon(unitInfo.tier);
        SetUnitText(unitInfo, unit.Level);
        SetUnitLevel(unit);
        // Any previous model is removed before the new load starts, since the load finishes later.
        ClearUnitModel();

        // The model spawns with no parent at a fixed 210 degree yaw, then is reparented with
        // worldPositionStays false so it takes the container's space.
        unitModelDatabase.FindModel(unit.Type, unit.Level)
            .InstantiateAsync(Vector3.zero, Quaternion.Euler(0f, 210f, 0f), null).Completed +=
            handle =>
            {
                // A model that arrives after another unit was selected, or the panel hid, is dropped.
                if (!_selectedUnit.Equals(unit))
                {
                    Destroy(handle.Result);
                    return;
                }

                var preview = handle.Result.GetComponent<UnitController>();
                preview.transform.localScale = new Vector3(_unitScale, _unitScale, _unitScale);
                preview.transform.SetParent(unitModelContainer,false);
            };
        Show();
    }

    private void ClearUnitModel()
    {
        foreach (Transform child in unitModelContainer)
        {
            Destroy(child.gameObject);
        }
    }

    private void ShowTierIcon(int tier) {
        for (var i = 0; i < tierIcons.Length; i++) {
            var tierIcon = tierIcons[i];
            // The icon at index i shows for tier i + 1; for example, tier 2 enables tierIcons[1].
            tierIcon.enabled = tier == i + 1;
        }
    }

    private void SetUnitLevel(UnitDef unit) {
        // Turns on the first child of levels' children 1 and 2: level 3 lights both markers, level
        // 2 only the first, and level 1 neither.
        levels.transform.GetChild(1).GetChild(0).gameObject.SetActive(unit.Level > 1);
        levels.transform.GetChild(2).GetChild(0).gameObject.SetActive(unit.Level > 2);
    }

    public void sellSelectedUnit() {
        if (!_selectedUnit.HasValue) {
            Debug.LogWarning("No unit selected");
            return;
        }

        if (LocalGameManager.Instance.PlayerState.UnitOwned(_selectedUnit.Value))
        {
            LocalGameManager.Instance.PlayerState.TrySellingUnit(_selectedUnit.Value);
            Hide();
        }
    }

    /// <summary>
    /// Because this is async void, on first use the stat text is written only after the keyword
    /// table loads, possibly after displayUnit has returned. The table is then cached for later
    /// calls.
    /// </summary>
    public async void SetUnitText(UnitInfo unit, int unitLevel) {
        if (_keywordStringTable == null) {
            _keywordStringTable = await LocalizationSettings.StringDatabase.GetTableAsync("Keywords").Task;
        }
        
        string str = "";
        // Armor is scaled for the unit's level, and the armor line is left out when the scaled
        // value is zero or less.
        var unitArmor = CombatUnit.ScaleArmor(unit.stats.armor, unitLevel);
        if (unitArmor > 0) {
            str += "Armor (" + unitArmor.ToString() + "): Prevents " +
                   Mathf.RoundToInt(CombatUnit.DamageReductionAt(unitArmor) * 100).ToString() + "% physical damage.\n";
        }

        str += "Factions: " + string.Join(", ", unit.factions.Select(f => f.ToString())) + "\n";

        str += string.Join(", ",
            unit.keywords.Select(s => _keywordStringTable.GetEntry(s.ToString())?.LocalizedValue ?? s.ToString())
                .ToArray());

        // The last line is attack/life, both scaled for the level.
        str += "\n" + CombatUnit.ScaleAttack(unit.stats.attack, unitLevel).ToString() + "/" +
               CombatUnit.ScaleLife(unit.stats.life, unitLevel).ToString();

        txtStats.text = str;
    }

    public void OnDestroy() {
        // Unsubscribing keeps the manager from calling into a destroyed panel.
        LocalGameManager.Instance.UnitSelected -= displayUnit;
    }
}
