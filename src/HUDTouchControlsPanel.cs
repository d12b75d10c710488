/*
 * Notifies NGUIControlHandler that the touch controls have closed each time this component is
 * disabled.
 */
using UnityEngine;

public class HUDTouchControlsPanel : VALVAVELBehaviour
{
    void OnDisable()
    {
        NGUIControlHandler.NotifyControlsClose();
    }
}
