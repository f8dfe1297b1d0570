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
    public static class ScreenText
    {
        public static string Render()
        {
            var all = Paths.All().ToList();
            var nameCounts = all.GroupBy(go => go.name).ToDictionary(g => g.Key, g => g.Count());
            var laneSlots = Paths.LaneSlotPaths();
            string PathOf(GameObject go) => Paths.Of(go, nameCounts, laneSlots);

            var sb = new StringBuilder();
            var scenes = Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name);
            sb.AppendLine("== screen: " + string.Join(" + ", scenes));

            var shown = new List<string>();
            var hidden = new List<string>();
            foreach (var path in Scenes.Panels)
            {
                var go = Paths.Find(path);
                if (go != null)
                {
                    (Visible(go) ? shown : hidden).Add(path);
                }
            }

            sb.AppendLine("shown: " + string.Join(", ", shown));
            sb.AppendLine("hidden: " + string.Join(", ", hidden));

            var images = all.Where(go => Visible(go) && !Summarized(go)).SelectMany(go => go.GetComponents<Image>())
                .Where(i => i.enabled && i.sprite != null)
                .Select(i => $"{PathOf(i.gameObject)}={i.sprite.name}").ToList();
            if (images.Count > 0)
            {
                sb.AppendLine("images: " + string.Join(", ", images));
            }

            sb.AppendLine("texts:");
            foreach (var go in all.Where(go => Visible(go) && !Summarized(go)))
            {
                var text = go.GetComponent<Text>()?.text ?? go.GetComponent<TMP_Text>()?.text;
                if (!string.IsNullOrEmpty(text))
                {
                    sb.AppendLine($"  {PathOf(go)}: {text.Replace("\n", " \\n ").TrimEnd()}");
                }
            }

            foreach (var field in all.Where(Visible).Select(go => go.GetComponent<UISelectField>()).Where(f => f != null))
            {
                sb.AppendLine($"  {PathOf(field.gameObject)}: [{field.value}] of {string.Join(" | ", field.options)}");
            }

            foreach (var slider in all.Where(Visible).Select(go => go.GetComponent<Slider>()).Where(s => s != null))
            {
                sb.AppendLine($"  {PathOf(slider.gameObject)}: slider {slider.value:0.##}");
            }

            Players(sb, all);
            Market(sb);
            Hand(sb);
            foreach (var board in new[] { "AttackLanes", "BlockLanes", "Invaders", "OpponentBlockers" })
            {
                Lanes(sb, board);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Active in the hierarchy, not under a closed window or a transparent canvas group.
        /// </summary>
        private static bool Visible(GameObject go)
        {
            if (!go.activeInHierarchy)
            {
                return false;
            }

            for (var t = go.transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                var window = t.GetComponent<UIWindow>();
                if ((group != null && group.alpha <= 0) || (window != null && !window.IsOpen))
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
            return go.GetComponentInParent<UIUnitStats>() != null || go.GetComponentInParent<PlayerStatDisplay>() != null;
        }

        private static string UnitText(GameObject holder)
        {
            var data = holder?.GetComponent<UnitData>();
            if (data == null)
            {
                return "-";
            }

            var text = $"{data.unit.Type} L{data.unit.Level}";
            var model = holder.GetComponentInChildren<UnitController>();
            if (model == null)
            {
                return text + " (loading)";
            }

            var tier = model.GetComponentInChildren<UIUnitStats>()?.transform.Find("CostText")?.GetComponent<TMP_Text>()?.text;
            if (!string.IsNullOrEmpty(tier))
            {
                text += " tier " + tier;
            }

            if (model.transform.Find("CombinableHighlight")?.gameObject.activeSelf == true)
            {
                text += " combinable";
            }

            if (model.transform.Find("LevelUpEffect")?.gameObject.activeSelf == true)
            {
                text += " levelled-up";
            }

            if (model.Dead)
            {
                text += " dead";
            }
            else if (model.healthBar != null && model.healthBar.transform.Find("Container").gameObject.activeSelf)
            {
                var fill = model.healthBar.transform.Find("Container/Bar").GetComponent<Image>().fillAmount;
                text += $" hp {fill * 100:0}%";
            }

            return text;
        }

        private static void Players(StringBuilder sb, List<GameObject> all)
        {
            var rows = all.Where(Visible).Select(go => go.GetComponent<PlayerStatDisplay>()).Where(r => r != null).ToList();
            if (rows.Count == 0)
            {
                return;
            }

            sb.AppendLine("players (Players/<row>):");
            var i = 0;
            foreach (var row in rows)
            {
                var marks = (row.playerMarkerFrame.activeSelf ? " (you)" : "") + (row.opponentMarkerFrame.activeSelf ? " (opponent)" : "");
                sb.AppendLine($"  {i++}: {row.nameText.text}  life {row.healthText.text}  level {row.levelText.text}  " +
                              $"avatar {row.avatarImage.sprite?.name}{marks}");
            }
        }

        private static void Market(StringBuilder sb)
        {
            var market = Paths.Find("Market");
            if (market == null)
            {
                return;
            }

            sb.AppendLine("market (Market/<i>):");
            var i = 0;
            foreach (var offer in Paths.Children(market))
            {
                sb.AppendLine($"  {i++}: {UnitText(offer)}");
            }
        }

        private static void Hand(StringBuilder sb)
        {
            var hand = Paths.Find("Hand");
            if (hand == null)
            {
                return;
            }

            var cards = Paths.Children(hand).Select((card, i) => $"{i}: {UnitText(card)}");
            sb.AppendLine("hand (Hand/<i>): " + string.Join("  ", cards));
        }

        private static void Lanes(StringBuilder sb, string key)
        {
            var board = Paths.Board(key);
            if (board == null || Paths.LaneSlot(board, 0, 0) == null)
            {
                return;
            }

            sb.AppendLine($"{key} ({key}/<lane>/<slot>):");
            for (var lane = 0; lane < 4; lane++)
            {
                var slots = Enumerable.Range(0, 5).Select(slot =>
                {
                    var go = Paths.LaneSlot(board, lane, slot);
                    var holder = go == null ? null : Paths.Children(go).FirstOrDefault(c => c.GetComponent<UnitData>() != null);
                    var mark = go != null && go.transform.Find("Highlight")?.gameObject.activeSelf == true ? "*" : "";
                    return mark + UnitText(holder);
                });
                sb.AppendLine($"  {lane}: {string.Join(" | ", slots)}");
            }
        }
    }
}
