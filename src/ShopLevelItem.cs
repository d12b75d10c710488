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
        for (LevelName level = LevelName.Cutscene2; level <= LevelName.CutsceneFinal; level++)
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
        for (LevelName level = LevelName.Cutscene2; level <= LevelName.CutsceneFinal; level++)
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
