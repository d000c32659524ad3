/*
 * Drives the example game from the console. A scene-loading handler builds Level.Build's level and
 * counts beats; then the launcher scene is made and frames run until a level name is loaded. After
 * that each typed command holds or releases a key, or steps frames through EngineHost, and is
 * followed by a status line. A bad command prints the usage line instead. Input ends on quit, end
 * of input, or a quit request from EngineHost.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The host's part of starting the game: the launcher scene, then the small level of Level.Build for the scene the
/// game asks for, driven by typed commands (hold KEY, release KEY, frames N, quit), one status line after each.
/// </summary>
public static class Program
{
    const string Usage = "usage: hold KEY | release KEY | frames N | quit   (KEY is a KeyCode name, e.g. RightArrow, Space)";
    static int beats;

    public static int Main()
    {
        EngineHost.SceneLoading += scene =>
        {
            Console.WriteLine("scene '" + scene + "' loading");
            Level.Build();
            // This subscription must come after Level.Build, since GlobalBeatMaster.Awake sets
            // Globals.beatMaster during it; beats counts every step, not the 0 to 15 index.
            Globals.beatMaster.onBeat += index => beats++;
        };
        Level.Launcher("example");
        // The loop stops at the first loaded scene name, or after 600 frames if the game never
        // asks for one.
        for (int i = 0; i < 600 && Application.loadedLevelName == ""; i++)
            EngineHost.Frame();
        Status();

        string line;
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            KeyCode key;
            int count;
            // Each command needs its exact word count, e.g. "frames -1" or "hold" alone falls
            // through to the usage line.
            if (words.Length == 2 && words[0] == "hold" && Enum.TryParse(words[1], out key))
                EngineHost.Hold(key);
            else if (words.Length == 2 && words[0] == "release" && Enum.TryParse(words[1], out key))
                EngineHost.Release(key);
            else if (words.Length == 2 && words[0] == "frames" && int.TryParse(words[1], out count) && count >= 0)
                for (int i = 0; i < count && !EngineHost.QuitRequested; i++) EngineHost.Frame();
            else if (words.Length == 1 && words[0] == "quit")
                break;
            else
            {
                Console.WriteLine(Usage);
                continue;
            }
            Status();
        }
        return 0;
    }

    static void Status()
    {
        // Before the level is built Globals.player is unset, so every player field prints "-".
        MyCharacterController player = Globals.player ? Globals.player.GetComponent<MyCharacterController>() : null;
        string position = player ? string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", player.transform.position.x, player.transform.position.y) : "-";
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
            "scene={0} frame={1} player={2} onGround={3} dead={4} checkpoint={5} beats={6} levelProgress={7}",
            Application.loadedLevelName, EngineHost.frame, position,
            player ? player.IsOnGround().ToString() : "-", player ? player.IsDead().ToString() : "-",
            Globals.levelsManager ? Globals.levelsManager.GetCurrentCheckPoint().ToString() : "-", beats, Globals.save_LevelProgress));
    }
}
