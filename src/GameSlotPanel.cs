/*
 * Shows three save slots. UpdateGUI points the progress manager at each slot in turn to read its
 * level and time played, then restores the previous slot. Play buttons select a slot and switch to
 * level select; clear buttons erase a slot and refresh the labels.
 */
using System;
using UnityEngine;

[RequireComponent(typeof (UIPanel))]
public class GameSlotPanel : VALVAVELBehaviour {
	[Serializable]
    public class GameSlot
    {
	    public UILabel levelLabel;
	    public UILabel playedLabel;
    }

    /// <summary>
    /// UpdateGUI indexes entries 0 to 2, so all three slots need their labels assigned.
    /// </summary>
    public GameSlot[] gameSlots = new GameSlot[3];
	
	private void UpdateGUI() {
		ProgressManager progmgr = Singleton<ProgressManager>.GetInstance;
        int saveSlot = progmgr.gameSlot;
        for (int i = 0; i < 3; i++)
        {
            progmgr.gameSlot = i;
            gameSlots[i].levelLabel.text = progmgr.GetLevel().ToPlaintext();
            gameSlots[i].playedLabel.text = VALVAVELTime.MSToString(progmgr.GetTimePlayed());
        }
        progmgr.gameSlot = saveSlot;

	}
	
	private void ClickPlay0() { PlayClicked(0); }
	private void ClickPlay1() { PlayClicked(1); }
	private void ClickPlay2() { PlayClicked(2); }
	private void PlayClicked(int gameSlot) {
		Singleton<ProgressManager>.GetInstance.gameSlot = gameSlot;
		Singleton<PanelManager>.GetInstance.currentPanelController = Singleton<PanelManager>.GetInstance.levelSelectPanelController;
	}
	
	private void ClickClear0() { ClearClicked(0); }
	private void ClickClear1() { ClearClicked(1); }
	private void ClickClear2() { ClearClicked(2); }
	private void ClearClicked(int gameSlot) {
		Singleton<ProgressManager>.GetInstance.ClearProgress(gameSlot);
		UpdateGUI();
	}
}
