using System;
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
}
