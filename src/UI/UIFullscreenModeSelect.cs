/*
 * Fills a select field with every FullScreenMode name, preselects the one the screen currently
 * uses, and forwards the chosen index to SettingsManager.
 */
using System;
using DuloGames.UI;
using TMPro;
using UnityEngine;

namespace UI
{
    public class UIFullscreenModeSelect : MonoBehaviour
    {
        private void Awake() {
            var uiSelectField = GetComponent<UISelectField>();
            uiSelectField.ClearOptions();
            var value = "";
            for(int ix=0; ix< SettingsManager.FullScreenModes.Length; ix++) {
                var mode = SettingsManager.FullScreenModes[ix];
                if (Screen.fullScreenMode.Equals(mode)) {
                    value = DisplayText(mode);
                }
                uiSelectField.AddOption(DisplayText(mode));
            }

            uiSelectField.value = value;
        }

        private string DisplayText(FullScreenMode mode) {
            return mode.ToString();
        }

        /// <summary>
        /// The index is the option's position, which matches the position in FullScreenModes
        /// because options were added in that order. The name is unused.
        /// </summary>
        public void ModeSelected(int index, string name) {
            SettingsManager.Instance.ChangeFullScreenMode(index);
        }
    }
}
