/*
 * On click, makes the assigned panelController the PanelManager's current panel.
 */
using UnityEngine;

public class UIOpenPanel : VALVAVELBehaviour {

	public PanelController panelController;
	
	void OnClick() {
        Singleton<PanelManager>.GetInstance.currentPanelController = panelController;
    }
} // -- class
