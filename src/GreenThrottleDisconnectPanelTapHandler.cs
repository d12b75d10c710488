/*
 * Forwards a click to the disconnect panel's OnTap, only when Globals.useGT is set.
 */
using UnityEngine;
public class GreenThrottleDisconnectPanelTapHandler : VALVAVELBehaviour
{
    private void OnClick()
    {
        if (Globals.useGT)
        {
            Singleton<PanelManager>.GetInstance.greenThrottleDisconnectPanelController.OnTap();
        }
    }
}
