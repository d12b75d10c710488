/*
 * Sets up one level-select tile from a descriptor: the name, best time and score, preview image
 * and friends list, with the button enabled only for available levels. Records come from the
 * descriptor's play level, but a click loads its load level.
 */
using UnityEngine;

public class LevelSelectButton : VALVAVELBehaviour
{
    public const string LABEL_LOCKED = "locked.label";

    public bool DeveloperDebugButton;
    public UILabel Levelname;
    public UILabel BestTimeLabel;
    public UILabel ScoreLabel;

    public UISprite BackPanel;
    public UITexture PreviewTexture;

    /// <summary>
    /// Stored by SetLevels for OnClick, so SetLevels must run before the tile can be clicked.
    /// </summary>
    private LevelName loadLevelName;

    public bool isCurrent = false;
    public bool isAvailable = false;

    public void SetLevels( LevelSelectDescriptor descriptor )
    {
        loadLevelName = descriptor.loadLevel;
        UILabel[] allLabels = GetComponentsInChildren<UILabel>();
        ProgressManager progress = Singleton<ProgressManager>.GetInstance;

        // Current when the saved progress level equals either the descriptor's load level or its
        // play level.
        isCurrent = progress.GetLevel() == descriptor.loadLevel || progress.GetLevel() == descriptor.playLevel;
        // Available when current, unlocked, or holding any nonzero best score. For example, a
        // level that was never unlocked but was scored at 1200 still counts.
        isAvailable = isCurrent || progress.GetLevelUnlocked( descriptor.playLevel ) || ( 0 != progress.GetBestLevelScore( descriptor.playLevel ) );

        if (Levelname != null)
        {
            Levelname.color = isAvailable ? Color.white : Color.grey;
            if (isAvailable)
            {
                Levelname.text = descriptor.playLevel.ToPlaintext();
            }
            else
            {
              // A locked tile switches its UILocalize key instead of setting text, so the
              // localized locked label is shown.
              Levelname.GetComponent<UILocalize>().key = LABEL_LOCKED;
            }
        }

        if (BestTimeLabel != null)
		{
			BestTimeLabel.text = VALVAVELTime.MSToString(progress.GetBestLevelTime(descriptor.playLevel));
		}

        if (ScoreLabel != null)
        {
            ScoreLabel.text = progress.GetBestLevelScore(descriptor.playLevel).ToString();
        }

        if (BackPanel != null)
        {
            // The back panel follows isCurrent, not isAvailable, so only the current tile is drawn
            // white.
            BackPanel.color = isCurrent ? Color.white : Color.grey;
        }

        if(PreviewTexture != null)
        {
            PreviewTexture.mainTexture = descriptor.previewTexture;
        }

        UIButton button = GetComponent<UIButton>();
        if( null != button )
        {
            button.isEnabled = isAvailable;
        }

        UIFBFriendLevelFiller filler = GetComponent<UIFBFriendLevelFiller>();
        {
            // Old friend entries are cleared before the list is refilled for the play level.
            filler.ClearFriends();
            filler.ShowFriendsFor(descriptor.playLevel);
        }
    }
    
    void OnClick()
    {
        Singleton<SceneLoadManager>.GetInstance.LoadLevel(loadLevelName, true);
    }
}
