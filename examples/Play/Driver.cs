// The host's keyboard, clicks and text screen: runs one input command and renders what the player would see.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EchoPlatformer;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Play
{
    /// <summary>
    /// Each command runs to completion before Screen is built, so the text printed after a command
    /// shows the state after all the frames that command advanced.
    /// </summary>
    public static class Driver
    {
        /// <summary>Runs one command (wait N, hold KEYS N, click LABEL: a click and the rest of its frame) and returns what it says followed by the screen.</summary>
        public static string Run(string command)
        {
            // Splitting into at most two parts keeps everything after the first space as one
            // argument: "hold d+space 10" gives "hold" and "d+space 10", and a click label that
            // contains spaces stays whole.
            string[] words = command.Trim().Split(' ', 2);
            // Each handler returns null on success or a message to print. A wait whose count does
            // not parse, such as "wait x", falls through to the unknown-command text.
            string note = words[0] switch
            {
                "wait" when words.Length > 1 && int.TryParse(words[1], out int n) => Wait(n),
                "hold" when words.Length > 1 => Hold(words[1]),
                "click" when words.Length > 1 => Click(words[1]),
                _ => $"unknown command '{command}': use wait N, hold KEYS N or click LABEL",
            };
            // A message, when there is one, goes above the screen, so the reader sees both the
            // complaint and the state it left.
            return note == null ? Screen() : note + "\n" + Screen();
        }

        /// <summary>
        /// Advances the host by the given number of frames without touching input and reports
        /// nothing, so only the screen is printed.
        /// </summary>
        static string Wait(int frames) { Host.Frames(frames); return null; }

        static string Hold(string arguments)
        {
            string[] parts = arguments.Split(' ');
            // Exactly two space-separated parts are accepted: the key list joined by '+', and the
            // frame count.
            if (parts.Length != 2 || !int.TryParse(parts[1], out int frames)) return "hold takes KEYS N, such as hold d+space 10";
            string[] keys = parts[0].Split('+');
            // Each key is first set to released as a probe. Set reports false for a name the
            // keyboard does not know, and the first such name ends the command before any key goes
            // down.
            string unknown = keys.FirstOrDefault(k => !Keyboard.current.Set(k, false));
            if (unknown != null) return $"no key '{unknown}'";
            // All keys go down together, stay held for the whole count and come up together, so
            // "d+space 10" holds both keys for 10 frames.
            foreach (string key in keys) Keyboard.current.Set(key, true);
            Host.Frames(frames);
            foreach (string key in keys) Keyboard.current.Set(key, false);
            return null;
        }

        static string Click(string label)
        {
            // Only buttons on the visible hierarchy that are interactable and whose label matches
            // exactly can be clicked. If several match, the first in scene-root order wins.
            Button button = VisibleButtons().FirstOrDefault(b => b.interactable && Label(b) == label);
            if (button == null) return $"no active button '{label}'";
            // The listeners fire directly, then one frame runs so the click's effects are
            // processed before the screen is rendered.
            button.onClick.Invoke();
            Host.Frame();
            return null;
        }

        /// <summary>
        /// Roots of every loaded scene in scene index order, which also fixes the order of buttons
        /// and rendered lines.
        /// </summary>
        static IEnumerable<GameObject> Roots() =>
            Enumerable.Range(0, SceneManager.sceneCount).SelectMany(i => SceneManager.GetSceneAt(i).GetRootGameObjects());

        /// <summary>
        /// An object counts as shown when it is active in the hierarchy and its own CanvasGroup, if
        /// any, is above zero alpha. A hidden group on an ancestor still hides it, because Visible
        /// stops descending at the hidden parent.
        /// </summary>
        static bool Shown(GameObject go) => go.activeInHierarchy && !(go.GetComponent<CanvasGroup>() is CanvasGroup g && g.alpha <= 0f);

        /// <summary>
        /// The final Where uses Unity's bool conversion to drop transforms that have no Button.
        /// </summary>
        static IEnumerable<Button> VisibleButtons() => Roots().SelectMany(r => Visible(r.transform)).Select(t => t.GetComponent<Button>()).Where(b => b);

        /// <summary>
        /// Depth-first with each parent before its children; a hidden object prunes its whole
        /// subtree.
        /// </summary>
        static IEnumerable<Transform> Visible(Transform t)
        {
            if (!Shown(t.gameObject)) yield break;
            yield return t;
            foreach (Transform child in Children(t))
                foreach (Transform shown in Visible(child)) yield return shown;
        }

        /// <summary>
        /// Direct children only, inactive ones included, so each caller decides visibility child by
        /// child.
        /// </summary>
        static IEnumerable<Transform> Children(Transform t) => t.GetComponentsInChildren<Transform>(true).Where(c => c.parent == t);
        /// <summary>
        /// Enabled Text components with non-empty text on this one object, not its children.
        /// </summary>
        static IEnumerable<string> Own(Transform t) => t.GetComponents<Text>().Where(x => x.enabled && x.text.Length > 0).Select(x => x.text);
        static string[] Texts(Transform t) => Visible(t).SelectMany(Own).ToArray();
        /// <summary>
        /// A button's label is the first visible non-empty text anywhere under it, or the object's
        /// name when it has none.
        /// </summary>
        static string Label(Button b) => Texts(b.transform).FirstOrDefault() ?? b.name;

        /// <summary>The screen: frame, UI texts and buttons, GUI labels, and the echo platformer's state where there is one.</summary>
        public static string Screen()
        {
            var screen = new StringBuilder($"-- frame {Host.FrameCount}\n");
            foreach (GameObject root in Roots()) Render(root.transform, screen);
            // Immediate-mode GUI labels follow the UI. Double line breaks collapse and the
            // remaining breaks become " | ", so each label stays on one line.
            foreach (string text in GUI.Drawn) screen.Append("  ").AppendLine(text.Replace("\n\n", "\n").Replace("\n", " | "));
            EchoManager echoes = UnityEngine.Object.FindFirstObjectByType<EchoManager>();
            // The platformer section is written only when an EchoManager exists.
            if (echoes)
            {
                PlayerController p = echoes.Player;
                if (p) screen.AppendLine($"  player {p.transform.position} grounded={p.Motor.Grounded} dead={p.Dead} stunned={p.Stunned} \"{p.LastReason}\"");
                // The bool check skips destroyed entries still held in the list.
                foreach (EchoController e in echoes.Echoes.Where(e => e))
                    screen.AppendLine($"  {e.name}: {e.Recording.kind} {e.State} frame {e.FrameIndex}/{e.Recording.frames.Count}{(e.MarkedForDeletion ? " MARKED FOR DELETION" : "")}");
                screen.AppendLine($"  echoes {echoes.Echoes.Count}/{echoes.maxEchoes}");
                foreach (Door door in UnityEngine.Object.FindObjectsByType<Door>(FindObjectsSortMode.None))
                    screen.AppendLine($"  {door.name} {(door.IsOpen ? "open" : "closed")}");
            }
            // TrimEnd drops the final newline, so callers control the spacing.
            return screen.ToString().TrimEnd();
        }

        /// <summary>
        /// Writes one line per button and gathers an object's plain leaf texts onto one line. Every
        /// other child is rendered recursively and starts its own line.
        /// </summary>
        static void Render(Transform t, StringBuilder screen)
        {
            if (!Shown(t.gameObject)) return;
            // A button is written as [label], then its other visible texts joined by " · ", then "
            // (disabled)" when not interactable. Its subtree is not rendered again, so its texts
            // appear once.
            if (t.GetComponent<Button>() is Button b)
            {
                string[] texts = Texts(t);
                screen.Append($"  [{Label(b)}]").Append(texts.Length > 1 ? " " + string.Join(" · ", texts.Skip(1)) : "")
                    .AppendLine(b.interactable ? "" : " (disabled)");
                return;
            }
            var line = new List<string>();
            // Flush writes the pending texts two spaces apart before any child that starts its own
            // line, so screen order follows hierarchy order.
            void Flush() { if (line.Count > 0) screen.Append("  ").AppendLine(string.Join("  ", line)); line.Clear(); }
            line.AddRange(Own(t));
            foreach (Transform child in Children(t))
                if (child.GetComponent<Text>() && !child.GetComponent<Button>() && !Children(child).Any()) { if (Shown(child.gameObject)) line.AddRange(Own(child)); }
                else { Flush(); Render(child, screen); }
            Flush();
        }
    }
}
