// Turns typed gestures (click, drag, type, ...) into the events Unity would deliver; one line in, the printed text out.
using System;
using System.Globalization;
using System.Linq;
using DuloGames.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Each call handles one input line and returns the text to print, which is empty when there is
    /// nothing to report; failures raised as ArgumentException come back as a line starting "error:
    /// ".
    /// </summary>
    public static class Gestures
    {
        /// <summary>
        /// This list is only printed for an unknown gesture and is never checked against the
        /// switch, so it and the cases must be kept in step by hand.
        /// </summary>
        private const string Usage = "click, doubleclick, drag, type, select, slide, key, scroll, wait, screen, quit";

        /// <summary>
        /// Runs frames for some seconds; the program sets a real-time version, tests keep this fixed-step one.
        /// </summary>
        public static Action<float> Wait = seconds =>
        {
            // Rounds up to whole 1/60 s frames: 0.5 s gives 30 steps, 0.01 s still gives one, and
            // zero or a negative time gives none.
            for (var i = 0; i < Math.Ceiling(seconds * 60); i++)
            {
                Engine.Step(1f / 60);
            }
        };

        /// <summary>
        /// The quit gesture sets this, and Program's main loop checks it before each pass and stops
        /// once it is true.
        /// </summary>
        public static bool QuitRequested { get; set; }

        public static string Run(string line)
        {
            // Only the first word is split off, so the rest of the line, spaces included, stays
            // one argument for the gesture to split further.
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # print nothing, so a script can carry notes.
            if (parts.Length == 0 || parts[0].StartsWith("#"))
            {
                return "";
            }

            // Gestures with no argument, such as screen or quit, get an empty string here.
            var arg = parts.Length > 1 ? parts[1].Trim() : "";
            // The helpers below throw ArgumentException for bad paths, usage and numbers, and this
            // block catches only that type; any other exception leaves Run.
            try
            {
                switch (parts[0])
                {
                    case "click":
                    case "doubleclick":
                        // The path is first resolved and checked as shown, then moved down to the
                        // unit model the pointer would hit.
                        var target = Pointed(Target(arg));
                        // A click sends one press and click with count 1, and a double click
                        // repeats the pair so the second click carries count 2.
                        for (var count = 1; count <= (parts[0] == "click" ? 1 : 2); count++)
                        {
                            EventDispatcher.MouseDown(target);
                            EventDispatcher.Click(target, count);
                        }

                        break;
                    case "drag":
                        var (from, to) = Split(arg, "drag <from> <to>");
                        // Only the drag source is narrowed to what carries a DragHandler; the drop
                        // target is used as found, and a false result becomes an error naming the
                        // source.
                        if (!EventDispatcher.Drag(Dragged(Target(from)), Target(to)))
                        {
                            return $"error: nothing to drag at '{from}'\n";
                        }

                        break;
                    case "type":
                        // Splitting keeps the whole rest as the text, so "type NameInput two
                        // words" types "two words".
                        var (fieldPath, text) = Split(arg, "type <path> <text>");
                        var field = Component<InputField>(fieldPath);
                        // The text is set and then onEndEdit is raised with it, as when the player
                        // finishes editing, and the main menu's name handler runs at that point.
                        field.text = text;
                        field.onEndEdit.Invoke(text);
                        break;
                    case "select":
                        var (selectPath, option) = Split(arg, "select <path> <option>");
                        var select = Component<UISelectField>(selectPath);
                        // Options match by exact text, and the error lists the available ones.
                        if (!select.options.Contains(option))
                        {
                            return $"error: no option '{option}' (options: {string.Join(", ", select.options)})\n";
                        }

                        select.SelectOptionByIndex(select.options.IndexOf(option));
                        break;
                    case "slide":
                        var (sliderPath, value) = Split(arg, "slide <path> <value>");
                        // Number parses with the invariant culture, so "0.5" works and "0,5" is
                        // rejected on any machine locale.
                        Component<Slider>(sliderPath).value = Number(value);
                        break;
                    case "key":
                        Input.PressKey(arg);
                        break;
                    case "scroll":
                        Input.Scroll(Number(arg));
                        break;
                    case "wait":
                        // This goes through the Wait delegate, so tests step fixed frames while
                        // the program waits in real time.
                        Wait(Number(arg));
                        break;
                    case "screen":
                        // The rendered screen text is returned directly instead of the empty reply
                        // below.
                        return ScreenText.Render();
                    case "quit":
                        QuitRequested = true;
                        break;
                    default:
                        return $"error: unknown gesture '{parts[0]}' ({Usage})\n";
                }

                // Successful gestures print nothing, and their effect shows only through the
                // screen gesture.
                return "";
            }
            catch (ArgumentException e)
            {
                return "error: " + e.Message + "\n";
            }
        }

        /// <summary>
        /// With fewer than two words it throws the gesture's usage line, which Run prints as an
        /// error.
        /// </summary>
        private static (string, string) Split(string arg, string usage)
        {
            var parts = arg.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length == 2 ? (parts[0], parts[1].Trim()) : throw new ArgumentException("usage: " + usage);
        }

        private static float Number(string text)
        {
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)
                ? value
                : throw new ArgumentException($"'{text}' is not a number");
        }

        /// <summary>
        /// The object at a path, if it is on screen (active, not in a closed window or a transparent group).
        /// </summary>
        private static GameObject Target(string path)
        {
            var go = Paths.Find(path) ?? throw new ArgumentException($"no object at '{path}'");
            // Distinct messages separate a path that matches nothing from one whose object is not
            // on screen, so hidden objects cannot be clicked or typed into.
            return ScreenText.Visible(go) ? go : throw new ArgumentException($"'{path}' is not shown");
        }

        private static T Component<T>(string path) where T : Component
        {
            // The component must sit on the found object itself, and children are not searched.
            return Target(path).GetComponent<T>() ?? throw new ArgumentException($"'{path}' has no {typeof(T).Name}");
        }

        /// <summary>
        /// What the pointer lands on: the unit model standing on a slot, card or offer, as the player sees it.
        /// </summary>
        private static GameObject Pointed(GameObject go)
        {
            // A slot, card or offer path may name the holder of the unit; when the object has no
            // UnitData, the first direct child with one is used, else the object stays.
            if (go.GetComponent<UnitData>() == null)
            {
                go = Paths.Children(go).FirstOrDefault(c => c.GetComponent<UnitData>() != null) ?? go;
            }

            // For a lane slot this goes from slot to its unit container to the model inside, and
            // without a UnitController child the object itself gets the events.
            return Paths.Children(go).FirstOrDefault(c => c.GetComponent<UnitController>() != null) ?? go;
        }

        /// <summary>
        /// What a drag picks up: the card or offer itself, or the unit container standing on a lane slot.
        /// </summary>
        private static GameObject Dragged(GameObject go)
        {
            // Only the object and its direct children are checked: an offer or hand card carries
            // DragHandler itself, while a lane slot yields the unit container below it.
            return go.GetComponent<DragHandler>() != null
                ? go
                : Paths.Children(go).FirstOrDefault(c => c.GetComponent<DragHandler>() != null) ?? go;
        }
    }
}
