// The host's part: it builds in code what the boot scene "LoadScene" holds (one object per
// manager, the UI root with the panel controllers and the pages the start needs, the cameras),
// wired as the inspector would, and runs the stand-in engine's player loop. The game goes from
// boot to the main menu. Each line typed on standard input names a key (a KeyCode name) that is
// pressed for one frame; the run ends when the game quits or input ends.
using System;
using UnityEngine;

public static class Program
{
    const float FRAME = 1f / 60f;

    public static int Main()
    {
        PlayerLoop.RegisterLevel(SceneLoadManager.BOOT_SCENE, BuildBootScene);
        // No scene data exists: the main menu scene is its level root.
        PlayerLoop.RegisterLevel(LevelName.MainMenu.ToString(),
            () => new GameObject("SceneLevelRoot").AddComponent<SceneLevelRoot>().sceneType = SceneType.MainMenu);
        Application.LoadLevel(SceneLoadManager.BOOT_SCENE);
        PlayerLoop.Run(2f, FRAME);
        Debug.Log("Loaded level: " + Application.loadedLevelName);

        string line;
        while (!PlayerLoop.quitRequested && (line = Console.ReadLine()) != null)
        {
            KeyCode key;
            if (!Enum.TryParse(line.Trim(), true, out key))
            {
                Debug.Log("No key named '" + line.Trim() + "'");
                continue;
            }
            PlayerLoop.PressKey(key);
            PlayerLoop.Step(FRAME);
            PlayerLoop.ReleaseKey(key);
            PlayerLoop.Run(0.5f, FRAME);
        }
        // The player closes: what the game set is written, as the engine does.
        PlayerPrefs.Save();
        return 0;
    }

    /// <summary>
    /// The boot scene, built inactive and then switched on, so that every object exists before the
    /// first Awake, as when a scene loads.
    /// </summary>
    static void BuildBootScene()
    {
        var root = new GameObject(SceneLoadManager.BOOT_SCENE);
        root.SetActive(false);
        root.AddComponent<PersistentObject>();

        Add<Revisioning>(root);
        Add<ProgressManager>(root);
        Add<InventoryManager>(root);
        Add<AchievementsManager>(root);
        Add<ReportingManager>(root);
        Add<InappManager>(root);
        Add<SceneLoadManager>(root);
        var sound = Add<SoundSystem>(root);
        // The sound source is an object of its own: each looping sound is a copy of it.
        var soundSource = new GameObject("SoundSource", typeof(AudioSource));
        soundSource.transform.parent = sound.transform;
        sound.SoundSource = soundSource.GetComponent<AudioSource>();
        Add<MusicSystem>(root).Tracks = new System.Collections.Generic.List<MusicSystem.MusicTrack>();

        var ads = Add<AdManager>(root);
        Settings(ads.gameObject);
        ads.gameObject.AddComponent<AdColonyAdProvider>().providerName = "adcolony";
        Settings(Add<RankingManager>(root).gameObject);

        var mainCamera = Add<GameCamera>(root);
        mainCamera.name = "Main Camera";
        mainCamera.tag = "MainCamera";

        BuildUI(root);
        root.SetActive(true);
    }

    static T Add<T>(GameObject root) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.parent = root.transform;
        return go.AddComponent<T>();
    }

    static void Settings(GameObject manager)
    {
        var settings = manager.GetComponent<CloudSettings>() ?? manager.AddComponent<CloudSettings>();
        settings.fileName = "settings.json";
        settings.defaultSettings = (TextAsset)Resources.Load("settings.json", typeof(TextAsset));
    }

    static void BuildUI(GameObject root)
    {
        var uiRoot = new GameObject("UI Root (2D)");
        uiRoot.transform.parent = root.transform;
        var uiCamera = new GameObject("Camera", typeof(Camera), typeof(UICamera), typeof(AndroidKeyListener), typeof(GreenThrottleNGUIBroadcaster));
        uiCamera.transform.parent = uiRoot.transform;

        var panels = uiRoot.AddComponent<PanelManager>();
        panels.panelParent = uiRoot.transform;

        panels.loadingPanelController = Controller<LoadingPanelController>(uiRoot, "Loading");
        panels.loadingPanelController.localizeMessage = Widget<UILocalize>(Page(uiRoot, "Loading"), "Message");

        panels.mainMenuPanelController = Controller<PanelController>(uiRoot, "MainMenu");
        var mainMenu = Page(uiRoot, "MainMenu");
        mainMenu.AddComponent<MainMenuPanel>().leaderboardButton = Widget<UIButton>(mainMenu, "Leaderboard");

        var dialog = panels.dialogPanelController = Controller<DialogPanelController>(uiRoot, "Dialog");
        var dialogPage = Page(uiRoot, "Dialog");
        dialog.localizeTitle = Widget<UILocalize>(dialogPage, "Title");
        dialog.localizeMessage = Widget<UILocalize>(dialogPage, "Message");
        dialog.okButton = Button(dialogPage, "OK", dialog.gameObject, "ClickYes");
        dialog.yesButton = Button(dialogPage, "Yes", dialog.gameObject, "ClickYes");
        dialog.noButton = Button(dialogPage, "No", dialog.gameObject, "ClickNo");

        // The other pages are loaded by name when first opened.
        panels.hudPanelController = Controller<HUDPanelController>(uiRoot, "HUD");
        // The level's root page: a back press does not close it.
        panels.hudPanelController.isBackButtonCapable = false;
        panels.cutscenePanelController = Controller<CutscenePanelController>(uiRoot, "Cutscene");
        panels.lockedLevelPanelController = Controller<LockedLevelPanelController>(uiRoot, "LockedLevel");
        panels.levelSelectPanelController = Controller<LevelSelectPanelController>(uiRoot, "LevelSelect");
        panels.levelCompletePanelController = Controller<LevelCompletePanelController>(uiRoot, "LevelComplete");
        panels.puzzleSummaryPanelController = Controller<PuzzleSummaryPanelController>(uiRoot, "PuzzleSummary");
        panels.creditsPanelController = Controller<CreditsPanelController>(uiRoot, "Credits");
        panels.shopPanelController = Controller<ShopPanelController>(uiRoot, "Shop");
        panels.shopTutorialPanelController = Controller<PanelController>(uiRoot, "ShopTutorial");
        panels.tutorialPanelController = Controller<TutorialPanelController>(uiRoot, "Tutorial");
        panels.achievementUnlockedPanelController = Controller<AchievementUnlockedPanelController>(uiRoot, "AchievementUnlocked");
        panels.deathPanelController = Controller<PanelController>(uiRoot, "Death");
        panels.quipPanelController = Controller<PanelController>(uiRoot, "Quip");
        panels.radialMenuPanelController = Controller<RadialMenuPanelController>(uiRoot, "RadialMenu");
        panels.pausePanelController = Controller<ActorLockedPanelController>(uiRoot, "Pause");
        panels.greenThrottleDisconnectPanelController = Controller<GreenThrottleDisconnectPanelController>(uiRoot, "GreenThrottleDisconnect");
    }

    static T Controller<T>(GameObject uiRoot, string panelName) where T : PanelController
    {
        var go = new GameObject(panelName + "Controller");
        go.transform.parent = uiRoot.transform;
        T controller = go.AddComponent<T>();
        controller.panelName = panelName;
        return controller;
    }

    static GameObject Page(GameObject uiRoot, string panelName)
    {
        var page = new GameObject(panelName, typeof(UIPanel));
        page.transform.parent = uiRoot.transform;
        page.SetActive(false);
        return page;
    }

    static T Widget<T>(GameObject page, string name) where T : Component
    {
        var go = new GameObject(name, typeof(UILabel));
        go.transform.parent = page.transform;
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static GameObject Button(GameObject page, string name, GameObject target, string functionName)
    {
        var message = Widget<UIButtonMessage>(page, name);
        message.target = target;
        message.functionName = functionName;
        message.gameObject.AddComponent<BoxCollider>();
        message.gameObject.AddComponent<UIButton>();
        return message.gameObject;
    }
}
