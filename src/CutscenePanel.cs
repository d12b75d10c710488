using UnityEngine;

public class CutscenePanel : VALVAVELBehaviour {

	public GameObject cancelButton;
	
	void UpdateGUI() {
		NGUITools.SetActive(cancelButton,false);
	}
	
	void OnClick() {
		// A click skips. OnCancel instead ends the sequence, which loads the next level.
		CutsceneSequence.currentCustsceneSequence.NotifySkip();
	}

    void OnCancel()
    {
        CutsceneSequence.currentCustsceneSequence.NotifyEndOfSequence();
    }
}
