// The start program: plays the engine's part. It builds the scene from scene.json, runs frames,
// feeds input from commands (tap, drag, pinch, wait, pause, resume, quit) and prints what the
// screen shows (Debug.Log lines and label texts).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Collections;
using System.Reflection;
using UnityEngine;

public class Player
{
    public readonly Scene Scene;
    public bool Quit { get; private set; }

    public Player(string dataDir, bool debug = false, Action<string> output = null)
    {
        Engine.Reset();
        ResetStatics();
        if (output != null) Engine.Output = output;
        Application.persistentDataPath = Path.GetFullPath(dataDir);
        Scene = new Scene(Path.Combine(AppContext.BaseDirectory, "scene.json"), debug);
        Engine.LoadLevel = name => { Engine.UnloadScene(); Scene.Build(); };
        Scene.Build();
    }

    static Dictionary<FieldInfo, Func<object>> statics;
    /// <summary>
    /// Puts the game's static fields back to their first values, so a second start in the same
    /// process (a test) begins as a new program would.
    /// </summary>
    static void ResetStatics()
    {
        if (statics == null)
        {
            statics = new Dictionary<FieldInfo, Func<object>>();
            foreach (var asm in new[] { typeof(GridArithmetic).Assembly, typeof(Engine).Assembly })
                foreach (var t in asm.GetTypes().Where(t => !t.ContainsGenericParameters))
                    foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsLiteral || f.IsInitOnly) continue;
                        object v = f.GetValue(null);
                        Type vt = v?.GetType();
                        if (v is ICollection c && c.Count == 0 && vt.GetConstructor(Type.EmptyTypes) != null) statics[f] = () => Activator.CreateInstance(vt);
                        else if (v == null || v is string || vt.IsValueType) statics[f] = () => v;
                    }
            statics.Remove(typeof(Engine).GetField("Output"));
        }
        foreach (var s in statics) s.Key.SetValue(null, s.Value());
    }

    public static int Main(string[] args)
    {
        string data = "data";
        bool debug = false;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else if (args[i] == "--debug") debug = true;
        }
        var player = new Player(data, debug);
        string line;
        while (!player.Quit && (line = Console.In.ReadLine()) != null) player.Run(line);
        if (!player.Quit) player.Run("quit");
        return 0;
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count && !Quit; i++)
        {
            Engine.Frame();
            if (Application.QuitRequested) Run("quit");
        }
    }

    static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    /// <summary>Runs one input command.</summary>
    public void Run(string line)
    {
        string[] a = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0 || Quit) return;
        switch (a[0])
        {
            case "wait": Frames((int)Math.Ceiling(F(a[1]) / Time.FrameTime - 1e-4)); break;
            case "tap": Tap(line.Trim().Substring(4).Trim()); break;
            case "drag": Drag(new Vector3(F(a[1]), F(a[2])), new Vector3(F(a[3]), F(a[4]))); break;
            case "pinch": Pinch(new Vector2(F(a[1]), F(a[2])), F(a[3])); break;
            case "pause": Engine.SendToAll("OnApplicationPause", true); break;
            case "resume": Engine.SendToAll("OnApplicationPause", false); Frames(1); break;
            case "quit":
                Engine.SendToAll("OnApplicationQuit");
                PlayerPrefs.Save();
                Quit = true;
                break;
            default: Console.Error.WriteLine("unknown command: " + line); break;
        }
    }

    /// <summary>Press and release on the object at a scene path.</summary>
    public void Tap(string path)
    {
        GameObject go = Engine.Find(path.StartsWith("/") ? path : "/" + path);
        if (go == null) { Debug.LogError("tap: no active object at " + path); return; }
        // A finger presses where the object is drawn; one whose colliders are all off takes no tap.
        Func<bool> switchedOff = () => go.GetComponent<Collider>() != null && Engine.Tappable(go) == null;
        if (switchedOff()) { Debug.LogError("tap: reached nothing, the collider is off at " + path); return; }
        Vector3 screen = ScreenPoint(go);
        Engine.TapTarget = go;
        Input.SetMouse(true, screen);
        Frames(1);
        if (switchedOff()) Debug.LogError("tap: released on nothing, " + path + " was switched off");
        Input.SetMouse(false, screen);
        Frames(1);
        Engine.TapTarget = null;
    }

    /// <summary>The object's point on the screen, seen by the camera that draws its layer.</summary>
    public static Vector3 ScreenPoint(GameObject go)
    {
        Camera cam = Engine.Live().Where(g => g.active).Select(g => g.GetComponent<Camera>())
            .Where(c => c != null && (c.cullingMask & (1 << go.layer)) != 0).OrderBy(c => c.tag == "MainCamera").FirstOrDefault() ?? Camera.main;
        Vector3 p = cam == null ? Vector3.zero : cam.WorldToScreenPoint(go.transform.position);
        return new Vector3(p.x, p.y, 0);
    }

    public void Drag(Vector3 from, Vector3 to)
    {
        const int steps = 10;
        for (int i = 0; i <= steps; i++)
        {
            Input.SetMouse(true, Vector3.Lerp(from, to, (float)i / steps));
            Frames(1);
        }
        Input.SetMouse(false, to);
        Frames(1);
    }

    public void Pinch(Vector2 center, float amount)
    {
        const int steps = 10;
        for (int i = 0; i <= steps + 1; i++)
        {
            // Moving together starts the touches AMOUNT further apart, so they never cross.
            float spread = 50 + Mathf.Max(0, -amount) + amount * Mathf.Min(i, steps) / steps;
            TouchPhase phase = i == 0 ? TouchPhase.Began : i > steps ? TouchPhase.Ended : TouchPhase.Moved;
            Input.Touches.Clear();
            Input.Touches.Add(new Touch { fingerId = 0, position = center - new Vector2(spread, 0), phase = phase });
            Input.Touches.Add(new Touch { fingerId = 1, position = center + new Vector2(spread, 0), phase = phase });
            Frames(1);
        }
        Input.Touches.Clear();
        Frames(1);
    }
}
