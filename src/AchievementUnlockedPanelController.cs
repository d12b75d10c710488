/*
 * Shows the achievement popup and closes it a set time after it opens, through PanelManager when
 * it is the top page and by hiding itself otherwise.
 */
using UnityEngine;

/// <summary>
/// The achievement popup: it closes itself secondsToDisplay after it opens.
/// </summary>
public class AchievementUnlockedPanelController : PanelController
{
    public float secondsToDisplay = 3f;

    public override bool EnablePanel()
    {
        if (!base.EnablePanel())
            return false;
        // Reopening restarts the countdown rather than adding a second close.
        CancelInvoke("CloseAfterDisplay");
        Invoke("CloseAfterDisplay", secondsToDisplay);
        return true;
    }

    private void CloseAfterDisplay()
    {
        if (Singleton<PanelManager>.GetInstance.currentPanelController == this)
            Singleton<PanelManager>.GetInstance.ClosePanel(true);
        else
            DisablePanel();
    }
}
