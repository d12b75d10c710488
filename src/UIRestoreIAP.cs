/*
 * On click, asks InappManager to restore earlier in-app purchases.
 */
using UnityEngine;

public class UIRestoreIAP : VALVAVELBehaviour {

    private void OnClick() {
        Singleton<InappManager>.GetInstance.RestorePurchases();
    }
} // -- class
