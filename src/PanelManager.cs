using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens and closes the menu pages. Setting currentPanelController opens a page: a page that is
/// not an overlay hides the pages beneath it, an overlay sits on them. ClosePanel returns to the
/// page beneath. While a pausing page is open, even beneath another, time stops.
/// </summary>
public class PanelManager : Singleton<PanelManager>
{
    public Transform panelParent;

    public PanelController mainMenuPanelController;
    public HUDPanelController hudPanelController;
    public CutscenePanelController cutscenePanelController;
    public LoadingPanelController loadingPanelController;
    public LockedLevelPanelController lockedLevelPanelController;
    public LevelSelectPanelController levelSelectPanelController;
    public LevelCompletePanelController levelCompletePanelController;
    public PuzzleSummaryPanelController puzzleSummaryPanelController;
    public DialogPanelController dialogPanelController;
    public CreditsPanelController creditsPanelController;
    public ShopPanelController shopPanelController;
    public PanelController shopTutorialPanelController;
    public TutorialPanelController tutorialPanelController;
    public AchievementUnlockedPanelController achievementUnlockedPanelController;
    public PanelController deathPanelController;
    public PanelController quipPanelController;
    public RadialMenuPanelController radialMenuPanelController;
    public ActorLockedPanelController pausePanelController;
    public GreenThrottleDisconnectPanelController greenThrottleDisconnectPanelController;

    // The pages opened, the current one last; a page that is not an overlay hides those before it.
    private readonly List<PanelController> openPanels = new List<PanelController>();

    private void Awake()
    {
        if (SingletonFailure())
            return;
    }

    private void Start()
    {
        // Pages marked earlyCycle are activated once now, so that their Awake has run before
        // they are first opened.
        foreach (PanelController controller in GetComponentsInChildren<PanelController>(true))
        {
            if (controller.earlyCycle)
                controller.Cycle();
        }
    }

    public PanelController currentPanelController
    {
        get { return openPanels.Count > 0 ? openPanels[openPanels.Count - 1] : null; }
        set { OpenPanel(value); }
    }

    private void OpenPanel(PanelController controller)
    {
        if (controller == null)
        {
            Debug.LogWarning("Tried to open a missing panel");
            return;
        }
        if (openPanels.Remove(controller))
            controller.DisablePanel();
        if (!controller.isOverlay)
            HideVisiblePanels();
        openPanels.Add(controller);
        ShowPanel(controller);
        // A page that declines to open (a tutorial already seen, a missing page) gives the
        // screen back to the pages beneath.
        if (!controller.isPanelOpen)
            ClosePanel(true);
    }

    private void ShowPanel(PanelController controller)
    {
        if (controller.EnablePanel() && !string.IsNullOrEmpty(controller.musicTrack))
            Singleton<MusicSystem>.GetInstance.Play(controller.musicTrack);
        UpdatePause();
    }

    private void HideVisiblePanels()
    {
        for (int i = openPanels.Count - 1; i >= 0; i--)
        {
            openPanels[i].DisablePanel();
            if (!openPanels[i].isOverlay)
                break;
        }
    }

    /// <summary>
    /// Closes the current page and shows the one beneath it again. Unless forced, a page that the
    /// back button may not close stays open.
    /// </summary>
    public void ClosePanel(bool force = false)
    {
        PanelController current = currentPanelController;
        if (current == null || (!force && !current.isBackButtonCapable))
            return;
        openPanels.RemoveAt(openPanels.Count - 1);
        current.DisablePanel();
        if (!current.isOverlay && openPanels.Count > 0)
        {
            int first = openPanels.Count - 1;
            while (first > 0 && openPanels[first].isOverlay)
                first--;
            for (int i = first; i < openPanels.Count; i++)
                ShowPanel(openPanels[i]);
        }
        UpdatePause();
    }

    private void UpdatePause()
    {
        // A pausing page keeps time stopped while other pages are opened over it.
        Time.timeScale = openPanels.Exists(p => p.isPausing) ? 0f : 1f;
    }

    /// <summary>
    /// Opens the page a scene starts on, closing every page opened before it.
    /// </summary>
    public void OpenSceneRootPanel(SceneType sceneType)
    {
        foreach (PanelController controller in openPanels)
            controller.DisablePanel();
        openPanels.Clear();
        switch (sceneType)
        {
            case SceneType.MainMenu:
                currentPanelController = mainMenuPanelController;
                break;
            case SceneType.Cutscene:
                currentPanelController = cutscenePanelController;
                break;
            default:
                currentPanelController = hudPanelController;
                break;
        }
    }

    public void OpenDialog(string title, string message, Action onYes, Action onNo, Action onCancel = null)
    {
        // A dialog already open is closed first, so that closing it spends its own answers.
        if (openPanels.Remove(dialogPanelController))
            dialogPanelController.DisablePanel();
        dialogPanelController.SetData(title, message, onYes, onNo, onCancel);
        currentPanelController = dialogPanelController;
    }

    public void RollCredits()
    {
        creditsPanelController.BraceForCutscene();
        currentPanelController = creditsPanelController;
    }

    /// <summary>
    /// Opens a menu that the given player controls, or closes it when it is already open.
    /// </summary>
    public void ToggleLockedMenu(ActorPlayerChar opener, ActorLockedPanelController panelController)
    {
        if (currentPanelController == panelController)
        {
            ClosePanel(true);
            return;
        }
        panelController.openedBy = opener;
        currentPanelController = panelController;
    }
}
