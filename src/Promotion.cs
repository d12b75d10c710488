/*
 * Grants a one-time bonus when the component starts: a coroutine quits at once if the new run flag
 * is stored, or if both the old run flag and the ads-disabled flag are stored. Otherwise it waits
 * until the loading panel is no longer current, sets the run flag, adds 3000 gems, disables ads,
 * makes the later levels and cutscenes available, shows a dialog and removes itself.
 */
using UnityEngine;

/// <summary>
/// Class that awards the App of the Day promotion once
/// </summary>
public class Promotion : VALVAVELBehaviour
{
    private const string PROMO_RUN_KEY_ORIG = "Promotion.PROMO_RUN_KEY";
    private const string PROMO_RUN_KEY_NEW = "Promotion.PROMO_RUN_KEY_2";


    void Start()
    { StartCoroutine(RunPromotion()); }
	
    System.Collections.IEnumerator RunPromotion()
    {
        if (VALVAVELStore.GetBool(PROMO_RUN_KEY_NEW,false))
        {
            Destroy(this);
            yield break;
        }
        if(VALVAVELStore.GetBool(PROMO_RUN_KEY_ORIG,false)&&VALVAVELStore.GetBool("AdManager.DISABLE_ADS_KEY",false))
        {
            Destroy(this);
            yield break;
        }

        // Checks every quarter second so the dialog doesn't open while the loading panel is still
        // shown.
        while(Singleton<PanelManager>.GetInstance.currentPanelController == Singleton<PanelManager>.GetInstance.loadingPanelController)
        { yield return new WaitForSeconds(0.25f); }
        // Set before granting anything, so the bonus is not granted again on a later start.
        VALVAVELStore.SetBool(PROMO_RUN_KEY_NEW, true);
        Singleton<InventoryManager>.GetInstance.AddCount(InventoryCode.Gems, 3000);
        Singleton<AdManager>.GetInstance.DisableAds();
        Singleton<SceneLoadManager>.GetInstance.MarkLevelAvailable(LevelName.Cutscene2);
        Singleton<SceneLoadManager>.GetInstance.MarkLevelAvailable(LevelName.Level2);
        Singleton<SceneLoadManager>.GetInstance.MarkLevelAvailable(LevelName.Cutscene3);
        Singleton<SceneLoadManager>.GetInstance.MarkLevelAvailable(LevelName.Level3) ;
        Singleton<SceneLoadManager>.GetInstance.MarkLevelAvailable(LevelName.Cutscene4);
        Singleton<SceneLoadManager>.GetInstance.MarkLevelAvailable(LevelName.Level4);
        Singleton<SceneLoadManager>.GetInstance.MarkLevelAvailable(LevelName.CutsceneFinal);

        Singleton<PanelManager>.GetInstance.OpenDialog("Congratulations", "You now have 3000 Gems and Level Pack, thanks to App of the Day", () => { return; }, null, null);
        Destroy(this);
    }
}
