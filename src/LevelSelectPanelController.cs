/*
 * Builds a horizontal row of level-select buttons from the descriptors each time the panel opens,
 * and destroys them when it closes. Buttons are linked left and right for key navigation, each
 * links up to the back button, and the back button links right to the first. The current level's
 * button becomes the default selection, and the draggable panel is scrolled so it starts in view.
 * The grid's box collider is then resized to span the whole row.
 */
using UnityEngine;

public class LevelSelectPanelController : PanelController
{
    public GameObject levelbuttonPrefab;
    public UIDraggablePanel draggablePanel;
    public UIGrid levelGrid;
    public UIDraggingKeys backButton;

    public LevelSelectDescriptor[] levelDescriptors;

	public override bool EnablePanel()
	{
        // Buttons are built before the base call so defaultActive is already set when the panel is
        // opened and its default is selected.
        LoadLevels();
		return base.EnablePanel();
	}

    public override void DisablePanel()
    {
        base.DisablePanel();
        ClearLevels();
    }

    private void LoadLevels()
    {
        UIDraggingKeys previousButton = null;

        // Removes any buttons left from an earlier opening before new ones are added.
        ClearLevels();

        for( int i = 0; i < levelDescriptors.Length; ++i )
        {
            LevelSelectButton button = ((GameObject)Instantiate(levelbuttonPrefab)).GetComponent<LevelSelectButton>();
            // Index 3 gives "03Button " followed by the play level.
            button.name = i.ToString("00") + "Button " + levelDescriptors[i].playLevel;
			
            button.SetLevels(levelDescriptors[i]);
            button.transform.parent = levelGrid.transform;
			// The button's own UIPanel is removed at once, not at the end of the frame.
			DestroyImmediate( button.GetComponent<UIPanel>() );
			button.transform.localScale = Vector3.one;
            button.transform.localPosition = Vector3.zero;
            
            UIDraggingKeys buttonDrag = button.GetComponent<UIDraggingKeys>();
            buttonDrag.selectOnUp = backButton;

            if( null != previousButton )
            {
                buttonDrag.selectOnLeft = previousButton;
                previousButton.selectOnRight = buttonDrag;
            }
            else
            {
                backButton.selectOnRight = buttonDrag;
            }
            previousButton = buttonDrag;

            // The panel moves left by i cells while the clip range moves right by the same amount.
            // With a cellWidth of 200 and i = 3, the position x is -600 and the clip x is 600.
            if( button.isCurrent )
            {
                defaultActive = button.gameObject;
                float i_width = i * levelGrid.cellWidth;
                Vector3 loc = draggablePanel.transform.localPosition;
                loc.x = -i_width;
                draggablePanel.transform.localPosition = loc;
                Vector4 clipRange = draggablePanel.GetComponent<UIPanel>().clipRange;
                clipRange.x = i_width;
				draggablePanel.GetComponent<UIPanel>().clipRange = clipRange;
            }
        }
        levelGrid.repositionNow = true;
        // With 5 descriptors and a cellWidth of 200, the width is 1000 and the center x is 400, so
        // the collider spans x = -100 to 900.
        float width = levelGrid.cellWidth * levelDescriptors.Length;
        ((BoxCollider)levelGrid.collider).size = new Vector3(
            width,
            levelGrid.cellHeight,
            0.1f
        );
        ((BoxCollider)levelGrid.collider).center = new Vector3(
            (width - levelGrid.cellWidth) / 2.0f,
            0,
            0);

        // ResetPosition is called only while the draggable panel's GameObject is active.
        if (NGUITools.GetActive(draggablePanel.gameObject))
        {
            draggablePanel.ResetPosition();
        }
    }

    private void ClearLevels()
    {
        // Destroy is deferred, so childCount does not shrink during this loop and every child is
        // visited.
        for( int i = 0; i < levelGrid.transform.childCount; ++i )
        {
            Destroy( levelGrid.transform.GetChild( i ).gameObject );
        }
        if (NGUITools.GetActive(draggablePanel.gameObject))
        {
            draggablePanel.ResetPosition();
        }
    }
}
