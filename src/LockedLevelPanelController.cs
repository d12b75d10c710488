/*
 * When this panel closes, loads the level stored by ReadyLock if it has become available, and
 * otherwise falls back to the main menu. Nothing more happens when the loading panel is current or
 * the main menu is already loaded.
 */
using UnityEngine;

public class LockedLevelPanelController : PanelController
{
    private LevelName lockedLevel;

    public void ReadyLock( LevelName lockedLevel )
    {
        this.lockedLevel = lockedLevel;
    }

    public override void DisablePanel()
    {
        base.DisablePanel();

        // avoid recursion insanity...
        if (Singleton<PanelManager>.GetInstance.currentPanelController == Singleton<PanelManager>.GetInstance.loadingPanelController)
        {
            // Loading a level from here while the loading panel is current would start another
            // load from inside one.
            return;
        }

        SceneLoadManager sceneLoadManager = Singleton<SceneLoadManager>.GetInstance;

        if( sceneLoadManager.IsLevelAvailable( lockedLevel ))
        {
            sceneLoadManager.LoadLevel( lockedLevel, true );
        }
        else
        {
            if (sceneLoadManager.CurrLevelName == LevelName.MainMenu)
            {
                // Already on the main menu, so no load is started and the panel simply stays
                // closed.
                return; // Try again later
            }
            sceneLoadManager.LoadLevel(LevelName.MainMenu, true);
        }
    }
}
