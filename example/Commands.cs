/*
 * Turns each typed line into the matching InputReader callback, with a performed or canceled
 * InputAction context, so a room reacts as if the Input System had fired it. wait advances Engine
 * by a number of frames, and look prints a text snapshot. Execute splits the line on spaces, picks
 * a case by the first word and the word count, and sends anything else to one usage message,
 * including numbers that fail to parse. Look reads the live scene only through FindObjectsByType
 * and GameObject.Find, so it shows whatever the loaded room built.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Typed input, one command a line, fed to the room's InputReader as the Input System would
    /// call it: move X Y, press/release ACTION, navigate X Y, wait N, look.
    /// </summary>
    public static class Commands
    {
        /// <summary>Runs one line; returns false and reports it when the line is not understood.</summary>
        public static bool Execute(string line)
        {
            // Runs of spaces collapse, so "move  1   0" still gives three words; tabs are not
            // separators.
            string[] parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A blank line is accepted silently instead of being reported.
            if (parts.Length == 0) return true;
            var input = Rooms.Input;
            try
            {
                // Each case also checks the word count, so "move 1" or "look now" matches nothing
                // and reaches the usage message.
                switch (parts[0])
                {
                    case "move" when parts.Length == 3:
                        input.OnMove(InputAction.CallbackContext.Performed(Vector(parts)));
                        return true;
                    case "navigate" when parts.Length == 3:
                        input.OnNavigate(InputAction.CallbackContext.Performed(Vector(parts)));
                        return true;
                    case "press" when parts.Length == 2:
                    case "release" when parts.Length == 2:
                        // press sends a performed context and release a canceled one to the same
                        // handler, the way a held button would.
                        var context = parts[0] == "press" ? InputAction.CallbackContext.Performed() : InputAction.CallbackContext.Canceled();
                        Action<InputAction.CallbackContext> handler = parts[1] switch
                        {
                            "jump" => input.OnJump,
                            "interact" => input.OnInteract,
                            "clone" => input.OnClone,
                            "watch" => input.OnWatch,
                            "next" => input.OnNext,
                            "submit" => input.OnSubmit,
                            _ => null
                        };
                        // An unknown action name leaves the switch and is reported like any other
                        // line that is not understood.
                        if (handler == null) break;
                        handler(context);
                        return true;
                    case "wait" when parts.Length == 2:
                        Engine.Frame(int.Parse(parts[1], CultureInfo.InvariantCulture));
                        return true;
                    case "look" when parts.Length == 1:
                        Console.Write(Look());
                        return true;
                }
            }
            catch (FormatException)
            {
            }
            // Reached by every unmatched case and by any FormatException from parsing a number.
            Console.WriteLine($"? not understood: {line.Trim()} (move X Y, press|release jump|interact|clone|watch|next|submit, navigate X Y, wait N, look)");
            return false;
        }

        private static Vector2 Vector(string[] parts) =>
            new Vector2(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));

        /// <summary>The screen as text: active UI texts, the player, and the objects near it.</summary>
        public static string Look()
        {
            var text = new StringBuilder();
            // The header gives the frame count, game time to two decimals and the time scale.
            text.AppendLine($"--- frame {Time.frameCount}, {Time.time:F2}s, time scale {Time.timeScale}");
            foreach (var ui in UnityEngine.Object.FindObjectsByType<TextMeshProUGUI>().Where(t => t.isActiveAndEnabled && t.text.Length > 0))
            {
                // Colour is printed only when it is not white, so tinted texts stand out.
                text.AppendLine($"[{ui.name}] {ui.text}" + (ui.color != Color.white ? $" {ui.color}" : ""));
            }
            foreach (var image in UnityEngine.Object.FindObjectsByType<Image>().Where(i => i.isActiveAndEnabled && i.sprite != null))
            {
                text.AppendLine($"[{image.name}] image {image.sprite.name}");
            }
            var player = GameObject.Find("Player");
            if (player == null) return text.ToString();
            Vector3 at = player.transform.position;
            // Facing comes from the sign of the x scale: negative reads as left.
            text.AppendLine($"Player {at} facing {(player.transform.localScale.x < 0f ? "left" : "right")}");
            // The camera with the highest Priority is reported as live; OrderByDescending is
            // stable, so on a tie the first one found wins.
            var live = UnityEngine.Object.FindObjectsByType<CinemachineCamera>().OrderByDescending(c => c.Priority).FirstOrDefault();
            if (live != null) text.AppendLine($"Camera {live.name} priority {live.Priority} following {(live.Follow ? live.Follow.name : "nothing")}");
            // Lists sprites within 12 units of the player, ordered left to right by x, leaving out
            // any whose root is the player itself.
            var near = UnityEngine.Object.FindObjectsByType<SpriteRenderer>()
                .Where(sr => sr.enabled && sr.transform.root != player.transform && Vector2.Distance(sr.transform.position, at) < 12f)
                .OrderBy(sr => sr.transform.position.x);
            foreach (var sr in near) text.AppendLine($"  {sr.name} {sr.transform.position} {sr.color}" + (sr.sprite != null ? $" {sr.sprite.name}" : ""));
            // Only enabled root-level lines with at least two points appear, shown by their first
            // and last positions, so strand renderers parented under cables are skipped.
            foreach (var line in UnityEngine.Object.FindObjectsByType<LineRenderer>().Where(l => l.enabled && l.positionCount > 1 && l.transform.parent == null))
            {
                text.AppendLine($"  {line.name} line {line.GetPosition(0)} to {line.GetPosition(line.positionCount - 1)}");
            }
            return text.ToString();
        }
    }
}
