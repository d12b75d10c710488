using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a clean engine: no objects, time at zero, and an empty saved-game
/// folder of its own.
/// </summary>
public abstract class EngineTest : IDisposable
{
    readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
        PlayerLoop.Reset();
        // The same random numbers in every run, so a test that passes once always passes.
        UnityEngine.Random.seed = 1;
    }

    /// <summary>Restarts the engine: every object is gone and PlayerPrefs are read again from the saved file.</summary>
    protected static void RestartEngine()
    {
        PlayerLoop.Reset();
    }

    /// <summary>The start's boot scene and main menu, as Program.Main builds them, with no keys typed.</summary>
    protected static void StartTheGame()
    {
        Console.SetIn(new StringReader(""));
        Program.Main();
    }

    /// <summary>What the game prints (Debug.Log and the plug-in stand-ins) while the action runs.</summary>
    protected static string Logged(Action run)
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { run(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    public void Dispose()
    {
        PlayerLoop.Reset();
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
    }
}
