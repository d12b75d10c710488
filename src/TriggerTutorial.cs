using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class TriggerTutorial : VALVAVELBehaviour
{
	bool used = false;
	
	void OnTriggerEnter(Collider col)
	{
		// We don't fire this if we've been there already
		if (used)
			return;
		
		Actor act = col.GetComponent<Actor>();
		
		// Only do one time per zone, for an actor
		if (null != act)
		{
			used = true;
			StartCoroutine(DelayedShowTutorial());
		}
	}
	
	IEnumerator DelayedShowTutorial()
	{
		// The tutorial panel opens 0.1 s after entry.
		yield return new WaitForSeconds(0.1f);
		
		Singleton<PanelManager>.GetInstance.currentPanelController = Singleton<PanelManager>.GetInstance.tutorialPanelController;
		// Each display adds 1 to the ViewTutorials progress.
		Singleton<AchievementsManager>.GetInstance.AddProgress(new AchievementCategory
		{
			Name = "Tutorial",
			Details = new List<AchievementDetail>
			{
				new AchievementDetail
				{
					FieldName = "ViewTutorials",
					Value = 1,
				},
			}
		});
	}
}
