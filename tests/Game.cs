using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>Starts the game through the start program, with a data folder of its own.</summary>
public static class Game
{
    public static readonly List<string> Screen = new List<string>();

    /// <summary>A player past the first-run tutorial; a start without a save plays the opening.</summary>
    public static readonly (string key, int value)[] Returning = { ("AccountHasBeenSetup", 1), ("1_Tutorial", 0) };

    public static string Folder(string name, bool fresh = true)
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests", name);
        if (fresh && Directory.Exists(dir)) Directory.Delete(dir, true);
        return dir;
    }

    /// <summary>Each command as typed, with a second after each tap for the panels' slides.</summary>
    public static void Play(Player p, params string[] commands)
    {
        foreach (string c in commands)
        {
            p.Run(c);
            if (c.StartsWith("tap ")) p.Run("wait 1");
        }
    }

    /// <summary>A press and release where a point of the map is drawn (a finger on a building or a platform).</summary>
    public static string TapAt(Vector3 world)
    {
        Vector3 s = Camera.main.WorldToScreenPoint(world);
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "drag {0} {1} {0} {1}", s.x, s.y);
    }

    /// <summary>A start with the given saved values already in the data folder (e.g. a returning player's).</summary>
    public static Player Start(string name, bool fresh = true, params (string key, int value)[] saved)
    {
        string dir = Folder(name, fresh);
        if (saved.Length > 0)
        {
            Application.persistentDataPath = dir;
            PlayerPrefs.Reload();
            foreach (var s in saved) PlayerPrefs.SetInt(s.key, s.value);
            PlayerPrefs.Save();
        }
        Screen.Clear();
        var p = new Player(dir, output: s => Screen.Add(s));
        p.Run("wait 0.5");
        return p;
    }
}
