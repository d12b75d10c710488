/*
 * Closes the current panel through the panel manager whenever this object receives an NGUI click.
 */
using UnityEngine;

public class BackButton : VALVAVELBehaviour {
    void OnClick() {
        Singleton<PanelManager>.GetInstance.ClosePanel();
    }
}
