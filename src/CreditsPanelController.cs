using UnityEngine;

public class CreditsPanelController : PanelController {
    public BackButton backButton;
	public void BraceForCutscene() {
		NGUITools.SetActive(backButton.gameObject, false);
	}
	public override bool EnablePanel ()
	{
		base.EnablePanel();
		// Credits restart only when the base class actually opened the panel.
		if(isPanelOpen)
			PlayCredits();
		return isPanelOpen;
	}
	public override void DisablePanel ()
	{
		// The back button hidden for the end-game credits returns for the next opening.
		NGUITools.SetActive(backButton.gameObject, true);
		base.DisablePanel();
	}
	void PlayCredits()
	{
		panel.GetComponent<CreditsPanel>().StartPlaying();
	}
}
