/*
 * Fills a select field with each resolution the screen offers as "width x height (refresh Hz)",
 * preselects the saved one, and passes the chosen index to SettingsManager.
 */
using System;
using DuloGames.UI;
using TMPro;
using UnityEngine;

namespace UI
{
    public class UIResolutionSelect : MonoBehaviour
    {
        void Awake() {
            var uiSelectField = GetComponent<UISelectField>();
            uiSelectField.ClearOptions();
            var value = "";
            foreach (var res in SettingsManager.Resolutions) {
                if (SettingsManager.CurrentResolution.Equals(res)) {
                    value = DisplayText(res);
                }
                uiSelectField.AddOption(DisplayText(res));
            }

            uiSelectField.value = value;
        }

        private string DisplayText(Resolution res) {
            return res.width + "x" + res.height + " (" + res.refreshRate + "Hz)";
        }

        /// <summary>
        /// Options follow the order of Screen.resolutions, so the index lines up with the stored
        /// resolution index.
        /// </summary>
        public void ResolutionSelected(int index, string name) {
            SettingsManager.Instance.ChangeResolution(index);
        }
    }
}
