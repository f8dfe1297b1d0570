// Finds objects of the loaded scenes by path, and writes the path of an object, for gestures and the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// "Name" is the first object of that name in the loaded scenes (a shown one first), "A/B/C" walks children
    /// by name, a number picks the n-th child ("Market/0", "Hand/3"), and a lane board takes a lane and a slot
    /// ("AttackLanes/2/4", "BlockLanes/0/1", "Invaders/1/0", "OpponentBlockers/3/4").
    /// </summary>
    public static class Paths
    {
        public static readonly (string Key, Type Manager)[] Boards =
        {
            ("AttackLanes", typeof(AttackerLaneManager)), ("BlockLanes", typeof(DefenderLaneManager)),
            ("Invaders", typeof(InvadersManager)), ("OpponentBlockers", typeof(OpponentDefendersManager)),
        };

        /// <summary>
        /// Every object of the loaded scenes, breadth first.
        /// </summary>
        public static List<GameObject> All()
        {
            var all = Enumerable.Range(0, SceneManager.sceneCount).SelectMany(i => SceneManager.GetSceneAt(i).GetRootGameObjects()).ToList();
            for (var i = 0; i < all.Count; i++)
            {
                all.AddRange(Children(all[i]));
            }

            return all;
        }

        public static List<GameObject> Children(GameObject go)
        {
            return go.transform.Cast<Transform>().Where(t => t != null).Select(t => t.gameObject).ToList();
        }

        public static LaneManager Board(string key)
        {
            var type = Boards.FirstOrDefault(b => b.Key == key).Manager;
            return type == null ? null : All().Select(go => go.GetComponent(type)).FirstOrDefault(c => c != null) as LaneManager;
        }

        /// <summary>
        /// The slot object at (lane, slot) of a board, or null while the board has not drawn its slots.
        /// </summary>
        public static GameObject LaneSlot(LaneManager board, int lane, int slot)
        {
            try
            {
                return board.laneSlotAt(lane, slot);
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }

        public static GameObject Find(string path)
        {
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return null;
            }

            GameObject current;
            var next = 1;
            var board = Board(parts[0]);
            if (board != null && parts.Length >= 3 && int.TryParse(parts[1], out var lane) && int.TryParse(parts[2], out var slot))
            {
                current = LaneSlot(board, lane, slot);
                next = 3;
            }
            else
            {
                var named = All().Where(go => go.name == parts[0]).ToList();
                current = named.FirstOrDefault(ScreenText.Visible) ?? named.FirstOrDefault();
            }

            for (var i = next; i < parts.Length && current != null; i++)
            {
                var children = Children(current);
                current = int.TryParse(parts[i], out var ix)
                    ? children.ElementAtOrDefault(ix)
                    : children.FirstOrDefault(c => c.name == parts[i]);
            }

            return current;
        }

        /// <summary>
        /// Lane slot objects to their "Board/lane/slot" paths, for every drawn slot.
        /// </summary>
        public static Dictionary<GameObject, string> LaneSlotPaths()
        {
            var paths = new Dictionary<GameObject, string>();
            foreach (var (key, _) in Boards)
            {
                var board = Board(key);
                for (var i = 0; board != null && i < 20; i++)
                {
                    var go = LaneSlot(board, i / 5, i % 5);
                    if (go != null)
                    {
                        paths[go] = $"{key}/{i / 5}/{i % 5}";
                    }
                }
            }

            return paths;
        }

        /// <summary>
        /// A path Find resolves back to the object: from its lane slot, else from the nearest uniquely named
        /// ancestor, with child numbers where sibling names repeat.
        /// </summary>
        public static string Of(GameObject go, Dictionary<string, int> nameCounts, Dictionary<GameObject, string> laneSlots)
        {
            var parts = new List<string>();
            var inSlot = false;
            for (var t = go.transform; t != null; t = t.parent)
            {
                inSlot |= laneSlots.ContainsKey(t.gameObject);
            }

            for (var t = go.transform; t != null; t = t.parent)
            {
                if (laneSlots.TryGetValue(t.gameObject, out var slotPath))
                {
                    parts.Add(slotPath);
                    break;
                }

                if (t.parent == null || (!inSlot && nameCounts.GetValueOrDefault(t.name) == 1))
                {
                    parts.Add(t.name);
                    break;
                }

                var siblings = Children(t.parent.gameObject);
                parts.Add(siblings.Count(s => s.name == t.name) == 1 ? t.name : siblings.IndexOf(t.gameObject).ToString());
            }

            parts.Reverse();
            return string.Join("/", parts);
        }
    }
}
