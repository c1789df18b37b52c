// The example host: it does the engine's part. It creates the scene objects, sets XXMain's fields
// and the engine's settings from arguments field=value, sends Start, then reads the engine's
// events from standard input, one a line.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using FairyGUI;
using UnityEngine;

/// <summary>
/// Drives the game without an engine. Start builds the GameManager and inactive Main objects,
/// applies each field=value argument to an engine setting or an XXMain field, then activates Main
/// and sends Start. Main then passes each standard-input line to Handle. Handle can click or link a
/// named object found by a depth-first search from GRoot, step frames, send messages, print the UI
/// tree, or quit.
/// </summary>
public static class Host
{
    public static void Main(string[] args)
    {
        GameObject main = Start(args);
        string line;
        // Main's presence is checked before each read, so the loop stops once no object named Main
        // exists, even if more input remains.
        while (GameObject.Find("Main") != null && (line = Console.ReadLine()) != null)
        {
            Handle(main, line);
        }
    }

    /// <summary>
    /// Settings: platform, width, height, dataPath, persistentDataPath; any other name is a field
    /// of XXMain, as the inspector sets it (enums by name).
    /// </summary>
    public static GameObject Start(string[] args)
    {
        new GameObject("GameManager");
        GameObject main = new GameObject("Main");
        // Main stays inactive until every argument is applied, and only then is Start sent to it.
        main.SetActive(false);
        XXMain xxMain = main.AddComponent<XXMain>();
        foreach (string arg in args)
        {
            // The limit of 2 keeps any later '=' in the value, so "dataPath=a=b" gives the name
            // "dataPath" and the value "a=b".
            string[] pair = arg.Split('=', 2);
            switch (pair[0])
            {
                case "platform": Application.platform = Enum.Parse<RuntimePlatform>(pair[1]); break;
                case "width": Screen.width = int.Parse(pair[1]); break;
                case "height": Screen.height = int.Parse(pair[1]); break;
                case "dataPath": Application.dataPath = Path.GetFullPath(pair[1]); break;
                case "persistentDataPath": Application.persistentDataPath = Path.GetFullPath(pair[1]); break;
                default:
                    FieldInfo field = typeof(XXMain).GetField(pair[0]);
                    // Enum fields parse by member name and other fields through
                    // Convert.ChangeType, so an int field given "3" gets 3.
                    field.SetValue(xxMain, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, pair[1]) : Convert.ChangeType(pair[1], field.FieldType));
                    break;
            }
        }
        main.SetActive(true);
        main.SendMessage("Start");
        return main;
    }

    /// <summary>
    /// click NAME, link NAME DATA, frames N, send METHOD [ARG], show, quit.
    /// </summary>
    public static void Handle(GameObject main, string line)
    {
        // The limit of 3 keeps the rest of the line as the last word, so "link btn a b" passes "a
        // b" as DATA.
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        switch (words.Length == 0 ? "" : words[0])
        {
            // An unknown name does nothing, because Find then returns null.
            case "click": Find(GRoot.inst, words[1])?.onClick.Call(); break;
            case "link": Find(GRoot.inst, words[1])?.onClickLink.Call(words[2]); break;
            case "frames":
                Stopwatch clock = Stopwatch.StartNew();
                for (int i = 0; i < int.Parse(words[1]); i++)
                {
                    // At 30 frames per second each frame sleeps 1000 / 30 = 33 ms.
                    Thread.Sleep(1000 / Application.targetFrameRate);
                    // The clock restarts after each read, so the delta covers the sleep and the
                    // previous frame's Update and OnGUI.
                    Time.unscaledDeltaTime = (float)clock.Elapsed.TotalSeconds;
                    clock.Restart();
                    main.SendMessage("Update");
                    main.SendMessage("OnGUI");
                }
                break;
            case "send": main.SendMessage(words[1], words.Length > 2 ? words[2] : null); break;
            case "show": Show(GRoot.inst, ""); break;
            case "quit": Application.Quit(); break;
        }
    }

    private static GObject Find(GComponent parent, string name)
    {
        foreach (GObject child in parent.children)
        {
            // A child whose own name matches wins over its descendants; otherwise a component is
            // searched fully before its next sibling.
            GObject found = child.name == name ? child : child is GComponent com ? Find(com, name) : null;
            if (found != null)
                return found;
        }
        return null;
    }

    private static void Show(GComponent parent, string indent)
    {
        // Controllers print before children as "[name page index of count]"; each level of
        // children is indented two more spaces.
        foreach (Controller controller in parent.Controllers)
            Console.WriteLine(indent + "[" + controller.name + " page " + controller.selectedIndex + " of " + controller.pageCount + "]");
        foreach (GObject child in parent.children)
        {
            Console.WriteLine(indent + child.name + (child is GTextField text ? ": " + text.text : ""));
            if (child is GComponent com)
                Show(com, indent + "  ");
        }
    }
}
