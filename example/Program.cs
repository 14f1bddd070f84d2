// The console host: registers and builds the scenes, feeds keys from standard input and runs the frames.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using XInputDevice;

public static class Host
{
    public static void Start()
    {
        // Start resets the engine, the quit flag and all pad state, so it can run again on a fresh
        // engine.
        Engine.Reset();
        Application.QuitRequested = false;
        Array.Clear(Pads.Connected, 0, Pads.COUNT);
        Array.Clear(Pads.Buttons, 0, Pads.COUNT);
        Array.Clear(Pads.LeftStick, 0, Pads.COUNT);
        // The registered order is MainMenu, the three level scenes, Credits, then PrototypeFinish.
        SceneManager.RegisterScenes(new[] { "MainMenu" }.Concat(LevelScenes.SceneNames).Concat(new[] { "Credits", "PrototypeFinish" }).ToArray());
        // Removing before adding keeps exactly one subscription when Start runs again; removing an
        // absent handler does nothing.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.LoadScene("MainMenu");
        // One frame runs before the first command is read.
        Engine.RunFrame();
    }

    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Console.WriteLine("Scene loaded: " + scene.name);
        switch (scene.name)
        {
            case "MainMenu": MenuScenes.BuildMainMenu(); break;
            case "Credits": MenuScenes.BuildCredits(); break;
            case "PrototypeFinish": MenuScenes.BuildPrototypeFinish(); break;
            default:
                // A name that is not listed builds nothing but still reaches Finish.
                if (LevelScenes.SceneNames.Contains(scene.name))
                {
                    LevelScenes.Build(scene.name);
                }
                break;
        }
        SceneKit.Finish();
    }

    public static GameObject Find(string name)
    {
        // false sorts before true, so active objects come first. The result is null when no object
        // has the name.
        return Engine.AllGameObjects.Where(g => g.name == name).OrderBy(g => !g.activeInHierarchy).FirstOrDefault();
    }

    static void Frames(int n)
    {
        // The loop stops early once quit is requested, so fewer than n frames may run.
        for (int i = 0; i < n && !Application.QuitRequested; i++)
        {
            Engine.RunFrame();
        }
    }

    // One command; false when the host should stop.
    public static bool Run(string line)
    {
        // A null separator splits on whitespace and empty entries are dropped, so "  wait   5 "
        // gives wait and 5.
        var w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0)
        {
            return true;
        }
        int n = 1;
        // A trailing integer is a repeat count, so "wait 30" gives n = 30. TryParse writes 0 on
        // failure, hence the reset to 1.
        bool counted = w.Length > 1 && int.TryParse(w[w.Length - 1], out n);
        n = counted ? n : 1;
        // The name includes the count when there is one, so "show Player 5" looks up "Player 5".
        // The lookup runs for every command.
        var name = string.Join(" ", w.Skip(1));
        var go = Find(name);
        switch (w[0])
        {
            case "quit": return false;
            case "wait": Frames(n); break;
            case "point":
            case "leave":
            case "show":
                if (go == null)
                {
                    Console.WriteLine("No object " + name);
                }
                else if (w[0] == "point")
                {
                    EventSystem.PointerEnter(go);
                }
                else if (w[0] == "leave")
                {
                    EventSystem.PointerExit(go);
                }
                else
                {
                    Vector3 p = go.transform.position, f = go.transform.forward;
                    Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: position ({1:F2}, {2:F2}, {3:F2}) facing ({4:F2}, {5:F2}, {6:F2}) active {7}",
                        go.name, p.x, p.y, p.z, f.x, f.y, f.z, go.activeInHierarchy));
                }
                break;
            case "hold":
            case "release":
                // Keys kept down across commands (hold E, then S to pull a block), until released.
                Array.ForEach(w.Skip(1).Take(w.Length - (counted ? 2 : 1)).Select(Enum.Parse<KeyCode>).ToArray(), k => Input.SetKey(k, w[0] == "hold"));
                Frames(n);
                break;
            case "mouse": Input.SetMousePosition(new Vector3(F(w[1]), F(w[2]), 0f)); break;
            case "stick": Pads.LeftStick[int.Parse(w[1])] = new Vector2(F(w[2]), F(w[3])); break;
            case "pad":
                int i = int.Parse(w[1]);
                if (w[2] == "on" || w[2] == "off")
                {
                    Pads.Connected[i] = w[2] == "on";
                    break;
                }
                // "pad 0 A B 10" ORs A and B together and holds both for 10 frames.
                var b = w.Skip(2).Take(w.Length - (counted ? 3 : 2)).Aggregate(PadButton.None, (x, s) => x | Enum.Parse<PadButton>(s));
                // Releasing clears only these bits, so buttons held by other pad commands stay
                // down.
                Hold(d => Pads.Buttons[i] = d ? Pads.Buttons[i] | b : Pads.Buttons[i] & ~b, n);
                break;
            default:
                // Key names; Mouse0 to Mouse2 are the mouse buttons' key codes.
                var keys = w.Take(w.Length - (counted ? 1 : 0)).Select(s => Enum.TryParse(s, out KeyCode k) ? k : KeyCode.None).ToArray();
                if (keys.Contains(KeyCode.None))
                {
                    Console.WriteLine("Unknown command: " + line);
                    break;
                }
                Hold(d => Array.ForEach(keys, k => Input.SetKey(k, d)), n);
                break;
        }
        // A quit requested during the frames ends the host.
        return !Application.QuitRequested;
    }

    static float F(string s)
    {
        // Invariant culture makes "0.5" parse the same way whatever the machine's locale.
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    // Holds for n frames, releases, and runs one more frame so the release is seen.
    static void Hold(Action<bool> press, int n)
    {
        // For n = 3, the press is seen for 3 frames and the release on a fourth.
        press(true);
        Frames(n);
        press(false);
        Frames(1);
    }

    public static void Main()
    {
        Start();
        string line;
        // The loop ends on quit or at the end of input.
        while (!Application.QuitRequested && (line = Console.ReadLine()) != null)
        {
            try
            {
                if (!Run(line))
                {
                    break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
            {
                Console.WriteLine("Unknown command: " + line);
            }
        }
    }
}
