// The player host's typed commands and its frame loop: what the engine's player does with the
// mouse, the keyboard and the clock. What the player would see is printed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
    // Starts a new game: saved data from the file, scenes and prefabs registered, "Logo" loaded.
    public static void Start(string prefsPath)
    {
        // Scenes.Register must come before LoadScene, because the "Logo" builder is only known to
        // the engine once Register has handed it over.
        Engine.Reset(prefsPath);
        Together.TGSDK.RewardedScenes.Add("RELIVE_AD_UNIT_ID");
        Scenes.Register();
        Engine.LoadScene("Logo");
    }

    public static float FrameTime
    {
        // A frame rate of zero or below, such as targetFrameRate's starting -1, counts as 60
        // frames a second, so one frame is 1/60 ≈ 0.0167 s; at 30 it is 0.0333 s.
        get { return 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60); }
    }

    // Runs frames for the given game time, paced in real time when asked.
    public static void Wait(float seconds, bool realTime)
    {
        var clock = Stopwatch.StartNew();
        // The time is rounded to whole frames. At 60 fps, 1 s gives 60 frames, 0.01 s gives one
        // (0.6 rounds up), and 0.005 s or any negative time gives none. Each frame advances the
        // game by exactly FrameTime, however long it takes in real time.
        int frames = (int)Math.Round(seconds / FrameTime);
        for (int i = 1; i <= frames; i++)
        {
            Engine.RunFrame(FrameTime);
            // ahead is how far frame i's scheduled end, i × FrameTime, lies past the real time
            // elapsed. Sleeping only when it is positive keeps the pace without drift. A late
            // frame is not made up by skipping frames, so slow frames only stretch the run.
            int ahead = (int)(i * FrameTime * 1000 - clock.ElapsedMilliseconds);
            if (realTime && ahead > 0)
            {
                Thread.Sleep(ahead);
            }
        }
    }

    /// <summary>
    /// Calls the button's listeners directly, with no hit test. The checks run in order: missing,
    /// inactive, not interactable. A null return means success, and Execute prints nothing for it.
    /// </summary>
    public static string Click(string path)
    {
        GameObject go = Engine.Find(path);
        Button button = go == null ? null : go.GetComponent<Button>();
        if (button == null)
        {
            return "no button at " + path;
        }
        if (!go.activeInHierarchy)
        {
            return path + " is inactive";
        }
        if (!button.interactable)
        {
            return path + " is not interactable";
        }
        button.onClick.Invoke();
        return null;
    }

    // Press and release at a world point, over two frames.
    public static void Tap(float x, float y)
    {
        // Input's button-down and button-up are true only on the frame the pressed state changes,
        // so the press and the release each need a frame of their own. The point is in world
        // units, since Camera.ScreenToWorldPoint returns its input unchanged.
        Engine.SetMouse(x, y, true);
        Engine.RunFrame(FrameTime);
        Engine.SetMouse(x, y, false);
        Engine.RunFrame(FrameTime);
    }

    public static string Type(string path, string text)
    {
        GameObject go = Engine.Find(path);
        InputField field = go == null ? null : go.GetComponent<InputField>();
        if (field == null)
        {
            return "no input field at " + path;
        }
        // The text is set in one step, with no per-character input; an empty string clears the
        // field.
        field.text = text;
        return null;
    }

    // The active objects under the path: path, tag, position of those with a collider, texts.
    public static string Show(string path)
    {
        var lines = new StringBuilder();
        var roots = new List<GameObject>();
        // With no path, every root is listed. A path that is not found ends the call with a
        // message, and nothing else is tried.
        GameObject found = string.IsNullOrEmpty(path) ? null : Engine.Find(path);
        if (string.IsNullOrEmpty(path))
        {
            roots.AddRange(Engine.Roots);
        }
        else if (found != null)
        {
            roots.Add(found);
        }
        else
        {
            return "nothing at " + path;
        }
        foreach (GameObject root in roots)
        {
            // The prefix is the path's parent, so printed paths stay full. "Canvas/menuPanel"
            // gives the prefix "Canvas/" and the lines "Canvas/menuPanel", "Canvas/menuPanel/logo"
            // and so on, each ready to pass to click or show.
            string prefix = string.IsNullOrEmpty(path) || !path.Contains("/") ? "" : path.Substring(0, path.LastIndexOf('/') + 1);
            Describe(root, prefix, lines);
        }
        // An empty result means the found object was inactive, since Describe skips inactive
        // objects; the trailing newline is dropped.
        return lines.Length == 0 ? path + " is inactive" : lines.ToString().TrimEnd('\n');
    }

    /// <summary>
    /// Walks depth first, a parent before its children in child order; an inactive object is
    /// skipped together with everything under it.
    /// </summary>
    static void Describe(GameObject go, string prefix, StringBuilder lines)
    {
        if (!go.activeInHierarchy)
        {
            return;
        }
        string path = prefix + go.name;
        lines.Append(path);
        if (go.tag != "Untagged")
        {
            lines.Append(" [" + go.tag + "]");
        }
        BoxCollider2D box = go.GetComponent<BoxCollider2D>();
        if (box != null)
        {
            // A disabled box is marked because Physics2D.Raycast here passes over disabled boxes,
            // so a tap there hits nothing.
            lines.Append(" at " + go.transform.position + (box.enabled ? "" : " (not tappable)"));
        }
        Text text = go.GetComponent<Text>();
        InputField input = go.GetComponent<InputField>();
        if (text != null || input != null)
        {
            // Text wins over InputField when both are present; newlines are escaped so each object
            // stays on one printed line.
            lines.Append(" \"" + (text != null ? text.text : input.text).Replace("\n", "\\n") + "\"");
        }
        lines.Append('\n');
        for (int i = 0; i < go.transform.childCount; i++)
        {
            Describe(go.transform.GetChild(i).gameObject, path + "/", lines);
        }
    }

    // One typed command; false once the game quits.
    public static bool Execute(string line, bool realTime)
    {
        // A null line, as at end of input, acts as quit. The split stops at three parts so that
        // type's text keeps its spaces: "type P hello world" gives the text "hello world".
        string[] words = (line ?? "quit").Trim().Split(new[] { ' ' }, 3);
        string reply = null;
        float x, y;
        switch (words[0])
        {
            case "":
                break;
            case "wait":
                // x starts at 1, so a bare "wait" runs one second. The invariant culture makes
                // "0.5" parse whatever the machine's locale.
                x = 1;
                if (words.Length == 1 || float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x))
                {
                    Wait(x, realTime);
                }
                else
                {
                    reply = "usage: wait S";
                }
                break;
            case "click":
                reply = words.Length > 1 ? Click(words[1]) : "usage: click PATH";
                break;
            case "tap":
                // tap needs exactly two numbers. A third word is not split off, so in "tap 1 2 3"
                // the last part is "2 3", which fails to parse and gives the usage line.
                if (words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                    && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                {
                    Tap(x, y);
                }
                else
                {
                    reply = "usage: tap X Y";
                }
                break;
            case "type":
                reply = words.Length > 1 ? Type(words[1], words.Length > 2 ? words[2] : "") : "usage: type PATH TEXT";
                break;
            case "show":
                // A missing path passes null, which Show takes as every root.
                reply = Show(words.Length > 1 ? words[1] : null);
                break;
            case "pause":
                Engine.Pause(true);
                break;
            case "resume":
                Engine.Pause(false);
                break;
            case "quit":
                Engine.Quit();
                // Returning false tells the caller to stop; no reply is printed for quit.
                return false;
            default:
                reply = "commands: wait S, click PATH, tap X Y, type PATH TEXT, show [PATH], pause, resume, quit";
                break;
        }
        if (reply != null)
        {
            Console.WriteLine(reply);
        }
        return true;
    }
}
