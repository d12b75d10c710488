using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Saved state and the managers of the boot scene.</summary>
public class ServicesTests : EngineTest
{
    [Fact]
    public void StoredVolumeIsThereAfterTheEngineRestarts()
    {
        new GameObject("SoundSystem").AddComponent<SoundSystem>().globalVolume = 0.3f;

        RestartEngine();
        new GameObject("SoundSystem").AddComponent<SoundSystem>();

        Assert.Equal(0.3f, SoundSystem.GetInstance.globalVolume);
    }

    [Fact]
    public void SecondSingletonStopsInAwakeAndTheFirstIsKept()
    {
        var first = new GameObject("SoundSystem").AddComponent<SoundSystem>();
        var second = new GameObject("SoundSystem").AddComponent<SoundSystem>();
        PlayerLoop.Step();

        Assert.Same(first, SoundSystem.GetInstance);
        Assert.True(second == null);
    }

    [Fact]
    public void StartBootsToTheMainMenuAndEscapeAsksToLeave()
    {
        Console.SetIn(new StringReader("Escape\n"));
        Program.Main();

        Assert.Equal("MainMenu", Application.loadedLevelName);
        Assert.Equal("1.0.16", Revisioning.GetInstance.currRevision);
        PanelManager panels = PanelManager.GetInstance;
        Assert.Same(panels.dialogPanelController, panels.currentPanelController);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void LevelPackStaysLockedUntilMarked()
    {
        var loader = new GameObject("SceneLoadManager").AddComponent<SceneLoadManager>();
        Assert.True(loader.IsLevelAvailable(LevelName.Level1));
        Assert.False(loader.IsLevelAvailable(LevelName.Level2));

        loader.MarkLevelAvailable(LevelName.Level2);
        RestartEngine();

        Assert.True(new GameObject("SceneLoadManager").AddComponent<SceneLoadManager>().IsLevelAvailable(LevelName.Level2));
    }

    [Fact]
    public void LevelLoadsBehindTheLoadingPanelAndNextLevelFinishesItIntoTheLockedPack()
    {
        Boot();
        ActorCasey casey = null;
        TriggerCheckpoint start = null;
        PlayerLoop.RegisterLevel("Level1", () =>
        {
            var root = new GameObject("SceneLevelRoot").AddComponent<SceneLevelRoot>();
            root.nextLevelName = LevelName.Level2;
            start = Add<TriggerCheckpoint>(root.gameObject, "Start", new Vector3(7f, 1f, 0f));
            root.checkpoints = new[] { start, Add<TriggerCheckpoint>(root.gameObject, "Cave", new Vector3(40f, 0f, 0f)) };
            casey = Heroes(root.gameObject);
        });
        SceneLoadManager loader = SceneLoadManager.GetInstance;
        PanelManager panels = PanelManager.GetInstance;
        ProgressManager progress = ProgressManager.GetInstance;
        SceneLevelRoot menuRoot = loader.CurrLevelRoot;

        loader.LoadLevel(LevelName.Level1, false, new Vector3(3f, 2f, 0f));
        Assert.Same(panels.loadingPanelController, panels.currentPanelController);
        PlayerLoop.Run(1f);

        Assert.True(menuRoot == null);
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.Equal(LevelName.Level1, loader.CurrLevelName);
        Assert.Same(start.transform.parent.GetComponent<SceneLevelRoot>(), loader.CurrLevelRoot);
        Assert.Equal(LevelName.Level1, progress.GetLevel());
        Assert.True(progress.GetLevelUnlocked(LevelName.Level1));
        Assert.Equal(new Vector3(7f, 1f, 0f), casey.ResetPosition);
        Assert.Equal(new Vector3(7f, 1f, 0f), ActorSphynx.currInstance.ResetPosition);
        Assert.Equal(new Vector3(3f, 2f, 0f), casey.transform.position);

        progress.StartPuzzle(PuzzleIdentifier.OneA);
        progress.FinishPuzzle(new ProgressManager.PuzzleData { score = 640000 });
        string log = Capture(() => loader.NextLevel());

        Assert.Equal(640000, progress.GetBestLevelScore(LevelName.Level1));
        Assert.Equal(progress.GetCurrLevelTime(), progress.GetBestLevelTime(LevelName.Level1));
        Assert.Contains("\"eventId\":\"Finish Level Level1\"", log);
        Assert.Same(panels.lockedLevelPanelController, panels.currentPanelController);
        PlayerLoop.Run(0.5f);
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void SaveSlotKeepsProgressThroughARestartAndClears()
    {
        ProgressManager progress = NewManager<ProgressManager>();
        progress.gameSlot = 1;
        progress.SetLevel(LevelName.Level1);
        progress.AddProgressValue(ProgressCode.Gems, 5);
        progress.AddProgressValue(ProgressCode.Gems, 2);
        progress.SetPermanentProgressValue(ProgressCode.AtlasSeen, 1);
        progress.StartPuzzle(PuzzleIdentifier.TwoA);
        progress.FinishPuzzle(new ProgressManager.PuzzleData { score = 700000, medals = 2, time = 45000 });
        progress.FinishLevel();
        progress.SetCheckpointID(2);
        progress.SetLives(4);
        progress.SaveProgress();
        long played = progress.GetTimePlayed();

        RestartEngine();
        progress = NewManager<ProgressManager>();

        Assert.Equal(1, progress.gameSlot);
        Assert.Equal(LevelName.Level1, progress.GetLevel());
        Assert.True(progress.GetLevelUnlocked(LevelName.Level1));
        Assert.False(progress.GetLevelUnlocked(LevelName.Level2));
        Assert.Equal(7, progress.GetPermanentProgressValue(ProgressCode.Gems));
        Assert.Equal(0, progress.GetLevelProgressValue(ProgressCode.Gems));
        Assert.True(progress.HasCollected(ProgressCode.AtlasSeen));
        Assert.Equal(700000, progress.GetBestPuzzleScore(PuzzleIdentifier.TwoA));
        Assert.Equal(700000, progress.GetBestLevelScore(LevelName.Level1));
        Assert.Equal(played, progress.GetBestLevelTime(LevelName.Level1));
        Assert.Equal(played, progress.GetTimePlayed());
        Assert.Equal(2, progress.GetCheckpointID());
        Assert.Equal(4, progress.GetLives());

        progress.ClearProgress(1);
        RestartEngine();
        progress = NewManager<ProgressManager>();
        progress.gameSlot = 1;
        Assert.Equal(0, progress.GetAggregateProgressValue(ProgressCode.Gems));
        Assert.Equal(0, progress.GetBestLevelScore(LevelName.Level1));
        Assert.Equal(0, progress.GetCheckpointID());
        Assert.Equal(ProgressManager.DEFAULT_LIVES, progress.GetLives());
    }

    [Fact]
    public void ClearingAnotherOrAMissingSlotLeavesTheCurrentSlot()
    {
        ProgressManager progress = NewManager<ProgressManager>();
        progress.gameSlot = 2;
        progress.AddProgressValue(ProgressCode.Gems, 3);
        progress.SaveProgress();

        progress.ClearProgress(0);
        progress.ClearProgress(ProgressManager.NUM_GAME_SLOTS + 1);

        Assert.Equal(2, progress.gameSlot);
        Assert.Equal(3, progress.GetAggregateProgressValue(ProgressCode.Gems));
    }

    // ---- helpers ----

    /// <summary>The start's boot scene and main menu, as Program.Main builds them.</summary>
    private static void Boot()
    {
        Console.SetIn(new StringReader(""));
        Program.Main();
    }

    private static T NewManager<T>() where T : Component
    {
        return new GameObject(typeof(T).Name).AddComponent<T>();
    }

    private static T Add<T>(GameObject parent, string name, Vector3 position) where T : Component
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.position = position;
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Casey and Sphynx as a level holds them, with the input manager that finds them; only their
    /// Awake runs, the rest of the actors is not under test.
    /// </summary>
    private static ActorCasey Heroes(GameObject root)
    {
        ActorCasey casey = Add<ActorCasey>(root, "Casey", Vector3.zero);
        casey.enabled = false;
        Add<ActorSphynx>(root, "Sphynx", Vector3.zero).enabled = false;
        new GameObject("Input").AddComponent<PlayerInputManager>().enabled = false;
        return casey;
    }

    /// <summary>What the game prints (Debug.Log and the analytics stand-in) while the action runs.</summary>
    private static string Capture(Action action)
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }
}
