using UnityEngine;

public class AchievementsPanelController : PanelController {
	public UIDraggablePanel achievementsRoot;
	public UIDraggingKeys backButton;
	public UIGrid achievmentGrid;

	public GameObject achievementButtonPrefab;
	
	public override bool EnablePanel () {
		// Buttons are built before the base enable runs, so they already exist when the panel
		// opens.
		LoadAchievments();
		return base.EnablePanel();
	}

    public override void DisablePanel()
    {
        base.DisablePanel();
        // Buttons are rebuilt on every open, so they are removed on close.
        ClearAchievemnts();
    }

    public void LoadAchievments() {
        var achievements = Singleton<AchievementsManager>.GetInstance.AchievementsTable.Achievements;
        UIDraggingKeys prevButton = null;
        int i = 0;
        
        // Destroy any achievements in the grid
        ClearAchievemnts();

        // Create a button for each achievement
		foreach (var achievement in achievements) {
			AchievementButton button = ((GameObject)Instantiate (achievementButtonPrefab)).GetComponent<AchievementButton> ();
			// The zero-padded index (e.g. "Button 0007") keeps name order the same as list order
			// if the grid sorts by name.
			button.name = "Button " + i.ToString ("0000") + achievement.Title;
			button.SetAchievement (achievement);
			button.transform.parent = achievmentGrid.transform;
			// Removing the prefab's own panel lets the scrolling panel above draw and clip the
			// button.
			DestroyImmediate (button.GetComponent<UIPanel> ());
			// Reparenting keeps the world transform, so local scale and position are reset
			// afterwards.
			button.transform.localScale = Vector3.one;
			button.transform.localPosition = Vector3.zero;
            // set up drag to action navigation
            UIDraggingKeys thisButton = button.GetComponent<UIDraggingKeys>();
            // Every button leads left to the back button. Up and down links chain each button to
            // its neighbours.
            thisButton.selectOnLeft = backButton;
            if(null != prevButton) {
                thisButton.selectOnUp = prevButton;
                prevButton.selectOnDown = thisButton;
            } else {
                // The first button gets the initial selection and is the back button's right
                // target. An empty list leaves both unchanged.
                UICamera.selectedObject = button.gameObject;
                backButton.selectOnRight = thisButton;
            }
            prevButton = thisButton;
			i++;
		}

		// Reposition the grid and resize its collider so the scroll view knows its size
		achievmentGrid.repositionNow = true;
		// i equals the button count. For example, 5 cells of height 100 give a height of 500 and a
		// center y of -(500-100)/2 = -200, so the box runs from the top of the first cell
		// downward.
		float totalHeight = achievmentGrid.cellHeight * i;
		((BoxCollider)achievmentGrid.collider).size = new Vector3 (achievmentGrid.cellWidth, totalHeight, 1);
		((BoxCollider)achievmentGrid.collider).center = new Vector3 (0, ((totalHeight - achievmentGrid.cellHeight)) / -2, 0);
        // Force resetting because of weird bug with updating a hidden scroll view
        if (NGUITools.GetActive(achievementsRoot.gameObject))
        {
            achievementsRoot.ResetPosition();
        }
	}

    private void ClearAchievemnts()
    {
        // Destroy any achievements in the grid
        for (int c = 0; c < achievmentGrid.transform.childCount; ++c)
        {
            Destroy(achievmentGrid.transform.GetChild(c).gameObject);
        }
        // Force resetting because of weird bug with updating a hidden scroll view
        if (NGUITools.GetActive(achievementsRoot.gameObject))
        {
            achievementsRoot.ResetPosition();
        }
    }
}
