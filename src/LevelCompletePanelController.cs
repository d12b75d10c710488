/*
 * Fills the level-complete panel with the finished level's name, current and best times and
 * scores, and re-enables the Twitter button each time it opens. CycleFriends only sets a flag. The
 * next Update while the panel is open clears and refills the friends list for the current level,
 * once per request. The button callbacks move on, replay, log in to Facebook or post the score.
 * Posting disables the Twitter button until the panel opens or closes again.
 */
using UnityEngine;

public class LevelCompletePanelController : PanelController
{
    public UILabel levelName;
    public UILabel currTimeTaken;
    public UILabel bestTimeTaken;
    public UILabel currScore;
    public UILabel bestScore;
    public UIButton twitterButton;

    /// <summary>
    /// Set by CycleFriends and cleared after one refill in Update.
    /// </summary>
    private bool isCycleReuqested = false;

    public void CycleFriends()
    {
        isCycleReuqested = true;
    }

    private void Update()
    {
        // Requests made while closed wait here until the panel reports open.
        if(!isPanelOpen)
        {
            return;
        }

        if( !isCycleReuqested )
        {
            return;
        }

        ProgressManager progress = Singleton<ProgressManager>.GetInstance;
        LevelName level = progress.GetLevel();
        UIFBFriendLevelFiller filler = panel.GetComponent<UIFBFriendLevelFiller>();
        filler.ClearFriends();
        filler.ShowFriendsFor(level);
        isCycleReuqested = false;
    }

    public override bool EnablePanel()
    {
        ProgressManager progress = Singleton<ProgressManager>.GetInstance;
        LevelName level = progress.GetLevel();
        // Each result label is optional; an unassigned one is simply skipped.
        if (null != levelName)
        {
            levelName.text = level.ToPlaintext() + " Completed!";
        }

        if (null != currTimeTaken)
        {
            currTimeTaken.text = VALVAVELTime.MSToString(progress.GetCurrLevelTime()); 
        }
        if (null != bestTimeTaken)
        {
            bestTimeTaken.text = VALVAVELTime.MSToString(progress.GetBestLevelTime(level));
        }
        if (null != currScore)
        {
            currScore.text = progress.GetCurrLevelScore().ToString();
        }
        if (null != bestScore)
        {
            bestScore.text = progress.GetBestLevelScore(level).ToString();
        }

        twitterButton.isEnabled = true;

        // The refill is requested before the base call opens the panel, so Update performs it on a
        // frame after isPanelOpen turns true.
        CycleFriends();
        
        // The base call comes last, after every label is filled, and its result tells the caller
        // whether the panel opened.
        return base.EnablePanel();    
    }

    public override void DisablePanel()
    {
        twitterButton.isEnabled = true;
        base.DisablePanel();
    }

    // Button callbacks
    void ClickContinue()
    {
        Singleton<SceneLoadManager>.GetInstance.NextLevel();
    }

    void ClickRetry()
    {
        Singleton<SceneLoadManager>.GetInstance.LoadLevel(Singleton<SceneLoadManager>.GetInstance.CurrLevelName, true);
    }
    
    void ClickFacebook()
    {
        Singleton<RankingManager>.GetInstance.LoginFacebook();
    }
    
    void ClickTwitter()
    {
        ProgressManager progress = Singleton<ProgressManager>.GetInstance;
        Singleton<RankingManager>.GetInstance.ReportLevelTwitter(Singleton<SceneLoadManager>.GetInstance.CurrLevelName, progress.GetCurrLevelScore()); 
        // Disabled after one report so the score cannot be posted again while this panel stays
        // open.
        twitterButton.isEnabled = false;
    }
}
