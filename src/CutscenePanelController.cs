/*
 * Once the panel is open, sets its music track to the name of the current level root's next level.
 */
using UnityEngine;

public class CutscenePanelController : PanelController {

	public override bool EnablePanel ()
	{
		base.EnablePanel();
		if(isPanelOpen)
			musicTrack = Singleton<SceneLoadManager>.GetInstance.CurrLevelRoot.nextLevelName.ToString(); 
		return isPanelOpen;
	}
}
