/*
 * On click, opens a confirmation dialog; choosing yes reloads the current level through
 * SceneLoadManager, and cancelling does nothing.
 */
using UnityEngine;


public class UIRestartLevel : VALVAVELBehaviour {
    void OnClick() {
        Singleton<PanelManager>.GetInstance.OpenDialog("Restart Level",
            "Are you sure you want to restart?", ClickYes, delegate { }, null);
    }
    private void ClickYes() {
        Singleton<SceneLoadManager>.GetInstance.LoadLevel(
               Singleton<SceneLoadManager>.GetInstance.CurrLevelName, true);
    }
	
}
