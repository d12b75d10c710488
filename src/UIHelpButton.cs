/*
 * On click, switches to the shop tutorial panel, clears the atlas and touch seen flags, then
 * switches to the tutorial panel.
 */
using UnityEngine;

public class UIHelpButton : MonoBehaviour {
    void OnClick() {
        PanelManager panelmanager = Singleton<PanelManager>.GetInstance;
        panelmanager.currentPanelController = panelmanager.shopTutorialPanelController;
        panelmanager.tutorialPanelController.MarkAtlasSeen(false);
        panelmanager.tutorialPanelController.MarkTouchSeen(false);
        panelmanager.currentPanelController = panelmanager.tutorialPanelController;
    }
}
