using UnityEngine;

/// <summary>
/// The paid level pack: the levels Cutscene2 to CutsceneFinal, bought with real money and
/// restorable.
/// </summary>
public class ShopLevelItem : ShopCurrencyItem
{
    public override bool MayPurchase()
    {
        SceneLoadManager sceneLoadManager = Singleton<SceneLoadManager>.GetInstance;
        foreach (LevelName level in SceneLoadManager.LEVEL_PACK)
        {
            if (!sceneLoadManager.IsLevelAvailable(level))
            {
                return true;
            }
        }
        return false;
    }

    protected override void Grant()
    {
        SceneLoadManager sceneLoadManager = Singleton<SceneLoadManager>.GetInstance;
        foreach (LevelName level in SceneLoadManager.LEVEL_PACK)
        {
            sceneLoadManager.MarkLevelAvailable(level);
        }
    }

    public override void OnRestore()
    {
        Grant();
        VALVAVELStore.Save();
    }
}
