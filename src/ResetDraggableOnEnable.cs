/*
 * Resets the draggable panel's position in UpdateGUI whenever that panel's GameObject is active.
 */
using UnityEngine;

public class ResetDraggableOnEnable : VALVAVELBehaviour
{
    public UIDraggablePanel draggablePanel;

    private void UpdateGUI()
    {
        if (NGUITools.GetActive(draggablePanel.gameObject))
        {
            draggablePanel.ResetPosition();
        }
    }
}
