/*
 * Runs the game from standard input as a text harness. Main registers the scenes and loads the
 * menu through EngineHost, then handles each command line in turn. Hold parses the line and hands
 * the axis values and button names to EngineHost.Hold, the loop calls EngineHost.Step once per
 * frame, and Status reads the live scene back by tag and component type. Hold must run before the
 * steps, because it sets the input those frames see. EngineHost.QuitRequested is checked both
 * between lines and between frames.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The host: registers the build scenes, loads the first, then reads one command a line,
/// "&lt;frames&gt; [left|right|up|down|jump|duck|fire|cancel]...", holds those keys for that many frames
/// of 1/60 s and prints one status line. Ends at the end of the input or when the game quits.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Scenes.Register();
        EngineHost.LoadScene("MainMenu");
        string line;
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            // A null separator splits on any whitespace, and RemoveEmptyEntries drops the gaps, so
            // "  30  right   jump " gives ["30", "right", "jump"].
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            if (!Hold(words, out int frames))
            {
                Console.Error.WriteLine("Expected: <frames> [left|right|up|down|jump|duck|fire|cancel]...; got: " + line);
                continue;
            }
            // A count of 0 still applies the held keys and prints a status line. A quit during the
            // hold stops the steps early, but the status line is still printed before the loop
            // ends.
            for (int i = 0; i < frames && !EngineHost.QuitRequested; i++) EngineHost.Step();
            Console.WriteLine(Status());
        }
    }

    static bool Hold(string[] words, out int frames)
    {
        float horizontal = 0f, vertical = 0f;
        var buttons = new List<string>();
        // A negative or non-numeric count, like any unknown word below, returns false before
        // EngineHost.Hold is called, so a rejected line passes no input to the engine.
        if (!int.TryParse(words[0], out frames) || frames < 0) return false;
        for (int i = 1; i < words.Length; i++)
        {
            switch (words[i])
            {
                // Directions add up: "left right" gives 0 and "left left" gives -2 on the
                // horizontal axis.
                case "left": horizontal -= 1f; break;
                case "right": horizontal += 1f; break;
                case "up": vertical += 1f; break;
                case "down": vertical -= 1f; break;
                case "jump": buttons.Add("Jump"); break;
                case "duck": buttons.Add("Duck"); break;
                case "fire": buttons.Add("Fire1"); break;
                case "cancel": buttons.Add("Cancel"); break;
                default: return false;
            }
        }
        EngineHost.Hold(horizontal, vertical, buttons.ToArray());
        return true;
    }

    /// <summary>
    /// A missing object prints "-". A Player-tagged object must carry both GroundChecker and
    /// HealthBehaviour, because their results are read without a null check.
    /// </summary>
    static string Status()
    {
        var c = CultureInfo.InvariantCulture;
        var selected = EngineHost.Selected;
        var player = GameObject.FindWithTag("Player");
        var score = UnityEngine.Object.FindObjectOfType<ScoreManager>();
        var pause = UnityEngine.Object.FindObjectOfType<PauseManager>();
        var game = UnityEngine.Object.FindObjectOfType<GameManager>();
        string position = "-", grounded = "-", health = "-", lives = "-";
        if (player)
        {
            var p = player.transform.position;
            var resolver = player.GetComponent<HealthBehaviour>();
            // The invariant culture keeps '.' as the decimal point: a position of (1.5, 1) prints
            // "(1.50, 1.00)".
            position = string.Format(c, "({0:0.00}, {1:0.00})", p.x, p.y);
            grounded = player.GetComponent<GroundChecker>().IsGrounded.ToString();
            health = resolver.GetCurrentHealth().ToString(c);
            lives = resolver.Lives.ToString(c);
        }
        return string.Format("scene={0} selected={1} position={2} grounded={3} health={4} lives={5} score={6} paused={7} gameover={8}",
            SceneManager.GetActiveScene().name, selected ? selected.name : "-", position, grounded, health, lives,
            score ? score.GetComponent<UnityEngine.UI.Text>().text : "-",
            pause ? pause.GameIsPaused.ToString() : "-", game ? game.GameIsOver.ToString() : "-");
    }
}
