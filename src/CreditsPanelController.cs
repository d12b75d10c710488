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
	void PlayCredits()
	{
		panel.GetComponent<CreditsPanel>().StartPlaying();
	}
}
