using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide scene, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DomeShift.Tests;

/// <summary>Starts play as the Unity player does (the bootstrap) and drives it as the example does.</summary>
internal static class Play
{
    internal static readonly string PrefsFile = Path.Combine(Path.GetTempPath(), "DomeShift.Tests." + Environment.ProcessId + ".prefs");

    /// <summary>A fresh start of play; keepPrefs keeps what an earlier run saved.</summary>
    internal static DomeGame Start(bool keepPrefs = false)
    {
        EngineHost.Reset();
        EngineHost.PrefsPath = PrefsFile;
        if (!keepPrefs) File.Delete(PrefsFile);
        EngineHost.StartPlay(typeof(DomeGame).Assembly);
        EngineHost.Frame();
        return EngineHost.Find<DomeGame>();
    }

    internal static string[] Texts => EngineHost.Labels.Select(l => l.Text).ToArray();

    internal static (string Text, Rect Pixels, Color Tint) Label(string text) =>
        EngineHost.Labels.First(l => l.Text == text);

    internal static void Click(string label)
    {
        Rect r = Label(label).Pixels;
        EngineHost.Click(r.center.x, r.center.y);
    }

    /// <summary>The player's layout position, read back from MapPosition.</summary>
    internal static Vector2 Position(DomeGame game) => new Vector2(
        Mathf.Lerp(-DomeEnvironment.HalfWidth, DomeEnvironment.HalfWidth, game.MapPosition.x),
        Mathf.Lerp(-DomeEnvironment.HalfDepth, DomeEnvironment.HalfDepth, game.MapPosition.y));

    /// <summary>Walks with the movement keys through each waypoint in turn (follow camera, no orbit).</summary>
    internal static void WalkTo(DomeGame game, params Vector2[] waypoints)
    {
        foreach (Vector2 target in waypoints)
        {
            int still = 0;
            for (int frame = 0; ; frame++)
            {
                Vector2 before = Position(game), delta = target - before;
                if (delta.magnitude < .3f) break;
                var keys = new System.Collections.Generic.List<KeyCode>();
                if (delta.x > .15f) keys.Add(KeyCode.D); else if (delta.x < -.15f) keys.Add(KeyCode.A);
                if (delta.y > .15f) keys.Add(KeyCode.W); else if (delta.y < -.15f) keys.Add(KeyCode.S);
                EngineHost.Hold(1, keys.ToArray());
                still = (Position(game) - before).magnitude < .01f ? still + 1 : 0;
                if (still > 5 || frame > 2000) throw new InvalidOperationException($"Stuck at {Position(game)} on the way to {target}");
            }
        }
    }
}
