using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One game as the player host starts it, with its own saved data and its printed output.
public sealed class Play : IDisposable
{
    public readonly string Prefs;
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;

    public Play(string prefs = null)
    {
        Prefs = prefs ?? Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".txt");
        Console.SetOut(output);
        Host.Start(Prefs);
    }

    // A start after the tutorial is done: the menu shows.
    public static Play Returning()
    {
        var first = new Play();
        first.UntilGame();
        PlayerPrefs.SetInt("guide", 1);
        return first.Restart();
    }

    bool keepPrefs;

    // Quits and starts again with the same saved data, up to the Game scene.
    public Play Restart()
    {
        keepPrefs = true;
        Dispose();
        var play = new Play(Prefs);
        play.UntilGame();
        return play;
    }

    public string Log
    {
        get { return output.ToString(); }
    }

    // The printed lines, and how many of them read exactly so.
    public string[] Lines
    {
        get { return Log.Replace("\r", "").Split('\n'); }
    }

    public int Count(string line)
    {
        return Lines.Count(l => l == line);
    }

    // Runs frames until the Game scene has replaced the splash.
    public void UntilGame()
    {
        for (int i = 0; i < 400 && Find("Canvas/menuPanel") == null; i++)
        {
            Engine.RunFrame(Host.FrameTime);
        }
        Frames(0.5f);
    }

    // Paced in real time where messages cross sockets.
    public bool RealTime;

    public void Frames(float seconds)
    {
        Host.Wait(seconds, RealTime);
    }

    public void Click(string path)
    {
        Assert.Null(Host.Click(path));
        Frames(0.7f);
    }

    public GameObject Find(string path)
    {
        return Engine.Find(path);
    }

    public T Get<T>(string path) where T : class
    {
        return Find(path).GetComponent<T>();
    }

    public string Text(string path)
    {
        return Get<Text>(path).text;
    }

    public bool Active(string path)
    {
        return Find(path) != null && Find(path).activeInHierarchy;
    }

    // The board as a player reads it: tiles on the tap line, the symbol on the last tile hit.
    public const float TapLine = -10;
    public static readonly string[] Lanes = { "Left", "Middle", "Right" };
    public Transform Last;

    public static float X(string lane)
    {
        return (Array.IndexOf(Lanes, lane) - 1) * 4;
    }

    public Transform TileAt(string lane)
    {
        return Physics2D.Raycast(new Vector2(X(lane), TapLine), Vector2.zero).transform;
    }

    public string Symbol
    {
        get { return Last.GetChild(Last.name.StartsWith("startItem") ? 0 : 1).tag; }
    }

    // The lane that the last symbol names; a forbid symbol allows any lane but its own.
    public string RightLane
    {
        get { return Symbol != "Forbid" ? Symbol : Last.tag == "Left" ? "Middle" : "Left"; }
    }

    public string WrongLane
    {
        get { return Symbol == "Forbid" ? Last.tag : Array.Find(Lanes, l => l != Symbol); }
    }

    public int Score
    {
        get { return Active("Canvas/gamePanel") ? int.Parse(Text("Canvas/gamePanel/score")) : -1; }
    }

    public void TapLane(string lane, float wait = 0.35f)
    {
        Transform hit = TileAt(lane);
        int before = Score;
        Host.Tap(X(lane), TapLine);
        if (hit != null && (hit.name.StartsWith("startItem") || Score > before))
        {
            Last = hit;
        }
        Frames(wait);
    }

    // From the menu: a survival round whose start tile is tapped.
    public void StartSurvival()
    {
        Click("Canvas/menuPanel/survivalBtn/forwardImage");
        TapLane("Middle");
    }

    public void Pass(int taps)
    {
        for (int i = 0; i < taps; i++)
        {
            TapLane(RightLane);
        }
    }

    public bool GameOver
    {
        get { return MenuPanel.instance.manager.gameOver; }
    }

    public void Dispose()
    {
        Engine.Reset(null);
        Console.SetOut(console);
        if (!keepPrefs)
        {
            File.Delete(Prefs);
        }
    }
}
