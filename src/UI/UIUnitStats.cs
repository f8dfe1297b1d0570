/*
 * Shows a unit definition's tier and keywords on a stats panel built from child objects found by
 * name. Awake caches the optional cost text and shield widgets. setUnit stores the unit and
 * refreshes the display, which looks up the unit's info by type, writes its tier as the cost and
 * toggles one child per keyword.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using model;

namespace UI
{
    public class UIUnitStats : MonoBehaviour
    {
        private UnitDef _unit;
        public GameObject keywordsContainer;
        public TextMeshProUGUI attackText;
        public TextMeshProUGUI healthText;
        private Transform factionIcons;
        private TextMeshProUGUI costText;
        private TextMeshProUGUI shieldText;
        private Image shieldIcon;
        private Transform shieldContainer;

        private void Awake()
        {
            factionIcons = transform.Find("FactionIcons");
            // The cost text is optional; when there is no child named CostText, the tier is not
            // shown.
            if(transform.Find("CostText") != null)
                costText = transform.Find("CostText").GetComponent<TextMeshProUGUI>();
            if (keywordsContainer != null){
                shieldContainer = keywordsContainer.transform.Find("Shields");
                shieldText = shieldContainer.Find("ShieldText").GetComponent<TextMeshProUGUI>();
                shieldIcon = shieldContainer.Find("ShieldIcon").GetComponent<Image>();
            }
        }
        
        public void setUnit(UnitDef unit) {
            this._unit = unit;
            displayStats();
        }
        
        void displayStats()
        {
            var unitInfo = UnitDatabase.Instance.GetByType(_unit.Type);
            if (costText != null)
                costText.SetText(unitInfo.tier.ToString());

            if (keywordsContainer != null)
            {
                foreach (CreatureKeywords keyword in Enum.GetValues(typeof(CreatureKeywords)))
                {
                    // Keywords with no matching child under the container are skipped; the others
                    // are shown only if the unit has that keyword.
                    Transform unitKeyword = keywordsContainer.transform.Find(keyword.ToString());
                    if (unitKeyword == null) {
                        continue;
                    }
                    unitKeyword.gameObject.SetActive(unitInfo.keywords.Contains(keyword));
                }
            }
        }
    }
}
