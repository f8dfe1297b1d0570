// Turns typed gestures (click, drag, type, ...) into the events Unity would deliver, and resolves object paths.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DuloGames.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Paths: "Name" is the first object of that name in the loaded scenes, "A/B/C" walks children by name,
    /// a number picks the n-th child ("Market/0", "Hand/3"), and the lane boards take a lane and a slot
    /// ("AttackLanes/2/4", "BlockLanes/0/1", "Invaders/1/0", "OpponentBlockers/3/4").
    /// </summary>
    public static class Paths
    {
        private static readonly (string Key, Type Manager)[] LaneBoards =
        {
            ("AttackLanes", typeof(AttackerLaneManager)), ("BlockLanes", typeof(DefenderLaneManager)),
            ("Invaders", typeof(InvadersManager)), ("OpponentBlockers", typeof(OpponentDefendersManager)),
        };

        public static IEnumerable<GameObject> Roots()
        {
            for (var i = 0; i < SceneManager.sceneCount; i++)
            {
                foreach (var root in SceneManager.GetSceneAt(i).GetRootGameObjects())
                {
                    yield return root;
                }
            }
        }

        /// <summary>
        /// Every object of the loaded scenes, breadth first.
        /// </summary>
        public static IEnumerable<GameObject> All()
        {
            var queue = new Queue<GameObject>(Roots());
            while (queue.Count > 0)
            {
                var go = queue.Dequeue();
                if (go == null)
                {
                    continue;
                }

                yield return go;
                foreach (var child in Children(go))
                {
                    queue.Enqueue(child);
                }
            }
        }

        public static List<GameObject> Children(GameObject go)
        {
            var children = new List<GameObject>();
            foreach (Transform child in go.transform)
            {
                if (child != null)
                {
                    children.Add(child.gameObject);
                }
            }

            return children;
        }

        public static LaneManager Board(string key)
        {
            var type = LaneBoards.FirstOrDefault(b => b.Key == key).Manager;
            return type == null ? null : All().Select(go => go.GetComponent(type)).FirstOrDefault(c => c != null) as LaneManager;
        }

        /// <summary>
        /// The lane slot object at (lane, slot) of a board, or null while the board has not drawn its slots.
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
                current = named.FirstOrDefault(go => go.activeInHierarchy) ?? named.FirstOrDefault();
            }

            for (var i = next; i < parts.Length && current != null; i++)
            {
                var children = Children(current);
                current = int.TryParse(parts[i], out var ix)
                    ? (ix >= 0 && ix < children.Count ? children[ix] : null)
                    : children.FirstOrDefault(c => c.name == parts[i]);
            }

            return current;
        }

        /// <summary>
        /// The shortest path Find resolves back to this object: from the nearest lane slot or uniquely named
        /// ancestor, with child indices where sibling names repeat.
        /// </summary>
        public static string Of(GameObject go, Dictionary<string, int> nameCounts, Dictionary<GameObject, string> laneSlots)
        {
            var parts = new List<string>();
            for (var t = go.transform; t != null; t = t.parent)
            {
                if (laneSlots.TryGetValue(t.gameObject, out var slotPath))
                {
                    parts.Add(slotPath);
                    break;
                }

                if (nameCounts.GetValueOrDefault(t.name) == 1 || t.parent == null)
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

        /// <summary>
        /// Lane slot object to its "Board/lane/slot" path, for every drawn slot of the four boards.
        /// </summary>
        public static Dictionary<GameObject, string> LaneSlotPaths()
        {
            var paths = new Dictionary<GameObject, string>();
            foreach (var (key, _) in LaneBoards)
            {
                var board = Board(key);
                for (var lane = 0; board != null && lane < 4; lane++)
                {
                    for (var slot = 0; slot < 5; slot++)
                    {
                        var go = LaneSlot(board, lane, slot);
                        if (go != null)
                        {
                            paths[go] = $"{key}/{lane}/{slot}";
                        }
                    }
                }
            }

            return paths;
        }
    }

    /// <summary>
    /// Runs one gesture line and returns what it prints.
    /// </summary>
    public static class Gestures
    {
        /// <summary>
        /// Runs frames for the given seconds; the program sets a real-time version, tests keep the fixed-step one.
        /// </summary>
        public static Action<float> Wait = seconds =>
        {
            for (var i = 0; i < Math.Ceiling(seconds * 60); i++)
            {
                Engine.Step(1f / 60);
            }
        };

        public static bool QuitRequested { get; set; }

        public static string Run(string line)
        {
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#"))
            {
                return "";
            }

            var arg = parts.Length > 1 ? parts[1].Trim() : "";
            try
            {
                switch (parts[0])
                {
                    case "click":
                        return Click(arg, 1);
                    case "doubleclick":
                        return Click(arg, 2);
                    case "drag":
                        return Drag(arg);
                    case "type":
                        return Type(arg);
                    case "select":
                        return Select(arg);
                    case "slide":
                        return Slide(arg);
                    case "key":
                        Input.PressKey(arg);
                        return "";
                    case "scroll":
                        Input.Scroll(ParseFloat(arg));
                        return "";
                    case "wait":
                        Wait(ParseFloat(arg));
                        return "";
                    case "screen":
                        return ScreenText.Render();
                    case "quit":
                        QuitRequested = true;
                        return "";
                    default:
                        return $"error: unknown gesture '{parts[0]}' (click, doubleclick, drag, type, select, slide, key, scroll, wait, screen, quit)\n";
                }
            }
            catch (GestureException e)
            {
                return "error: " + e.Message + "\n";
            }
        }

        private class GestureException : Exception
        {
            public GestureException(string message) : base(message)
            {
            }
        }

        private static float ParseFloat(string text)
        {
            if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            {
                throw new GestureException($"'{text}' is not a number");
            }

            return value;
        }

        private static GameObject Target(string path, bool mustBeActive = true)
        {
            var go = path.Length == 0 ? null : Paths.Find(path);
            if (go == null)
            {
                throw new GestureException($"no object at '{path}'");
            }

            if (mustBeActive && !go.activeInHierarchy)
            {
                throw new GestureException($"'{path}' is not shown");
            }

            return go;
        }

        /// <summary>
        /// What the pointer lands on: the unit model standing in a slot or card, as the player sees it.
        /// </summary>
        private static GameObject Visible(GameObject go)
        {
            if (go.GetComponent<LaneSlot>() != null || go.GetComponent<UnitData>() == null)
            {
                var holder = Paths.Children(go).FirstOrDefault(c => c.GetComponent<UnitData>() != null);
                if (holder == null)
                {
                    return go;
                }

                go = holder;
            }

            var model = Paths.Children(go).FirstOrDefault(c => c.GetComponent<UnitController>() != null);
            return model ?? go;
        }

        /// <summary>
        /// The draggable object at a path: a card, an offer or the unit container standing in a lane slot.
        /// </summary>
        private static GameObject Draggable(GameObject go)
        {
            if (go.GetComponent<DragHandler>() != null)
            {
                return go;
            }

            return Paths.Children(go).FirstOrDefault(c => c.GetComponent<DragHandler>() != null)
                ?? go.GetComponentInParent<DragHandler>()?.gameObject ?? go;
        }

        private static string Click(string path, int count)
        {
            var target = Visible(Target(path));
            for (var i = 1; i <= count; i++)
            {
                EventDispatcher.MouseDown(target);
                EventDispatcher.Click(target, i);
            }

            return "";
        }

        private static string Drag(string arg)
        {
            var paths = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (paths.Length != 2)
            {
                throw new GestureException("drag <from> <to>");
            }

            EventDispatcher.Drag(Draggable(Target(paths[0])), Target(paths[1]));
            return "";
        }

        private static (GameObject, string) TargetAndText(string arg, string usage)
        {
            var parts = arg.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2)
            {
                throw new GestureException(usage);
            }

            return (Target(parts[0]), parts[1]);
        }

        private static T Component<T>(GameObject go) where T : Component
        {
            return go.GetComponent<T>() ?? throw new GestureException($"'{go.name}' has no {typeof(T).Name}");
        }

        private static string Type(string arg)
        {
            var (go, text) = TargetAndText(arg, "type <path> <text>");
            var field = Component<InputField>(go);
            field.text = text;
            field.onEndEdit.Invoke(text);
            return "";
        }

        private static string Select(string arg)
        {
            var (go, option) = TargetAndText(arg, "select <path> <option>");
            var field = Component<UISelectField>(go);
            var index = field.options.IndexOf(option);
            if (index < 0)
            {
                throw new GestureException($"no option '{option}' (options: {string.Join(", ", field.options)})");
            }

            field.SelectOptionByIndex(index);
            return "";
        }

        private static string Slide(string arg)
        {
            var (go, value) = TargetAndText(arg, "slide <path> <value>");
            Component<Slider>(go).value = ParseFloat(value);
            return "";
        }
    }
}
