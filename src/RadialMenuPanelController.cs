/*
 * Blocks gamepad input while the radial menu panel is open and, after the base controller's
 * coroutine finishes, loads or unloads the panel's buttons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RadialMenuPanelController : ActorLockedPanelController
{
    public override bool EnablePanel()
    {
        GamepadMonitor.BlockInput = true;
        return base.EnablePanel();
    }
    
    public override void DisablePanel()
    {
        // Gamepad input is unblocked 0.05 seconds after disabling starts.
        StartCoroutine(reEnableInput());
        base.DisablePanel();
    }

    private IEnumerator reEnableInput()
    {
        yield return new WaitForSeconds(.05f);
        GamepadMonitor.BlockInput = false;
    }

    protected override IEnumerator fixForRandomCrash()
    {
        // Steps the base coroutine to its end, passing each yielded value on, then loads the
        // buttons if the panel is open or unloads them if not; it stops early when openedBy is
        // null.
        IEnumerator whatBaseDoes = base.fixForRandomCrash();
        while (whatBaseDoes.MoveNext())
        {
            yield return whatBaseDoes.Current;
        }

        if (null == openedBy)
        {
            yield break;
        }

        RadialMenuPanel panel = this.panel.GetComponent<RadialMenuPanel>();
        if (isPanelOpen)
        {
            panel.Load(openedBy);
        }
        else
        {
            panel.Unload();
        }
    }
}
