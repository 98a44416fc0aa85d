// The start: builds the scenes, loads "Logo" and runs the frame loop at the target frame rate,
// taking one typed command a line from standard input between frames.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        // Saved data lives in PREFS, else in the user's data folder.
        string prefs = Environment.GetEnvironmentVariable("PREFS");
        if (string.IsNullOrEmpty(prefs))
        {
            prefs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "colour-tap", "prefs.txt");
        }
        var commands = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Add(line);
            }
            commands.Add(null);
        });
        reader.IsBackground = true;
        reader.Start();
        Host.Start(prefs);
        var clock = Stopwatch.StartNew();
        double next = 0;
        while (true)
        {
            string line;
            if (commands.TryTake(out line))
            {
                if (!Host.Execute(line, true))
                {
                    return 0;
                }
                next = clock.Elapsed.TotalSeconds;
                continue;
            }
            Engine.RunFrame(Host.FrameTime);
            next += Host.FrameTime;
            int ahead = (int)((next - clock.Elapsed.TotalSeconds) * 1000);
            if (ahead > 0)
            {
                Thread.Sleep(ahead);
            }
        }
    }
}
