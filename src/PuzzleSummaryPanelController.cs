/*
 * Drives the puzzle result panel. SetLabelsAndScore fills in the time, lives, score, title and
 * medal sprites, and SetPuzzleObserverState records which PuzzleObserver the panel belongs to and
 * where a retry should start. The friend list refresh is deferred: CycleFriends only sets a flag,
 * and Update rebuilds the UIFBFriendPuzzleFiller list on the next frame the panel is open.
 * Continue and Retry both find the observer by the saved name, so SetPuzzleObserverState must run
 * before either.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Panel controller for stuff on the Puzzle result panel
public class PuzzleSummaryPanelController : PanelController
{
    public UILocalize puzzleTitle;
    public UILabel LabelLivesUsed;
    public UILabel LabelScore;
    public UILabel LabelTime;
    public UIButton twitterButton;
    public UISprite[] medals = new UISprite[3];
    public string[] medalSpriteNames = new string[3];
    public string disabledMedalSpriteName;

    string _puzzleObserverName;
    Vector3 _puzzleEntranceStartPos;
    PuzzleIdentifier puzzleIdentifier;
    /// <summary>
    /// Set by CycleFriends and cleared by Update after the friend list is rebuilt.
    /// </summary>
    bool isCycleReuqested = false;

    public void CycleFriends()
    {
        Debug.Log("CycleFriends()");
        isCycleReuqested = true;
    }


    

    void Update()
    {
        if (!isPanelOpen)
        {
            return;
        }
        if (!isCycleReuqested)
        {
            return;
        }
        // Uses the puzzleIdentifier stored by SetLabelsAndScore, so that call should come before
        // the panel opens.
        UIFBFriendPuzzleFiller friendPuzzleFiller = panel.GetComponent<UIFBFriendPuzzleFiller>();
        friendPuzzleFiller.ClearFriends();
        friendPuzzleFiller.ShowFriendsFor(puzzleIdentifier);
        isCycleReuqested = false;
    }

    public override bool EnablePanel()
    {
        // Only raises the flag; the refresh itself happens in Update once isPanelOpen is true.
        CycleFriends();
        return base.EnablePanel();
    }

    public override void DisablePanel()
    {
        // Re-enables the Twitter button that ClickTwitter disabled, so the next result can be
        // posted.
        twitterButton.isEnabled = true;
        base.DisablePanel();
    }




    public void SetLabelsAndScore(
        PuzzleIdentifier puzzleId,
        long msCompletion,
        int livesUsed,
        int puzzleScore,
        int medalCount
    ) {
        puzzleIdentifier = puzzleId;
        LabelTime.text = VALVAVELTime.MSToString(msCompletion);
        LabelLivesUsed.text = livesUsed.ToString();
        LabelScore.text = puzzleScore.ToString();
        puzzleTitle.key = puzzleIdentifier.ToPlaintext();
        for (int i = 0; i < medals.Length; ++i)
        {
            // With three medals and medalCount 2, the first two show their own sprites and the
            // third shows the disabled sprite; 0 disables all, and any count of 3 or more fills
            // all.
            medals[i].spriteName = (i < medalCount) ? medalSpriteNames[i] : disabledMedalSpriteName;
        }
    }




    public void SetPuzzleObserverState(PuzzleObserver puzzleObs)
    {
        _puzzleObserverName = puzzleObs.name;
        // Picks the direction from the entrance toward its Slider child; Mathf.Sign returns 1 for
        // zero, so equal x counts as right.
        Vector3 moveLeftOrRight = (Mathf.Sign(puzzleObs.Entrance.transform.FindChild("Slider").position.x -
            puzzleObs.Entrance.transform.position.x) == 1) ? Vector3.right : Vector3.left;
        // The start point is 3 units on the side away from the slider: with the slider to the
        // right, an entrance at x 10 gives a start at x 7.
        _puzzleEntranceStartPos = puzzleObs.Entrance.transform.position - moveLeftOrRight * 3f;
    }


    public void ClickContinue()
    {
        PuzzleObserver puzzleObs = FindPuzzleObserver(_puzzleObserverName);
        // Destroys the PuzzleObserver component, not its GameObject, before closing the panel.
        Destroy(puzzleObs);
        Singleton<PanelManager>.GetInstance.ClosePanel(false);
    }


    public void ClickRetry()
    {
        PuzzleObserver obs = FindPuzzleObserver(_puzzleObserverName);
        // Reloads the current level, passing the saved start position.
        Singleton<SceneLoadManager>.GetInstance.LoadLevel(Singleton<SceneLoadManager>.GetInstance.CurrLevelName, false, _puzzleEntranceStartPos);
        StartCoroutine(activatePuzzleEntrance());
    }

    IEnumerator activatePuzzleEntrance()
    {
        // After 1.5 seconds the observer is looked up by name again in the reloaded level and its
        // entrance is triggered.
        yield return new WaitForSeconds(1.5f); //hard coded transition time
        PuzzleObserver puzzleObs = FindPuzzleObserver(_puzzleObserverName);
        puzzleObs.Entrance.trigger();
    }

    /// <summary>
    /// Fails with a message when no observer name was saved, otherwise finds the GameObject by that
    /// name and returns its PuzzleObserver.
    /// </summary>
    PuzzleObserver FindPuzzleObserver(string name) {
        if (name == null)
            UnityTool.Fail("SetPuzzleObserverState has not been called from PuzzleObserver! Did you skip the puzzle entrance?",
                this);
        PuzzleObserver obs = GameObject.Find(name).GetComponent<PuzzleObserver>();
        return obs;
    }

    void ClickFacebook() 
    {
        Singleton<RankingManager>.GetInstance.LoginFacebook();
    }

    void ClickTwitter()
    {
        ProgressManager progManager = Singleton<ProgressManager>.GetInstance;
        // Posts the current puzzle's rank and score, then disables the button until DisablePanel
        // enables it again.
        Singleton<RankingManager>.GetInstance.ReportPuzzleTwitter(puzzleIdentifier, PuzzleRank(progManager.GetCurrPuzzleMedals()), progManager.GetCurrPuzzleScore());
        twitterButton.isEnabled = false;
    }

    /// <summary>
    /// 3 medals give Gold, 2 give Silver, and any other count, including 0, gives Bronze.
    /// </summary>
    string PuzzleRank(int medalCount)
    {
        if (medalCount == 3)
            return "Gold";
        else if (medalCount == 2)
            return "Silver";
        else
            return "Bronze";
    }
}
