using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Loads the game's scenes, whose names are the LevelName values, behind the loading panel, and
/// keeps track of the level being played. The levels of the paid level pack stay unavailable until
/// they are marked available.
/// </summary>
public class SceneLoadManager : Singleton<SceneLoadManager>
{
    /// <summary>
    /// The scene that holds the managers; the game starts in it.
    /// </summary>
    public const string BOOT_SCENE = "LoadScene";

    private const string AVAILABLE_KEY = "SceneLoadManager.available.";

    /// <summary>
    /// The paid level pack.
    /// </summary>
    public static readonly LevelName[] LEVEL_PACK =
    {
        LevelName.Cutscene2, LevelName.Level2, LevelName.Cutscene3, LevelName.Level3,
        LevelName.Cutscene4, LevelName.Level4, LevelName.CutsceneFinal
    };

    public LevelName CurrLevelName { get; private set; }
    public SceneLevelRoot CurrLevelRoot { get; private set; }

    private void Awake()
    {
        if (SingletonFailure())
            return;
    }

    private void Start()
    {
        if (Application.loadedLevelName == BOOT_SCENE)
        {
            LoadLevel(LevelName.MainMenu);
        }
        else if (Enum.IsDefined(typeof(LevelName), Application.loadedLevelName))
        {
            // A level opened directly pulled the managers in; it is the current level.
            CurrLevelName = (LevelName)Enum.Parse(typeof(LevelName), Application.loadedLevelName);
            CurrLevelRoot = (SceneLevelRoot)FindObjectOfType(typeof(SceneLevelRoot));
        }
    }

    public bool IsLevelAvailable(LevelName level)
    {
        return Array.IndexOf(LEVEL_PACK, level) < 0 || VALVAVELStore.GetBool(AVAILABLE_KEY + level, false);
    }

    public void MarkLevelAvailable(LevelName level)
    {
        VALVAVELStore.SetBool(AVAILABLE_KEY + level, true);
        VALVAVELStore.Save();
    }

    public void LoadLevel(LevelName level)
    {
        LoadLevel(level, false);
    }

    /// <summary>
    /// runAd shows an interstitial ad when the loading panel closes.
    /// </summary>
    public void LoadLevel(LevelName level, bool runAd)
    {
        StartLoad(level, runAd, null);
    }

    /// <summary>
    /// Casey starts the level at startPos.
    /// </summary>
    public void LoadLevel(LevelName level, bool runAd, Vector3 startPos)
    {
        StartLoad(level, runAd, startPos);
    }

    /// <summary>
    /// The level's end. A played level records its score and time, reports them and shows the
    /// level-complete page, whose Continue comes back here to load the level after it; a
    /// cutscene goes straight on.
    /// </summary>
    public void NextLevel()
    {
        PanelManager panelManager = Singleton<PanelManager>.GetInstance;
        if (CurrLevelRoot.sceneType == SceneType.Normal && panelManager.currentPanelController != panelManager.levelCompletePanelController)
        {
            Singleton<ProgressManager>.GetInstance.FinishLevel();
            Singleton<ReportingManager>.GetInstance.ReportFinishLevel();
            panelManager.currentPanelController = panelManager.levelCompletePanelController;
            return;
        }
        LoadLevel(CurrLevelRoot.nextLevelName);
    }

    private void StartLoad(LevelName level, bool runAd, Vector3? startPos)
    {
        PanelManager panelManager = Singleton<PanelManager>.GetInstance;
        if (!IsLevelAvailable(level))
        {
            panelManager.lockedLevelPanelController.ReadyLock(level);
            panelManager.currentPanelController = panelManager.lockedLevelPanelController;
            return;
        }
        StartCoroutine(Load(level, runAd, startPos));
    }

    private IEnumerator Load(LevelName level, bool runAd, Vector3? startPos)
    {
        PanelManager panelManager = Singleton<PanelManager>.GetInstance;
        if (runAd)
        {
            panelManager.loadingPanelController.RunAdWhenFinished();
        }
        panelManager.currentPanelController = panelManager.loadingPanelController;

        if (CurrLevelRoot != null)
        {
            CurrLevelRoot.StopProgress();
            CurrLevelRoot.Unload();
        }
        CurrLevelRoot = null;

        Application.LoadLevel(level.ToString());
        // The scene is in place at the start of the next frame.
        yield return null;

        CurrLevelName = level;
        CurrLevelRoot = (SceneLevelRoot)FindObjectOfType(typeof(SceneLevelRoot));
        if (CurrLevelRoot == null)
        {
            UnityTool.Fail("Level " + level + " has no SceneLevelRoot", this);
            yield break;
        }
        if (CurrLevelRoot.sceneType == SceneType.Normal)
        {
            Singleton<ProgressManager>.GetInstance.SetLevel(level);
        }
        CurrLevelRoot.StartProgress();
        if (startPos.HasValue)
        {
            ActorCasey.currInstance.transform.position = startPos.Value;
        }
    }
}
