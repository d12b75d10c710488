using UnityEngine;

/// <summary>
/// Maps Escape to exit or back and Menu to the radial menu, and tracks a key sequence.
/// </summary>
public class AndroidKeyListener : VALVAVELBehaviour
{
    KeyCode[] relevantKeys = new KeyCode[]{
        KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.Menu, KeyCode.Escape,
        KeyCode.Return, KeyCode.A, KeyCode.B, KeyCode.X, KeyCode.Y
    };

    private int i = 0; // current index for item of code
    private string url = "http://www.nfb.ca/film/the-cat-came-back/";
    private KeyCode[] code = new KeyCode[]{
        KeyCode.UpArrow, KeyCode.UpArrow, 
        KeyCode.DownArrow, KeyCode.DownArrow, 
        KeyCode.LeftArrow, KeyCode.RightArrow,
        KeyCode.LeftArrow, KeyCode.RightArrow,
        KeyCode.B,
        KeyCode.A
    };

	void Update () {
        // Keys outside relevantKeys never reach OnKey.
        if(Input.anyKeyDown) {
            foreach (KeyCode k in relevantKeys) {
                if (Input.GetKeyDown(k)) {
                    OnKey(k);
                }
            }
        }
	}
	
    private void AskToLeaveProgram()
    {
        // Yes runs HALUtils.BackgroundApp. The no action does nothing.
        Singleton<PanelManager>.GetInstance.OpenDialog("Leave Game", "Are you sure you want to leave the game", HALUtils.BackgroundApp, () => { });
    }

	private void OnKey (KeyCode key)
	{
        switch(key)
        {
        case KeyCode.Escape:
            // On the main menu or the HUD, Escape asks before leaving. On any other panel it
            // closes the current panel.
            if (Singleton<PanelManager>.GetInstance.currentPanelController == Singleton<PanelManager>.GetInstance.mainMenuPanelController)
            {
                AskToLeaveProgram();
            }
            else if (Singleton<PanelManager>.GetInstance.currentPanelController == Singleton<PanelManager>.GetInstance.hudPanelController)
            {
                AskToLeaveProgram();
            }
            else
            {
                Singleton<PanelManager>.GetInstance.ClosePanel();
            }
            break;
        case KeyCode.Menu:
            // Skipped while no PlayerInputManager instance exists.
            if (null != PlayerInputManager.Instance)
            {
                ActorPlayerChar p = PlayerInputManager.Instance.ActiveChar.GetComponent<ActorPlayerChar>();
                Singleton<PanelManager>.GetInstance.ToggleLockedMenu(p, Singleton<PanelManager>.GetInstance.radialMenuPanelController);
            }
            break;
        }


        // Outside the credits panel, the sequence is left alone except for its last key.
        if (Singleton<PanelManager>.GetInstance.currentPanelController != Singleton<PanelManager>.GetInstance.creditsPanelController &&
            i + 1 != code.Length)  // last key move to url instead
        {
            return;
        }
        // watch for the sequence to be entered
        if (key == code[i])
        {   // we got the current right key
            i++;
            // After all ten keys match, the index returns to 0 and the URL opens.
            if (i == code.Length)
            {   // and even had the last item
                i = 0;              // reset the index counter
                Application.OpenURL(url);   // pass to android a unleashed secret url
            }
        }
        else
        {   // wrong key - reset the index counter
            i = 0;
        }
	}
}
