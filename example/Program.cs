using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GameManagement;
using Objects;
using RoomManagement;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>
    /// Plays Unity's part for the kitchen level: reads one command a line from stdin, runs its
    /// frames in simulated time and prints what the level shows, until the time is up or the input
    /// ends.
    /// </summary>
    public static class Program
    {
        private const string Help = "a, e, r or space [seconds held]; left, right, up or down <seconds>; wait <seconds>";

        private static readonly Dictionary<string, KeyCode> Keys = new Dictionary<string, KeyCode>
        {
            { "a", KeyCode.A }, { "e", KeyCode.E }, { "r", KeyCode.R }, { "space", KeyCode.Space }
        };

        private static readonly Dictionary<string, (string axis, float value)> Directions = new Dictionary<string, (string, float)>
        {
            { "left", ("Horizontal", -1) }, { "right", ("Horizontal", 1) }, { "up", ("Vertical", 1) }, { "down", ("Vertical", -1) }
        };

        public static void Main()
        {
            Engine.Reset();
            var kitchen = KitchenLevel.Build();
            Engine.Step();
            Console.WriteLine($"{KitchenLevel.SceneName}: {Help}.");
            Show(kitchen);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                Console.WriteLine("> " + line);
                if (!Do(line.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries)))
                {
                    Console.WriteLine($"  not understood ({Help})");
                    continue;
                }
                if (Ended()) return;
                Show(kitchen);
            }
        }

        /// <summary>Runs one command; false (and nothing done) when it is not one.</summary>
        private static bool Do(string[] words)
        {
            var seconds = 0f;
            if (words.Length > 2 || words.Length == 2 &&
                !(float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) && seconds > 0 && seconds <= 3600))
                return false;

            if (Keys.TryGetValue(words[0], out var key))
            {
                // Pressed once: down for one frame; held: down for the given time. Then released.
                Engine.Press(key);
                Run(words.Length == 2 ? seconds : Engine.FrameTime);
                Engine.Release(key);
                Run(Engine.FrameTime);
            }
            else if (words.Length == 2 && Directions.TryGetValue(words[0], out var direction))
            {
                Engine.SetAxis(direction.axis, direction.value);
                Run(seconds);
                Engine.SetAxis(direction.axis, 0);
            }
            else if (words.Length == 2 && words[0] == "wait")
            {
                Run(seconds);
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>Steps ceil(seconds / frame time) frames, stopping once the level has ended.</summary>
        private static void Run(float seconds)
        {
            var frames = (int) Math.Ceiling(seconds / Engine.FrameTime - 1e-4);
            for (var i = 0; i < frames && !Over; i++) Engine.Step();
        }

        private static bool Over => SceneManager.GetActiveScene().name != KitchenLevel.SceneName;

        /// <summary>Once the result scene has loaded: prints it with the score the level god carried.</summary>
        private static bool Ended()
        {
            if (!Over) return false;
            var god = UnityEngine.Object.FindObjectOfType<LevelGodScript>();
            Console.WriteLine($"Time is up: \"{SceneManager.GetActiveScene().name}\" loaded, final score " +
                              (god ? god.score.ToString() : "unknown (no LevelGodScript came through the load)") + ".");
            return true;
        }

        private static void Show(Kitchen kitchen)
        {
            var orders = GameManager.Instance.GameObjectOrderList.Where(o => o).Select(o => o.GetComponent<OrderDisplay>().order)
                .Select(order => order ? order.food.name : "?").ToList();
            Console.WriteLine($"  time {kitchen.TimerText.text}  score {kitchen.ScoreText.text}  " +
                              $"orders: {(orders.Count > 0 ? string.Join(", ", orders) : "none")}  holds: {Describe(kitchen.Player.objHeld)}");
        }

        /// <summary>A held food by its food name, a plate with what is on it.</summary>
        private static string Describe(GameObject held)
        {
            if (!held) return "nothing";
            if (held.transform.childCount == 0) return held.name;
            var inside = held.transform.GetChild(0);
            if (inside.TryGetComponent(out FoodObject food)) return food.foodProperties.name;
            if (inside.TryGetComponent(out SnapToSurface surface) && surface.objHeld) return held.name + " with " + Describe(surface.objHeld);
            return held.name;
        }
    }
}
