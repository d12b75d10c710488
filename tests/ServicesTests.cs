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
}
