/*
 * Lists each faction the player has with its breakpoint thresholds, and rebuilds the whole text
 * whenever the player's lanes change.
 */
using System.Collections.Generic;
using System.Linq;
using model;
using TMPro;
using UnityEngine;

namespace UI
{
    public class FactionDisplay : MonoBehaviour {
        [SerializeField] private TMP_Text text;
        // Start is called before the first frame update
        private void Start() {
            
            LocalGameManager.Instance.OnPlayerState(ps =>
            {
                // The event's arguments are unused; each update re-reads all faction counts from
                // the player state.
                ps.LanesUpdated += (type, battlefield) =>
                {
                    DisplayFactions(ps.AllFactions());
                };
            });
        }

        private void DisplayFactions(Dictionary<Faction,int> allFactions) {
            string completeString = "";
            foreach (var faction in allFactions) {
                var breakpoints = UnitDatabase.FactionBreakpoints[(int)faction.Key];
                // Takes the highest breakpoint at or below the count. When none qualifies,
                // LastOrDefault returns 0.
                var active = breakpoints.LastOrDefault(bp => bp <= faction.Value);
                // For example, breakpoints 2, 4, 6 with a count of 5 make 4 active and render "2 /
                // <b>4</b> / 6"; with a count of 1 the active value is 0, so nothing is bold
                // unless a breakpoint is 0.
                var formattedString = $"<color=#FFFFFF>{faction.Key.ToString()}</color>: " + string.Join(" / ", breakpoints.Select(bp => bp == active ? $"<color=#FFFFFF><b>{bp.ToString()}</b></color>" : bp.ToString())) + "\n";
                completeString += formattedString;
            }

            text.text = completeString;
        }

    }
}
