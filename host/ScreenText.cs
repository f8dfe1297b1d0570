// Prints what the screen would show, read from the UI components and game objects of the loaded scenes.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DuloGames.UI;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Builds a plain-text snapshot of the loaded scenes: scene names and panel visibility, then
    /// one line per visible text, select field or slider, followed by images, disabled controls,
    /// the camera, player rows, market and hand cards, and each board's lanes.
    /// </summary>
    public static class ScreenText
    {
        public static string Render()
        {
            var all = Paths.All();
            // Counts how many objects share each name; this count is passed with the lane slot
            // paths to Paths.Of for every object.
            var nameCounts = all.GroupBy(go => go.name).ToDictionary(g => g.Key, g => g.Count());
            var laneSlots = Paths.LaneSlotPaths();
            var sb = new StringBuilder();
            var scenes = Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name);
            sb.AppendLine("== screen: " + string.Join(" + ", scenes));
            // Panels that Paths.Find cannot resolve are dropped, so they appear in neither the
            // shown nor the hidden list.
            var panels = Scenes.Panels.Select(p => (Path: p, Object: Paths.Find(p))).Where(p => p.Object != null).ToList();
            sb.AppendLine("shown: " + string.Join(", ", panels.Where(p => Visible(p.Object)).Select(p => p.Path)));
            sb.AppendLine("hidden: " + string.Join(", ", panels.Where(p => !Visible(p.Object)).Select(p => p.Path)));

            var images = new List<string>();
            var disabled = new List<string>();
            sb.AppendLine("texts:");
            // Objects under unit stats or player rows are skipped here because UnitText and
            // Players print them.
            foreach (var go in all.Where(go => Visible(go) && !Summarized(go)))
            {
                var path = Paths.Of(go, nameCounts, laneSlots);
                // A Text component whose text is an empty string stops the fallback to TMP_Text,
                // and the object then goes on to the select and slider checks.
                var text = go.GetComponent<Text>()?.text ?? go.GetComponent<TMP_Text>()?.text;
                var select = go.GetComponent<UISelectField>();
                var slider = go.GetComponent<Slider>();
                var image = go.GetComponent<Image>();
                // Only the first of text, select field or slider is printed. An object with none
                // of them prints no line but can still add to images or disabled. Line breaks
                // become a literal backslash-n, so "A\nB\n" prints as "A \n B".
                if (!string.IsNullOrEmpty(text))
                {
                    sb.AppendLine($"  {path}: {text.TrimEnd().Replace("\n", " \\n ")}");
                }
                else if (select != null)
                {
                    sb.AppendLine($"  {path}: [{select.value}] of {string.Join(" | ", select.options)}");
                }
                else if (slider != null)
                {
                    sb.AppendLine($"  {path}: slider {slider.value:0.##}");
                }

                // Images are collected independently of the branch above; a disabled Image or one
                // with no sprite is skipped.
                if (image != null && image.enabled && image.sprite != null)
                {
                    images.Add($"{path}={image.sprite.name}");
                }

                // The property pattern matches only a Selectable that exists and is not
                // interactable.
                if (go.GetComponent<Selectable>() is { interactable: false })
                {
                    disabled.Add(path);
                }
            }

            sb.AppendLine("images: " + string.Join(", ", images));
            sb.AppendLine("disabled: " + string.Join(", ", disabled));
            if (Camera.main != null)
            {
                var view = Camera.main.transform;
                sb.AppendLine($"camera: at {view.position} looking {view.eulerAngles}");
            }

            Players(sb, all);
            // Market cards each go on their own indented line, while hand cards share one line
            // separated by two spaces.
            Cards(sb, "market", "Market", "\n  ");
            Cards(sb, "hand", "Hand", "  ");
            foreach (var (key, _) in Paths.Boards)
            {
                Lanes(sb, key);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Active in the hierarchy, and not in a closed window or a transparent canvas group.
        /// </summary>
        public static bool Visible(GameObject go)
        {
            // The walk starts at the object itself. Only an alpha of zero or less hides a canvas
            // group, so an alpha of 0.01 still counts as visible.
            for (var t = go.transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                var window = t.GetComponent<UIWindow>();
                if (!t.gameObject.activeSelf || (group != null && group.alpha <= 0) || (window != null && !window.IsOpen))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Unit stats and player rows are printed in their own sections.
        /// </summary>
        private static bool Summarized(GameObject go)
        {
            // GetComponentInParent also checks the object itself.
            return go.GetComponentInParent<UIUnitStats>() != null || go.GetComponentInParent<PlayerStatDisplay>() != null;
        }

        /// <summary>
        /// The unit an object holds (UnitData), with what its model shows: tier, highlights, health bar, death.
        /// </summary>
        private static string UnitText(GameObject holder)
        {
            var data = holder?.GetComponent<UnitData>();
            var model = holder?.GetComponentInChildren<UnitController>();
            if (data == null || model == null)
            {
                // With UnitData present but no UnitController found yet, this prints the type and
                // level, for example "<Type> L2 (loading)".
                return data == null ? "-" : $"{data.unit.Type} L{data.unit.Level} (loading)";
            }

            var text = $"{data.unit.Type} L{data.unit.Level}";
            var tier = model.GetComponentInChildren<UIUnitStats>()?.transform.Find("CostText")?.GetComponent<TMP_Text>()?.text;
            text += string.IsNullOrEmpty(tier) ? "" : " tier " + tier;
            // The model needs children named CombinableHighlight and LevelUpEffect, because the
            // results of Find are used without a null check.
            text += model.transform.Find("CombinableHighlight").gameObject.activeSelf ? " combinable" : "";
            text += model.transform.Find("LevelUpEffect").gameObject.activeSelf ? " levelled-up" : "";
            var bar = model.healthBar == null ? null : model.healthBar.transform.Find("Container");
            // A dead unit shows "dead" and no health. Otherwise health shows only while the bar's
            // Container is active; a fillAmount of 0.5 prints "hp 50%".
            if (model.Dead)
            {
                text += " dead";
            }
            else if (bar != null && bar.gameObject.activeSelf)
            {
                text += $" hp {bar.Find("Bar").GetComponent<Image>().fillAmount * 100:0}%";
            }

            return text;
        }

        private static void Players(StringBuilder sb, List<GameObject> all)
        {
            var rows = all.Where(Visible).Select(go => go.GetComponent<PlayerStatDisplay>()).Where(r => r != null).ToList();
            for (var i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                var marks = (row.playerMarkerFrame.activeSelf ? " (you)" : "") + (row.opponentMarkerFrame.activeSelf ? " (opponent)" : "");
                // The header is written only before row 0, so when no row is visible the players
                // section is left out entirely.
                sb.AppendLine((i == 0 ? "players (Players/<row>):\n" : "") + $"  {i}: {row.nameText.text}  life {row.healthText.text}" +
                              $"  level {row.levelText.text}  avatar {row.avatarImage.sprite?.name}{marks}");
            }
        }

        private static void Cards(StringBuilder sb, string title, string path, string separator)
        {
            var parent = Paths.Find(path);
            if (parent != null)
            {
                // A parent with no children prints "(none)" after the header.
                var cards = Paths.Children(parent).Select((card, i) => $"{i}: {UnitText(card)}").DefaultIfEmpty("(none)");
                sb.AppendLine($"{title} ({path}/<i>):{separator}" + string.Join(separator, cards));
            }
        }

        private static void Lanes(StringBuilder sb, string key)
        {
            var board = Paths.Board(key);
            // A board that is missing, or that has no slot (0, 0), prints no section.
            if (board == null || Paths.LaneSlot(board, 0, 0) == null)
            {
                return;
            }

            sb.AppendLine($"{key} ({key}/<lane>/<slot>, * = drop target):");
            // The loop reads 4 lanes of 5 slots and uses each LaneSlot result without a null
            // check.
            for (var lane = 0; lane < 4; lane++)
            {
                var slots = Enumerable.Range(0, 5).Select(slot =>
                {
                    var go = Paths.LaneSlot(board, lane, slot);
                    var holder = Paths.Children(go).FirstOrDefault(c => c.GetComponent<UnitData>() != null);
                    // An empty slot has no holder and prints "-"; an active Highlight adds a "*"
                    // prefix, so an empty drop target shows "*-".
                    return (go.transform.Find("Highlight")?.gameObject.activeSelf == true ? "*" : "") + UnitText(holder);
                });
                sb.AppendLine($"  {lane}: {string.Join(" | ", slots)}");
            }
        }
    }
}
