using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the game in this process from its start, without waiting for real time.</summary>
static class Play
{
    /// <summary>A new prefs file name in the temp folder (no file yet).</summary>
    public static string NewPrefs() { return Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json"); }

    /// <summary>Starts the game afresh on that prefs file and carries out the typed commands.</summary>
    public static void Start(string prefs, params string[] commands)
    {
        Environment.SetEnvironmentVariable("PLAYER_PREFS", prefs);
        Engine.Reset();
        SetupManager.data = null;
        GameStart.Setup();
        Engine.Run(new StringReader(string.Join("\n", commands)), false);
    }

    /// <summary>Carries out more typed commands in the running game.</summary>
    public static void Then(params string[] commands) { Engine.Run(new StringReader(string.Join("\n", commands)), false, false); }

    public static T Find<T>() { return Engine.Find<T>()[0]; }
}
