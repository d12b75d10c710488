/*
 * While closed, Update tracks how many GreenThrottle controllers are connected and, when the count
 * falls, makes this controller the PanelManager's current panel controller. While open, a
 * buttonState[0, i, 0] press on any connected controller, or a call to OnTap, closes the panel.
 * With Globals.useGT off or the service inactive, the count is zero and no press registers.
 */
using System.Linq;
using UnityEngine;

public class GreenThrottleDisconnectPanelController : PanelController
{
    /// <summary>
    /// Count seen on the last closed frame; it stays frozen while the panel is open.
    /// </summary>
    private int _lastCount;
    private int countControllers()
    {
        if (!Globals.useGT)
        {
            return 0;
        }
        if (!GreenThrottle.Instance.isServiceActive)
        {
            return 0;
        }
        // Counts the true entries, e.g. states {true, false, true} give 2.
        return GreenThrottle.Instance.connectedState
            .Aggregate(0, (x, c) => c ? x + 1 : x);
    }
    private bool maybePressA()
    {
        if (!Globals.useGT)
        {
            return false;
        }
        if (!GreenThrottle.Instance.isServiceActive)
        {
            return false;
        }
        for (var i = 0; i < GreenThrottle.Instance.connectedState.Length; i++)
        {
            if (!GreenThrottle.Instance.connectedState[i])
            {
                continue;
            }
            if (GreenThrottle.Instance.buttonState[0, i, 0])
            {
                return true;
            }
        }
        return false;
    }
    private void Update()
    {
        if (isPanelOpen)
        {
            if (maybePressA())
            {
                Singleton<PanelManager>.GetInstance.ClosePanel(false);
            }
        }
        else
        {
            var count = countControllers();
            if (count < _lastCount)
            {
                onDropController();
            }
            _lastCount = count;
        }
    }
    public void OnTap()
    {
        Singleton<PanelManager>.GetInstance.ClosePanel(false);
    }
    private void onDropController()
    {
        Singleton<PanelManager>.GetInstance.currentPanelController = this;
    }
}
