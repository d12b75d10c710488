using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Menus, panels, shop and achievements, driven through PanelManager and NGUI events.</summary>
public class UiTests : EngineTest
{
    // ---- what the boot scene, the pages and the levels hold ----

    /// <summary>The boot scene's root, kept across level loads; managers and prefabs sit under it.</summary>
    static GameObject Root()
    {
        GameObject boot = GameObject.Find(SceneLoadManager.BOOT_SCENE);
        if (boot == null)
            (boot = new GameObject(SceneLoadManager.BOOT_SCENE)).AddComponent<PersistentObject>();
        return boot;
    }

    static T M<T>() where T : Component { return A<T>(Root(), typeof(T).Name); }

    static T A<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static T Settings<T>(T manager) where T : Component
    {
        var settings = manager.GetComponent<CloudSettings>() ?? manager.gameObject.AddComponent<CloudSettings>();
        settings.fileName = "settings.json";
        settings.defaultSettings = (TextAsset)Resources.Load("settings.json", typeof(TextAsset));
        return manager;
    }

    /// <summary>
    /// The boot scene: the managers, music with a "Level1" track, and the UI root (a UI camera with
    /// the back-key listener, the PanelManager, the loading page).
    /// </summary>
    static PanelManager Boot()
    {
        M<Revisioning>(); M<ProgressManager>(); M<InventoryManager>(); M<SoundSystem>(); M<GameCamera>();
        M<ReportingManager>(); M<AchievementsManager>(); M<SceneLoadManager>();
        Settings(M<AdManager>()); Settings(M<RankingManager>());
        var music = M<MusicSystem>();
        music.Tracks = new List<MusicSystem.MusicTrack> { new MusicSystem.MusicTrack { Name = "Level1", Path = "level1", Volume = 1f } };
        PlayerLoop.AddResource("Files/level1", new AudioClip());
        var ui = A<PanelManager>(Root(), "UI Root (2D)");
        ui.panelParent = ui.transform;
        new GameObject("Camera", typeof(Camera), typeof(UICamera), typeof(AndroidKeyListener)).transform.parent = ui.transform;
        var loading = ui.loadingPanelController = Page<LoadingPanelController>("Loading");
        loading.isBackButtonCapable = false;
        loading.localizeMessage = A<UILabel>(Pg(loading), "Message").gameObject.AddComponent<UILocalize>();
        return ui;
    }

    /// <summary>A controller for panelName and its page: an inactive object with a UIPanel under panelParent.</summary>
    static T Page<T>(string panelName, bool overlay = false) where T : PanelController
    {
        PanelManager panels = PanelManager.GetInstance;
        T controller = A<T>(panels.gameObject, panelName + "Controller");
        controller.panelName = panelName;
        controller.isOverlay = overlay;
        A<UIPanel>(panels.panelParent.gameObject, panelName).gameObject.SetActive(false);
        return controller;
    }

    static GameObject Pg(PanelController c) { return PanelManager.GetInstance.panelParent.Find(c.panelName).gameObject; }
    static Transform In(PanelController c, string child) { return Pg(c).transform.Find(child); }

    /// <summary>A button whose click sends functionName to target, as a UIButtonMessage does.</summary>
    static GameObject Btn(GameObject parent, string name, Component target, string functionName)
    {
        var message = A<UIButtonMessage>(parent, name);
        message.target = target.gameObject;
        message.functionName = functionName;
        message.gameObject.AddComponent<BoxCollider>();
        message.gameObject.AddComponent<UIButton>();
        return message.gameObject;
    }

    /// <summary>A prefab: an object under an inactive holder, so that it is not live but its copies are.</summary>
    static GameObject Prefab(string name)
    {
        var holder = A<Transform>(Root(), "Prefabs").gameObject;
        holder.SetActive(false);
        return A<Transform>(holder, name).gameObject;
    }

    /// <summary>Adds a component of the game's that is not public and sets one of its fields, as the inspector does.</summary>
    static void Internal(GameObject go, string type, string field, object value)
    {
        Component c = go.AddComponent(Type.GetType(type + ", Game"));
        c.GetType().GetField(field).SetValue(c, value);
    }

    /// <summary>A level as its scene holds it: a SceneLevelRoot of its type, and what `holds` builds.</summary>
    static void Level(LevelName level, SceneType type = SceneType.Normal, LevelName next = LevelName.Tutorial, Action holds = null)
    {
        PlayerLoop.RegisterLevel(level.ToString(), () =>
        {
            var root = new GameObject("SceneLevelRoot").AddComponent<SceneLevelRoot>();
            root.sceneType = type;
            root.nextLevelName = next;
            if (holds != null) holds();
        });
    }

    static void Load(LevelName level) { Frames(); SceneLoadManager.GetInstance.LoadLevel(level); PlayerLoop.Run(0.5f); }

    /// <summary>A hero standing still: the actor component only, not running.</summary>
    static T Hero<T>(string name, GameObject parent = null) where T : ActorPlayerChar
    {
        T actor = A<T>(parent, name);
        actor.gameObject.AddComponent<BoxCollider>();
        actor.enabled = false;
        actor.CostumeMaterials = new List<CostumeMaterial>();
        return actor;
    }

    /// <summary>Both heroes under a level's input manager (Sphynx active; running only if asked).</summary>
    static void Heroes(bool input = false)
    {
        var players = new GameObject("Players");
        players.SetActive(false);
        Hero<ActorCasey>("Casey", players).gameObject.AddComponent<GameCameraTarget>();
        Hero<ActorSphynx>("Sphynx", players).gameObject.AddComponent<GameCameraTarget>();
        players.AddComponent<PlayerInputManager>().enabled = input;
        players.SetActive(true);
    }

    static void Frames(int n = 2) { for (int i = 0; i < n; i++) PlayerLoop.Step(); }
    static bool Shown(GameObject go) { return go.activeInHierarchy; }
    static bool Shown(PanelController c) { return Pg(c).activeInHierarchy; }
    static void Click(GameObject go) { UICamera.Click(go); }
    static void Click(PanelController c, string button) { UICamera.Click(In(c, button).gameObject); }
    static string Text(PanelController c, string label) { return In(c, label).GetComponent<UILabel>().text; }
    static int Gems() { return InventoryManager.GetInstance.GetCount(InventoryCode.Gems); }

    static DialogPanelController Dialog()
    {
        var dialog = PanelManager.GetInstance.dialogPanelController = Page<DialogPanelController>("Dialog", true);
        dialog.localizeTitle = A<UILabel>(Pg(dialog), "Title").gameObject.AddComponent<UILocalize>();
        dialog.localizeMessage = A<UILabel>(Pg(dialog), "Message").gameObject.AddComponent<UILocalize>();
        dialog.okButton = Btn(Pg(dialog), "OK", dialog, "ClickYes");
        dialog.yesButton = Btn(Pg(dialog), "Yes", dialog, "ClickYes");
        dialog.noButton = Btn(Pg(dialog), "No", dialog, "ClickNo");
        return dialog;
    }

    // ---- 1. panel navigation and dialogs ----

    [Fact]
    public void PagesReplaceOverlaysSitOnTopPauseStopsTimeAndBackReturns()
    {
        PanelManager panels = Boot();
        var main = panels.mainMenuPanelController = Page<PanelController>("MainMenu");
        main.musicTrack = "Level1";
        var options = Page<PanelController>("Options");
        var pause = Page<PanelController>("Pause", true);
        pause.isPausing = true;
        A<UIOpenPanel>(Pg(main), "Options").panelController = options;
        A<BoxCollider>(Pg(options), "Back").gameObject.AddComponent<BackButton>();
        var menu = Pg(main).AddComponent<MainMenuPanel>();
        menu.leaderboardButton = A<UIButton>(Pg(main), "Leaderboard");
        Frames();

        panels.currentPanelController = main;
        Frames();
        Assert.True(Shown(main));
        Assert.True(MusicSystem.GetInstance.audio.isPlaying);
        Assert.False(menu.leaderboardButton.isEnabled);
        Click(main, "Options");
        Frames();
        Assert.False(Shown(main));
        Assert.True(Shown(options));

        panels.currentPanelController = pause;
        Frames();
        Assert.True(Shown(options) && Shown(pause));
        Assert.Equal(0f, Time.timeScale);
        PlayerLoop.TapKey(KeyCode.Escape);
        Frames();
        Assert.False(Shown(pause));
        Assert.True(Shown(options));
        Assert.Equal(1f, Time.timeScale);

        Click(options, "Back");
        Frames();
        Assert.Same(main, panels.currentPanelController);
        Assert.True(Shown(main) && !Shown(options));
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void DialogShowsYesNoOrOkAndRunsOnlyTheChosenCallback()
    {
        PanelManager panels = Boot();
        DialogPanelController dialog = Dialog();
        Frames();
        var said = new List<string>();

        panels.OpenDialog("Restart Level", "Are you sure?", () => said.Add("yes"), () => said.Add("no"), () => said.Add("cancel"));
        Frames();
        Assert.Equal("Are you sure?", Text(dialog, "Message"));
        Assert.True(Shown(dialog.yesButton) && Shown(dialog.noButton) && !Shown(dialog.okButton));
        Assert.Same(dialog.yesButton, UICamera.selectedObject);
        Click(dialog.noButton);
        Frames();
        Assert.False(Shown(dialog));

        panels.OpenDialog("Note", "Saved", () => said.Add("ok"), null, () => said.Add("cancel"));
        Frames();
        Assert.True(Shown(dialog.okButton) && !Shown(dialog.yesButton));
        PlayerLoop.TapKey(KeyCode.Escape);
        Frames();
        Assert.False(Shown(dialog));
        Assert.Equal(new[] { "no", "cancel" }, said);
    }

    [Fact]
    public void CallbackThatOpensAnotherDialogKeepsItOpenWithItsOwnCallbacks()
    {
        PanelManager panels = Boot();
        DialogPanelController dialog = Dialog();
        Frames();
        bool secondYes = false;

        panels.OpenDialog("Purchase Failure", "Purchase More?", () => panels.OpenDialog("Shop", "Buy gems?", () => secondYes = true, () => { }), () => { });
        Frames();
        Click(dialog.yesButton);
        Frames();
        Assert.True(Shown(dialog));
        Assert.Equal("Buy gems?", Text(dialog, "Message"));
        Click(dialog.yesButton);
        Frames();
        Assert.True(secondYes);
        Assert.False(Shown(dialog));
    }

    [Fact]
    public void ATutorialAlreadySeenLeavesTheHudUp()
    {
        PanelManager panels = Boot();
        ProgressManager.GetInstance.SetPermanentProgressValue(ProgressCode.AtlasSeen, 1);
        var hud = panels.hudPanelController = Page<HUDPanelController>("HUD");
        Pg(hud).AddComponent<HUDPanel>();
        panels.tutorialPanelController = Page<TutorialPanelController>("Tutorial");
        var zone = new GameObject("Tutorial zone", typeof(BoxCollider)).AddComponent<TriggerTutorial>();
        Frames();
        panels.currentPanelController = hud;
        Frames();

        zone.SendMessage("OnTriggerEnter", Hero<ActorCasey>("Casey").collider);
        PlayerLoop.Run(0.2f);
        Assert.Same(hud, panels.currentPanelController);
        Assert.True(Shown(hud));
    }

    // ---- 2. options ----

    [Fact]
    public void OptionsStoreVolumesTutorialsAndPlayersAndShowCreditsOnlyOnTheTitleScreen()
    {
        PanelManager panels = Boot();
        var controller = Page<PanelController>("Options", true);
        var pause = Page<PanelController>("Pause");
        pause.isPausing = true;
        GameObject page = Pg(controller);
        var options = page.AddComponent<OptionsPanel>();
        options.soundSlider = A<UISlider>(page, "SFX");
        options.musicSlider = A<UISlider>(page, "Music");
        options.tutorialCheckbox = A<UICheckbox>(page, "Tutorials");
        options.multiplayerCheckbox = A<UICheckbox>(page, "CoOp");
        options.soundSlider.functionName = "OnSoundChange";
        options.musicSlider.functionName = "OnMusicChange";
        options.tutorialCheckbox.functionName = "EnableTutorials";
        options.multiplayerCheckbox.functionName = "EnableMultiplayer";
        options.soundSlider.eventReceiver = options.musicSlider.eventReceiver = options.tutorialCheckbox.eventReceiver = options.multiplayerCheckbox.eventReceiver = page;
        options.creditsButton = A<UIButton>(page, "Credits");
        Frames();
        try
        {
            panels.currentPanelController = controller;
            Frames();
            Assert.Equal(0.75f, options.soundSlider.sliderValue);
            Assert.True(options.tutorialCheckbox.isChecked && !options.multiplayerCheckbox.isChecked);
            Assert.True(Shown(options.creditsButton.gameObject));

            options.soundSlider.sliderValue = 0.3f;
            options.musicSlider.sliderValue = 0.5f;
            Click(options.tutorialCheckbox.gameObject);
            Click(options.multiplayerCheckbox.gameObject);
            Assert.Equal(0.3f, SoundSystem.GetInstance.globalVolume);
            Assert.Equal(0.5f, MusicSystem.GetInstance.globalVolume);
            Assert.Equal(1, ProgressManager.GetInstance.GetPermanentProgressValue(ProgressCode.AtlasSeen));
            Assert.Equal(1, ProgressManager.GetInstance.GetPermanentProgressValue(ProgressCode.TouchSeen));
            Assert.Equal(2, PlayerInputManager.DesiredNumberOfPlayers);
            Assert.Equal(2, PlayerPrefs.GetInt(OptionsPanel.DESIRED_PLAYERS_KEY));

            panels.ClosePanel();
            panels.currentPanelController = pause;
            panels.currentPanelController = controller;
            Frames();
            Assert.False(Shown(options.creditsButton.gameObject));
            Assert.True(!options.tutorialCheckbox.isChecked && options.multiplayerCheckbox.isChecked);
        }
        finally { PlayerInputManager.DesiredNumberOfPlayers = 1; }
    }

    // ---- 3. save slots ----

    [Fact]
    public void SaveSlotsShowLevelAndTimeAndPlayOrClearASlot()
    {
        VALVAVELStore.SetInt("SlotSerializer.PermaLEVEL_KEY.1", (int)LevelName.Level3);
        VALVAVELStore.SetLong("SlotSerializer.PermaPLAYTIME_KEY.1", 3723000);
        VALVAVELStore.SetInt("SlotSerializer.PermaLEVEL_KEY.2", (int)LevelName.Level2);
        VALVAVELStore.SetLong("SlotSerializer.PermaPLAYTIME_KEY.2", 83000);
        PanelManager panels = Boot();
        var controller = Page<PanelController>("GameSlots");
        var slots = Pg(controller).AddComponent<GameSlotPanel>();
        for (int i = 0; i < 3; i++)
        {
            slots.gameSlots[i] = new GameSlotPanel.GameSlot { levelLabel = A<UILabel>(Pg(controller), "Level" + i), playedLabel = A<UILabel>(Pg(controller), "Played" + i) };
            Btn(Pg(controller), "Play" + i, slots, "ClickPlay" + i);
            Btn(Pg(controller), "Clear" + i, slots, "ClickClear" + i);
        }
        LevelSelect();
        Frames();

        panels.currentPanelController = controller;
        Frames();
        Assert.Equal(new[] { "Level 1", "Level 3", "Level 2" }, Array.ConvertAll(slots.gameSlots, g => g.levelLabel.text));
        Assert.Equal(new[] { "0:00", "1:02:03", "1:23" }, Array.ConvertAll(slots.gameSlots, g => g.playedLabel.text));
        Click(controller, "Clear2");
        Assert.Equal("Level 1", slots.gameSlots[2].levelLabel.text);
        Assert.Equal("0:00", slots.gameSlots[2].playedLabel.text);

        Click(controller, "Play1");
        Frames();
        Assert.Equal(LevelName.Level3, ProgressManager.GetInstance.GetLevel());
        Assert.True(Shown(panels.levelSelectPanelController));
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- 4. level select and locked levels, 5. loading ----

    static LevelSelectPanelController LevelSelect(params LevelName[] loadAndPlay)
    {
        var select = PanelManager.GetInstance.levelSelectPanelController = Page<LevelSelectPanelController>("LevelSelect");
        var strip = A<UIPanel>(Pg(select), "Strip").gameObject;
        select.draggablePanel = strip.AddComponent<UIDraggablePanel>();
        select.levelGrid = A<UIGrid>(strip, "Grid");
        select.levelGrid.gameObject.AddComponent<BoxCollider>();
        select.backButton = A<UIDraggingKeys>(Pg(select), "Back");
        GameObject button = Prefab("LevelButton");
        var level = button.AddComponent<LevelSelectButton>();
        level.Levelname = A<UILabel>(button, "Name");
        level.Levelname.gameObject.AddComponent<UILocalize>();
        level.BestTimeLabel = A<UILabel>(button, "BestTime");
        level.ScoreLabel = A<UILabel>(button, "Score");
        foreach (Type t in new[] { typeof(UIPanel), typeof(BoxCollider), typeof(UIButton), typeof(UIDraggingKeys), typeof(UIFBFriendLevelFiller) })
            button.AddComponent(t);
        select.levelbuttonPrefab = button;
        select.levelDescriptors = new LevelSelectDescriptor[loadAndPlay.Length / 2];
        for (int i = 0; i < select.levelDescriptors.Length; i++)
            select.levelDescriptors[i] = new LevelSelectDescriptor { loadLevel = loadAndPlay[2 * i], playLevel = loadAndPlay[2 * i + 1] };
        return select;
    }

    [Fact]
    public void LevelSelectShowsEachLevelLocksTheUnreachedAndLoadsTheClickedOneBehindTheSponsorMessage()
    {
        VALVAVELStore.SetBool("SlotSerializer.PermaUNLOCKED_KEYLevel1.0", true);
        VALVAVELStore.SetInt("SlotSerializer.PermaBESTRANK_KEYLevel1.0", 120);
        VALVAVELStore.SetLong("SlotSerializer.PermaBESTTIME_KEYLevel1.0", 83000);
        PanelManager panels = Boot();
        var select = LevelSelect(LevelName.Cutscene1, LevelName.Level1, LevelName.Cutscene2, LevelName.Level2, LevelName.Cutscene3, LevelName.Level3);
        Level(LevelName.Cutscene1, SceneType.Cutscene);
        Frames();

        panels.currentPanelController = select;
        Frames();
        Transform grid = select.levelGrid.transform;
        Assert.Equal(3, grid.childCount);
        LevelSelectButton first = grid.GetChild(0).GetComponent<LevelSelectButton>(), locked = grid.GetChild(2).GetComponent<LevelSelectButton>();
        Assert.Equal(new[] { "Level 1", "1:23", "120" }, new[] { first.Levelname.text, first.BestTimeLabel.text, first.ScoreLabel.text });
        Assert.Equal(Color.white, first.Levelname.color);
        Assert.Same(first.gameObject, UICamera.selectedObject);
        Assert.Equal("locked.label", locked.Levelname.text);
        Assert.Equal(Color.grey, locked.Levelname.color);
        Click(locked.gameObject);
        Frames();
        Assert.Same(select, panels.currentPanelController);

        Click(first.gameObject);
        Frames(1);
        Assert.True(Shown(panels.loadingPanelController));
        Assert.Equal("sponsor_label", Text(panels.loadingPanelController, "Message"));
        PlayerLoop.Run(0.5f);
        Assert.Equal("Cutscene1", Application.loadedLevelName);
        Assert.False(Shown(panels.loadingPanelController) || Shown(select));
        Assert.Equal(1, VALVAVELStore.GetInt(AdManager.SKIPPED_KEY, 0));
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void LockedLevelLoadsOnceBoughtElseReturnsToTheMainMenu()
    {
        PanelManager panels = Boot();
        SceneLoadManager loader = SceneLoadManager.GetInstance;
        var locked = panels.lockedLevelPanelController = Page<LockedLevelPanelController>("LockedLevel");
        panels.mainMenuPanelController = Page<PanelController>("MainMenu");
        Level(LevelName.MainMenu, SceneType.MainMenu);
        Level(LevelName.Level1, SceneType.Normal, LevelName.Cutscene2, () => new GameObject("Input").AddComponent<PlayerInputManager>().enabled = false);
        Level(LevelName.Cutscene2, SceneType.Cutscene);
        Load(LevelName.Level1);

        loader.NextLevel();
        Frames(1);
        Assert.Equal("loading_label", Text(panels.loadingPanelController, "Message"));
        Frames();
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.True(Shown(locked));
        PlayerLoop.TapKey(KeyCode.Escape);
        PlayerLoop.Run(0.5f);
        Assert.Equal("MainMenu", Application.loadedLevelName);

        loader.LoadLevel(LevelName.Cutscene2);
        Frames();
        Assert.Same(locked, panels.currentPanelController);
        PlayerLoop.TapKey(KeyCode.Escape);
        PlayerLoop.Run(0.5f);
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Assert.True(Shown(panels.mainMenuPanelController) && !Shown(locked));

        loader.LoadLevel(LevelName.Cutscene2);
        loader.MarkLevelAvailable(LevelName.Cutscene2);
        panels.ClosePanel();
        PlayerLoop.Run(0.5f);
        Assert.Equal("Cutscene2", Application.loadedLevelName);
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- 5. level complete, puzzle summary ----

    [Fact]
    public void LevelCompleteShowsTimesScoresAndFriendsAndRetriesOrContinues()
    {
        VALVAVELStore.SetInt("SlotSerializer.PermaBESTRANK_KEYLevel1.0", 900);
        PanelManager panels = Boot();
        var complete = panels.levelCompletePanelController = Page<LevelCompletePanelController>("LevelComplete");
        GameObject page = Pg(complete);
        complete.levelName = A<UILabel>(page, "Name");
        complete.currTimeTaken = A<UILabel>(page, "Time");
        complete.currScore = A<UILabel>(page, "Score");
        complete.bestScore = A<UILabel>(page, "BestScore");
        complete.twitterButton = Btn(page, "Twitter", complete, "ClickTwitter").GetComponent<UIButton>();
        Btn(page, "Retry", complete, "ClickRetry");
        Btn(page, "Continue", complete, "ClickContinue");
        var friends = page.AddComponent<UIFBFriendLevelFiller>();
        friends.friendGrid = A<UIGrid>(page, "Friends");
        GameObject row = friends.friendButtonPrefab = Prefab("FriendRow");
        var friend = row.AddComponent<FriendButton>();
        friend.rankSprite = A<UISprite>(row, "Rank");
        friend.orderLabel = A<UILabel>(row, "Order");
        friend.nameLabel = A<UILabel>(row, "Name");
        friend.scoreLabel = A<UILabel>(row, "Score");
        Level(LevelName.Level1, SceneType.Normal, LevelName.Tutorial, () => new GameObject("Input").AddComponent<PlayerInputManager>().enabled = false);
        Level(LevelName.Tutorial);
        Frames();
        RankingManager.GetInstance.SendMessage("CreateDebugData");
        Load(LevelName.Level1);

        ProgressManager progress = ProgressManager.GetInstance;
        progress.StartPuzzle(PuzzleIdentifier.OneA);
        progress.FinishPuzzle(new ProgressManager.PuzzleData { score = 450, medals = 2 });
        progress.FinishLevel();
        panels.currentPanelController = complete;
        Frames();
        Assert.Equal(new[] { "Level 1 Completed!", "0:00", "450", "900" }, new[] { complete.levelName.text, complete.currTimeTaken.text, complete.currScore.text, complete.bestScore.text });
        FriendButton shown = friends.friendGrid.GetComponentInChildren<FriendButton>();
        Assert.Equal(new[] { "1", "Debugging", "90210" }, new[] { shown.orderLabel.text, shown.nameLabel.text, shown.scoreLabel.text });

        Click(complete.twitterButton.gameObject);
        Assert.False(complete.twitterButton.isEnabled);
        Click(complete, "Retry");
        PlayerLoop.Run(0.5f);
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.Equal(1, VALVAVELStore.GetInt(AdManager.SKIPPED_KEY, 0));
        Assert.False(Shown(complete));

        panels.currentPanelController = complete;
        Frames();
        Assert.True(complete.twitterButton.isEnabled);
        Click(complete, "Continue");
        PlayerLoop.Run(0.5f);
        Assert.Equal("Tutorial", Application.loadedLevelName);
        Assert.Empty(PlayerLoop.exceptions);
    }

    static AirlockDoor Door(string name, float x)
    {
        var door = new GameObject(name).AddComponent<AirlockDoor>();
        door.transform.position = new Vector3(x, 0f, 0f);
        A<Transform>(door.gameObject, "Slider").position = new Vector3(x + 2f, 0f, 0f);
        return door;
    }

    static void PassThrough(AirlockDoor door)
    {
        door.SendMessage("OnTriggerEnter", ActorCasey.currInstance.collider);
        door.SendMessage("OnTriggerEnter", ActorSphynx.currInstance.collider);
    }

    [Fact]
    public void PuzzleSummaryShowsTheRunAndRetriesFromTheEntranceOrContinues()
    {
        PanelManager panels = Boot();
        var summary = panels.puzzleSummaryPanelController = Page<PuzzleSummaryPanelController>("PuzzleSummary");
        GameObject page = Pg(summary);
        summary.puzzleTitle = A<UILabel>(page, "Title").gameObject.AddComponent<UILocalize>();
        summary.LabelLivesUsed = A<UILabel>(page, "Lives");
        summary.LabelScore = A<UILabel>(page, "Score");
        summary.LabelTime = A<UILabel>(page, "Time");
        summary.twitterButton = A<UIButton>(page, "Twitter");
        Btn(page, "Retry", summary, "ClickRetry");
        Btn(page, "Continue", summary, "ClickContinue");
        summary.medalSpriteNames = new[] { "bronze", "silver", "gold" };
        for (int i = 0; i < 3; i++) summary.medals[i] = A<UISprite>(page, "Medal" + i);
        page.AddComponent<UIFBFriendPuzzleFiller>();
        Level(LevelName.Level1, SceneType.Normal, LevelName.Tutorial, () =>
        {
            Heroes();
            var puzzle = new GameObject("PuzzleOneA").AddComponent<PuzzleObserver>();
            puzzle.puzzleIdentifier = PuzzleIdentifier.OneA;
            puzzle.Entrance = Door("Entrance", 10f);
            puzzle.Exit = Door("Exit", 30f);
            puzzle.PuzzleConfig = new PuzzleObserver.PuzzleScoreRange { PerfectTime = 60f, Deaths = 0 };
        });
        Load(LevelName.Level1);

        var observer = (PuzzleObserver)UnityEngine.Object.FindObjectOfType(typeof(PuzzleObserver));
        PassThrough(observer.Entrance);
        PassThrough(observer.Exit);
        Frames();
        Assert.True(Shown(summary));
        Assert.Equal("One A", summary.puzzleTitle.GetComponent<UILabel>().text);
        Assert.Equal("0", summary.LabelLivesUsed.text);
        Assert.StartsWith("99999", summary.LabelScore.text);
        Assert.Equal(summary.medalSpriteNames, Array.ConvertAll(summary.medals, m => m.spriteName));
        Assert.True(AchievementsManager.GetInstance.AchievementsTable.Achievements.Find(a => a.Title == "Perfect OneA").IsUnlocked);

        Click(summary, "Retry");
        PlayerLoop.Run(0.5f);
        Assert.Equal(7f, ActorCasey.currInstance.transform.position.x, 3);
        Transform slider = GameObject.Find("Entrance").transform.Find("Slider");
        Assert.Equal(0f, slider.position.y);
        PlayerLoop.Run(1.5f);
        Assert.True(slider.position.y < 0f);

        observer = (PuzzleObserver)UnityEngine.Object.FindObjectOfType(typeof(PuzzleObserver));
        PassThrough(observer.Exit);
        Frames();
        Click(summary, "Continue");
        Frames();
        Assert.False(Shown(summary));
        Assert.True(observer == null);
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- 6. achievements ----

    [Fact]
    public void ReportedProgressUnlocksAnAchievementThePopupShowsItAndTheListMarksIt()
    {
        PanelManager panels = Boot();
        panels.tutorialPanelController = Page<TutorialPanelController>("Tutorial");
        var popup = panels.achievementUnlockedPanelController = Page<AchievementUnlockedPanelController>("AchievementUnlocked", true);
        popup.earlyCycle = true;
        popup.secondsToDisplay = 2f;
        var unlocked = Pg(popup).AddComponent<AchievementUnlockedPanel>();
        unlocked.Title = A<UILabel>(Pg(popup), "Title");
        unlocked.Icon = A<UISprite>(Pg(popup), "Icon");
        var list = Page<AchievementsPanelController>("Achievements");
        var scroll = A<UIPanel>(Pg(list), "Scroll").gameObject;
        list.achievementsRoot = scroll.AddComponent<UIDraggablePanel>();
        list.achievmentGrid = A<UIGrid>(scroll, "Grid");
        list.achievmentGrid.gameObject.AddComponent<BoxCollider>();
        list.backButton = A<UIDraggingKeys>(Pg(list), "Back");
        GameObject button = list.achievementButtonPrefab = Prefab("AchievementButton");
        var achievement = button.AddComponent<AchievementButton>();
        achievement.tileLabel = A<UILabel>(button, "Title");
        achievement.requirementLabel = A<UILabel>(button, "Requirement");
        achievement.unlockedSprite = A<UISprite>(button, "Icon");
        button.AddComponent<UIDraggingKeys>();
        ActorCasey casey = Hero<ActorCasey>("Casey");
        new GameObject("Tutorial zone", typeof(BoxCollider)).AddComponent<TriggerTutorial>().SendMessage("OnTriggerEnter", casey.collider);
        Frames();

        PlayerLoop.Run(0.2f);
        Assert.True(Shown(panels.tutorialPanelController) && Shown(popup));
        Assert.Equal("Student", unlocked.Title.text);
        Assert.Equal("icon_achievement_ViewTutorials", unlocked.Icon.spriteName);
        Assert.True(casey.IsCelebrating);
        PlayerLoop.Run(2f);
        Assert.False(Shown(popup));
        Assert.True(Shown(panels.tutorialPanelController));

        panels.currentPanelController = list;
        Frames();
        AchievementButton[] buttons = list.achievmentGrid.GetComponentsInChildren<AchievementButton>();
        Assert.Equal(AchievementsManager.GetInstance.AchievementsTable.Achievements.Count, buttons.Length);
        Assert.Equal(new[] { "Student" }, Array.ConvertAll(Array.FindAll(buttons, b => b.unlockedSprite.enabled), b => b.tileLabel.text));
        Assert.Equal("View a tutorial", buttons[0].requirementLabel.text);
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- 7. credits ----

    [Fact]
    public void CreditsRollFromTheirFileAfterTheFinalCutsceneAndFromOptionsWithABackButton()
    {
        PanelManager panels = Boot();
        var credits = panels.creditsPanelController = Page<CreditsPanelController>("Credits");
        GameObject page = Pg(credits);
        credits.backButton = A<BackButton>(page, "Back");
        var roll = page.AddComponent<CreditsPanel>();
        roll.creditSource = (TextAsset)Resources.Load("credits.json", typeof(TextAsset));
        roll.window = page.GetComponent<UIPanel>();
        roll.window.clipRange = new Vector4(0f, 0f, 800f, 600f);
        roll.scrollRoot = A<UIGrid>(page, "Lines");
        roll.scrollRoot.arrangement = UIGrid.Arrangement.Vertical;
        roll.linePrefab = Prefab("Line");
        Internal(roll.linePrefab, "CredistLine", "label", A<UILabel>(roll.linePrefab, "Label"));
        var options = Page<PanelController>("Options");
        A<UIOpenPanel>(Pg(options), "Credits").panelController = credits;
        new GameObject("Main Camera", typeof(Camera));
        var sequence = new GameObject("Cutscene").AddComponent<CutsceneSequence>();
        sequence.cutsceneCamera = A<Camera>(sequence.gameObject, "Cutscene Camera");
        sequence.cutsceneElements = new CutsceneElement[] { A<RollCredits>(sequence.gameObject, "Roll") };
        sequence.cutsceneElements[0].secondsDuration = 30f;
        Frames();

        Assert.True(Shown(credits));
        Assert.False(Shown(credits.backButton.gameObject));
        UILabel[] lines = roll.scrollRoot.GetComponentsInChildren<UILabel>();
        Assert.Equal(new[] { "Credits", "Casey & Sphynx", "Made with Unity and NGUI", "Thanks for playing!" }, Array.ConvertAll(lines, l => l.text));
        Assert.Equal(new[] { 47f, 37f, 27f, 1f }, Array.ConvertAll(lines, l => l.transform.localScale.x));
        float y = roll.scrollRoot.transform.localPosition.y;
        PlayerLoop.Run(1f);
        Assert.Equal(y + 70f, roll.scrollRoot.transform.localPosition.y, 0);

        panels.currentPanelController = options;
        Frames();
        Click(options, "Credits");
        Frames();
        Assert.True(Shown(credits));
        Assert.InRange(roll.scrollRoot.transform.localPosition.y, -300f, -295f);
        Assert.True(Shown(credits.backButton.gameObject));
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- 8. cutscene player ----

    /// <summary>
    /// Cutscene1 holds the main camera, a cutscene camera and the sequence A (freeze), A to B
    /// (move), C (freeze), a label shown while reached, the end; the cutscene page's tap skips.
    /// Loads it from boot.
    /// </summary>
    static GameObject CutsceneScene(params float[] durations)
    {
        PanelManager panels = Boot();
        panels.cutscenePanelController = Page<CutscenePanelController>("Cutscene");
        GameObject page = Pg(panels.cutscenePanelController);
        page.AddComponent<BoxCollider>();
        page.AddComponent<CutscenePanel>().cancelButton = A<UIButton>(page, "Cancel").gameObject;
        Level(LevelName.Level1);
        Level(LevelName.Cutscene1, SceneType.Cutscene, LevelName.Level1, () =>
        {
            new GameObject("Main Camera", typeof(Camera));
            GameObject s = new GameObject("Sequence");
            var sequence = s.AddComponent<CutsceneSequence>();
            sequence.cutsceneCamera = A<Camera>(s, "Cutscene Camera");
            Transform a = A<Transform>(s, "A"), b = A<Transform>(s, "B"), c = A<Transform>(s, "C");
            b.position = new Vector3(10f, 0f, 0f);
            c.position = new Vector3(0f, 5f, 0f);
            var atA = A<FreezeCamera>(s, "At A");
            var move = A<MoveCamera>(s, "A to B");
            var atC = A<FreezeCamera>(s, "At C");
            var show = A<ShowOrHideThings>(s, "Title");
            atA.atTransform = move.startTransform = a;
            move.endTransform = b;
            atC.atTransform = c;
            show.showLabel = A<UILabel>(show.gameObject, "Label");
            show.setToVisibleImmediately = true;
            sequence.cutsceneElements = new CutsceneElement[] { atA, move, atC, show, A<EndCutscene>(s, "End") };
            for (int i = 0; i < durations.Length; i++) sequence.cutsceneElements[i].secondsDuration = durations[i];
        });
        Frames();
        SceneLoadManager.GetInstance.LoadLevel(LevelName.Cutscene1);
        while (CutsceneSequence.currentCustsceneSequence == null) PlayerLoop.Step();
        return page;
    }

    static Vector3 CutsceneCamera() { return GameObject.Find("Cutscene Camera").transform.position; }
    static bool TitleShown() { return GameObject.Find("Label") != null; }

    [Fact]
    public void CutsceneRunsItsElementsInOrderForTheirDurationsAndThenLoadsTheNextLevelOnce()
    {
        GameObject page = CutsceneScene(1f, 2f, 1f, 1f, 1f);
        PlayerLoop.Run(0.5f);
        Assert.True(Shown(page));
        Assert.Equal("Level1", MusicSystem.GetInstance.currTrackName);
        Assert.Null(GameObject.Find("Main Camera"));
        Assert.Equal(Vector3.zero, CutsceneCamera());
        PlayerLoop.Run(1.5f);
        Assert.InRange(CutsceneCamera().x, 7f, 8f);
        PlayerLoop.Run(1.5f);
        Assert.Equal(new Vector3(0f, 5f, 0f), CutsceneCamera());
        Assert.False(TitleShown());
        PlayerLoop.Run(1f);
        Assert.True(TitleShown());
        PlayerLoop.Run(1f);
        Assert.False(TitleShown());
        Assert.Equal("Cutscene1", Application.loadedLevelName);
        PlayerLoop.Run(1.5f);
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void SkippingPastAMoveKeepsLaterDurationsAndSkippingTheEndOrCancellingLoadsOnce()
    {
        GameObject page = CutsceneScene(1f, 2f, 1f, 3f, 5f);
        PlayerLoop.Run(0.5f);
        Click(page);
        Assert.Equal(new Vector3(0f, 5f, 0f), CutsceneCamera());
        PlayerLoop.Run(2.5f);
        Assert.True(TitleShown());

        Click(page);
        Click(page);
        PlayerLoop.Run(0.5f);
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.Empty(PlayerLoop.exceptions);

        SceneLoadManager.GetInstance.LoadLevel(LevelName.Cutscene1);
        PlayerLoop.Run(1f);
        page.SendMessage("OnCancel");
        PlayerLoop.Run(0.5f);
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- 9. HUD ----

    /// <summary>
    /// The HUD page (face, lives, level gem label, touch controls, tooltip mount and prefab) and
    /// Level1 holding the heroes (a tooltip activator under Sphynx), a lever with a tooltip and a
    /// gem of 30. Loads Level1.
    /// </summary>
    static HUDPanel HudScene()
    {
        PanelManager panels = Boot();
        panels.hudPanelController = Page<HUDPanelController>("HUD");
        GameObject page = Pg(panels.hudPanelController);
        var hud = page.AddComponent<HUDPanel>();
        hud.spriteLives = A<UISprite>(page, "Face");
        hud.labelLives = A<UILabel>(page, "Lives");
        A<UIGemUpdate>(page, "Gems");
        hud.touchControls = A<HUDTouchControlsPanel>(page, "Touch");
        hud.toolTipMount = A<UIAnchor>(page, "ToolTips");
        GameObject tip = Prefab("ToolTip");
        var container = hud.toolTipPrefab = tip.AddComponent<ToolTipContainer>();
        container.UseIcon = A<UISprite>(tip, "Icon");
        container.ThoughtBubble = A<UISprite>(tip, "Bubble");
        typeof(ToolTipContainer).GetField("localizer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(container, A<UILabel>(tip, "Text").gameObject.AddComponent<UILocalize>());
        Level(LevelName.Level1, SceneType.Normal, LevelName.Tutorial, () =>
        {
            Heroes(true);
            ActorSphynx sphynx = ActorSphynx.currInstance;
            sphynx.Head = A<Transform>(sphynx.gameObject, "Head");
            A<ToolTipActivator>(A<Transform>(sphynx.gameObject, "Detector").gameObject, "Activator").targetTypes = new[] { TargetType.ToolTip };
            var lever = new GameObject("Lever", typeof(BoxCollider)).AddComponent<Target>();
            lever.targetTypes = new[] { TargetType.SphynxHandles, TargetType.ToolTip };
            Internal(lever.gameObject, "ToolTipMount", "toolTipKey", "lever_tip");
            new GameObject("Gem", typeof(BoxCollider)).AddComponent<ItemGem>().Value = 30;
        });
        Load(LevelName.Level1);
        return hud;
    }

    [Fact]
    public void HudShowsLivesFaceGemsTooltipsAndTouchControls()
    {
        HUDPanel hud = HudScene();
        ActorCasey casey = ActorCasey.currInstance;
        ActorSphynx sphynx = ActorSphynx.currInstance;
        Assert.True(Shown(hud.gameObject));
        Assert.Equal("x 9", hud.labelLives.text);
        Assert.Equal("SphynxFace", hud.spriteLives.spriteName);
        Assert.True(Shown(hud.touchControls.gameObject));
        casey.SetLives(0);
        Assert.Equal("x 0", hud.labelLives.text);
        Assert.Equal("CaseyFaceDead", hud.spriteLives.spriteName);

        UILabel gems = hud.transform.Find("Gems").GetComponent<UILabel>();
        Assert.Equal("$^ x 0", gems.text);
        GameObject.Find("Gem").SendMessage("OnTriggerEnter", casey.collider);
        PlayerLoop.Run(0.3f);
        Assert.InRange(int.Parse(gems.text.Substring(5)), 1, 29);
        PlayerLoop.Run(1f);
        Assert.Equal("$^ x 30", gems.text);

        Target lever = GameObject.Find("Lever").GetComponent<Target>();
        ToolTipActivator activator = sphynx.GetComponentInChildren<ToolTipActivator>();
        activator.SendMessage("OnTriggerEnter", lever.collider);
        Frames();
        ToolTipContainer tip = hud.toolTipMount.GetComponentInChildren<ToolTipContainer>();
        Assert.Equal("hud_use", tip.UseIcon.spriteName);
        Assert.True(tip.ThoughtBubble.enabled);
        Assert.Equal("lever_tip", tip.GetComponentInChildren<UILocalize>().key);
        float y = tip.transform.position.y;
        sphynx.transform.position += Vector3.up;
        Frames();
        Assert.True(tip.transform.position.y > y);

        lever.targetTypes = new[] { TargetType.ToolTip };
        Frames();
        Assert.False(tip.ThoughtBubble.enabled || tip.UseIcon.enabled);
        lever.targetTypes = new[] { TargetType.SphynxHandles, TargetType.ToolTip };
        PlayerLoop.Run(1f);
        Assert.True(tip.ThoughtBubble.enabled && tip.UseIcon.enabled);

        activator.SendMessage("OnTriggerExit", lever.collider);
        PlayerLoop.Run(0.3f);
        Assert.Null(hud.toolTipMount.GetComponentInChildren<ToolTipContainer>());
        PanelManager.GetInstance.hudPanelController.SetTouchControls(false);
        Assert.False(Shown(hud.touchControls.gameObject));
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- 10. death and banter quips ----

    static DeathQuip Quip(string key, DeathType type, int weighting = 50, bool onGameOver = false)
    {
        return new DeathQuip { textKey = key, saidBy = QuipActor.Sphynx, deathType = type, weighting = weighting, onGameOver = onGameOver };
    }

    static DeathQuipPanel QuipScene()
    {
        PanelManager panels = Boot();
        var quips = panels.quipPanelController = Page<PanelController>("Quip", true);
        quips.earlyCycle = true;
        GameObject page = Pg(quips);
        var panel = page.AddComponent<DeathQuipPanel>();
        panel.quipLocalizer = A<UILabel>(page, "Text").gameObject.AddComponent<UILocalize>();
        panel.quipSprite = A<UISprite>(page, "Speaker");
        panel.spriteNames = new[] { "CaseyQuip", "SphynxQuip" };
        panel.nextBanterButton = Btn(page, "Next", panel, "ContinueBanter").GetComponent<UIButton>();
        panel.deathQuips = new[]
        {
            Quip("drowned", DeathType.Drowning), Quip("any_death", DeathType.Generic), Quip("impaled", DeathType.Impaled),
            Quip("game_over", DeathType.Generic, 50, true), Quip("in_sphynx_at_casey1", DeathType.Falling, 1000), Quip("in_sphynx_at_casey2", DeathType.Crushed, 0),
        };
        Level(LevelName.Level1, SceneType.Normal, LevelName.Tutorial, () => Hero<ActorCasey>("Casey"));
        Load(LevelName.Level1);
        return panel;
    }

    [Fact]
    public void DeathQuipIsPickedByWeightForTheDeathAndClosesByItself()
    {
        DeathQuipPanel quips = QuipScene();
        UILabel text = quips.quipLocalizer.GetComponent<UILabel>();
        SceneLevelRoot.Instance.MinorDeath(DeathType.Drowning);
        Frames();
        Assert.True(Shown(quips.gameObject));
        Assert.Contains(text.text, new[] { "drowned", "any_death" });
        Assert.Equal("SphynxQuip", quips.quipSprite.spriteName);
        Assert.False(Shown(quips.nextBanterButton.gameObject));
        PlayerLoop.Run(2.1f);
        Assert.False(Shown(quips.gameObject));

        var picked = new HashSet<string>();
        for (int i = 0; i < 40; i++)
        {
            quips.PickDeathQuip(QuipActor.Casey, DeathType.Drowning, true);
            picked.Add(text.text);
        }
        Assert.Equal(new HashSet<string> { "drowned", "any_death" }, picked);
        quips.PickDeathQuip(QuipActor.Casey, DeathType.Falling, true);
        Assert.Equal("in_sphynx_at_casey1", text.text);
        quips.PickDeathQuip(QuipActor.Casey, DeathType.Drowning, true);
        Assert.Equal("in_sphynx_at_casey2", text.text);
        quips.PickDeathQuip(QuipActor.Casey, DeathType.Impaled, false);
        Assert.Equal("game_over", text.text);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void BanterShowsEachQuipWithNextPausesAndEnds()
    {
        DeathQuipPanel quips = QuipScene();
        var trigger = new GameObject("Banter", typeof(BoxCollider)).AddComponent<TriggerBanter>();
        trigger.triggeredBy = new[] { QuipActor.Casey };
        trigger.banter = new List<Quip> { new Quip { textKey = "hello", saidBy = QuipActor.Casey }, new Quip { textKey = "meow", saidBy = QuipActor.Sphynx } };
        UILabel text = quips.quipLocalizer.GetComponent<UILabel>();

        trigger.SendMessage("OnTriggerEnter", ActorCasey.currInstance.collider);
        Frames();
        Assert.True(Shown(quips.gameObject));
        Assert.Equal("hello", text.text);
        Assert.Equal("CaseyQuip", quips.quipSprite.spriteName);
        Assert.Same(quips.nextBanterButton.gameObject, UICamera.selectedObject);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(trigger == null);
        Click(quips.nextBanterButton.gameObject);
        Assert.Equal("meow", text.text);
        PlayerLoop.Run(3f);
        Assert.True(Shown(quips.gameObject));
        Click(quips.nextBanterButton.gameObject);
        Frames();
        Assert.False(Shown(quips.gameObject));
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- 11. radial item menu, 12. shop ----

    static InventoryItem Item(InventoryCode code, QuipActor usedBy, bool passive = false, bool onlyCounted = false, int maxCount = 9)
    {
        var item = Prefab(code.ToString()).AddComponent<InventoryItem>();
        item.code = code;
        item.usedBy = usedBy;
        item.isPassive = passive;
        item.isOnlyCounted = onlyCounted;
        item.maxCount = maxCount;
        item.textKey = "item_" + code;
        item.spriteName = "icon_" + code;
        PlayerLoop.AddResource("Items/" + code, item);
        return item;
    }

    static ItemButton ItemButtonOn(GameObject go)
    {
        var button = go.AddComponent<ItemButton>();
        button.localize = A<UILabel>(go, "Name").gameObject.AddComponent<UILocalize>();
        button.sprite = A<UISprite>(go, "Sprite");
        button.quantityLabel = A<UILabel>(go, "Quantity");
        foreach (Type t in new[] { typeof(BoxCollider), typeof(UIButton), typeof(UIDraggingKeys) }) go.AddComponent(t);
        return button;
    }

    static ShopPanelController Shop()
    {
        var shop = PanelManager.GetInstance.shopPanelController = Page<ShopPanelController>("Shop");
        shop.tabPages = Array.ConvertAll((ShopTab[])Enum.GetValues(typeof(ShopTab)), tab => A<Transform>(Pg(shop), tab.ToString()).gameObject);
        return shop;
    }

    [Fact]
    public void RadialMenuListsTheHerosItemsEquipsAnOwnedOneOrSendsToTheShop()
    {
        Item(InventoryCode.Digging, QuipActor.Sphynx);
        Item(InventoryCode.Hanging, QuipActor.Sphynx);
        Item(InventoryCode.Taser, QuipActor.Sphynx, true);
        Item(InventoryCode.Flare, QuipActor.Casey);
        Item(InventoryCode.Gems, QuipActor.Sphynx, false, true);
        PanelManager panels = Boot();
        InventoryManager.GetInstance.SetCount(InventoryCode.Digging, 2);
        InventoryManager.GetInstance.SetCount(InventoryCode.Taser, 1);
        ShopPanelController shop = Shop();
        var radial = panels.radialMenuPanelController = Page<RadialMenuPanelController>("RadialMenu", true);
        var menu = Pg(radial).AddComponent<RadialMenuPanel>();
        menu.buttonParent = A<UIGrid>(Pg(radial), "Items");
        menu.deselectInventory = ItemButtonOn(A<Transform>(Pg(radial), "Unequip").gameObject);
        ItemButtonOn(menu.RadialButtonPrefab = Prefab("ItemButton"));
        Level(LevelName.Level1, SceneType.Normal, LevelName.Tutorial, () =>
        {
            Heroes();
            ActorSphynx sphynx = ActorSphynx.currInstance;
            sphynx.quipActor = QuipActor.Sphynx;
            sphynx.itemMount = A<Transform>(sphynx.gameObject, "Mouth");
            sphynx.currentlyUsing = sphynx.unequippedItem = A<Unequipped>(sphynx.gameObject, "Paws");
            sphynx.unequippedItem.textKey = "unequip";
        });
        Load(LevelName.Level1);
        ActorSphynx hero = ActorSphynx.currInstance;

        PlayerLoop.TapKey(KeyCode.Menu);
        Assert.True(Shown(radial) && GamepadMonitor.BlockInput);
        Assert.Same(hero, radial.openedBy);
        Assert.Equal("unequip", menu.deselectInventory.localize.GetComponent<UILabel>().text);
        ItemButton[] buttons = menu.buttonParent.GetComponentsInChildren<ItemButton>();
        Assert.Equal(new[] { "item_Taser", "item_Digging", "item_Hanging" }, Array.ConvertAll(buttons, b => b.localize.GetComponent<UILabel>().text));
        Assert.Equal(new[] { "1", "2", "0" }, Array.ConvertAll(buttons, b => b.quantityLabel.text));
        Assert.Equal("icon_Digging", buttons[1].sprite.spriteName);
        Assert.Equal(new[] { false, true, true }, Array.ConvertAll(buttons, b => b.GetComponent<UIButton>().isEnabled));

        Click(buttons[1].gameObject);
        PlayerLoop.Run(0.2f);
        Assert.False(Shown(radial) || GamepadMonitor.BlockInput);
        var held = (InventoryItem)hero.currentlyUsing;
        Assert.Equal(InventoryCode.Digging, held.code);
        Assert.Same(hero.itemMount, held.transform.parent);
        Assert.Empty(menu.buttonParent.GetComponentsInChildren<ItemButton>());

        PlayerLoop.TapKey(KeyCode.Menu);
        Click(menu.buttonParent.GetComponentsInChildren<ItemButton>()[2].gameObject);
        PlayerLoop.Run(0.2f);
        Assert.Same(shop, panels.currentPanelController);
        Assert.True(Shown(shop.tabPages[(int)ShopTab.Inventory]) && !Shown(shop.tabPages[(int)ShopTab.Currency]));
        Assert.False(Shown(radial) || GamepadMonitor.BlockInput);
        Assert.Same(held, hero.currentlyUsing);
        Assert.Empty(PlayerLoop.exceptions);
    }

    /// <summary>A shop button on a tab page, selling an item on the same object.</summary>
    static T ShopButton<T, TItem>(GameObject tab, string name, out TItem item) where T : UIShopButton where TItem : ShopItem
    {
        var button = A<T>(tab, name);
        button.gameObject.AddComponent<BoxCollider>();
        button.priceLabel = A<UILabel>(button.gameObject, "Price");
        button.quantityLabel = A<UILabel>(button.gameObject, "Quantity");
        button.item = item = button.gameObject.AddComponent<TItem>();
        return button;
    }

    [Fact]
    public void ShopSellsInventoryTheBatonAndCostumesForGemsOrTurnsToTheCurrencyTab()
    {
        InventoryItem flare = Item(InventoryCode.Flare, QuipActor.Casey, false, false, 2);
        InventoryItem baton = Item(InventoryCode.UpgradedBaton, QuipActor.Casey);
        PanelManager panels = Boot();
        InventoryManager.GetInstance.SetCount(InventoryCode.Gems, 130);
        ShopPanelController shop = Shop();
        GameObject items = shop.tabPages[(int)ShopTab.Inventory], costumes = shop.tabPages[(int)ShopTab.CaseyCostumes];
        ShopInventoryItem flareItem;
        ShopBatonItem batonItem;
        ShopCostumeItem costumeItem;
        UIShopButton flareButton = ShopButton<UIShopButton, ShopInventoryItem>(items, "Flare", out flareItem);
        flareItem.inventoryItem = flare;
        flareItem.gemValue = 30;
        UIShopButton batonButton = ShopButton<UIShopButton, ShopBatonItem>(items, "Baton", out batonItem);
        batonItem.inventoryItem = baton;
        batonItem.gemValue = 50;
        UIShopCostumeButton costumeButton = ShopButton<UIShopCostumeButton, ShopCostumeItem>(costumes, "Egyptian", out costumeItem);
        costumeButton.costumeItem = costumeItem;
        costumeItem.CostumeCode = Costume.EgyptianCasey;
        costumeItem.gemValue = 40;
        ActorCasey casey = Hero<ActorCasey>("Casey");
        casey.currentWeapon = A<WeaponItem>(casey.gameObject, "Baton");
        A<MeshRenderer>(casey.gameObject, "Casey_mesh_baton");
        A<MeshRenderer>(casey.gameObject, "GoldBaton").enabled = false;
        Frames();

        shop.currentShopTab = ShopTab.Inventory;
        panels.currentPanelController = shop;
        Frames();
        Assert.True(Shown(items) && !Shown(costumes));
        Assert.Equal("$^ 30", flareButton.priceLabel.text);
        Assert.Equal("0", flareButton.quantityLabel.text);

        Click(batonButton.gameObject);
        Assert.Equal(80, Gems());
        Assert.Equal(DeathType.CaseyUpgradedBaton, casey.currentWeapon.deathType);
        Assert.True(GameObject.Find("GoldBaton").renderer.enabled && !GameObject.Find("Casey_mesh_baton").renderer.enabled);

        for (int i = 0; i < 3; i++) Click(flareButton.gameObject);
        Frames();
        Assert.Equal(2, InventoryManager.GetInstance.GetCount(InventoryCode.Flare));
        Assert.Equal(20, Gems());
        Assert.Equal("2", flareButton.quantityLabel.text);

        shop.currentShopTab = ShopTab.CaseyCostumes;
        Frames();
        Click(costumeButton.gameObject);
        Frames();
        Assert.True(Shown(shop.tabPages[(int)ShopTab.Currency]) && !Shown(costumes));
        Assert.Equal(20, Gems());
        Assert.Equal(Costume.StandardCasey, ActorCasey.GetActiveCostume());

        InventoryManager.GetInstance.AddCount(InventoryCode.Gems, 100);
        shop.currentShopTab = ShopTab.CaseyCostumes;
        Frames();
        Click(costumeButton.gameObject);
        Click(costumeButton.gameObject);
        Assert.Equal(80, Gems());
        Assert.Equal(1, PlayerPrefs.GetInt("Costume.EgyptianCasey.unlocked"));
        Assert.Equal(Costume.EgyptianCasey, ActorCasey.GetActiveCostume());
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void BronzeAnkhRevivesCaseyWhenAffordedElseOffersTheCurrencyTab()
    {
        InventoryItem ankh = Item(InventoryCode.BronzeAnkh, QuipActor.Casey);
        PanelManager panels = Boot();
        InventoryManager.GetInstance.SetCount(InventoryCode.Gems, 10);
        ShopPanelController shop = Shop();
        DialogPanelController dialog = Dialog();
        panels.hudPanelController = Page<HUDPanelController>("HUD");
        var hud = Pg(panels.hudPanelController).AddComponent<HUDPanel>();
        hud.spriteLives = A<UISprite>(hud.gameObject, "Face");
        hud.labelLives = A<UILabel>(hud.gameObject, "Lives");
        panels.deathPanelController = Page<PanelController>("Death");
        ShopInventoryItem ankhItem;
        UIBronzeAnkhButton button = ShopButton<UIBronzeAnkhButton, ShopInventoryItem>(Pg(panels.deathPanelController), "Ankh", out ankhItem);
        button.shopBronzeAnkh = ankhItem;
        ankhItem.inventoryItem = ankh;
        ankhItem.gemValue = 20;
        Level(LevelName.Level1, SceneType.Normal, LevelName.Tutorial, () => Hero<ActorCasey>("Casey"));
        Load(LevelName.Level1);
        ActorCasey casey = ActorCasey.currInstance;
        casey.SetLives(0);

        panels.currentPanelController = panels.deathPanelController;
        Frames();
        Click(button.gameObject);
        Frames();
        Assert.True(Shown(dialog.yesButton) && Shown(dialog.noButton));
        Click(dialog.yesButton);
        Frames();
        Assert.Same(shop, panels.currentPanelController);
        Assert.True(Shown(shop.tabPages[(int)ShopTab.Currency]));
        Assert.Equal(10, Gems());

        InventoryManager.GetInstance.AddCount(InventoryCode.Gems, 50);
        panels.currentPanelController = panels.deathPanelController;
        Frames();
        Click(button.gameObject);
        Frames();
        Assert.Same(panels.hudPanelController, panels.currentPanelController);
        Assert.False(Shown(panels.deathPanelController));
        Assert.Equal("x 1", hud.labelLives.text);
        Assert.NotEqual("CaseyFaceDead", hud.spriteLives.spriteName);
        Assert.Equal(40, Gems());
        Assert.Equal(0, InventoryManager.GetInstance.GetCount(InventoryCode.BronzeAnkh));
        Assert.Empty(PlayerLoop.exceptions);
    }

    /// <summary>
    /// The store's products (Resources "UI/Shop": a 500-gem pack and the level pack), InappManager,
    /// and the shop open on its currency tab over the main menu, with the packs' buttons and restore.
    /// </summary>
    static ShopPanelController Store(out UIShopButton gems, out UIShopLevelButton levels)
    {
        IAP.testProducts.Add(new IAPProduct { productId = "gems500", price = "$0.99" });
        IAP.testProducts.Add(new IAPProduct { productId = "levels", price = "$2.99" });
        var gemPack = Prefab("Gems500").AddComponent<ShopCurrencyItem>();
        gemPack.ProductId = "gems500";
        gemPack.gemValue = 500;
        var levelPack = Prefab("LevelPack").AddComponent<ShopLevelItem>();
        levelPack.ProductId = "levels";
        PlayerLoop.AddResource("UI/Shop/Gems500", gemPack);
        PlayerLoop.AddResource("UI/Shop/LevelPack", levelPack);
        PanelManager panels = Boot();
        M<InappManager>();
        Dialog();
        ShopPanelController shop = Shop();
        GameObject tab = shop.tabPages[(int)ShopTab.Currency];
        ShopCurrencyItem unused;
        ShopLevelItem unusedLevels;
        gems = ShopButton<UIShopButton, ShopCurrencyItem>(tab, "Gems", out unused);
        gems.item = gemPack;
        levels = ShopButton<UIShopLevelButton, ShopLevelItem>(tab, "Levels", out unusedLevels);
        levels.levelItem = levelPack;
        A<UIRestoreIAP>(tab, "Restore");
        panels.mainMenuPanelController = Page<PanelController>("MainMenu");
        Frames();
        panels.currentPanelController = panels.mainMenuPanelController;
        panels.currentPanelController = shop;
        Frames();
        return shop;
    }

    [Fact]
    public void GemAndLevelPacksFailUnpaidAndDeliverOncePaid()
    {
        try
        {
            UIShopButton gems;
            UIShopLevelButton levels;
            ShopPanelController shop = Store(out gems, out levels);
            PanelManager panels = PanelManager.GetInstance;
            Assert.Equal("$0.99", gems.priceLabel.text);
            Assert.Equal("$2.99", levels.priceLabel.text);

            Click(gems.gameObject);
            Click(levels.gameObject);
            Frames();
            Assert.Equal(0, Gems());
            Assert.False(SceneLoadManager.GetInstance.IsLevelAvailable(LevelName.Level2));
            Assert.True(Shown(panels.dialogPanelController.okButton));
            Click(panels.dialogPanelController.okButton);
            Frames();
            Assert.Same(shop, panels.currentPanelController);

            IAP.testPurchaseAnswer = true;
            Click(gems.gameObject);
            Assert.Equal(500, Gems());
            Click(levels.gameObject);
            Frames();
            for (LevelName level = LevelName.Cutscene2; level <= LevelName.CutsceneFinal; level++)
                Assert.True(SceneLoadManager.GetInstance.IsLevelAvailable(level));
            Assert.Same(panels.mainMenuPanelController, panels.currentPanelController);
            RestartEngine();
            Assert.Equal(500, PlayerPrefs.GetInt("InventoryManager.Gems.count`"));
            Assert.Empty(PlayerLoop.exceptions);
        }
        finally { IAP.testPurchaseAnswer = false; IAP.testProducts.Clear(); }
    }

    [Fact]
    public void RestoreFindsTheLevelPackButNoGems()
    {
        try
        {
            IAP.testRestoredProductIds.AddRange(new[] { "gems500", "levels" });
            UIShopButton gems;
            UIShopLevelButton levels;
            ShopPanelController shop = Store(out gems, out levels);
            Click(shop.tabPages[(int)ShopTab.Currency].transform.Find("Restore").gameObject);
            Assert.True(SceneLoadManager.GetInstance.IsLevelAvailable(LevelName.CutsceneFinal));
            Assert.Equal(0, Gems());
            Assert.False(levels.levelItem.MayPurchase());
            Assert.Empty(PlayerLoop.exceptions);
        }
        finally { IAP.testProducts.Clear(); IAP.testRestoredProductIds.Clear(); }
    }

    /// <summary>The main menu, holding the promotion, loaded from boot.</summary>
    static DialogPanelController StartWithPromotion()
    {
        PanelManager panels = Boot();
        DialogPanelController dialog = Dialog();
        panels.mainMenuPanelController = Page<PanelController>("MainMenu");
        Level(LevelName.MainMenu, SceneType.MainMenu, LevelName.MainMenu, () => new GameObject("Promotion").AddComponent<Promotion>());
        Load(LevelName.MainMenu);
        PlayerLoop.Run(0.5f);
        return dialog;
    }

    [Fact]
    public void PromotionGivesGemsLevelsAndNoAdsOncePerInstall()
    {
        DialogPanelController dialog = StartWithPromotion();
        Assert.Equal(3000, Gems());
        Assert.Equal("You now have 3000 Gems and Level Pack, thanks to App of the Day", Text(dialog, "Message"));
        Assert.True(SceneLoadManager.GetInstance.IsLevelAvailable(LevelName.Level4));
        Assert.True(VALVAVELStore.GetBool(AdManager.DISABLE_ADS_KEY, false));
        Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(Promotion)));

        RestartEngine();
        dialog = StartWithPromotion();
        Assert.Equal(3000, Gems());
        Assert.False(Shown(dialog));
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- 13. menu buttons and tutorial triggers ----

    [Fact]
    public void RestartHelpLeaderboardAndRevisionButtons()
    {
        PanelManager panels = Boot();
        DialogPanelController dialog = Dialog();
        var pause = panels.pausePanelController = Page<ActorLockedPanelController>("Pause");
        panels.shopTutorialPanelController = Page<PanelController>("ShopTutorial");
        var tutorial = panels.tutorialPanelController = Page<TutorialPanelController>("Tutorial");
        tutorial.atlasPage = A<Transform>(Pg(tutorial), "Atlas").gameObject;
        tutorial.touchPage = A<Transform>(Pg(tutorial), "Touch").gameObject;
        A<UIRestartLevel>(Pg(pause), "Restart");
        A<UIHelpButton>(Pg(pause), "Help");
        A<UIOpenLeaderboard>(Pg(pause), "Leaderboard");
        A<UIRevision>(Pg(pause), "Revision");
        Level(LevelName.Level1);
        Load(LevelName.Level1);
        ProgressManager progress = ProgressManager.GetInstance;
        progress.SetPermanentProgressValue(ProgressCode.AtlasSeen, 1);
        progress.SetPermanentProgressValue(ProgressCode.TouchSeen, 1);

        panels.currentPanelController = pause;
        Frames();
        Assert.Equal("1.0.16", Text(pause, "Revision"));
        Click(pause, "Leaderboard");
        Frames();
        Assert.Same(pause, panels.currentPanelController);

        Click(pause, "Help");
        Frames();
        Assert.Same(tutorial, panels.currentPanelController);
        Assert.True(Shown(tutorial.atlasPage) && !Shown(tutorial.touchPage));
        Assert.Equal(1, progress.GetPermanentProgressValue(ProgressCode.AtlasSeen));
        Assert.Equal(0, progress.GetPermanentProgressValue(ProgressCode.TouchSeen));

        panels.currentPanelController = pause;
        Frames();
        Click(pause, "Restart");
        Frames();
        Click(dialog.noButton);
        Frames();
        Assert.Same(pause, panels.currentPanelController);
        Click(pause, "Restart");
        Frames();
        Click(dialog.yesButton);
        PlayerLoop.Run(0.5f);
        Assert.Equal(1, VALVAVELStore.GetInt(AdManager.SKIPPED_KEY, 0));
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.False(Shown(pause));
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void TutorialTriggerWaitsForAnActorAndShopTutorialShowsOnceForSphynx()
    {
        PanelManager panels = Boot();
        var tutorial = panels.tutorialPanelController = Page<TutorialPanelController>("Tutorial");
        ShopPanelController shop = Shop();
        var shopTutorial = panels.shopTutorialPanelController = Page<PanelController>("ShopTutorial", true);
        ActorCasey casey = Hero<ActorCasey>("Casey");
        ActorSphynx sphynx = Hero<ActorSphynx>("Sphynx");
        var zone = new GameObject("Tutorial zone", typeof(BoxCollider)).AddComponent<TriggerTutorial>();
        var shopZone = new GameObject("Shop zone", typeof(BoxCollider)).AddComponent<TriggerShopTutorial>();
        Frames();

        zone.SendMessage("OnTriggerEnter", new GameObject("Crate", typeof(BoxCollider)).collider);
        PlayerLoop.Run(0.2f);
        Assert.Null(panels.currentPanelController);
        zone.SendMessage("OnTriggerEnter", casey.collider);
        PlayerLoop.Run(0.2f);
        Assert.True(Shown(tutorial));
        panels.ClosePanel();

        shopZone.SendMessage("OnTriggerEnter", casey.collider);
        Frames();
        Assert.Null(panels.currentPanelController);
        shopZone.SendMessage("OnTriggerEnter", sphynx.collider);
        Frames();
        Assert.Same(shopTutorial, panels.currentPanelController);
        Assert.True(Shown(shop) && Shown(shopTutorial));
        panels.ClosePanel();
        panels.ClosePanel();
        shopZone.SendMessage("OnTriggerEnter", sphynx.collider);
        Frames();
        Assert.Null(panels.currentPanelController);
        Assert.Empty(PlayerLoop.exceptions);
    }
}
