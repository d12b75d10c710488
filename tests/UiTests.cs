using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Menus, panels, shop and achievements, driven through PanelManager and NGUI events.</summary>
public class UiTests : EngineTest
{
    // ---- what a boot scene and its pages hold ----

    /// <summary>The UI root: a UI camera with the back-key listener, and the PanelManager whose pages sit under it.</summary>
    static PanelManager UiRoot()
    {
        var root = Add<Transform>(Boot(), "UI Root (2D)").gameObject;
        new GameObject("Camera", typeof(Camera), typeof(UICamera), typeof(AndroidKeyListener)).transform.parent = root.transform;
        var panels = root.AddComponent<PanelManager>();
        panels.panelParent = root.transform;
        return panels;
    }

    /// <summary>A controller for panelName and its page: an inactive object with a UIPanel under panelParent.</summary>
    static T Page<T>(PanelManager panels, string panelName, out GameObject page) where T : PanelController
    {
        T controller = Add<T>(panels.gameObject, panelName + "Controller");
        controller.panelName = panelName;
        page = new GameObject(panelName, typeof(UIPanel));
        page.transform.parent = panels.panelParent;
        page.SetActive(false);
        return controller;
    }

    static T Add<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>A button whose click sends functionName to target, as a UIButtonMessage does.</summary>
    static GameObject Button(GameObject parent, string name, Component target, string functionName)
    {
        var message = Add<UIButtonMessage>(parent, name);
        message.target = target.gameObject;
        message.functionName = functionName;
        message.gameObject.AddComponent<BoxCollider>();
        message.gameObject.AddComponent<UIButton>();
        return message.gameObject;
    }

    /// <summary>The boot scene's root, kept across level loads; the managers sit under it.</summary>
    static GameObject Boot()
    {
        GameObject boot = GameObject.Find(SceneLoadManager.BOOT_SCENE);
        if (boot == null)
            (boot = new GameObject(SceneLoadManager.BOOT_SCENE)).AddComponent<PersistentObject>();
        return boot;
    }

    /// <summary>Adds a component of the game's that is not public and sets one of its fields, as the inspector does.</summary>
    static Component Internal(GameObject go, string type, string field, object value)
    {
        Component c = go.AddComponent(Type.GetType(type + ", Game"));
        c.GetType().GetField(field).SetValue(c, value);
        return c;
    }

    static T Manager<T>() where T : Component { return Add<T>(Boot(), typeof(T).Name); }

    /// <summary>A prefab: an object under an inactive holder, so that it is not live but its copies are.</summary>
    static GameObject Prefab(string name)
    {
        var holder = Add<Transform>(Boot(), "Prefabs").gameObject;
        holder.SetActive(false);
        return Add<Transform>(holder, name).gameObject;
    }

    /// <summary>A level as its scene holds it: a SceneLevelRoot of its type.</summary>
    static void Level(LevelName level, SceneType type = SceneType.Normal, LevelName next = LevelName.MainMenu, Action holds = null)
    {
        PlayerLoop.RegisterLevel(level.ToString(), () =>
        {
            var root = new GameObject("SceneLevelRoot").AddComponent<SceneLevelRoot>();
            root.sceneType = type;
            root.nextLevelName = next;
            if (holds != null) holds();
        });
    }

    /// <summary>A level's input manager, with no heroes and no pads: only what the reports read.</summary>
    static void Input() { new GameObject("PlayerInputManager").AddComponent<PlayerInputManager>().enabled = false; }

    static AdManager Ads()
    {
        return Settings(Manager<AdManager>());
    }

    /// <summary>A manager that reads the remote settings, with the default ones.</summary>
    static T Settings<T>(T manager) where T : Component
    {
        if (Revisioning.GetInstance == null) Manager<Revisioning>();
        var settings = manager.GetComponent<CloudSettings>() ?? manager.gameObject.AddComponent<CloudSettings>();
        settings.fileName = "settings.json";
        settings.defaultSettings = (TextAsset)Resources.Load("settings.json", typeof(TextAsset));
        return manager;
    }

    static LoadingPanelController Loading(PanelManager panels, out GameObject page)
    {
        var loading = panels.loadingPanelController = Page<LoadingPanelController>(panels, "Loading", out page);
        loading.isBackButtonCapable = false;
        loading.localizeMessage = Add<UILabel>(page, "Message").gameObject.AddComponent<UILocalize>();
        return loading;
    }

    static MusicSystem Music(params string[] tracks)
    {
        var music = Manager<MusicSystem>();
        music.Tracks = new List<MusicSystem.MusicTrack>();
        foreach (string t in tracks)
        {
            music.Tracks.Add(new MusicSystem.MusicTrack { Name = t, Path = t.ToLower(), Volume = 1f });
            PlayerLoop.AddResource("Files/" + t.ToLower(), new AudioClip { name = t });
        }
        return music;
    }

    static void Frames(int n = 2) { for (int i = 0; i < n; i++) PlayerLoop.Step(); }

    static bool Shown(GameObject page) { return page.activeInHierarchy; }

    // ---- 1. panel navigation ----

    [Fact]
    public void PagesReplaceOverlaysSitOnTopPauseStopsTimeAndBackReturns()
    {
        PanelManager panels = UiRoot();
        MusicSystem music = Music("Menu");
        GameObject mainPage, optionsPage, pausePage;
        var main = Page<PanelController>(panels, "MainMenu", out mainPage);
        main.musicTrack = "Menu";
        panels.mainMenuPanelController = main;
        var options = Page<PanelController>(panels, "Options", out optionsPage);
        var pause = Page<ActorLockedPanelController>(panels, "Pause", out pausePage);
        pause.isOverlay = pause.isPausing = true;
        Add<UIOpenPanel>(mainPage, "OptionsButton").panelController = options;
        Add<BoxCollider>(optionsPage, "Back").gameObject.AddComponent<BackButton>();
        Frames();

        panels.currentPanelController = main;
        Frames();
        Assert.True(Shown(mainPage));
        Assert.Equal("Menu", music.currTrackName);
        Assert.True(music.audio.isPlaying);

        UICamera.Click(mainPage.transform.Find("OptionsButton").gameObject);
        Frames();
        Assert.False(Shown(mainPage));
        Assert.True(Shown(optionsPage));

        panels.currentPanelController = pause;
        Frames();
        Assert.True(Shown(optionsPage) && Shown(pausePage));
        Assert.Equal(0f, Time.timeScale);

        PlayerLoop.TapKey(KeyCode.Escape);
        Frames();
        Assert.False(Shown(pausePage));
        Assert.True(Shown(optionsPage));
        Assert.Equal(1f, Time.timeScale);

        UICamera.Click(optionsPage.transform.Find("Back").gameObject);
        Frames();
        Assert.Same(main, panels.currentPanelController);
        Assert.True(Shown(mainPage));
        Assert.False(Shown(optionsPage));
        Assert.Empty(PlayerLoop.exceptions);
    }

    static DialogPanelController Dialog(PanelManager panels, out GameObject page)
    {
        var dialog = panels.dialogPanelController = Page<DialogPanelController>(panels, "Dialog", out page);
        dialog.isOverlay = true;
        dialog.localizeTitle = Add<UILabel>(page, "Title").gameObject.AddComponent<UILocalize>();
        dialog.localizeMessage = Add<UILabel>(page, "Message").gameObject.AddComponent<UILocalize>();
        dialog.okButton = Button(page, "OK", dialog, "ClickYes");
        dialog.yesButton = Button(page, "Yes", dialog, "ClickYes");
        dialog.noButton = Button(page, "No", dialog, "ClickNo");
        return dialog;
    }

    [Fact]
    public void DialogShowsYesNoOrOkAndRunsOnlyTheChosenCallback()
    {
        PanelManager panels = UiRoot();
        GameObject page;
        DialogPanelController dialog = Dialog(panels, out page);
        Frames();
        var said = new List<string>();

        panels.OpenDialog("Restart Level", "Are you sure?", () => said.Add("yes"), () => said.Add("no"), () => said.Add("cancel"));
        Frames();
        Assert.True(Shown(page));
        Assert.Equal("Are you sure?", page.transform.Find("Message").GetComponent<UILabel>().text);
        Assert.True(Shown(dialog.yesButton) && Shown(dialog.noButton));
        Assert.False(Shown(dialog.okButton));
        Assert.Same(dialog.yesButton, UICamera.selectedObject);
        UICamera.Click(dialog.noButton);
        Frames();
        Assert.False(Shown(page));
        Assert.Equal(new[] { "no" }, said);

        panels.OpenDialog("Note", "Saved", () => said.Add("ok"), null, () => said.Add("cancel"));
        Frames();
        Assert.True(Shown(dialog.okButton));
        Assert.False(Shown(dialog.yesButton) || Shown(dialog.noButton));
        PlayerLoop.TapKey(KeyCode.Escape);
        Frames();
        Assert.False(Shown(page));
        Assert.Equal(new[] { "no", "cancel" }, said);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void CallbackThatOpensAnotherDialogKeepsItOpenWithItsOwnCallbacks()
    {
        PanelManager panels = UiRoot();
        GameObject page;
        DialogPanelController dialog = Dialog(panels, out page);
        Frames();
        bool secondYes = false;

        panels.OpenDialog("Purchase Failure", "Purchase More?", () => panels.OpenDialog("Shop", "Buy gems?", () => secondYes = true, () => { }), () => { });
        Frames();
        UICamera.Click(dialog.yesButton);
        Frames();
        Assert.True(Shown(page));
        Assert.Same(dialog, panels.currentPanelController);
        Assert.Equal("Buy gems?", page.transform.Find("Message").GetComponent<UILabel>().text);

        UICamera.Click(dialog.yesButton);
        Frames();
        Assert.True(secondYes);
        Assert.False(Shown(page));
    }

    // ---- 2. main menu and options ----

    [Fact]
    public void MainMenuDisablesTheLeaderboardButton()
    {
        PanelManager panels = UiRoot();
        GameObject page;
        panels.mainMenuPanelController = Page<PanelController>(panels, "MainMenu", out page);
        var menu = page.AddComponent<MainMenuPanel>();
        menu.leaderboardButton = Add<UIButton>(page, "Leaderboard");
        Frames();

        panels.currentPanelController = panels.mainMenuPanelController;
        Frames();
        Assert.True(Shown(page));
        Assert.False(menu.leaderboardButton.isEnabled);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void OptionsStoreVolumesTutorialsAndPlayersAndShowCreditsOnlyOnTheTitleScreen()
    {
        SoundSystem sound = Manager<SoundSystem>();
        MusicSystem music = Music();
        ProgressManager progress = Manager<ProgressManager>();
        PanelManager panels = UiRoot();
        GameObject page, pausePage;
        var optionsController = Page<PanelController>(panels, "Options", out page);
        optionsController.isOverlay = true;
        var pause = Page<PanelController>(panels, "Pause", out pausePage);
        pause.isPausing = true;
        var options = page.AddComponent<OptionsPanel>();
        options.soundSlider = Add<UISlider>(page, "SFX");
        options.soundSlider.eventReceiver = page;
        options.soundSlider.functionName = "OnSoundChange";
        options.musicSlider = Add<UISlider>(page, "Music");
        options.musicSlider.eventReceiver = page;
        options.musicSlider.functionName = "OnMusicChange";
        options.tutorialCheckbox = Add<UICheckbox>(page, "Tutorials");
        options.tutorialCheckbox.eventReceiver = page;
        options.tutorialCheckbox.functionName = "EnableTutorials";
        options.multiplayerCheckbox = Add<UICheckbox>(page, "CoOp");
        options.multiplayerCheckbox.eventReceiver = page;
        options.multiplayerCheckbox.functionName = "EnableMultiplayer";
        options.creditsButton = Add<UIButton>(page, "Credits");
        Frames();
        try
        {
            panels.currentPanelController = optionsController;
            Frames();
            Assert.Equal(0.75f, options.soundSlider.sliderValue);
            Assert.True(options.tutorialCheckbox.isChecked);
            Assert.False(options.multiplayerCheckbox.isChecked);
            Assert.True(Shown(options.creditsButton.gameObject));

            options.soundSlider.sliderValue = 0.3f;
            options.musicSlider.sliderValue = 0.5f;
            UICamera.Click(options.tutorialCheckbox.gameObject);
            UICamera.Click(options.multiplayerCheckbox.gameObject);
            Assert.Equal(0.3f, sound.globalVolume);
            Assert.Equal(0.5f, music.globalVolume);
            Assert.Equal(1, progress.GetPermanentProgressValue(ProgressCode.AtlasSeen));
            Assert.Equal(1, progress.GetPermanentProgressValue(ProgressCode.TouchSeen));
            Assert.Equal(2, PlayerInputManager.DesiredNumberOfPlayers);
            Assert.Equal(2, PlayerPrefs.GetInt(OptionsPanel.DESIRED_PLAYERS_KEY));

            panels.ClosePanel();
            panels.currentPanelController = pause;
            panels.currentPanelController = optionsController;
            Frames();
            Assert.True(Shown(page));
            Assert.False(Shown(options.creditsButton.gameObject));
            Assert.False(options.tutorialCheckbox.isChecked);
            Assert.True(options.multiplayerCheckbox.isChecked);
        }
        finally
        {
            PlayerInputManager.DesiredNumberOfPlayers = 1;
        }
    }

    // ---- 3. save slots ----

    [Fact]
    public void SaveSlotsShowLevelAndTimeAndPlayOrClearASlot()
    {
        VALVAVELStore.SetInt("SlotSerializer.PermaLEVEL_KEY.1", (int)LevelName.Level3);
        VALVAVELStore.SetLong("SlotSerializer.PermaPLAYTIME_KEY.1", 3723000);
        VALVAVELStore.SetInt("SlotSerializer.PermaLEVEL_KEY.2", (int)LevelName.Level2);
        VALVAVELStore.SetLong("SlotSerializer.PermaPLAYTIME_KEY.2", 83000);
        ProgressManager progress = Manager<ProgressManager>();
        PanelManager panels = UiRoot();
        GameObject page, levelPage;
        var slotsController = Page<PanelController>(panels, "GameSlots", out page);
        var slots = page.AddComponent<GameSlotPanel>();
        for (int i = 0; i < 3; i++)
        {
            slots.gameSlots[i] = new GameSlotPanel.GameSlot { levelLabel = Add<UILabel>(page, "Level" + i), playedLabel = Add<UILabel>(page, "Played" + i) };
            Button(page, "Play" + i, slots, "ClickPlay" + i);
            Button(page, "Clear" + i, slots, "ClickClear" + i);
        }
        LevelSelect(panels, out levelPage);
        Frames();

        panels.currentPanelController = slotsController;
        Frames();
        Assert.Equal(new[] { "Level 1", "Level 3", "Level 2" }, Array.ConvertAll(slots.gameSlots, g => g.levelLabel.text));
        Assert.Equal(new[] { "0:00", "1:02:03", "1:23" }, Array.ConvertAll(slots.gameSlots, g => g.playedLabel.text));

        UICamera.Click(page.transform.Find("Clear2").gameObject);
        Assert.Equal("Level 1", slots.gameSlots[2].levelLabel.text);
        Assert.Equal("0:00", slots.gameSlots[2].playedLabel.text);

        UICamera.Click(page.transform.Find("Play1").gameObject);
        Frames();
        Assert.Equal(1, progress.gameSlot);
        Assert.Equal(LevelName.Level3, progress.GetLevel());
        Assert.Same(panels.levelSelectPanelController, panels.currentPanelController);
        Assert.True(Shown(levelPage));
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- 4. level select and locked levels ----

    [Fact]
    public void LevelSelectShowsEachLevelLocksTheUnreachedAndLoadsTheClickedOne()
    {
        VALVAVELStore.SetBool("SlotSerializer.PermaUNLOCKED_KEYLevel1.0", true);
        VALVAVELStore.SetInt("SlotSerializer.PermaBESTRANK_KEYLevel1.0", 120);
        VALVAVELStore.SetLong("SlotSerializer.PermaBESTTIME_KEYLevel1.0", 83000);
        Manager<ProgressManager>();
        Manager<SceneLoadManager>();
        Ads();
        PanelManager panels = UiRoot();
        GameObject page, loadingPage;
        LevelSelectPanelController select = LevelSelect(panels, out page,
            LevelName.Cutscene1, LevelName.Level1, LevelName.Cutscene2, LevelName.Level2, LevelName.Cutscene3, LevelName.Level3);
        Loading(panels, out loadingPage);
        Level(LevelName.Cutscene1, SceneType.Cutscene);
        Frames();

        panels.currentPanelController = select;
        Frames();
        Transform grid = select.levelGrid.transform;
        Assert.Equal(3, grid.childCount);
        LevelSelectButton first = grid.GetChild(0).GetComponent<LevelSelectButton>(), locked = grid.GetChild(2).GetComponent<LevelSelectButton>();
        Assert.Equal("Level 1", first.Levelname.text);
        Assert.Equal("1:23", first.BestTimeLabel.text);
        Assert.Equal("120", first.ScoreLabel.text);
        Assert.Equal(Color.white, first.Levelname.color);
        Assert.Same(first.gameObject, UICamera.selectedObject);
        Assert.Equal("locked.label", locked.Levelname.text);
        Assert.Equal(Color.grey, locked.Levelname.color);
        Assert.Equal("0", locked.ScoreLabel.text);

        UICamera.Click(locked.gameObject);
        Frames();
        Assert.Same(select, panels.currentPanelController);

        UICamera.Click(first.gameObject);
        PlayerLoop.Run(0.5f);
        Assert.Equal("Cutscene1", Application.loadedLevelName);
        Assert.Equal(LevelName.Cutscene1, SceneLoadManager.GetInstance.CurrLevelName);
        Assert.False(Shown(page));
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void LockedLevelLoadsOnceBoughtElseReturnsToTheMainMenu()
    {
        Manager<ProgressManager>();
        Manager<ReportingManager>();
        Manager<SoundSystem>();
        Manager<GameCamera>();
        SceneLoadManager loader = Manager<SceneLoadManager>();
        Ads();
        PanelManager panels = UiRoot();
        GameObject page, menuPage, loadingPage;
        var locked = panels.lockedLevelPanelController = Page<LockedLevelPanelController>(panels, "LockedLevel", out page);
        panels.mainMenuPanelController = Page<PanelController>(panels, "MainMenu", out menuPage);
        Loading(panels, out loadingPage);
        Level(LevelName.MainMenu, SceneType.MainMenu);
        Level(LevelName.Level1, SceneType.Normal, LevelName.Cutscene2, Input);
        Level(LevelName.Cutscene2, SceneType.Cutscene);
        Frames();
        loader.LoadLevel(LevelName.Level1);
        PlayerLoop.Run(0.5f);

        loader.NextLevel();
        Frames();
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.True(Shown(page));
        PlayerLoop.TapKey(KeyCode.Escape);
        PlayerLoop.Run(0.5f);
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Assert.True(Shown(menuPage));

        loader.LoadLevel(LevelName.Cutscene2);
        Frames();
        Assert.Same(locked, panels.currentPanelController);
        PlayerLoop.TapKey(KeyCode.Escape);
        PlayerLoop.Run(0.5f);
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Assert.False(Shown(page));
        Assert.True(Shown(menuPage));

        loader.LoadLevel(LevelName.Cutscene2);
        loader.MarkLevelAvailable(LevelName.Cutscene2);
        panels.ClosePanel();
        PlayerLoop.Run(0.5f);
        Assert.Equal("Cutscene2", Application.loadedLevelName);
        Assert.Empty(PlayerLoop.exceptions);
    }

    static LevelSelectPanelController LevelSelect(PanelManager panels, out GameObject page, params LevelName[] loadAndPlay)
    {
        var select = panels.levelSelectPanelController = Page<LevelSelectPanelController>(panels, "LevelSelect", out page);
        var strip = Add<UIPanel>(page, "Strip").gameObject;
        select.draggablePanel = strip.AddComponent<UIDraggablePanel>();
        select.levelGrid = Add<UIGrid>(strip, "Grid");
        select.levelGrid.gameObject.AddComponent<BoxCollider>();
        select.backButton = Add<UIDraggingKeys>(page, "Back");
        select.backButton.gameObject.AddComponent<BackButton>();
        GameObject button = Prefab("LevelButton");
        var level = button.AddComponent<LevelSelectButton>();
        level.Levelname = Add<UILabel>(button, "Name");
        level.Levelname.gameObject.AddComponent<UILocalize>();
        level.BestTimeLabel = Add<UILabel>(button, "BestTime");
        level.ScoreLabel = Add<UILabel>(button, "Score");
        level.BackPanel = Add<UISprite>(button, "Back");
        button.AddComponent<UIPanel>();
        button.AddComponent<BoxCollider>();
        button.AddComponent<UIButton>();
        button.AddComponent<UIDraggingKeys>();
        button.AddComponent<UIFBFriendLevelFiller>();
        select.levelbuttonPrefab = button;
        select.levelDescriptors = new LevelSelectDescriptor[loadAndPlay.Length / 2];
        for (int i = 0; i < select.levelDescriptors.Length; i++)
            select.levelDescriptors[i] = new LevelSelectDescriptor { loadLevel = loadAndPlay[2 * i], playLevel = loadAndPlay[2 * i + 1] };
        return select;
    }

    // ---- 5. loading, level complete, puzzle summary ----

    [Fact]
    public void LoadingShowsTheSponsorMessageAndRunsTheInterstitialOnlyWhenAsked()
    {
        Manager<ProgressManager>();
        Manager<SoundSystem>();
        Manager<GameCamera>();
        SceneLoadManager loader = Manager<SceneLoadManager>();
        Ads();
        PanelManager panels = UiRoot();
        GameObject page;
        LoadingPanelController loading = Loading(panels, out page);
        UILabel message = loading.localizeMessage.GetComponent<UILabel>();
        Level(LevelName.Level1);
        Frames();

        loader.LoadLevel(LevelName.Level1, true);
        Frames(1);
        Assert.True(Shown(page));
        Assert.Equal("sponsor_label", message.text);
        PlayerLoop.Run(0.5f);
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.False(Shown(page));
        Assert.Equal(1, VALVAVELStore.GetInt(AdManager.SKIPPED_KEY, 0));

        loader.LoadLevel(LevelName.Level1, false);
        Frames(1);
        Assert.Equal("loading_label", message.text);
        PlayerLoop.Run(0.5f);
        Assert.False(Shown(page));
        Assert.Equal(1, VALVAVELStore.GetInt(AdManager.SKIPPED_KEY, 0));
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void LevelCompleteShowsTimesScoresAndFriendsAndRetriesOrContinues()
    {
        VALVAVELStore.SetInt("SlotSerializer.PermaBESTRANK_KEYLevel1.0", 900);
        ProgressManager progress = Manager<ProgressManager>();
        Manager<ReportingManager>();
        Manager<SoundSystem>();
        Manager<GameCamera>();
        RankingManager ranking = Settings(Manager<RankingManager>());
        SceneLoadManager loader = Manager<SceneLoadManager>();
        Ads();
        PanelManager panels = UiRoot();
        GameObject page, loadingPage;
        Loading(panels, out loadingPage);
        var complete = panels.levelCompletePanelController = Page<LevelCompletePanelController>(panels, "LevelComplete", out page);
        complete.levelName = Add<UILabel>(page, "Name");
        complete.currTimeTaken = Add<UILabel>(page, "Time");
        complete.bestTimeTaken = Add<UILabel>(page, "BestTime");
        complete.currScore = Add<UILabel>(page, "Score");
        complete.bestScore = Add<UILabel>(page, "BestScore");
        complete.twitterButton = Button(page, "Twitter", complete, "ClickTwitter").GetComponent<UIButton>();
        Button(page, "Retry", complete, "ClickRetry");
        Button(page, "Continue", complete, "ClickContinue");
        var friends = page.AddComponent<UIFBFriendLevelFiller>();
        friends.friendGrid = Add<UIGrid>(page, "Friends");
        GameObject row = Prefab("FriendRow");
        var friendButton = row.AddComponent<FriendButton>();
        friendButton.rankSprite = Add<UISprite>(row, "Rank");
        friendButton.orderLabel = Add<UILabel>(row, "Order");
        friendButton.nameLabel = Add<UILabel>(row, "Name");
        friendButton.scoreLabel = Add<UILabel>(row, "Score");
        friends.friendButtonPrefab = row;
        Level(LevelName.Level1, SceneType.Normal, LevelName.Tutorial, Input);
        Level(LevelName.Tutorial);
        Frames();
        ranking.SendMessage("CreateDebugData");
        loader.LoadLevel(LevelName.Level1);
        PlayerLoop.Run(0.5f);

        progress.StartPuzzle(PuzzleIdentifier.OneA);
        progress.FinishPuzzle(new ProgressManager.PuzzleData { score = 450, medals = 2 });
        progress.FinishLevel();
        panels.currentPanelController = complete;
        Frames();
        Assert.Equal("Level 1 Completed!", complete.levelName.text);
        Assert.Equal("0:00", complete.currTimeTaken.text);
        Assert.Equal("450", complete.currScore.text);
        Assert.Equal("900", complete.bestScore.text);
        FriendButton shown = friends.friendGrid.GetComponentInChildren<FriendButton>();
        Assert.Equal("Debugging", shown.nameLabel.text);
        Assert.Equal("90210", shown.scoreLabel.text);
        Assert.Equal("1", shown.orderLabel.text);

        UICamera.Click(complete.twitterButton.gameObject);
        Assert.False(complete.twitterButton.isEnabled);
        UICamera.Click(page.transform.Find("Retry").gameObject);
        PlayerLoop.Run(0.5f);
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.Equal(1, VALVAVELStore.GetInt(AdManager.SKIPPED_KEY, 0));
        Assert.False(Shown(page));

        panels.currentPanelController = complete;
        Frames();
        Assert.True(complete.twitterButton.isEnabled);
        UICamera.Click(page.transform.Find("Continue").gameObject);
        PlayerLoop.Run(0.5f);
        Assert.Equal("Tutorial", Application.loadedLevelName);
        Assert.Empty(PlayerLoop.exceptions);
    }

    /// <summary>A hero standing still: the actor component only, not running.</summary>
    static T Hero<T>(string name, Vector3 at) where T : ActorPlayerChar
    {
        var hero = new GameObject(name, typeof(BoxCollider));
        hero.transform.position = at;
        T actor = hero.AddComponent<T>();
        actor.enabled = false;
        actor.CostumeMaterials = new List<CostumeMaterial>();
        return actor;
    }

    static AirlockDoor Door(string name, float x)
    {
        var door = new GameObject(name).AddComponent<AirlockDoor>();
        door.transform.position = new Vector3(x, 0f, 0f);
        Add<Transform>(door.gameObject, "Slider").position = new Vector3(x + 2f, 0f, 0f);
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
        Manager<ProgressManager>();
        Manager<ReportingManager>();
        Manager<SoundSystem>();
        Manager<GameCamera>();
        Manager<AchievementsManager>();
        Settings(Manager<RankingManager>());
        SceneLoadManager loader = Manager<SceneLoadManager>();
        Ads();
        PanelManager panels = UiRoot();
        GameObject page, loadingPage;
        Loading(panels, out loadingPage);
        var summary = panels.puzzleSummaryPanelController = Page<PuzzleSummaryPanelController>(panels, "PuzzleSummary", out page);
        summary.puzzleTitle = Add<UILabel>(page, "Title").gameObject.AddComponent<UILocalize>();
        summary.LabelLivesUsed = Add<UILabel>(page, "Lives");
        summary.LabelScore = Add<UILabel>(page, "Score");
        summary.LabelTime = Add<UILabel>(page, "Time");
        summary.twitterButton = Button(page, "Twitter", summary, "ClickTwitter").GetComponent<UIButton>();
        Button(page, "Retry", summary, "ClickRetry");
        Button(page, "Continue", summary, "ClickContinue");
        summary.medalSpriteNames = new[] { "bronze", "silver", "gold" };
        summary.disabledMedalSpriteName = "none";
        for (int i = 0; i < 3; i++) summary.medals[i] = Add<UISprite>(page, "Medal" + i);
        page.AddComponent<UIFBFriendPuzzleFiller>();
        Level(LevelName.Level1, SceneType.Normal, LevelName.Tutorial, () =>
        {
            Input();
            Hero<ActorCasey>("Casey", Vector3.zero);
            Hero<ActorSphynx>("Sphynx", Vector3.zero);
            var puzzle = new GameObject("PuzzleOneA").AddComponent<PuzzleObserver>();
            puzzle.puzzleIdentifier = PuzzleIdentifier.OneA;
            puzzle.Entrance = Door("Entrance", 10f);
            puzzle.Exit = Door("Exit", 30f);
            puzzle.PuzzleConfig = new PuzzleObserver.PuzzleScoreRange { PerfectTime = 60f, Deaths = 0 };
        });
        Frames();
        loader.LoadLevel(LevelName.Level1);
        PlayerLoop.Run(0.5f);

        PuzzleObserver observer = (PuzzleObserver)UnityEngine.Object.FindObjectOfType(typeof(PuzzleObserver));
        PassThrough(observer.Entrance);
        PassThrough(observer.Exit);
        Frames();
        Assert.True(Shown(page));
        Assert.Equal("One A", summary.puzzleTitle.GetComponent<UILabel>().text);
        Assert.Equal("0", summary.LabelLivesUsed.text);
        Assert.StartsWith("99999", summary.LabelScore.text);
        Assert.Equal(new[] { "bronze", "silver", "gold" }, Array.ConvertAll(summary.medals, m => m.spriteName));
        Assert.True(AchievementsManager.GetInstance.AchievementsTable.Achievements.Find(a => a.Title == "Perfect OneA").IsUnlocked);

        UICamera.Click(page.transform.Find("Retry").gameObject);
        PlayerLoop.Run(0.5f);
        Assert.Equal(7f, ActorCasey.currInstance.transform.position.x, 3);
        Transform slider = GameObject.Find("Entrance").transform.Find("Slider");
        Assert.Equal(0f, slider.position.y);
        PlayerLoop.Run(1.5f);
        Assert.True(slider.position.y < 0f);

        observer = (PuzzleObserver)UnityEngine.Object.FindObjectOfType(typeof(PuzzleObserver));
        PassThrough(observer.Exit);
        Frames();
        UICamera.Click(page.transform.Find("Continue").gameObject);
        Frames();
        Assert.False(Shown(page));
        Assert.True(observer == null);
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- 6. achievements ----

    [Fact]
    public void ReportedProgressUnlocksAnAchievementThePopupShowsItAndTheListMarksIt()
    {
        Manager<ProgressManager>();
        Manager<SoundSystem>();
        AchievementsManager achievements = Manager<AchievementsManager>();
        PanelManager panels = UiRoot();
        GameObject tutorialPage, popupPage, listPage;
        panels.tutorialPanelController = Page<TutorialPanelController>(panels, "Tutorial", out tutorialPage);
        var popup = panels.achievementUnlockedPanelController = Page<AchievementUnlockedPanelController>(panels, "AchievementUnlocked", out popupPage);
        popup.isOverlay = popup.earlyCycle = true;
        popup.secondsToDisplay = 2f;
        var unlocked = popupPage.AddComponent<AchievementUnlockedPanel>();
        unlocked.Title = Add<UILabel>(popupPage, "Title");
        unlocked.Icon = Add<UISprite>(popupPage, "Icon");
        var list = Page<AchievementsPanelController>(panels, "Achievements", out listPage);
        var scroll = Add<UIPanel>(listPage, "Scroll").gameObject;
        list.achievementsRoot = scroll.AddComponent<UIDraggablePanel>();
        list.achievmentGrid = Add<UIGrid>(scroll, "Grid");
        list.achievmentGrid.gameObject.AddComponent<BoxCollider>();
        list.backButton = Add<UIDraggingKeys>(listPage, "Back");
        GameObject button = Prefab("AchievementButton");
        var achievementButton = button.AddComponent<AchievementButton>();
        achievementButton.tileLabel = Add<UILabel>(button, "Title");
        achievementButton.requirementLabel = Add<UILabel>(button, "Requirement");
        achievementButton.unlockedSprite = Add<UISprite>(button, "Icon");
        button.AddComponent<UIDraggingKeys>();
        button.AddComponent<UIPanel>();
        list.achievementButtonPrefab = button;
        ActorCasey casey = Hero<ActorCasey>("Casey", Vector3.zero);
        new GameObject("Tutorial zone", typeof(BoxCollider)).AddComponent<TriggerTutorial>().SendMessage("OnTriggerEnter", casey.collider);
        Frames();

        PlayerLoop.Run(0.2f);
        Assert.True(Shown(tutorialPage) && Shown(popupPage));
        Assert.Equal("Student", unlocked.Title.text);
        Assert.Equal("icon_achievement_ViewTutorials", unlocked.Icon.spriteName);
        Assert.True(casey.IsCelebrating);
        PlayerLoop.Run(2f);
        Assert.False(Shown(popupPage));
        Assert.True(Shown(tutorialPage));

        panels.currentPanelController = list;
        Frames();
        int count = achievements.AchievementsTable.Achievements.Count;
        Assert.Equal(count, list.achievmentGrid.transform.childCount);
        AchievementButton[] buttons = list.achievmentGrid.GetComponentsInChildren<AchievementButton>();
        Assert.Equal(count, buttons.Length);
        Assert.Equal(new[] { "Student" }, Array.ConvertAll(Array.FindAll(buttons, b => b.unlockedSprite.enabled), b => b.tileLabel.text));
        Assert.Equal("View a tutorial", buttons[0].requirementLabel.text);
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- 7. credits ----

    static CreditsPanelController Credits(PanelManager panels, out GameObject page)
    {
        var credits = panels.creditsPanelController = Page<CreditsPanelController>(panels, "Credits", out page);
        credits.backButton = Add<BackButton>(page, "Back");
        var roll = page.AddComponent<CreditsPanel>();
        roll.creditSource = (TextAsset)Resources.Load("credits.json", typeof(TextAsset));
        roll.window = page.GetComponent<UIPanel>();
        roll.window.clipRange = new Vector4(0f, 0f, 800f, 600f);
        roll.scrollRoot = Add<UIGrid>(page, "Lines");
        roll.scrollRoot.arrangement = UIGrid.Arrangement.Vertical;
        GameObject line = Prefab("Line");
        Internal(line, "CredistLine", "label", Add<UILabel>(line, "Label"));
        roll.linePrefab = line;
        return credits;
    }

    [Fact]
    public void CreditsRollFromTheirFileAfterTheFinalCutsceneAndFromOptionsWithABackButton()
    {
        Manager<SoundSystem>();
        PanelManager panels = UiRoot();
        GameObject page, optionsPage;
        CreditsPanelController credits = Credits(panels, out page);
        var options = Page<PanelController>(panels, "Options", out optionsPage);
        Add<UIOpenPanel>(optionsPage, "Credits").panelController = credits;
        new GameObject("Main Camera", typeof(Camera));
        var sequence = new GameObject("Cutscene").AddComponent<CutsceneSequence>();
        sequence.cutsceneCamera = Add<Camera>(sequence.gameObject, "Cutscene Camera");
        var roll = Add<RollCredits>(sequence.gameObject, "Roll");
        roll.secondsDuration = 30f;
        sequence.cutsceneElements = new CutsceneElement[] { roll };
        Frames();

        Assert.Same(credits, panels.currentPanelController);
        Assert.True(Shown(page));
        Assert.False(Shown(credits.backButton.gameObject));
        UILabel[] lines = page.transform.Find("Lines").GetComponentsInChildren<UILabel>();
        Assert.Equal(new[] { "Credits", "Casey & Sphynx", "Made with Unity and NGUI", "Thanks for playing!" }, Array.ConvertAll(lines, l => l.text));
        Assert.Equal(47f, lines[0].transform.localScale.x);
        Assert.Equal(27f, lines[2].transform.localScale.x);
        float y = page.transform.Find("Lines").localPosition.y;
        PlayerLoop.Run(1f);
        Assert.Equal(y + 70f, page.transform.Find("Lines").localPosition.y, 0);

        panels.currentPanelController = options;
        Frames();
        UICamera.Click(optionsPage.transform.Find("Credits").gameObject);
        Frames();
        Assert.True(Shown(page));
        Assert.InRange(page.transform.Find("Lines").localPosition.y, -300f, -295f);
        Assert.True(Shown(credits.backButton.gameObject));
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- 8. cutscene player ----

    /// <summary>
    /// Cutscene1 as its scene holds it: the main camera, a cutscene camera and the sequence
    /// A (freeze), A to B (move), C (freeze), a label shown while reached, the end; and the
    /// cutscene page whose tap skips. Boot managers too; returns the loader.
    /// </summary>
    static SceneLoadManager CutsceneScene(out GameObject page, params float[] durations)
    {
        Manager<ProgressManager>();
        Manager<ReportingManager>();
        Manager<SoundSystem>();
        Manager<GameCamera>();
        Music("Level1");
        SceneLoadManager loader = Manager<SceneLoadManager>();
        PanelManager panels = UiRoot();
        GameObject loadingPage;
        Loading(panels, out loadingPage);
        panels.cutscenePanelController = Page<CutscenePanelController>(panels, "Cutscene", out page);
        page.AddComponent<BoxCollider>();
        page.AddComponent<CutscenePanel>().cancelButton = Add<UIButton>(page, "Cancel").gameObject;
        Level(LevelName.Level1, SceneType.Normal, LevelName.Tutorial, Input);
        Level(LevelName.Cutscene1, SceneType.Cutscene, LevelName.Level1, () =>
        {
            new GameObject("Main Camera", typeof(Camera));
            var sequence = new GameObject("Sequence").AddComponent<CutsceneSequence>();
            sequence.cutsceneCamera = Add<Camera>(sequence.gameObject, "Cutscene Camera");
            sequence.cutsceneCamera.gameObject.SetActive(false);
            Transform a = Add<Transform>(sequence.gameObject, "A"), b = Add<Transform>(sequence.gameObject, "B"), c = Add<Transform>(sequence.gameObject, "C");
            b.position = new Vector3(10f, 0f, 0f);
            c.position = new Vector3(0f, 5f, 0f);
            var atA = Add<FreezeCamera>(sequence.gameObject, "At A");
            atA.atTransform = a;
            var move = Add<MoveCamera>(sequence.gameObject, "A to B");
            move.startTransform = a;
            move.endTransform = b;
            var atC = Add<FreezeCamera>(sequence.gameObject, "At C");
            atC.atTransform = c;
            var show = Add<ShowOrHideThings>(sequence.gameObject, "Title");
            show.showLabel = Add<UILabel>(show.gameObject, "Label");
            show.setToVisibleImmediately = true;
            sequence.cutsceneElements = new CutsceneElement[] { atA, move, atC, show, Add<EndCutscene>(sequence.gameObject, "End") };
            for (int i = 0; i < durations.Length; i++) sequence.cutsceneElements[i].secondsDuration = durations[i];
        });
        Frames();
        loader.LoadLevel(LevelName.Cutscene1);
        while (CutsceneSequence.currentCustsceneSequence == null) PlayerLoop.Step();
        return loader;
    }

    static Vector3 CutsceneCamera() { return GameObject.Find("Cutscene Camera").transform.position; }
    static bool TitleShown() { return GameObject.Find("Label") != null; }

    [Fact]
    public void CutsceneRunsItsElementsInOrderForTheirDurationsAndThenLoadsTheNextLevelOnce()
    {
        GameObject page;
        CutsceneScene(out page, 1f, 2f, 1f, 1f, 1f);
        PlayerLoop.Run(0.5f);
        Assert.True(Shown(page));
        Assert.Equal("Level1", MusicSystem.GetInstance.currTrackName);
        Assert.Null(GameObject.Find("Main Camera"));
        Assert.Equal(Vector3.zero, CutsceneCamera());
        Assert.False(TitleShown());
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
        GameObject page;
        SceneLoadManager loader = CutsceneScene(out page, 1f, 2f, 1f, 3f, 5f);
        PlayerLoop.Run(0.5f);
        UICamera.Click(page);
        Assert.Equal(new Vector3(0f, 5f, 0f), CutsceneCamera());
        PlayerLoop.Run(2.5f);
        Assert.True(TitleShown());

        UICamera.Click(page);
        UICamera.Click(page);
        PlayerLoop.Run(0.5f);
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.Empty(PlayerLoop.exceptions);

        loader.LoadLevel(LevelName.Cutscene1);
        PlayerLoop.Run(1f);
        page.SendMessage("OnCancel");
        PlayerLoop.Run(0.5f);
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- 9. HUD ----

    /// <summary>
    /// The HUD page (face, lives, level gem label, touch controls, tooltip mount and prefab) and
    /// Level1, holding the two heroes under their input manager (Casey with a tooltip activator
    /// under Sphynx), a lever with a tooltip and a gem of 30. Loads Level1.
    /// </summary>
    static HUDPanel HudScene(out GameObject page)
    {
        Manager<ProgressManager>();
        Manager<InventoryManager>();
        Manager<SoundSystem>();
        Manager<GameCamera>();
        Music("Level1");
        SceneLoadManager loader = Manager<SceneLoadManager>();
        PanelManager panels = UiRoot();
        panels.hudPanelController = Page<HUDPanelController>(panels, "HUD", out page);
        var hud = page.AddComponent<HUDPanel>();
        hud.spriteLives = Add<UISprite>(page, "Face");
        hud.labelLives = Add<UILabel>(page, "Lives");
        Add<UIGemUpdate>(page, "Gems");
        hud.touchControls = Add<HUDTouchControlsPanel>(page, "Touch");
        hud.toolTipMount = Add<UIAnchor>(page, "ToolTips");
        GameObject tip = Prefab("ToolTip");
        var container = tip.AddComponent<ToolTipContainer>();
        container.UseIcon = Add<UISprite>(tip, "Icon");
        container.ThoughtBubble = Add<UISprite>(tip, "Bubble");
        typeof(ToolTipContainer).GetField("localizer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(container, Add<UILabel>(tip, "Text").gameObject.AddComponent<UILocalize>());
        hud.toolTipPrefab = container;
        Level(LevelName.Level1, SceneType.Normal, LevelName.Tutorial, () =>
        {
            var players = new GameObject("Players");
            players.SetActive(false);
            ActorCasey casey = Hero<ActorCasey>("Casey", Vector3.zero);
            ActorSphynx sphynx = Hero<ActorSphynx>("Sphynx", Vector3.zero);
            foreach (ActorPlayerChar hero in new ActorPlayerChar[] { casey, sphynx })
            {
                hero.transform.parent = players.transform;
                hero.gameObject.AddComponent<GameCameraTarget>();
            }
            sphynx.Head = Add<Transform>(sphynx.gameObject, "Head");
            sphynx.Head.localPosition = new Vector3(0f, 1f, 0f);
            Add<ToolTipActivator>(Add<Transform>(sphynx.gameObject, "Detector").gameObject, "Activator").targetTypes = new[] { TargetType.ToolTip };
            players.AddComponent<PlayerInputManager>();
            players.SetActive(true);
            var lever = new GameObject("Lever", typeof(BoxCollider)).AddComponent<Target>();
            lever.targetTypes = new[] { TargetType.SphynxHandles, TargetType.ToolTip };
            Internal(lever.gameObject, "ToolTipMount", "toolTipKey", "lever_tip");
            new GameObject("Gem", typeof(BoxCollider)).AddComponent<ItemGem>().Value = 30;
        });
        Frames();
        loader.LoadLevel(LevelName.Level1);
        PlayerLoop.Run(0.5f);
        return hud;
    }

    [Fact]
    public void HudShowsLivesFaceGemsTooltipsAndTouchControls()
    {
        GameObject page;
        HUDPanel hud = HudScene(out page);
        ActorCasey casey = ActorCasey.currInstance;
        Assert.True(Shown(page));
        Assert.Equal("x 9", hud.labelLives.text);
        Assert.Equal("SphynxFace", hud.spriteLives.spriteName);
        Assert.True(Shown(hud.touchControls.gameObject));

        casey.SetLives(0);
        Assert.Equal("x 0", hud.labelLives.text);
        Assert.Equal("CaseyFaceDead", hud.spriteLives.spriteName);

        UILabel gems = page.transform.Find("Gems").GetComponent<UILabel>();
        Assert.Equal("$^ x 0", gems.text);
        GameObject.Find("Gem").SendMessage("OnTriggerEnter", casey.collider);
        PlayerLoop.Run(0.3f);
        int shown = int.Parse(gems.text.Substring(5));
        Assert.InRange(shown, 1, 29);
        PlayerLoop.Run(1f);
        Assert.Equal("$^ x 30", gems.text);

        GameObject lever = GameObject.Find("Lever");
        ActorSphynx sphynx = ActorSphynx.currInstance;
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
        PlayerLoop.Run(1f);
        Assert.NotNull(hud.toolTipMount.GetComponentInChildren<ToolTipContainer>());

        activator.SendMessage("OnTriggerExit", lever.collider);
        PlayerLoop.Run(0.3f);
        Assert.Null(hud.toolTipMount.GetComponentInChildren<ToolTipContainer>());

        PanelManager.GetInstance.hudPanelController.SetTouchControls(false);
        Assert.False(Shown(hud.touchControls.gameObject));
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void TooltipShowsItsBubbleWhenAnIconArrivesAndHidesItWhenItGoes()
    {
        GameObject page;
        HUDPanel hud = HudScene(out page);
        Target lever = GameObject.Find("Lever").GetComponent<Target>();
        lever.targetTypes = new[] { TargetType.ToolTip };
        ActorSphynx.currInstance.GetComponentInChildren<ToolTipActivator>().SendMessage("OnTriggerEnter", lever.collider);
        Frames();
        ToolTipContainer tip = hud.toolTipMount.GetComponentInChildren<ToolTipContainer>();
        Assert.False(tip.ThoughtBubble.enabled || tip.UseIcon.enabled);

        lever.targetTypes = new[] { TargetType.SphynxHandles, TargetType.ToolTip };
        Frames();
        Assert.True(tip.ThoughtBubble.enabled && tip.UseIcon.enabled);
        Assert.Equal("hud_use", tip.UseIcon.spriteName);

        lever.targetTypes = new[] { TargetType.ToolTip };
        Frames();
        Assert.False(tip.ThoughtBubble.enabled || tip.UseIcon.enabled);
    }

    // ---- 10. death and banter quips ----

    static DeathQuip Quip(string key, DeathType type, int weighting = 50, bool onGameOver = false)
    {
        return new DeathQuip { textKey = key, saidBy = QuipActor.Sphynx, deathFor = QuipActor.Casey, deathType = type, weighting = weighting, onGameOver = onGameOver };
    }

    static DeathQuipPanel QuipScene(out GameObject page)
    {
        Manager<ProgressManager>();
        Manager<SoundSystem>();
        Manager<GameCamera>();
        SceneLoadManager loader = Manager<SceneLoadManager>();
        PanelManager panels = UiRoot();
        var quips = panels.quipPanelController = Page<PanelController>(panels, "Quip", out page);
        quips.isOverlay = quips.earlyCycle = true;
        var panel = page.AddComponent<DeathQuipPanel>();
        panel.quipLocalizer = Add<UILabel>(page, "Text").gameObject.AddComponent<UILocalize>();
        panel.quipSprite = Add<UISprite>(page, "Speaker");
        panel.spriteNames = new[] { "CaseyQuip", "SphynxQuip" };
        panel.nextBanterButton = Button(page, "Next", panel, "ContinueBanter").GetComponent<UIButton>();
        panel.deathQuips = new[]
        {
            Quip("drowned", DeathType.Drowning), Quip("any_death", DeathType.Generic), Quip("impaled", DeathType.Impaled),
            Quip("game_over", DeathType.Generic, 50, true), Quip("in_sphynx_at_casey1", DeathType.Falling, 1000), Quip("in_sphynx_at_casey2", DeathType.Crushed, 0),
        };
        Level(LevelName.Level1, SceneType.Normal, LevelName.Tutorial, () => Hero<ActorCasey>("Casey", Vector3.zero));
        Frames();
        loader.LoadLevel(LevelName.Level1);
        PlayerLoop.Run(0.5f);
        return panel;
    }

    [Fact]
    public void DeathQuipIsPickedByWeightForTheDeathAndClosesByItself()
    {
        GameObject page;
        DeathQuipPanel quips = QuipScene(out page);
        UILabel text = quips.quipLocalizer.GetComponent<UILabel>();

        SceneLevelRoot.Instance.MinorDeath(DeathType.Drowning);
        Frames();
        Assert.True(Shown(page));
        Assert.Contains(text.text, new[] { "drowned", "any_death" });
        Assert.Equal("SphynxQuip", quips.quipSprite.spriteName);
        Assert.False(Shown(quips.nextBanterButton.gameObject));
        PlayerLoop.Run(2.1f);
        Assert.False(Shown(page));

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
        GameObject page;
        DeathQuipPanel quips = QuipScene(out page);
        var trigger = new GameObject("Banter", typeof(BoxCollider)).AddComponent<TriggerBanter>();
        trigger.triggeredBy = new[] { QuipActor.Casey };
        trigger.banter = new List<Quip> { new Quip { textKey = "hello", saidBy = QuipActor.Casey }, new Quip { textKey = "meow", saidBy = QuipActor.Sphynx } };
        UILabel text = quips.quipLocalizer.GetComponent<UILabel>();

        trigger.SendMessage("OnTriggerEnter", ActorCasey.currInstance.collider);
        Frames();
        Assert.True(Shown(page));
        Assert.Equal("hello", text.text);
        Assert.Equal("CaseyQuip", quips.quipSprite.spriteName);
        Assert.Same(quips.nextBanterButton.gameObject, UICamera.selectedObject);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(trigger == null);

        UICamera.Click(quips.nextBanterButton.gameObject);
        Assert.Equal("meow", text.text);
        Assert.Equal("SphynxQuip", quips.quipSprite.spriteName);
        PlayerLoop.Run(3f);
        Assert.True(Shown(page));

        UICamera.Click(quips.nextBanterButton.gameObject);
        Frames();
        Assert.False(Shown(page));
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- 11. radial item menu ----

    static ItemButton ItemButtonOn(GameObject go)
    {
        var button = go.AddComponent<ItemButton>();
        button.localize = Add<UILabel>(go, "Name").gameObject.AddComponent<UILocalize>();
        button.sprite = Add<UISprite>(go, "Sprite");
        button.quantityLabel = Add<UILabel>(go, "Quantity");
        go.AddComponent<BoxCollider>();
        go.AddComponent<UIButton>();
        go.AddComponent<UIDraggingKeys>();
        return button;
    }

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

    static ShopPanelController Shop(PanelManager panels, out GameObject page)
    {
        var shop = panels.shopPanelController = Page<ShopPanelController>(panels, "Shop", out page);
        shop.tabPages = new GameObject[4];
        foreach (ShopTab tab in Enum.GetValues(typeof(ShopTab)))
            shop.tabPages[(int)tab] = Add<Transform>(page, tab.ToString()).gameObject;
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
        Manager<ProgressManager>();
        InventoryManager inventory = Manager<InventoryManager>();
        inventory.SetCount(InventoryCode.Digging, 2);
        inventory.SetCount(InventoryCode.Taser, 1);
        Manager<SoundSystem>();
        Manager<GameCamera>();
        SceneLoadManager loader = Manager<SceneLoadManager>();
        PanelManager panels = UiRoot();
        GameObject page, shopPage;
        ShopPanelController shop = Shop(panels, out shopPage);
        var radial = panels.radialMenuPanelController = Page<RadialMenuPanelController>(panels, "RadialMenu", out page);
        radial.isOverlay = true;
        var menu = page.AddComponent<RadialMenuPanel>();
        menu.buttonParent = Add<UIGrid>(page, "Items");
        menu.deselectInventory = ItemButtonOn(Add<Transform>(page, "Unequip").gameObject);
        menu.RadialButtonPrefab = Prefab("ItemButton");
        ItemButtonOn(menu.RadialButtonPrefab);
        Level(LevelName.Level1, SceneType.Normal, LevelName.Tutorial, () =>
        {
            var players = new GameObject("Players");
            players.SetActive(false);
            Hero<ActorCasey>("Casey", Vector3.zero).transform.parent = players.transform;
            ActorSphynx sphynx = Hero<ActorSphynx>("Sphynx", Vector3.zero);
            sphynx.transform.parent = players.transform;
            sphynx.quipActor = QuipActor.Sphynx;
            sphynx.itemMount = Add<Transform>(sphynx.gameObject, "Mouth");
            sphynx.currentlyUsing = sphynx.unequippedItem = Add<Unequipped>(sphynx.gameObject, "Paws");
            sphynx.unequippedItem.textKey = "unequip";
            players.AddComponent<PlayerInputManager>().enabled = false;
            players.SetActive(true);
        });
        Frames();
        loader.LoadLevel(LevelName.Level1);
        PlayerLoop.Run(0.5f);
        ActorSphynx hero = ActorSphynx.currInstance;

        PlayerLoop.TapKey(KeyCode.Menu);
        Assert.True(Shown(page));
        Assert.True(GamepadMonitor.BlockInput);
        Assert.Same(hero, radial.openedBy);
        Assert.Equal("unequip", menu.deselectInventory.localize.GetComponent<UILabel>().text);
        ItemButton[] buttons = menu.buttonParent.GetComponentsInChildren<ItemButton>();
        Assert.Equal(new[] { "item_Taser", "item_Digging", "item_Hanging" }, Array.ConvertAll(buttons, b => b.localize.GetComponent<UILabel>().text));
        Assert.Equal(new[] { "1", "2", "0" }, Array.ConvertAll(buttons, b => b.quantityLabel.text));
        Assert.Equal("icon_Digging", buttons[1].sprite.spriteName);
        Assert.Equal(new[] { false, true, true }, Array.ConvertAll(buttons, b => b.GetComponent<UIButton>().isEnabled));

        UICamera.Click(buttons[1].gameObject);
        PlayerLoop.Run(0.2f);
        Assert.False(Shown(page));
        Assert.False(GamepadMonitor.BlockInput);
        InventoryItem held = hero.currentlyUsing as InventoryItem;
        Assert.Equal(InventoryCode.Digging, held.code);
        Assert.Same(hero.itemMount, held.transform.parent);
        Assert.Empty(menu.buttonParent.GetComponentsInChildren<ItemButton>());

        PlayerLoop.TapKey(KeyCode.Menu);
        buttons = menu.buttonParent.GetComponentsInChildren<ItemButton>();
        UICamera.Click(buttons[2].gameObject);
        PlayerLoop.Run(0.2f);
        Assert.Same(shop, panels.currentPanelController);
        Assert.True(Shown(shopPage));
        Assert.True(Shown(shop.tabPages[(int)ShopTab.Inventory]));
        Assert.False(Shown(shop.tabPages[(int)ShopTab.Currency]));
        Assert.False(Shown(page));
        Assert.False(GamepadMonitor.BlockInput);
        Assert.Same(held, hero.currentlyUsing);
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- 12. shop ----

    /// <summary>A shop button on a tab page, selling the item it holds.</summary>
    static T ShopButton<T, TItem>(GameObject tab, string name, out TItem item) where T : UIShopButton where TItem : ShopItem
    {
        var button = Add<T>(tab, name);
        button.gameObject.AddComponent<BoxCollider>();
        button.priceLabel = Add<UILabel>(button.gameObject, "Price");
        button.quantityLabel = Add<UILabel>(button.gameObject, "Quantity");
        item = button.gameObject.AddComponent<TItem>();
        button.item = item;
        return button;
    }

    [Fact]
    public void ShopSellsInventoryTheBatonAndCostumesForGemsOrTurnsToTheCurrencyTab()
    {
        InventoryItem flare = Item(InventoryCode.Flare, QuipActor.Casey, false, false, 2);
        InventoryItem baton = Item(InventoryCode.UpgradedBaton, QuipActor.Casey);
        Manager<ProgressManager>();
        InventoryManager inventory = Manager<InventoryManager>();
        inventory.SetCount(InventoryCode.Gems, 130);
        Manager<SoundSystem>();
        PanelManager panels = UiRoot();
        GameObject page;
        ShopPanelController shop = Shop(panels, out page);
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
        costumeItem.Actor = QuipActor.Casey;
        costumeItem.CostumeCode = Costume.EgyptianCasey;
        costumeItem.gemValue = 40;
        ActorCasey casey = Hero<ActorCasey>("Casey", Vector3.zero);
        casey.currentWeapon = Add<WeaponItem>(casey.gameObject, "Baton");
        casey.currentWeapon.deathType = DeathType.CaseyBaton;
        Add<MeshRenderer>(casey.gameObject, "Casey_mesh_baton");
        Add<MeshRenderer>(casey.gameObject, "GoldBaton").enabled = false;
        Frames();

        shop.currentShopTab = ShopTab.Inventory;
        panels.currentPanelController = shop;
        Frames();
        Assert.True(Shown(items));
        Assert.False(Shown(costumes));
        Assert.Equal("$^ 30", flareButton.priceLabel.text);
        Assert.Equal("0", flareButton.quantityLabel.text);

        UICamera.Click(batonButton.gameObject);
        Assert.Equal(80, inventory.GetCount(InventoryCode.Gems));
        Assert.Equal(DeathType.CaseyUpgradedBaton, casey.currentWeapon.deathType);
        Assert.True(GameObject.Find("GoldBaton").renderer.enabled);
        Assert.False(GameObject.Find("Casey_mesh_baton").renderer.enabled);

        UICamera.Click(flareButton.gameObject);
        UICamera.Click(flareButton.gameObject);
        UICamera.Click(flareButton.gameObject);
        Frames();
        Assert.Equal(2, inventory.GetCount(InventoryCode.Flare));
        Assert.Equal(20, inventory.GetCount(InventoryCode.Gems));
        Assert.Equal("2", flareButton.quantityLabel.text);

        shop.currentShopTab = ShopTab.CaseyCostumes;
        Frames();
        Assert.True(Shown(costumes));
        UICamera.Click(costumeButton.gameObject);
        Frames();
        Assert.True(Shown(shop.tabPages[(int)ShopTab.Currency]));
        Assert.False(Shown(costumes));
        Assert.Equal(20, inventory.GetCount(InventoryCode.Gems));
        Assert.Equal(Costume.StandardCasey, ActorCasey.GetActiveCostume());

        inventory.AddCount(InventoryCode.Gems, 100);
        shop.currentShopTab = ShopTab.CaseyCostumes;
        Frames();
        UICamera.Click(costumeButton.gameObject);
        UICamera.Click(costumeButton.gameObject);
        Assert.Equal(80, inventory.GetCount(InventoryCode.Gems));
        Assert.Equal(1, PlayerPrefs.GetInt("Costume.EgyptianCasey.unlocked"));
        Assert.Equal(Costume.EgyptianCasey, ActorCasey.GetActiveCostume());
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void BronzeAnkhRevivesCaseyWhenAffordedElseOffersTheCurrencyTab()
    {
        InventoryItem ankh = Item(InventoryCode.BronzeAnkh, QuipActor.Casey);
        Manager<ProgressManager>();
        InventoryManager inventory = Manager<InventoryManager>();
        inventory.SetCount(InventoryCode.Gems, 10);
        Manager<SoundSystem>();
        Manager<GameCamera>();
        Music("Level1");
        SceneLoadManager loader = Manager<SceneLoadManager>();
        PanelManager panels = UiRoot();
        GameObject shopPage, deathPage, hudPage, dialogPage;
        ShopPanelController shop = Shop(panels, out shopPage);
        DialogPanelController dialog = Dialog(panels, out dialogPage);
        panels.hudPanelController = Page<HUDPanelController>(panels, "HUD", out hudPage);
        var hud = hudPage.AddComponent<HUDPanel>();
        hud.spriteLives = Add<UISprite>(hudPage, "Face");
        hud.labelLives = Add<UILabel>(hudPage, "Lives");
        panels.deathPanelController = Page<PanelController>(panels, "Death", out deathPage);
        ShopInventoryItem ankhItem;
        UIBronzeAnkhButton button = ShopButton<UIBronzeAnkhButton, ShopInventoryItem>(deathPage, "Ankh", out ankhItem);
        button.shopBronzeAnkh = ankhItem;
        ankhItem.inventoryItem = ankh;
        ankhItem.gemValue = 20;
        Level(LevelName.Level1, SceneType.Normal, LevelName.Tutorial, () => Hero<ActorCasey>("Casey", Vector3.zero));
        Frames();
        loader.LoadLevel(LevelName.Level1);
        PlayerLoop.Run(0.5f);
        ActorCasey casey = ActorCasey.currInstance;
        casey.SetLives(0);
        Assert.Equal("CaseyFaceDead", hud.spriteLives.spriteName);

        panels.currentPanelController = panels.deathPanelController;
        Frames();
        UICamera.Click(button.gameObject);
        Frames();
        Assert.Same(dialog, panels.currentPanelController);
        Assert.True(Shown(dialog.yesButton) && Shown(dialog.noButton));
        UICamera.Click(dialog.yesButton);
        Frames();
        Assert.Same(shop, panels.currentPanelController);
        Assert.True(Shown(shop.tabPages[(int)ShopTab.Currency]));
        Assert.Equal(10, inventory.GetCount(InventoryCode.Gems));

        inventory.AddCount(InventoryCode.Gems, 50);
        panels.currentPanelController = panels.deathPanelController;
        Frames();
        UICamera.Click(button.gameObject);
        Frames();
        Assert.Same(panels.hudPanelController, panels.currentPanelController);
        Assert.False(Shown(deathPage));
        Assert.Equal(1, casey.Lives);
        Assert.Equal("x 1", hud.labelLives.text);
        Assert.NotEqual("CaseyFaceDead", hud.spriteLives.spriteName);
        Assert.Equal(40, inventory.GetCount(InventoryCode.Gems));
        Assert.Equal(0, inventory.GetCount(InventoryCode.BronzeAnkh));
        Assert.Empty(PlayerLoop.exceptions);
    }

    /// <summary>
    /// The store's products (Resources "UI/Shop": a 500-gem pack and the level pack), the boot
    /// managers with InappManager, and the shop's currency tab holding their buttons and restore.
    /// </summary>
    static ShopPanelController Store(out UIShopButton gems, out UIShopLevelButton levels, out GameObject restore)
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
        Manager<ProgressManager>();
        Manager<InventoryManager>();
        Manager<SceneLoadManager>();
        Manager<InappManager>();
        PanelManager panels = UiRoot();
        GameObject page, dialogPage;
        Dialog(panels, out dialogPage);
        ShopPanelController shop = Shop(panels, out page);
        GameObject tab = shop.tabPages[(int)ShopTab.Currency];
        ShopCurrencyItem unused;
        gems = ShopButton<UIShopButton, ShopCurrencyItem>(tab, "Gems", out unused);
        gems.item = gemPack;
        ShopLevelItem unusedLevels;
        levels = ShopButton<UIShopLevelButton, ShopLevelItem>(tab, "Levels", out unusedLevels);
        levels.levelItem = levelPack;
        restore = Add<UIRestoreIAP>(tab, "Restore").gameObject;
        panels.mainMenuPanelController = Page<PanelController>(panels, "MainMenu", out page);
        Frames();
        panels.currentPanelController = panels.mainMenuPanelController;
        panels.currentPanelController = shop;
        Frames();
        return shop;
    }

    static void ClearStoreAnswers()
    {
        IAP.testPurchaseAnswer = false;
        IAP.testProducts.Clear();
        IAP.testRestoredProductIds.Clear();
    }

    [Fact]
    public void GemAndLevelPacksFailUnpaidAndDeliverOncePaid()
    {
        try
        {
            UIShopButton gems;
            UIShopLevelButton levels;
            GameObject restore;
            ShopPanelController shop = Store(out gems, out levels, out restore);
            PanelManager panels = PanelManager.GetInstance;
            InventoryManager inventory = InventoryManager.GetInstance;
            Assert.Equal("$0.99", gems.priceLabel.text);
            Assert.Equal("$2.99", levels.priceLabel.text);

            UICamera.Click(gems.gameObject);
            UICamera.Click(levels.gameObject);
            Frames();
            Assert.Equal(0, inventory.GetCount(InventoryCode.Gems));
            Assert.False(SceneLoadManager.GetInstance.IsLevelAvailable(LevelName.Level2));
            DialogPanelController dialog = panels.dialogPanelController;
            Assert.Same(dialog, panels.currentPanelController);
            Assert.True(Shown(dialog.okButton));
            UICamera.Click(dialog.okButton);
            Frames();
            Assert.Same(shop, panels.currentPanelController);

            IAP.testPurchaseAnswer = true;
            UICamera.Click(gems.gameObject);
            Assert.Equal(500, inventory.GetCount(InventoryCode.Gems));
            UICamera.Click(levels.gameObject);
            Frames();
            for (LevelName level = LevelName.Cutscene2; level <= LevelName.CutsceneFinal; level++)
                Assert.True(SceneLoadManager.GetInstance.IsLevelAvailable(level));
            Assert.Same(panels.mainMenuPanelController, panels.currentPanelController);

            RestartEngine();
            Assert.Equal(500, PlayerPrefs.GetInt("InventoryManager.Gems.count`"));
            Assert.Empty(PlayerLoop.exceptions);
        }
        finally { ClearStoreAnswers(); }
    }

    [Fact]
    public void RestoreFindsTheLevelPackButNoGems()
    {
        try
        {
            IAP.testRestoredProductIds.AddRange(new[] { "gems500", "levels" });
            UIShopButton gems;
            UIShopLevelButton levels;
            GameObject restore;
            Store(out gems, out levels, out restore);

            UICamera.Click(restore);
            Assert.True(SceneLoadManager.GetInstance.IsLevelAvailable(LevelName.CutsceneFinal));
            Assert.Equal(0, InventoryManager.GetInstance.GetCount(InventoryCode.Gems));
            Assert.False(levels.levelItem.MayPurchase());
            Assert.Empty(PlayerLoop.exceptions);
        }
        finally { ClearStoreAnswers(); }
    }

    /// <summary>The main menu, holding the promotion, loaded from boot; returns the gems then owned.</summary>
    static int StartWithPromotion(out GameObject dialogPage)
    {
        Manager<ProgressManager>();
        InventoryManager inventory = Manager<InventoryManager>();
        Manager<SoundSystem>();
        Manager<GameCamera>();
        Ads();
        SceneLoadManager loader = Manager<SceneLoadManager>();
        PanelManager panels = UiRoot();
        GameObject page;
        Loading(panels, out page);
        Dialog(panels, out dialogPage);
        panels.mainMenuPanelController = Page<PanelController>(panels, "MainMenu", out page);
        Level(LevelName.MainMenu, SceneType.MainMenu, LevelName.MainMenu, () => new GameObject("Promotion").AddComponent<Promotion>());
        Frames();
        loader.LoadLevel(LevelName.MainMenu);
        PlayerLoop.Run(1f);
        return inventory.GetCount(InventoryCode.Gems);
    }

    [Fact]
    public void PromotionGivesGemsLevelsAndNoAdsOncePerInstall()
    {
        GameObject dialog;
        Assert.Equal(3000, StartWithPromotion(out dialog));
        Assert.True(Shown(dialog));
        Assert.Equal("You now have 3000 Gems and Level Pack, thanks to App of the Day", dialog.transform.Find("Message").GetComponent<UILabel>().text);
        Assert.True(SceneLoadManager.GetInstance.IsLevelAvailable(LevelName.Level4));
        Assert.True(VALVAVELStore.GetBool(AdManager.DISABLE_ADS_KEY, false));
        Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(Promotion)));

        RestartEngine();
        Assert.Equal(3000, StartWithPromotion(out dialog));
        Assert.False(Shown(dialog));
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- 13. menu buttons and tutorial triggers ----

    [Fact]
    public void RestartHelpLeaderboardAndRevisionButtons()
    {
        ProgressManager progress = Manager<ProgressManager>();
        Manager<SoundSystem>();
        Manager<GameCamera>();
        Settings(Manager<RankingManager>());
        Ads();
        SceneLoadManager loader = Manager<SceneLoadManager>();
        PanelManager panels = UiRoot();
        GameObject loadingPage, dialogPage, pausePage, tutorialPage, shopTutorialPage;
        Loading(panels, out loadingPage);
        DialogPanelController dialog = Dialog(panels, out dialogPage);
        var pause = panels.pausePanelController = Page<ActorLockedPanelController>(panels, "Pause", out pausePage);
        panels.shopTutorialPanelController = Page<PanelController>(panels, "ShopTutorial", out shopTutorialPage);
        var tutorial = panels.tutorialPanelController = Page<TutorialPanelController>(panels, "Tutorial", out tutorialPage);
        tutorial.atlasPage = Add<Transform>(tutorialPage, "Atlas").gameObject;
        tutorial.touchPage = Add<Transform>(tutorialPage, "Touch").gameObject;
        GameObject restart = Add<UIRestartLevel>(pausePage, "Restart").gameObject;
        GameObject help = Add<UIHelpButton>(pausePage, "Help").gameObject;
        GameObject leaderboard = Add<UIOpenLeaderboard>(pausePage, "Leaderboard").gameObject;
        UILabel revision = Add<UIRevision>(pausePage, "Revision").GetComponent<UILabel>();
        Level(LevelName.Level1);
        Frames();
        loader.LoadLevel(LevelName.Level1);
        PlayerLoop.Run(0.5f);
        progress.SetPermanentProgressValue(ProgressCode.AtlasSeen, 1);
        progress.SetPermanentProgressValue(ProgressCode.TouchSeen, 1);

        panels.currentPanelController = pause;
        Frames();
        Assert.Equal("1.0.16", revision.text);
        UICamera.Click(leaderboard);
        Frames();
        Assert.Same(pause, panels.currentPanelController);

        UICamera.Click(help);
        Frames();
        Assert.Same(tutorial, panels.currentPanelController);
        Assert.True(Shown(tutorialPage) && Shown(tutorial.atlasPage));
        Assert.False(Shown(tutorial.touchPage));
        Assert.Equal(1, progress.GetPermanentProgressValue(ProgressCode.AtlasSeen));
        Assert.Equal(0, progress.GetPermanentProgressValue(ProgressCode.TouchSeen));

        panels.currentPanelController = pause;
        Frames();
        UICamera.Click(restart);
        Frames();
        Assert.Same(dialog, panels.currentPanelController);
        UICamera.Click(dialog.noButton);
        Frames();
        Assert.Same(pause, panels.currentPanelController);
        UICamera.Click(restart);
        Frames();
        UICamera.Click(dialog.yesButton);
        PlayerLoop.Run(0.5f);
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.Equal(1, VALVAVELStore.GetInt(AdManager.SKIPPED_KEY, 0));
        Assert.False(Shown(pausePage));
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void TutorialTriggerWaitsForAnActorAndShopTutorialShowsOnceForSphynxWithoutHanging()
    {
        Manager<ProgressManager>();
        InventoryManager inventory = Manager<InventoryManager>();
        Manager<AchievementsManager>();
        PanelManager panels = UiRoot();
        GameObject tutorialPage, shopPage, shopTutorialPage;
        var tutorial = panels.tutorialPanelController = Page<TutorialPanelController>(panels, "Tutorial", out tutorialPage);
        ShopPanelController shop = Shop(panels, out shopPage);
        var shopTutorial = panels.shopTutorialPanelController = Page<PanelController>(panels, "ShopTutorial", out shopTutorialPage);
        shopTutorial.isOverlay = true;
        ActorCasey casey = Hero<ActorCasey>("Casey", Vector3.zero);
        ActorSphynx sphynx = Hero<ActorSphynx>("Sphynx", Vector3.zero);
        var zone = new GameObject("Tutorial zone", typeof(BoxCollider)).AddComponent<TriggerTutorial>();
        var shopZone = new GameObject("Shop zone", typeof(BoxCollider)).AddComponent<TriggerShopTutorial>();
        Frames();

        zone.SendMessage("OnTriggerEnter", new GameObject("Crate", typeof(BoxCollider)).collider);
        PlayerLoop.Run(0.2f);
        Assert.Null(panels.currentPanelController);
        zone.SendMessage("OnTriggerEnter", casey.collider);
        PlayerLoop.Run(0.2f);
        Assert.Same(tutorial, panels.currentPanelController);
        Assert.True(Shown(tutorialPage));
        panels.ClosePanel();

        shopZone.SendMessage("OnTriggerEnter", casey.collider);
        Frames();
        Assert.Null(panels.currentPanelController);
        shopZone.SendMessage("OnTriggerEnter", sphynx.collider);
        Frames();
        Assert.Same(shopTutorial, panels.currentPanelController);
        Assert.True(Shown(shopPage) && Shown(shopTutorialPage));
        panels.ClosePanel();
        panels.ClosePanel();
        Frames();
        shopZone.SendMessage("OnTriggerEnter", sphynx.collider);
        Frames();
        Assert.Null(panels.currentPanelController);
        Assert.False(Shown(shopPage));
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void ATutorialAlreadySeenLeavesTheHudUp()
    {
        ProgressManager progress = Manager<ProgressManager>();
        progress.SetPermanentProgressValue(ProgressCode.AtlasSeen, 1);
        PanelManager panels = UiRoot();
        GameObject hudPage, tutorialPage;
        var hud = panels.hudPanelController = Page<HUDPanelController>(panels, "HUD", out hudPage);
        hudPage.AddComponent<HUDPanel>();
        Manager<SceneLoadManager>();
        Music();
        panels.tutorialPanelController = Page<TutorialPanelController>(panels, "Tutorial", out tutorialPage);
        var zone = new GameObject("Tutorial zone", typeof(BoxCollider)).AddComponent<TriggerTutorial>();
        Manager<AchievementsManager>();
        Frames();
        panels.currentPanelController = hud;
        Frames();

        zone.SendMessage("OnTriggerEnter", Hero<ActorCasey>("Casey", Vector3.zero).collider);
        PlayerLoop.Run(0.2f);
        Assert.Same(hud, panels.currentPanelController);
        Assert.True(Shown(hudPage));
        Assert.False(Shown(tutorialPage));
    }
}
