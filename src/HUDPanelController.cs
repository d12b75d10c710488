using UnityEngine;

public class HUDPanelController : PanelController
{
    public override bool EnablePanel()
    {
        // Base may fail to find or load the panel; only an open panel gets its music track and HUD
        // reset.
        base.EnablePanel();
        if (isPanelOpen)
        {
            // Music track is named after the current level.
            musicTrack = Singleton<SceneLoadManager>.GetInstance.CurrLevelName.ToString();
            panel.GetComponent<HUDPanel>().ResetState();
        }


        return isPanelOpen;
    }

    public void SetTouchControls(bool on)
    {
        // Touch controls are toggled through NGUI so the whole child hierarchy follows. The input
        // manager sets them as a level starts, before the HUD has opened: the panel is looked up
        // as opening does.
        CheckPanel();
        GameObject touchControls = panel.GetComponent<HUDPanel>().touchControls.gameObject;
        NGUITools.SetActive(touchControls, on);
    }
}
