/*
 * Drives the game's menus and panels end to end without scene files. Each test builds the boot
 * scene's managers and a UI root, then gives PanelManager hand-made pages and controllers whose
 * widget fields are filled by reflection. Levels are registered with PlayerLoop as builder
 * callbacks. The tests click, tap keys and advance frames or seconds, then assert on what is
 * shown, stored or logged. Boot must run first, because Page, Pg, Dialog and the other builders
 * reach the panel manager through PanelManager.GetInstance. Plug-in answers for Facebook, Twitter
 * and in-app purchases are static switches set inside try blocks and cleared in finally, so one
 * test's answers never reach the next.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Menus, panels, shop and achievements, driven through PanelManager and NGUI events.</summary>
public class UiTests : EngineTest
{
    // ---- what the boot scene, the pages and the levels hold ----

    /// <summary>The boot scene's root, kept across level loads; managers and prefabs sit under it.</summary>
    static GameObject Root()
    {
        // Looks the root up by name, so repeated calls within one engine run share a single boot
        // object. Only when none exists is one created, with PersistentObject so that it outlives
        // level loads.
        GameObject boot = GameObject.Find(SceneLoadManager.BOOT_SCENE);
        if (boot == null) (boot = new GameObject(SceneLoadManager.BOOT_SCENE)).AddComponent<PersistentObject>();
        return boot;
    }

    /// <summary>
    /// Puts a manager of type T on a new child of the boot root, named after the type. Each call
    /// makes a new object, so calling it twice for one type gives two managers; each test calls it
    /// once per type.
    /// </summary>
    static T M<T>() where T : Component { return A<T>(Root(), typeof(T).Name); }

    static T A<T>(GameObject parent, string name) where T : Component
    {
        // Always creates a new object, even when a sibling of that name already exists, so names
        // are not unique by themselves.
        var go = new GameObject(name);
        // A null parent leaves the object at the top of the scene, which is where heroes and
        // triggers built outside a level end up.
        if (parent != null) go.transform.parent = parent.transform;
        // GetComponent is tried first because some types, such as Transform, are on every
        // GameObject already and cannot be added again. That is why A<Transform> works as a way to
        // make a plain named object.
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>
    /// Only fields whose declared type is exactly one of these are filled. A field typed as a
    /// subclass or base class of a widget is left alone.
    /// </summary>
    static readonly Type[] Widgets = { typeof(UILabel), typeof(UISprite), typeof(UITexture), typeof(UIButton), typeof(UILocalize), typeof(UISlider),
        typeof(UICheckbox), typeof(UIGrid), typeof(UIAnchor), typeof(UIDraggingKeys), typeof(UIDraggablePanel) };

    /// <summary>The widgets a component binds, as a scene holds them: each unset widget field gets a child of `under` named after it.</summary>
    static T Wire<T>(T c, GameObject under) where T : class
    {
        // Walks from the concrete type up through its bases and stops at MonoBehaviour or object,
        // so inherited widget fields get filled too. This also lets plain classes such as
        // GameSlotPanel.GameSlot be wired. DeclaredOnly keeps each field to the level that
        // declares it, so no field is visited twice.
        for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                if (Array.IndexOf(Widgets, f.FieldType) >= 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && (UnityEngine.Object)f.GetValue(c) == null)
                {
                    // The child is named after the field, which is how later lookups by name find
                    // it.
                    var go = new GameObject(f.Name);
                    go.transform.parent = under.transform;
                    // A UILocalize gets a UILabel beside it, so that Tx, which reads the UILabel
                    // on the widget's own object, can read the localized text.
                    if (f.FieldType == typeof(UILocalize)) go.AddComponent<UILabel>();
                    // These extra components go on the object before the widget itself is added: a
                    // UIPanel for a draggable panel, and a BoxCollider for a button or grid.
                    if (f.FieldType == typeof(UIDraggablePanel)) go.AddComponent<UIPanel>();
                    if (f.FieldType == typeof(UIButton) || f.FieldType == typeof(UIGrid)) go.AddComponent<BoxCollider>();
                    f.SetValue(c, go.AddComponent(f.FieldType));
                }
        return c;
    }

    /// <summary>
    /// Adds T to the object and wires its widget fields as children of that same object.
    /// </summary>
    static T W<T>(GameObject go) where T : Component { return Wire(go.AddComponent<T>(), go); }

    /// <summary>The boot scene: the managers, music with a "Level1" track, the UI root (UI camera with the back-key listener, PanelManager, loading page).</summary>
    static PanelManager Boot()
    {
        // Each call puts one manager on its own child of the boot root, where it survives level
        // loads together with the root.
        M<Revisioning>(); M<ProgressManager>(); M<InventoryManager>(); M<GameCamera>();
        // Sound effects are given an AudioSource that is also a child of the root.
        M<SoundSystem>().SoundSource = A<AudioSource>(Root(), "SoundSource");
        M<ReportingManager>(); M<AchievementsManager>(); M<SceneLoadManager>();
        // AdManager and RankingManager each get the settings.json text resource as their defaults,
        // through the CloudSettings expected to be on their object already.
        foreach (Component c in new Component[] { M<AdManager>(), M<RankingManager>() })
            c.GetComponent<CloudSettings>().defaultSettings = (TextAsset)Resources.Load("settings.json", typeof(TextAsset));
        // A single track named Level1. The main menu and the cutscene tests expect MusicSystem to
        // play this track.
        M<MusicSystem>().Tracks = new List<MusicSystem.MusicTrack> { new MusicSystem.MusicTrack { Name = "Level1", Path = "level1", Volume = 1f } };
        // A clip is registered under Files/ plus the track's Path, so the track has audio to load.
        PlayerLoop.AddResource("Files/level1", new AudioClip());
        // The UI root is also panelParent, so every page made by Page is a direct child of it,
        // which is where Pg looks.
        var ui = A<PanelManager>(Root(), "UI Root (2D)");
        ui.panelParent = ui.transform;
        // The UI camera carries UICamera, which the Click helpers go through, and the back-key
        // listener that the Escape taps in these tests reach.
        new GameObject("Camera", typeof(Camera), typeof(UICamera), typeof(AndroidKeyListener)).transform.parent = ui.transform;
        // The loading page is marked as not back-capable, unlike the pages these tests close with
        // Escape.
        ui.loadingPanelController = Page<LoadingPanelController>("Loading");
        ui.loadingPanelController.isBackButtonCapable = false;
        return ui;
    }

    /// <summary>A controller for panelName with its widgets, and its page: an inactive object with a UIPanel under panelParent.</summary>
    static T Page<T>(string panelName, bool overlay = false) where T : PanelController
    {
        // The page is named panelName under panelParent. If two pages shared a name, Pg would only
        // find the first.
        GameObject page = A<UIPanel>(PanelManager.GetInstance.panelParent.gameObject, panelName).gameObject;
        // Pages start inactive. PanelManager shows a page when its controller becomes current.
        page.SetActive(false);
        // The controller sits on the PanelManager object, named panelName plus Controller, while
        // its widgets are wired as children of the page. Pg(c).transform.Find looks for buttons on
        // the page.
        T controller = Wire(A<T>(PanelManager.GetInstance.gameObject, panelName + "Controller"), page);
        controller.panelName = panelName;
        // Overlay pages, such as Pause and Dialog, open on top of a page that stays shown beneath
        // them.
        controller.isOverlay = overlay;
        return controller;
    }

    /// <summary>
    /// Finds the page by the controller's panelName among panelParent's direct children.
    /// Transform.Find returns null for an unknown name, so the .gameObject access then throws.
    /// </summary>
    static GameObject Pg(PanelController c) { return PanelManager.GetInstance.panelParent.Find(c.panelName).gameObject; }

    /// <summary>A button whose click sends functionName to target, as a UIButtonMessage does.</summary>
    static GameObject On(Component button, Component target, string functionName)
    {
        // UIButtonMessage carries the click to target by function name, so the handler is reached
        // through Unity messaging rather than a direct call.
        var message = button.gameObject.AddComponent<UIButtonMessage>();
        message.target = target.gameObject;
        message.functionName = functionName;
        // Returns the button's object so callers can store it in fields typed GameObject, such as
        // the dialog's OK, Yes and No.
        return button.gameObject;
    }

    static GameObject Btn(GameObject parent, string name, Component target, string functionName)
    {
        var button = A<UIButton>(parent, name);
        // The collider sits alongside the UIButton, as on the other clickables these tests build.
        button.gameObject.AddComponent<BoxCollider>();
        return On(button, target, functionName);
    }

    /// <summary>Buttons on the controller's page, each named after the handler it sends to the controller.</summary>
    static void Buttons(PanelController c, params string[] handlers) { foreach (string h in handlers) Btn(Pg(c), h, c, h); }

    /// <summary>A prefab: an object under an inactive holder, so that it is not live but its copies are.</summary>
    static GameObject Prefab(string name, params Type[] components)
    {
        // Each call makes its own Prefabs holder under the boot root and deactivates it before the
        // prefab is created beneath it.
        var holder = A<Transform>(Root(), "Prefabs").gameObject;
        holder.SetActive(false);
        // The prefab is active itself but inactive in the hierarchy, so Awake and Start of the
        // components added here wait. Copies placed under active parents run.
        GameObject prefab = A<Transform>(holder, name).gameObject;
        foreach (Type t in components) prefab.AddComponent(t);
        return prefab;
    }

    /// <summary>A level as its scene holds it: a SceneLevelRoot of its type, and what `holds` builds.</summary>
    static void Level(LevelName level, SceneType type = SceneType.Normal, LevelName next = LevelName.Tutorial, Action holds = null)
    {
        // The builder runs each time PlayerLoop loads a level of that name. A reload after Retry
        // or Restart therefore builds fresh objects, and those from the previous load are gone.
        PlayerLoop.RegisterLevel(level.ToString(), () =>
        {
            // Every level gets a SceneLevelRoot first. Its nextLevelName is where NextLevel and
            // Continue lead, as the Tutorial after Level1 shows below.
            var root = new GameObject("SceneLevelRoot").AddComponent<SceneLevelRoot>();
            root.sceneType = type;
            root.nextLevelName = next;
            // holds runs after the root exists, inside the same load.
            if (holds != null) holds();
        });
    }

    /// <summary>
    /// Two frames let the boot objects just built start before the load. The half second afterwards
    /// is the time these tests allow for a load to finish, as the loaded level name checks show.
    /// </summary>
    static void Load(LevelName level) { Frames(); SceneLoadManager.GetInstance.LoadLevel(level); Run(0.5f); }

    /// <summary>A hero standing still: the actor component only, not running.</summary>
    static T Hero<T>(string name, GameObject parent = null) where T : ActorPlayerChar
    {
        T actor = A<T>(parent, name);
        // The BoxCollider gives tests a collider to pass in OnTriggerEnter messages to doors,
        // zones and triggers.
        actor.gameObject.AddComponent<BoxCollider>();
        // Disabled so the actor's own Update does not run; tests move it and send it messages
        // directly.
        actor.enabled = false;
        actor.CostumeMaterials = new List<CostumeMaterial>();
        return actor;
    }

    /// <summary>Both heroes under a level's input manager (Sphynx active; running only if asked).</summary>
    static void Heroes(bool input = false)
    {
        var players = new GameObject("Players");
        // The holder is inactive while the heroes and the input manager are added. None of their
        // Awake calls run until all of them exist and the input manager's enabled flag is already
        // set.
        players.SetActive(false);
        // Both heroes carry GameCameraTarget.
        Hero<ActorCasey>("Casey", players).gameObject.AddComponent<GameCameraTarget>();
        Hero<ActorSphynx>("Sphynx", players).gameObject.AddComponent<GameCameraTarget>();
        // With input false, PlayerInputManager stays disabled; only the HUD test passes true.
        players.AddComponent<PlayerInputManager>().enabled = input;
        // Activating the holder wakes the whole group at once.
        players.SetActive(true);
    }

    /// <summary>
    /// PlayerLoop.Step advances one frame. Two frames is the default settling time after a change
    /// such as opening a page.
    /// </summary>
    static void Frames(int n = 2) { for (int i = 0; i < n; i++) PlayerLoop.Step(); }
    static void Run(float seconds) { PlayerLoop.Run(seconds); }
    /// <summary>
    /// Setting currentPanelController is how these tests open a page. Two frames then let
    /// PanelManager show it and hide or keep what was beneath it.
    /// </summary>
    static void Open(PanelController c) { PanelManager.GetInstance.currentPanelController = c; Frames(); }
    /// <summary>
    /// Tap is Click plus two frames, for changes that show only after updates. Click alone checks
    /// what changes at once.
    /// </summary>
    static void Tap(Component c) { Click(c); Frames(); }
    static void Tap(GameObject go) { Click(go); Frames(); }
    static void Tap(PanelController c, string button) { Click(c, button); Frames(); }
    static bool Shown(GameObject go) { return go.activeInHierarchy; }
    /// <summary>
    /// For a controller, shown means its page is active in the hierarchy, not the controller's own
    /// object, which lives on the PanelManager object.
    /// </summary>
    static bool Shown(Component c) { return c is PanelController ? Pg((PanelController)c).activeInHierarchy : c.gameObject.activeInHierarchy; }
    /// <summary>
    /// UICamera.Click sends NGUI's click to the object as a touch would.
    /// </summary>
    static void Click(Component c) { UICamera.Click(c.gameObject); }
    static void Click(GameObject go) { UICamera.Click(go); }
    static void Click(PanelController c, string button) { UICamera.Click(Pg(c).transform.Find(button).gameObject); }
    /// <summary>
    /// Reads the UILabel on the component's own object. This works both on labels and on UILocalize
    /// widgets, which Wire gave a label.
    /// </summary>
    static string Tx(Component c) { return c.GetComponent<UILabel>().text; }
    static int Gems() { return InventoryManager.GetInstance.GetCount(InventoryCode.Gems); }
    /// <summary>
    /// Reads the counter under AdManager.SKIPPED_KEY, which is 0 when unset. Tests expect it to
    /// reach 1 after a load from level select, a retry or a restart.
    /// </summary>
    static int Ads() { return VALVAVELStore.GetInt(AdManager.SKIPPED_KEY, 0); }
    static ProgressManager Progress { get { return ProgressManager.GetInstance; } }
    /// <summary>
    /// A bare trigger zone: a new top-level object with a BoxCollider and T. Tests then send it
    /// OnTriggerEnter messages.
    /// </summary>
    static T Trigger<T>(string name) where T : Component { return new GameObject(name, typeof(BoxCollider)).AddComponent<T>(); }

    static DialogPanelController Dialog()
    {
        // The dialog is an overlay page, registered as PanelManager's dialogPanelController so
        // that OpenDialog uses it.
        var dialog = PanelManager.GetInstance.dialogPanelController = Page<DialogPanelController>("Dialog", true);
        // OK and Yes both send ClickYes. Which of them is visible depends on whether OpenDialog is
        // given a no callback.
        dialog.okButton = Btn(Pg(dialog), "OK", dialog, "ClickYes");
        dialog.yesButton = Btn(Pg(dialog), "Yes", dialog, "ClickYes");
        dialog.noButton = Btn(Pg(dialog), "No", dialog, "ClickNo");
        return dialog;
    }

    // ---- 1. panel navigation and dialogs ----

    [Fact]
    public void PagesReplaceOverlaysSitOnTopPauseStopsTimeAndBackReturns()
    {
        // Builds a main menu, an Options page reached through a named UIOpenPanel, and a pausing
        // Pause overlay. It checks which pages show at each step and what the time scale is.
        PanelManager panels = Boot();
        var main = panels.mainMenuPanelController = Page<PanelController>("MainMenu");
        main.musicTrack = "Level1";
        var options = Page<PanelController>("Options");
        var pause = Page<PanelController>("Pause", true);
        pause.isPausing = true;
        // The UIOpenPanel object is named Options, which is the name Tap(main, "Options") looks up
        // on the main page.
        A<UIOpenPanel>(Pg(main), "Options").panelController = options;
        // The BackButton is named Back and is found the same way later.
        A<BackButton>(Pg(options), "Back");
        var menu = W<MainMenuPanel>(Pg(main));
        Frames();

        Open(main);
        // Opening the main menu starts its Level1 track, and the leaderboard button starts out
        // disabled.
        Assert.True(Shown(main) && MusicSystem.GetInstance.audio.isPlaying && !menu.leaderboardButton.isEnabled);
        Tap(main, "Options");
        Assert.True(!Shown(main) && Shown(options));
        // Pause is an overlay that pauses: Options stays shown beneath it and time stops.
        Open(pause);
        Assert.True(Shown(options) && Shown(pause) && Time.timeScale == 0f);
        // Escape closes only the top overlay, and the time scale returns to 1.
        PlayerLoop.TapKey(KeyCode.Escape);
        Frames();
        Assert.True(!Shown(pause) && Shown(options) && Time.timeScale == 1f);
        // Back from Options makes the main menu current again and hides Options.
        Tap(options, "Back");
        Assert.Same(main, panels.currentPanelController);
        Assert.True(Shown(main) && !Shown(options));
        Assert.Empty(PlayerLoop.exceptions);
    }

    /// <summary>
    /// OpenDialog takes a title, a message, and yes, no and cancel callbacks. The list said records
    /// which callbacks ran, so at the end it must hold exactly the no from the first dialog and the
    /// cancel from the nested one.
    /// </summary>
    [Fact]
    public void DialogShowsYesNoOrOkAndRunsOnlyTheChosenCallbackWhichMayOpenAnother()
    {
        PanelManager panels = Boot();
        DialogPanelController dialog = Dialog();
        Frames();
        var said = new List<string>();

        // With a no callback, the dialog shows Yes and No, hides OK, and selects Yes for key
        // navigation.
        panels.OpenDialog("Restart Level", "Are you sure?", () => said.Add("yes"), () => said.Add("no"), () => said.Add("cancel"));
        Frames();
        Assert.Equal("Are you sure?", Tx(dialog.localizeMessage));
        Assert.True(Shown(dialog.yesButton) && Shown(dialog.noButton) && !Shown(dialog.okButton));
        Assert.Same(dialog.yesButton, UICamera.selectedObject);
        // No runs only its own callback and closes the dialog.
        Tap(dialog.noButton);
        Assert.False(Shown(dialog));

        // With a null no callback, only OK shows. Its yes callback opens a second dialog as the
        // first one is answered, and the same page must then show the new message with Yes and No.
        panels.OpenDialog("Note", "Saved", () => panels.OpenDialog("Shop", "Buy gems?", () => { }, () => { }, () => said.Add("cancel")), null);
        Frames();
        Assert.True(Shown(dialog.okButton) && !Shown(dialog.yesButton));
        Tap(dialog.okButton);
        Assert.True(Shown(dialog) && Shown(dialog.yesButton) && Tx(dialog.localizeMessage) == "Buy gems?");
        // Escape on the nested dialog runs its cancel callback and closes it. The check follows
        // the key tap directly, with no frames in between.
        PlayerLoop.TapKey(KeyCode.Escape);
        Assert.False(Shown(dialog));
        Assert.Equal(new[] { "no", "cancel" }, said);
    }

    // ---- 2. options ----

    [Fact]
    public void OptionsStoreVolumesTutorialsAndPlayersAndShowCreditsOnlyOnTheTitleScreen()
    {
        // OptionsPanel's sliders and checkboxes send changes by function name to the panel's
        // object, so the test sets those names and receivers by hand.
        PanelManager panels = Boot();
        var controller = Page<PanelController>("Options");
        var pause = Page<PanelController>("Pause");
        pause.isPausing = true;
        var options = W<OptionsPanel>(Pg(controller));
        UISlider sfx = options.soundSlider, music = options.musicSlider;
        UICheckbox tutorials = options.tutorialCheckbox, coop = options.multiplayerCheckbox;
        sfx.functionName = "OnSoundChange"; music.functionName = "OnMusicChange"; tutorials.functionName = "EnableTutorials"; coop.functionName = "EnableMultiplayer";
        sfx.eventReceiver = music.eventReceiver = tutorials.eventReceiver = coop.eventReceiver = options.gameObject;
        Frames();
        // DesiredNumberOfPlayers is static and outlives the test, so finally sets it back to 1
        // even when an assert fails.
        try
        {
            Open(controller);
            // 0.75 is the sound slider's value with nothing stored.
            Assert.Equal(0.75f, sfx.sliderValue);
            // On the title screen, tutorials start checked, co-op starts unchecked, and the
            // credits button shows.
            Assert.True(tutorials.isChecked && !coop.isChecked && Shown(options.creditsButton));
            sfx.sliderValue = 0.3f;
            music.sliderValue = 0.5f;
            // Unchecking tutorials marks both the atlas and touch tutorials as seen (value 1).
            // Checking co-op sets two desired players, both in the static and in PlayerPrefs.
            Click(tutorials);
            Click(coop);
            // Slider values go straight to the global volumes of SoundSystem and MusicSystem.
            Assert.Equal(new[] { 0.3f, 0.5f }, new[] { SoundSystem.GetInstance.globalVolume, MusicSystem.GetInstance.globalVolume });
            Assert.Equal(new[] { 1, 1 }, new[] { Progress.GetPermanentProgressValue(ProgressCode.AtlasSeen), Progress.GetPermanentProgressValue(ProgressCode.TouchSeen) });
            Assert.Equal(new[] { 2, 2 }, new[] { PlayerInputManager.DesiredNumberOfPlayers, PlayerPrefs.GetInt(OptionsPanel.DESIRED_PLAYERS_KEY) });

            // Closing Options, making Pause current and opening Options again puts Options over a
            // pausing page.
            panels.ClosePanel();
            panels.currentPanelController = pause;
            Open(controller);
            // Options hides the pause page beneath it, and time stays stopped.
            Assert.True(!Shown(pause) && Time.timeScale == 0f);
            // Over Pause, the credits button hides, and the checkboxes show what was stored:
            // tutorials off, co-op on.
            Assert.True(!Shown(options.creditsButton) && !tutorials.isChecked && coop.isChecked);
        }
        finally { PlayerInputManager.DesiredNumberOfPlayers = 1; }
    }

    // ---- 3. save slots, 4. level select and locked levels, 5. loading ----

    static LevelSelectPanelController LevelSelect(params LevelName[] loadAndPlay)
    {
        // Registers the controller with PanelManager, so the slots page's Play reaches it.
        var select = PanelManager.GetInstance.levelSelectPanelController = Page<LevelSelectPanelController>("LevelSelect");
        GameObject button = select.levelbuttonPrefab = Prefab("LevelButton", typeof(UIPanel), typeof(BoxCollider), typeof(UIButton), typeof(UIDraggingKeys), typeof(UIFBFriendLevelFiller));
        // Wiring LevelSelectButton gives it a Levelname label, and a UILocalize is added beside
        // that label's UILabel.
        W<LevelSelectButton>(button).Levelname.gameObject.AddComponent<UILocalize>();
        // Arguments come in pairs of load level then play level, and an odd last argument is
        // dropped by the integer division. Six names give three descriptors: (Cutscene1, Level1),
        // (Cutscene3, Level3) and (Cutscene4, Level4).
        select.levelDescriptors = new LevelSelectDescriptor[loadAndPlay.Length / 2];
        for (int i = 0; i < select.levelDescriptors.Length; i++)
            select.levelDescriptors[i] = new LevelSelectDescriptor { loadLevel = loadAndPlay[2 * i], playLevel = loadAndPlay[2 * i + 1] };
        return select;
    }

    [Fact]
    public void SaveSlotsShowLevelAndTimeAndPlayOneInLevelSelectWhichLocksTheUnreachedAndLoadsBehindTheSponsorMessage()
    {
        // Slot 1 is saved at Level3 with 3,723,000 ms played, shown as 1:02:03 (3,723 s is 1 h 2
        // min 3 s). Slot 2 has 83,000 ms, shown as 1:23, and no level, so it shows Level 1. Slot 0
        // has nothing stored and shows Level 1 and 0:00.
        VALVAVELStore.SetInt("SlotSerializer.PermaLEVEL_KEY.1", (int)LevelName.Level3);
        VALVAVELStore.SetLong("SlotSerializer.PermaPLAYTIME_KEY.1", 3723000);
        VALVAVELStore.SetLong("SlotSerializer.PermaPLAYTIME_KEY.2", 83000);
        // Slot 1's best rank and best time on Level1, which the first level-select button later
        // shows as 120 and 1:23.
        VALVAVELStore.SetInt("SlotSerializer.PermaBESTRANK_KEYLevel1.1", 120);
        VALVAVELStore.SetLong("SlotSerializer.PermaBESTTIME_KEYLevel1.1", 83000);
        PanelManager panels = Boot();
        var controller = Page<PanelController>("GameSlots");
        var slots = Pg(controller).AddComponent<GameSlotPanel>();
        for (int i = 0; i < 3; i++)
        {
            // Each slot's widget fields are wired by reflection on a plain object, all as children
            // of the same page.
            slots.gameSlots[i] = Wire(new GameSlotPanel.GameSlot(), Pg(controller));
            // Each slot gets a Play and a Clear button, which send ClickPlayN and ClickClearN to
            // the GameSlotPanel.
            Btn(Pg(controller), "Play" + i, slots, "ClickPlay" + i);
            Btn(Pg(controller), "Clear" + i, slots, "ClickClear" + i);
        }
        var select = LevelSelect(LevelName.Cutscene1, LevelName.Level1, LevelName.Cutscene3, LevelName.Level3, LevelName.Cutscene4, LevelName.Level4);
        // Cutscene3, the load level of Level3's descriptor, is registered and marked available, so
        // playing the current level can load it.
        Level(LevelName.Cutscene3, SceneType.Cutscene);
        SceneLoadManager.GetInstance.MarkLevelAvailable(LevelName.Cutscene3);
        Frames();

        Open(controller);
        Assert.Equal(new[] { "Level 1", "Level 3", "Level 1" }, Array.ConvertAll(slots.gameSlots, g => g.levelLabel.text));
        Assert.Equal(new[] { "0:00", "1:02:03", "1:23" }, Array.ConvertAll(slots.gameSlots, g => g.playedLabel.text));
        // Clearing slot 2 resets its time at once, without a frame in between.
        Click(controller, "Clear2");
        Assert.Equal("0:00", slots.gameSlots[2].playedLabel.text);
        // Playing slot 1 sets progress to Level3 and replaces the slots page with level select.
        Tap(controller, "Play1");
        Assert.True(Progress.GetLevel() == LevelName.Level3 && Shown(select) && !Shown(controller));

        // There is one button per descriptor: Level1 reached, Level3 current, and Level4 not yet
        // reached, so it is locked.
        LevelSelectButton[] buttons = select.levelGrid.GetComponentsInChildren<LevelSelectButton>();
        LevelSelectButton first = buttons[0], current = buttons[1], locked = buttons[2];
        Assert.Equal(3, buttons.Length);
        // A reached level shows its name, best time and score. A locked one shows the locked key,
        // coloured grey instead of white.
        Assert.Equal(new[] { "Level 1", "1:23", "120", "locked.label" }, new[] { first.Levelname.text, first.BestTimeLabel.text, first.ScoreLabel.text, locked.Levelname.text });
        Assert.Equal(new[] { Color.white, Color.grey }, new[] { first.Levelname.color, locked.Levelname.color });
        // The current level's button is selected for key navigation.
        Assert.Same(current.gameObject, UICamera.selectedObject);
        // Tapping a locked level does nothing, and level select stays current.
        Tap(locked);
        Assert.Same(select, panels.currentPanelController);
        // One frame after the click, the loading page shows the sponsor message. Half a second
        // later Cutscene3 has loaded, both pages are gone, and the ad counter is at 1.
        Click(current);
        Frames(1);
        Assert.True(Shown(panels.loadingPanelController) && Tx(panels.loadingPanelController.localizeMessage) == "sponsor_label");
        Run(0.5f);
        Assert.Equal("Cutscene3", Application.loadedLevelName);
        Assert.True(!Shown(panels.loadingPanelController) && !Shown(select) && Ads() == 1);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void LockedLevelLoadsOnceBoughtElseReturnsToTheMainMenu()
    {
        // Level1's next level is Cutscene2, which is not marked available until the end. Both
        // NextLevel and a direct LoadLevel therefore stop at the locked-level page.
        PanelManager panels = Boot();
        SceneLoadManager loader = SceneLoadManager.GetInstance;
        var locked = panels.lockedLevelPanelController = Page<LockedLevelPanelController>("LockedLevel");
        panels.mainMenuPanelController = Page<PanelController>("MainMenu");
        Level(LevelName.MainMenu, SceneType.MainMenu);
        Level(LevelName.Level1, SceneType.Normal, LevelName.Cutscene2, () => Heroes());
        Level(LevelName.Cutscene2, SceneType.Cutscene);
        Load(LevelName.Level1);

        // The first frame after NextLevel shows the loading message. Two more frames stay in
        // Level1 with the locked page shown.
        loader.NextLevel();
        Frames(1);
        Assert.Equal("loading_label", Tx(panels.loadingPanelController.localizeMessage));
        Frames();
        Assert.True(Application.loadedLevelName == "Level1" && Shown(locked));
        // Escape on the locked page loads the main menu level instead of the locked level.
        PlayerLoop.TapKey(KeyCode.Escape);
        Run(0.5f);
        Assert.Equal("MainMenu", Application.loadedLevelName);

        // A direct load of the locked level also stops at the locked page.
        loader.LoadLevel(LevelName.Cutscene2);
        Frames();
        Assert.Same(locked, panels.currentPanelController);
        PlayerLoop.TapKey(KeyCode.Escape);
        Run(0.5f);
        Assert.True(Application.loadedLevelName == "MainMenu" && Shown(panels.mainMenuPanelController) && !Shown(locked));

        // The load is requested, the level is then marked available while the locked page is up,
        // and closing the page lets the load go on to Cutscene2.
        loader.LoadLevel(LevelName.Cutscene2);
        loader.MarkLevelAvailable(LevelName.Cutscene2);
        panels.ClosePanel();
        Run(0.5f);
        Assert.Equal("Cutscene2", Application.loadedLevelName);
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- 5. puzzle summary and level complete ----

    static AirlockDoor Door(string name, float x)
    {
        // A door at x with a Slider child two units further along x. The puzzle test later checks
        // the Slider's height after a retry.
        var door = new GameObject(name).AddComponent<AirlockDoor>();
        door.transform.position = new Vector3(x, 0f, 0f);
        A<Transform>(door.gameObject, "Slider").position = new Vector3(x + 2f, 0f, 0f);
        return door;
    }

    static void PassThrough(AirlockDoor door)
    {
        // Sends the door's trigger message for Casey and then for Sphynx, using the heroes of the
        // level currently loaded.
        door.SendMessage("OnTriggerEnter", ActorCasey.currInstance.collider);
        door.SendMessage("OnTriggerEnter", ActorSphynx.currInstance.collider);
    }

    /// <summary>
    /// Returns the first PuzzleObserver found. After a reload, this is the new level's observer.
    /// </summary>
    static PuzzleObserver Puzzle() { return (PuzzleObserver)UnityEngine.Object.FindObjectOfType(typeof(PuzzleObserver)); }

    /// <summary>
    /// The puzzle summary and level-complete pages with their buttons and friend rows, and Level1
    /// holding the heroes and puzzle One A, followed by the Tutorial.
    /// </summary>
    static void ResultPages(out PuzzleSummaryPanelController summary, out UIFBFriendPuzzleFiller puzzleFriends,
        out LevelCompletePanelController complete, out UIFBFriendLevelFiller friends)
    {
        PanelManager panels = PanelManager.GetInstance;
        summary = panels.puzzleSummaryPanelController = Page<PuzzleSummaryPanelController>("PuzzleSummary");
        // twitterButton was made by Wire, so On only adds its click message. The other buttons are
        // new and named after their handlers.
        On(summary.twitterButton, summary, "ClickTwitter");
        Buttons(summary, "ClickRetry", "ClickContinue", "ClickFacebook");
        // The medal sprites are later expected to carry these three names in this order.
        summary.medalSpriteNames = new[] { "bronze", "silver", "gold" };
        for (int i = 0; i < 3; i++) summary.medals[i] = A<UISprite>(Pg(summary), "Medal" + i);
        // One FriendButton row prefab serves both the summary's friend list and the level-complete
        // page's friend list.
        GameObject row = Prefab("FriendRow");
        W<FriendButton>(row);
        puzzleFriends = W<UIFBFriendPuzzleFiller>(Pg(summary));
        puzzleFriends.friendButtonPrefab = row;
        complete = panels.levelCompletePanelController = Page<LevelCompletePanelController>("LevelComplete");
        On(complete.twitterButton, complete, "ClickTwitter");
        Buttons(complete, "ClickRetry", "ClickContinue", "ClickFacebook");
        friends = W<UIFBFriendLevelFiller>(Pg(complete));
        friends.friendButtonPrefab = row;
        // Level1 holds the heroes and puzzle One A, entered at x 10 and left at x 30, with a
        // perfect time of 60 s and no deaths.
        Level(LevelName.Level1, SceneType.Normal, LevelName.Tutorial, () =>
        {
            Heroes();
            var puzzle = new GameObject("PuzzleOneA").AddComponent<PuzzleObserver>();
            puzzle.puzzleIdentifier = PuzzleIdentifier.OneA;
            puzzle.Entrance = Door("Entrance", 10f);
            puzzle.Exit = Door("Exit", 30f);
            puzzle.PuzzleConfig = new PuzzleObserver.PuzzleScoreRange { PerfectTime = 60f, Deaths = 0 };
        });
        // The Tutorial is registered so that Continue after Level1 has a level to load.
        Level(LevelName.Tutorial);
        Frames();
    }

    [Fact]
    public void PuzzleSummaryRetriesFromTheEntranceOrContinuesAndLevelCompleteShowsScoresFriendsRetryAndContinue()
    {
        PanelManager panels = Boot();
        ResultPages(out var summary, out var puzzleFriends, out var complete, out var friends);
        // CreateDebugData is sent as a message, so the ranking manager has friend rows to show
        // without any sign-in.
        RankingManager.GetInstance.SendMessage("CreateDebugData");
        Load(LevelName.Level1);

        // The heroes pass the entrance and then the exit at once, solving the puzzle in almost no
        // time and with no lives lost. The checks below expect a score between 990000 and 999999
        // and all three medals.
        PassThrough(Puzzle().Entrance);
        PassThrough(Puzzle().Exit);
        Frames();
        Assert.True(Shown(summary));
        Assert.Equal(new[] { "One A", "0" }, new[] { Tx(summary.puzzleTitle), summary.LabelLivesUsed.text });
        Assert.InRange(int.Parse(summary.LabelScore.text), 990000, 999999);
        FriendButton friend = puzzleFriends.friendGrid.GetComponentInChildren<FriendButton>();
        // The debug data's friend row shows 9876 with the bronze sprite.
        Assert.Equal(new[] { "9876", "bronze" }, new[] { friend.scoreLabel.text, friend.rankSprite.spriteName });
        Assert.Equal(summary.medalSpriteNames, Array.ConvertAll(summary.medals, m => m.spriteName));
        // The solve unlocks the Perfect OneA achievement.
        Assert.True(AchievementsManager.GetInstance.AchievementsTable.Achievements.Find(a => a.Title == "Perfect OneA").IsUnlocked);
        // Retry puts Casey at x 7, three units before the entrance at 10. Within two seconds the
        // entrance's Slider has gone below y 0.
        Click(summary, "ClickRetry");
        Run(0.5f);
        Assert.Equal(7f, ActorCasey.currInstance.transform.position.x, 3);
        Transform slider = Puzzle().Entrance.transform.Find("Slider");
        Run(1.5f);
        Assert.True(slider.position.y < 0f);
        // The observer is kept so the test can check that Continue destroys it; Unity's equality
        // then reports it as null.
        PuzzleObserver observer = Puzzle();
        PassThrough(observer.Exit);
        Frames();
        Tap(summary, "ClickContinue");
        Assert.True(!Shown(summary) && observer == null);

        // NextLevel brings up level complete with the level's name, a 0:00 time, and the summary's
        // score as both current and best score.
        SceneLoadManager.GetInstance.NextLevel();
        Frames();
        Assert.Equal(new[] { "Level 1 Completed!", "0:00" }, new[] { complete.levelName.text, complete.bestTimeTaken.text });
        Assert.Equal(new[] { summary.LabelScore.text, summary.LabelScore.text }, new[] { complete.currScore.text, complete.bestScore.text });
        FriendButton shown = friends.friendGrid.GetComponentInChildren<FriendButton>();
        // The level-complete friend list shows the debug row, ranked 1, named Debugging, with
        // 90210.
        Assert.Equal(new[] { "1", "Debugging", "90210" }, new[] { shown.orderLabel.text, shown.nameLabel.text, shown.scoreLabel.text });
        // Signed out, a Twitter click leaves the button disabled. Reopening the page after Retry
        // enables it again.
        Click(complete.twitterButton);
        Assert.False(complete.twitterButton.isEnabled);
        // Retry reloads Level1 through an ad point, so the ad counter reaches 1, and level
        // complete closes.
        Click(complete, "ClickRetry");
        Run(0.5f);
        Assert.True(Application.loadedLevelName == "Level1" && Ads() == 1 && !Shown(complete));
        Open(complete);
        Assert.True(complete.twitterButton.isEnabled);
        // Continue goes on to Level1's next level, the Tutorial.
        Click(complete, "ClickContinue");
        Run(0.5f);
        Assert.Equal("Tutorial", Application.loadedLevelName);
        Assert.Empty(PlayerLoop.exceptions);
    }

    /// <summary>A Facebook graph answer as the plug-in parses it: {"data": [entries]}.</summary>
    static Dictionary<string, object> Graph(params object[] entries)
    {
        // Wraps the entries in a list under data.
        return Node("data", new List<object>(entries));
    }

    static Dictionary<string, object> Entry(string key, object value)
    {
        // Each entry gets an id made of the key and a fresh 32-hex-digit Guid, so entries built
        // from the same key never share an id.
        return Node("id", key + Guid.NewGuid().ToString("N"), key, value);
    }

    static Dictionary<string, object> Node(params object[] keysAndValues)
    {
        var node = new Dictionary<string, object>();
        // Reads the arguments in pairs and casts each key to string. A later duplicate key
        // overwrites the earlier value, and an odd count throws when the last key has no value.
        // For example, Node("id", "ann") gives {"id": "ann"}.
        for (int i = 0; i < keysAndValues.Length; i += 2) node[(string)keysAndValues[i]] = keysAndValues[i + 1];
        return node;
    }


    [Fact]
    public void FacebookSignInKeepsTheIdFillsBothPagesFriendRowsFromFreshGraphDataAndPostsEachSolve()
    {
        PanelManager panels = Boot();
        ResultPages(out var summary, out var puzzleFriends, out var complete, out var friends);
        RankingManager ranking = RankingManager.GetInstance;
        Load(LevelName.Level1);
        PassThrough(Puzzle().Entrance);
        // Before sign-in, the Facebook button leaves facebookId unset and posts nothing.
        string log = Logged(() => { PassThrough(Puzzle().Exit); Frames(); Tap(summary, "ClickFacebook"); });
        Assert.True(Shown(summary) && ranking.facebookId == null);
        Assert.DoesNotContain("Facebook graph", log);   // signed out: no session, nothing posted
        try
        {
            // From here on the plug-in signs in, and each graph request is answered according to
            // its path.
            Prime31.FacebookCombo.testLoginAnswer = true;
            // The answers are chosen by path. me? gives the id ann, and /scores lists users ann
            // and bob. :complete gives a best score of 500 for paths starting with ann and 800
            // otherwise. Bob's solve query gives 100 with two medals, and any other solve query is
            // empty. The post to me/caseyandsphynx:solve returns the id solve-1, and everything
            // else gets null.
            Prime31.Facebook.testGraphAnswer = path =>
                path.StartsWith("me?") ? Node("id", "ann")
                : path.Contains("/scores") ? Graph(Entry("user", Node("id", "ann", "name", "Ann")), Entry("user", Node("id", "bob", "name", "Bob")))
                : path.Contains(":complete") ? Graph(Entry("data", Node("best_score", path.StartsWith("ann") ? 500L : 800L, "level", Node("id", "LEVEL1_FB_GRAPH_ID"))))
                : path.StartsWith("bob/caseyandsphynx:solve") ? Graph(Entry("data", Node("best_score", 100L, "medal_count", 2L, "puzzle", Node("id", "FB_GRAPH_ID_ONE_A"))))
                : path.Contains(":solve?") ? Graph()
                : path == "me/caseyandsphynx:solve" ? Node("id", "solve-1")
                : null;
            // Signing in stores ann on the ranking manager and in PlayerPrefs. It also fills the
            // summary's friend list from bob's solve: 100, shown with the silver sprite.
            log = Logged(() => Tap(summary, "ClickFacebook"));
            Assert.Equal(new[] { "ann", "ann" }, new[] { ranking.facebookId, PlayerPrefs.GetString(RankingManager.FACEBOOK_KEY) });
            FriendButton row = puzzleFriends.friendGrid.GetComponentInChildren<FriendButton>();
            Assert.Equal(new[] { "Bob", "100", "silver" }, new[] { row.nameLabel.text, row.scoreLabel.text, row.rankSprite.spriteName });
            // Two retries and solves are logged, so the log holds both the posts and the refresh
            // queries.
            for (int i = 0; i < 2; i++)
            {
                Click(summary, "ClickRetry");
                Run(2f);
                log += Logged(() => { PassThrough(Puzzle().Exit); Frames(); });
            }
        }
        finally
        {
            // The plug-in switches are static, so finally resets login, session and graph answers
            // whether or not the asserts passed.
            Prime31.FacebookCombo.testLoginAnswer = Prime31.FacebookCombo.testSessionValid = false;
            Prime31.Facebook.testGraphAnswer = null;
        }
        // The first solve creates the player's entry, the next updates it.
        Assert.Contains("Facebook graph POST me/caseyandsphynx:solve", log);
        // The second post goes to solve-1, the id the first post returned.
        Assert.Contains("Facebook graph POST solve-1", log);
        // Every graph pull carries an fbrefresh token. The first two tokens must differ, and none
        // may be the empty Guid.
        var refresh = System.Text.RegularExpressions.Regex.Matches(log, "fbrefresh=([0-9a-f-]+)");
        Assert.NotEqual(refresh[0].Groups[1].Value, refresh[1].Groups[1].Value);   // each pull asks afresh
        Assert.DoesNotContain("fbrefresh=" + Guid.Empty, log);

        Tap(summary, "ClickContinue");
        SceneLoadManager.GetInstance.NextLevel();
        Frames();
        // Level-complete friends come from the :complete answers: bob, at 800, is listed before
        // ann, at 500.
        Assert.Equal(new[] { "Bob", "Ann" }, Array.ConvertAll(friends.friendGrid.GetComponentsInChildren<FriendButton>(), f => f.nameLabel.text));
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void LevelCompleteTweetPostsTheSettingsLevelMessageOnceSignedInAndShowsSuccess()
    {
        PanelManager panels = Boot();
        DialogPanelController dialog = Dialog();
        ResultPages(out var summary, out var puzzleFriends, out var complete, out var friends);
        Load(LevelName.Level1);
        PassThrough(Puzzle().Entrance);
        PassThrough(Puzzle().Exit);
        Frames();
        Tap(summary, "ClickContinue");
        SceneLoadManager.GetInstance.NextLevel();
        Frames();
        try
        {
            // With a login answer set, tapping the button posts a message built from the current
            // score and the level name. It then opens the dialog with the Success title key.
            Prime31.TwitterCombo.testLoginAnswer = "casey_fan";
            string log = Logged(() => Tap(complete.twitterButton));
            Assert.Contains("Twitter post: I scored " + complete.currScore.text + " on Level 1!", log);
            Assert.True(panels.currentPanelController == dialog && dialog.localizeTitle.key == "Success");
        }
        finally
        {
            // Both static Twitter values are cleared, so later tests start signed out.
            Prime31.TwitterCombo.testLoginAnswer = null;
            Prime31.TwitterCombo.testSignedInUser = null;
        }
    }

    // ---- 6. achievements ----

    [Fact]
    public void ReportedProgressUnlocksAnAchievementThePopupShowsItAndTheListMarksIt()
    {
        PanelManager panels = Boot();
        var tutorial = panels.tutorialPanelController = Page<TutorialPanelController>("Tutorial");
        var popup = panels.achievementUnlockedPanelController = Page<AchievementUnlockedPanelController>("AchievementUnlocked", true);
        // earlyCycle is set and the popup's display time is two seconds. The timings below check
        // that the popup closes after that time while the tutorial stays.
        popup.earlyCycle = true;
        popup.secondsToDisplay = 2f;
        var unlocked = W<AchievementUnlockedPanel>(Pg(popup));
        var list = Page<AchievementsPanelController>("Achievements");
        W<AchievementButton>(list.achievementButtonPrefab = Prefab("AchievementButton", typeof(UIDraggingKeys)));
        ActorCasey casey = Hero<ActorCasey>("Casey");
        // Casey entering the tutorial zone opens the tutorial and unlocks Student, whose popup
        // shows while Casey celebrates.
        Trigger<TriggerTutorial>("Tutorial zone").SendMessage("OnTriggerEnter", casey.collider);
        Frames();

        Run(0.2f);
        Assert.True(Shown(tutorial) && Shown(popup) && casey.IsCelebrating);
        Assert.Equal(new[] { "Student", "icon_achievement_ViewTutorials" }, new[] { unlocked.Title.text, unlocked.Icon.spriteName });
        Run(2f);
        Assert.True(!Shown(popup) && Shown(tutorial));

        // The list builds one button per achievement in the table. Only Student's unlocked sprite
        // is enabled, and the first button's requirement reads View a tutorial.
        Open(list);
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
        credits.backButton = A<BackButton>(Pg(credits), "Back");
        var roll = W<CreditsPanel>(Pg(credits));
        roll.creditSource = (TextAsset)Resources.Load("credits.json", typeof(TextAsset));
        (roll.window = Pg(credits).GetComponent<UIPanel>()).clipRange = new Vector4(0f, 0f, 800f, 600f);
        roll.linePrefab = Prefab("Line");
        // The line component is looked up by name in the Game assembly through reflection, and its
        // label field is set the same way.
        Component line = roll.linePrefab.AddComponent(Type.GetType("CredistLine, Game"));
        line.GetType().GetField("label").SetValue(line, A<UILabel>(roll.linePrefab, "Label"));
        var options = Page<PanelController>("Options");
        A<UIOpenPanel>(Pg(options), "Credits").panelController = credits;
        // A Main Camera and a cutscene whose only element rolls the credits for 30 seconds. Two
        // frames later, the credits page is up without its back button.
        new GameObject("Main Camera", typeof(Camera));
        var sequence = new GameObject("Cutscene").AddComponent<CutsceneSequence>();
        sequence.cutsceneCamera = A<Camera>(sequence.gameObject, "Cutscene Camera");
        sequence.cutsceneElements = new CutsceneElement[] { A<RollCredits>(sequence.gameObject, "Roll") };
        sequence.cutsceneElements[0].secondsDuration = 30f;
        Frames();

        Assert.True(Shown(credits) && !Shown(credits.backButton));
        UILabel[] lines = roll.scrollRoot.GetComponentsInChildren<UILabel>();
        // Four lines come from credits.json, each with its own label scale.
        Assert.Equal(new[] { "Credits", "Casey & Sphynx", "Made with Unity and NGUI", "Thanks for playing!" }, Array.ConvertAll(lines, l => l.text));
        Assert.Equal(new[] { 47f, 37f, 27f, 1f }, Array.ConvertAll(lines, l => l.transform.localScale.x));
        // The roll scrolls 70 units up in one second.
        float y = roll.scrollRoot.transform.localPosition.y;
        Run(1f);
        Assert.Equal(y + 70f, roll.scrollRoot.transform.localPosition.y, 0);

        // Opened from Options, the credits show the back button, and the roll starts again between
        // -300 and -295.
        Open(options);
        Tap(options, "Credits");
        Assert.True(Shown(credits) && Shown(credits.backButton));
        Assert.InRange(roll.scrollRoot.transform.localPosition.y, -300f, -295f);
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- 8. cutscene player ----

    /// <summary>
    /// Cutscene1 holds the main camera, a cutscene camera and the sequence A (freeze), A to B (move),
    /// C (freeze), a label shown while reached, the end; the cutscene page's tap skips. Loads it.
    /// </summary>
    static GameObject CutsceneScene(params float[] durations)
    {
        PanelManager panels = Boot();
        GameObject page = Pg(panels.cutscenePanelController = Page<CutscenePanelController>("Cutscene"));
        // A collider on the page itself, so a click on the page reaches it as the skip tap.
        page.AddComponent<BoxCollider>();
        // The Cancel child becomes CutscenePanel's cancelButton.
        page.AddComponent<CutscenePanel>().cancelButton = A<UIButton>(page, "Cancel").gameObject;
        // Level1 is registered as the cutscene's next level, so the end of the cutscene has
        // somewhere to go.
        Level(LevelName.Level1);
        Level(LevelName.Cutscene1, SceneType.Cutscene, LevelName.Level1, () =>
        {
            new GameObject("Main Camera", typeof(Camera));
            GameObject s = new GameObject("Sequence");
            var sequence = s.AddComponent<CutsceneSequence>();
            sequence.cutsceneCamera = A<Camera>(s, "Cutscene Camera");
            Transform a = A<Transform>(s, "A"), b = A<Transform>(s, "B"), c = A<Transform>(s, "C");
            // A stays at the origin, B is 10 along x, and C is 5 up y.
            b.position = new Vector3(10f, 0f, 0f);
            c.position = new Vector3(0f, 5f, 0f);
            FreezeCamera atA = A<FreezeCamera>(s, "At A"), atC = A<FreezeCamera>(s, "At C");
            var move = A<MoveCamera>(s, "A to B");
            var show = A<ShowOrHideThings>(s, "Title");
            atA.atTransform = move.startTransform = a;
            move.endTransform = b;
            atC.atTransform = c;
            show.showLabel = A<UILabel>(show.gameObject, "Label");
            // The title label is to become visible as soon as its element starts.
            show.setToVisibleImmediately = true;
            sequence.cutsceneElements = new CutsceneElement[] { atA, move, atC, show, A<EndCutscene>(s, "End") };
            // Durations apply to the elements in order. Elements past the given count keep their
            // own durations.
            for (int i = 0; i < durations.Length; i++) sequence.cutsceneElements[i].secondsDuration = durations[i];
        });
        Frames();
        // After the load is requested, the loop steps frame by frame until the sequence registers
        // itself, so the caller's timing starts at the cutscene's start.
        SceneLoadManager.GetInstance.LoadLevel(LevelName.Cutscene1);
        while (CutsceneSequence.currentCustsceneSequence == null) PlayerLoop.Step();
        return page;
    }

    /// <summary>
    /// The cutscene camera's position, found by name.
    /// </summary>
    static Vector3 CutsceneCamera() { return GameObject.Find("Cutscene Camera").transform.position; }
    /// <summary>
    /// GameObject.Find returns only active objects, so this is true only while the title label's
    /// object is active.
    /// </summary>
    static bool TitleShown() { return GameObject.Find("Label") != null; }

    [Fact]
    public void CutsceneRunsItsElementsInOrderForTheirDurationsAndThenLoadsTheNextLevelOnce()
    {
        // Durations 1, 2, 1, 1 and 1 put freeze A from 0 to 1 s, the move from 1 to 3 s, freeze C
        // from 3 to 4 s, the title from 4 to 5 s and the end from 5 to 6 s.
        GameObject page = CutsceneScene(1f, 2f, 1f, 1f, 1f);
        Run(0.5f);
        // Half a second in, the page is up, the main camera can no longer be found, the Level1
        // track plays, and the camera holds at A.
        Assert.True(Shown(page) && GameObject.Find("Main Camera") == null && MusicSystem.GetInstance.currTrackName == "Level1");
        Assert.Equal(Vector3.zero, CutsceneCamera());
        // At 2 s the move is halfway through its time, and the camera is already between x 7 and 8
        // on its 10-unit path.
        Run(1.5f);
        Assert.InRange(CutsceneCamera().x, 7f, 8f);
        // At 3.5 s the camera is at C and the title is not yet shown. At 4.5 s the title is shown.
        Run(1.5f);
        Assert.True(CutsceneCamera() == new Vector3(0f, 5f, 0f) && !TitleShown());
        Run(1f);
        Assert.True(TitleShown());
        // At 5.5 s the end element runs: the title is gone, but Cutscene1 is still loaded. By 7 s
        // Level1 has loaded.
        Run(1f);
        Assert.True(!TitleShown() && Application.loadedLevelName == "Cutscene1");
        Run(1.5f);
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void SkippingPastAMoveKeepsLaterDurationsAndSkippingTheEndOrCancellingLoadsOnce()
    {
        // Durations 1, 2, 1, 3 and 5: freeze A, the move, freeze C, the title for 3 s and the end
        // for 5 s.
        GameObject page = CutsceneScene(1f, 2f, 1f, 3f, 5f);
        Run(0.5f);
        // A click half a second in skips past the move and puts the camera straight at C.
        Click(page);
        Assert.Equal(new Vector3(0f, 5f, 0f), CutsceneCamera());
        // 2.5 s later the title shows, so the elements after the move kept their own timings.
        Run(2.5f);
        Assert.True(TitleShown());
        // Two clicks during the title skip it and the end. Half a second later Level1 has loaded.
        Click(page);
        Click(page);
        Run(0.5f);
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.Empty(PlayerLoop.exceptions);

        // Reloading the cutscene and sending OnCancel to the page also ends in Level1.
        SceneLoadManager.GetInstance.LoadLevel(LevelName.Cutscene1);
        Run(1f);
        page.SendMessage("OnCancel");
        Run(0.5f);
        Assert.Equal("Level1", Application.loadedLevelName);
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- 9. HUD ----

    [Fact]
    public void HudShowsLivesFaceGemsTooltipsAndTouchControls()
    {
        PanelManager panels = Boot();
        GameObject page = Pg(panels.hudPanelController = Page<HUDPanelController>("HUD"));
        var hud = W<HUDPanel>(page);
        // The gem counter label on the HUD page, read from UIGemUpdate's object.
        UILabel gems = A<UIGemUpdate>(page, "Gems").GetComponent<UILabel>();
        hud.touchControls = A<HUDTouchControlsPanel>(page, "Touch");
        hud.toolTipPrefab = W<ToolTipContainer>(Prefab("ToolTip"));
        Level(LevelName.Level1, SceneType.Normal, LevelName.Tutorial, () =>
        {
            Heroes(true);
            ActorSphynx.currInstance.Head = A<Transform>(ActorSphynx.currInstance.gameObject, "Head");
            // Sphynx's head carries the activator for tooltip targets.
            A<ToolTipActivator>(ActorSphynx.currInstance.Head.gameObject, "Activator").targetTypes = new[] { TargetType.ToolTip };
            // Sphynx can handle the lever, which also carries a tooltip. ToolTipMount is reached
            // by name through reflection and given the lever_tip key.
            var lever = Trigger<Target>("Lever");
            lever.targetTypes = new[] { TargetType.SphynxHandles, TargetType.ToolTip };
            Component mount = lever.gameObject.AddComponent(Type.GetType("ToolTipMount, Game"));
            mount.GetType().GetField("toolTipKey").SetValue(mount, "lever_tip");
            // A gem worth 30.
            Trigger<ItemGem>("Gem").Value = 30;
        });
        Load(LevelName.Level1);
        ActorCasey casey = ActorCasey.currInstance;
        ActorSphynx sphynx = ActorSphynx.currInstance;

        Assert.True(Shown(page) && Shown(hud.touchControls));
        // The HUD starts with 9 lives and Sphynx's face. Setting Casey's lives to 0 switches it to
        // 0 and Casey's dead face.
        Assert.Equal(new[] { "x 9", "SphynxFace" }, new[] { hud.labelLives.text, hud.spriteLives.spriteName });
        casey.SetLives(0);
        Assert.Equal(new[] { "x 0", "CaseyFaceDead" }, new[] { hud.labelLives.text, hud.spriteLives.spriteName });
        Assert.Equal("$^ x 0", gems.text);
        // Picking up the gem counts the label up: after 0.3 s it shows between 1 and 29, and after
        // 1.3 s all 30. Substring(5) skips the five characters before the number.
        GameObject.Find("Gem").SendMessage("OnTriggerEnter", casey.collider);
        Run(0.3f);
        Assert.InRange(int.Parse(gems.text.Substring(5)), 1, 29);
        Run(1f);
        Assert.Equal("$^ x 30", gems.text);

        Target lever = GameObject.Find("Lever").GetComponent<Target>();
        ToolTipActivator activator = sphynx.GetComponentInChildren<ToolTipActivator>();
        // The activator touching the lever puts a tooltip container under the HUD's toolTipMount,
        // with the thought bubble and the hud_use icon shown.
        activator.SendMessage("OnTriggerEnter", lever.collider);
        Frames();
        ToolTipContainer tip = hud.toolTipMount.GetComponentInChildren<ToolTipContainer>();
        Assert.True(tip.ThoughtBubble.enabled && tip.UseIcon.spriteName == "hud_use");
        float y = tip.transform.position.y;
        // The tooltip follows Sphynx: moving Sphynx up moves it up on the next frames.
        sphynx.transform.position += Vector3.up;
        Frames();
        Assert.True(tip.transform.position.y > y);
        // Without SphynxHandles, the lever's tooltip hides both the bubble and the icon. Restoring
        // it shows them again within a second.
        lever.targetTypes = new[] { TargetType.ToolTip };
        Frames();
        Assert.False(tip.ThoughtBubble.enabled || tip.UseIcon.enabled);
        lever.targetTypes = new[] { TargetType.SphynxHandles, TargetType.ToolTip };
        Run(1f);
        Assert.True(tip.ThoughtBubble.enabled && tip.UseIcon.enabled);
        // Leaving the lever removes the container within 0.3 s.
        activator.SendMessage("OnTriggerExit", lever.collider);
        Run(0.3f);
        Assert.Null(hud.toolTipMount.GetComponentInChildren<ToolTipContainer>());
        panels.hudPanelController.SetTouchControls(false);
        Assert.False(Shown(hud.touchControls));
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void WordBubbleBoxIsAsHighAsItsWrappedText()
    {
        // A GUISkin holding the WordBubble style, registered as the MainGUISkin resource before
        // the bubble is created.
        var skin = ScriptableObject.CreateInstance<GUISkin>();
        skin.customStyles = new[] { new GUIStyle { name = "WordBubble" } };
        PlayerLoop.AddResource("MainGUISkin", skin);
        WordBubble bubble = WordBubble.Create("Look over there, that door was not open before we pulled the lever by the stairs!", new GameObject("Casey"), 1f, 5f);
        // Start is sent by hand. The bubble's rectangle must then be exactly as high as the style
        // computes for the text at the rectangle's width.
        bubble.SendMessage("Start");
        Assert.Equal(bubble.myStyle.CalcHeight(new GUIContent(bubble.Text), bubble.rectSize.width), bubble.rectSize.height);
    }

    // ---- 10. death and banter quips ----

    static DeathQuip Quip(string key, DeathType type, int weighting = 50, bool onGameOver = false)
    {
        // Every quip built here is said by Sphynx, and weighting defaults to 50.
        return new DeathQuip { textKey = key, saidBy = QuipActor.Sphynx, deathType = type, weighting = weighting, onGameOver = onGameOver };
    }

    [Fact]
    public void DeathQuipIsPickedByWeightAndClosesByItselfAndBanterPausesForEachQuipWithNext()
    {
        PanelManager panels = Boot();
        var controller = panels.quipPanelController = Page<PanelController>("Quip", true);
        controller.earlyCycle = true;
        var quips = W<DeathQuipPanel>(Pg(controller));
        On(quips.nextBanterButton, quips, "ContinueBanter");
        quips.spriteNames = new[] { "CaseyQuip", "SphynxQuip" };
        // By death type, the quips are: drowning and a generic death at weight 50, a generic
        // game-over quip, a falling quip at weight 1000, and a crushed quip at weight 0.
        quips.deathQuips = new[]
        {
            Quip("drowned", DeathType.Drowning), Quip("any_death", DeathType.Generic), Quip("impaled", DeathType.Impaled),
            Quip("game_over", DeathType.Generic, 50, true), Quip("in_sphynx_at_casey1", DeathType.Falling, 1000), Quip("in_sphynx_at_casey2", DeathType.Crushed, 0),
        };
        Level(LevelName.Level1, SceneType.Normal, LevelName.Tutorial, () => Hero<ActorCasey>("Casey"));
        Load(LevelName.Level1);
        string text = null;

        // A minor drowning death opens the quip page without the next-banter button, with Sphynx's
        // sprite and one of the two quips that fit drowning.
        SceneLevelRoot.Instance.MinorDeath(DeathType.Drowning);
        Frames();
        Assert.True(Shown(controller) && !Shown(quips.nextBanterButton) && quips.quipSprite.spriteName == "SphynxQuip");
        Assert.Contains(Tx(quips.quipLocalizer), new[] { "drowned", "any_death" });
        // The quip closes by itself within 2.1 s.
        Run(2.1f);
        Assert.False(Shown(controller));
        var picked = new HashSet<string>();
        // The random seed is set to 1 for every run, so these forty picks between two quips of
        // equal weight always return both keys and no others.
        for (int i = 0; i < 40; i++)
        {
            quips.PickDeathQuip(QuipActor.Casey, DeathType.Drowning, true);
            picked.Add(Tx(quips.quipLocalizer));
        }
        Assert.Equal(new HashSet<string> { "drowned", "any_death" }, picked);
        // Without the generic quip, picks for Falling, Drowning and Impaled (the last with false
        // as its third argument) give in_sphynx_at_casey1, in_sphynx_at_casey2 and game_over. text
        // starts null, which C# concatenates as an empty string.
        quips.deathQuips = Array.FindAll(quips.deathQuips, q => q.textKey != "any_death");
        foreach (DeathType death in new[] { DeathType.Falling, DeathType.Drowning, DeathType.Impaled })
        {
            quips.PickDeathQuip(QuipActor.Casey, death, death != DeathType.Impaled);
            text += Tx(quips.quipLocalizer) + " ";
        }
        Assert.Equal("in_sphynx_at_casey1 in_sphynx_at_casey2 game_over ", text);

        // A banter trigger for Casey with two quips, first Casey's and then Sphynx's.
        var trigger = Trigger<TriggerBanter>("Banter");
        trigger.triggeredBy = new[] { QuipActor.Casey };
        trigger.banter = new List<Quip> { new Quip { textKey = "hello", saidBy = QuipActor.Casey }, new Quip { textKey = "meow", saidBy = QuipActor.Sphynx } };
        trigger.SendMessage("OnTriggerEnter", ActorCasey.currInstance.collider);
        Frames();
        // Entering it opens the quip page, stops time and destroys the trigger. The first quip
        // shows with Casey's sprite, and the next button is selected.
        Assert.True(Shown(controller) && Time.timeScale == 0f && trigger == null);
        Assert.Equal(new[] { "hello", "CaseyQuip" }, new[] { Tx(quips.quipLocalizer), quips.quipSprite.spriteName });
        Assert.Same(quips.nextBanterButton.gameObject, UICamera.selectedObject);
        // Next moves to the second quip at once. The page stays up through 3 s of running and
        // closes, restoring time, only when next is tapped after the last quip.
        Click(quips.nextBanterButton);
        Assert.Equal("meow", Tx(quips.quipLocalizer));
        Run(3f);
        Assert.True(Shown(controller));
        Tap(quips.nextBanterButton);
        Assert.True(!Shown(controller) && Time.timeScale == 1f);
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- 11. radial item menu, 12. shop ----

    static InventoryItem Item(InventoryCode code, QuipActor usedBy, bool passive = false, bool onlyCounted = false, int maxCount = 9)
    {
        // Each item is a prefab under its own inactive holder, registered as the Items/ resource
        // named after its code.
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

    static ShopPanelController Shop()
    {
        var shop = PanelManager.GetInstance.shopPanelController = Page<ShopPanelController>("Shop");
        // One tab page per ShopTab value, in enum order, each named after its tab. Indexing
        // tabPages by (int)tab relies on the values running from 0 without gaps.
        shop.tabPages = Array.ConvertAll((ShopTab[])Enum.GetValues(typeof(ShopTab)), tab => A<Transform>(Pg(shop), tab.ToString()).gameObject);
        return shop;
    }

    static bool OnTab(ShopTab tab)
    {
        ShopPanelController shop = PanelManager.GetInstance.shopPanelController;
        // True only when the given tab's page is the one page shown.
        return Array.TrueForAll(shop.tabPages, p => Shown(p) == (p == shop.tabPages[(int)tab]));
    }

    [Fact]
    public void RadialMenuListsTheHerosItemsEquipsAnOwnedOneOrSendsToTheShop()
    {
        Item(InventoryCode.Digging, QuipActor.Sphynx);
        Item(InventoryCode.Hanging, QuipActor.Sphynx);
        Item(InventoryCode.Taser, QuipActor.Sphynx, true);
        Item(InventoryCode.Flare, QuipActor.Casey);
        // Gems belong to Sphynx but are only counted. Flare is Casey's, and Taser is passive.
        Item(InventoryCode.Gems, QuipActor.Sphynx, false, true);
        PanelManager panels = Boot();
        // Sphynx owns two Digging and one Taser, and no Hanging.
        InventoryManager.GetInstance.SetCount(InventoryCode.Digging, 2);
        InventoryManager.GetInstance.SetCount(InventoryCode.Taser, 1);
        ShopPanelController shop = Shop();
        var radial = panels.radialMenuPanelController = Page<RadialMenuPanelController>("RadialMenu", true);
        var menu = W<RadialMenuPanel>(Pg(radial));
        Type[] button = { typeof(BoxCollider), typeof(UIButton), typeof(UIDraggingKeys) };
        // The unequip button is built from a prefab and moved onto the radial page.
        menu.deselectInventory = W<ItemButton>(Prefab("Unequip", button));
        menu.deselectInventory.transform.parent = Pg(radial).transform;
        W<ItemButton>(menu.RadialButtonPrefab = Prefab("ItemButton", button));
        Level(LevelName.Level1, SceneType.Normal, LevelName.Tutorial, () =>
        {
            Heroes();
            ActorSphynx sphynx = ActorSphynx.currInstance;
            sphynx.quipActor = QuipActor.Sphynx;
            sphynx.itemMount = A<Transform>(sphynx.gameObject, "Mouth");
            // Sphynx starts out using the unequipped paws.
            sphynx.currentlyUsing = sphynx.unequippedItem = A<Unequipped>(sphynx.gameObject, "Paws");
            sphynx.unequippedItem.textKey = "unequip";
        });
        Load(LevelName.Level1);
        ActorSphynx hero = ActorSphynx.currInstance;

        // The menu key opens the radial menu for Sphynx and blocks gamepad input.
        PlayerLoop.TapKey(KeyCode.Menu);
        Assert.True(Shown(radial) && GamepadMonitor.BlockInput && radial.openedBy == hero);
        ItemButton[] buttons = menu.buttonParent.GetComponentsInChildren<ItemButton>();
        // The buttons list Taser, Digging and Hanging with owned counts 1, 2 and 0. Flare and Gems
        // get no button. The passive Taser button is disabled, while the unowned Hanging stays
        // enabled.
        Assert.Equal(new[] { "item_Taser", "item_Digging", "item_Hanging" }, Array.ConvertAll(buttons, b => Tx(b.localize)));
        Assert.Equal(new[] { "1", "2", "0" }, Array.ConvertAll(buttons, b => b.quantityLabel.text));
        Assert.Equal(new[] { false, true, true }, Array.ConvertAll(buttons, b => b.GetComponent<UIButton>().isEnabled));
        // Picking Digging closes the menu within 0.2 s and unblocks input. It also mounts the item
        // at the mouth and clears the buttons.
        Click(buttons[1]);
        Run(0.2f);
        Assert.False(Shown(radial) || GamepadMonitor.BlockInput);
        var held = (InventoryItem)hero.currentlyUsing;
        Assert.True(held.code == InventoryCode.Digging && held.transform.parent == hero.itemMount);
        Assert.Empty(menu.buttonParent.GetComponentsInChildren<ItemButton>());

        // Picking Hanging, with none owned, opens the shop on its inventory tab instead and leaves
        // the held item unchanged.
        PlayerLoop.TapKey(KeyCode.Menu);
        Click(menu.buttonParent.GetComponentsInChildren<ItemButton>()[2]);
        Run(0.2f);
        Assert.True(panels.currentPanelController == shop && OnTab(ShopTab.Inventory));
        Assert.False(Shown(radial) || GamepadMonitor.BlockInput);
        Assert.Same(held, hero.currentlyUsing);
        Assert.Empty(PlayerLoop.exceptions);
    }

    /// <summary>A shop button on a tab page, selling an item on the same object.</summary>
    static T ShopButton<T, TItem>(GameObject tab, string name, out TItem item, int gemValue = 0) where T : UIShopButton where TItem : ShopItem
    {
        // Wires the button's widgets onto the tab page, adds a collider, and puts the item on the
        // button's own object with its gem price.
        var button = Wire(A<T>(tab, name), tab);
        button.gameObject.AddComponent<BoxCollider>();
        button.item = item = button.gameObject.AddComponent<TItem>();
        item.gemValue = gemValue;
        return button;
    }

    [Fact]
    public void ShopSellsInventoryTheBatonAndCostumesForGemsOrTurnsToTheCurrencyTab()
    {
        // Flares may be held to a maximum of 2.
        InventoryItem flare = Item(InventoryCode.Flare, QuipActor.Casey, false, false, 2), baton = Item(InventoryCode.UpgradedBaton, QuipActor.Casey);
        PanelManager panels = Boot();
        // There are 130 gems to spend. The baton for 50 leaves 80. Three flare clicks at 30 buy
        // only two because of the cap, leaving 20, so the 40-gem costume is then out of reach.
        InventoryManager.GetInstance.SetCount(InventoryCode.Gems, 130);
        ShopPanelController shop = Shop();
        GameObject items = shop.tabPages[(int)ShopTab.Inventory], costumes = shop.tabPages[(int)ShopTab.CaseyCostumes];
        ShopInventoryItem flareItem;
        ShopBatonItem batonItem;
        ShopCostumeItem costumeItem;
        UIShopButton flareButton = ShopButton<UIShopButton, ShopInventoryItem>(items, "Flare", out flareItem, 30);
        UIShopButton batonButton = ShopButton<UIShopButton, ShopBatonItem>(items, "Baton", out batonItem, 50);
        UIShopCostumeButton costumeButton = ShopButton<UIShopCostumeButton, ShopCostumeItem>(costumes, "Egyptian", out costumeItem, 40);
        flareItem.inventoryItem = flare;
        batonItem.inventoryItem = baton;
        costumeButton.costumeItem = costumeItem;
        costumeItem.CostumeCode = Costume.EgyptianCasey;
        ActorCasey casey = Hero<ActorCasey>("Casey");
        casey.currentWeapon = A<WeaponItem>(casey.gameObject, "Baton");
        // Two baton renderers found by name; the gold one starts hidden.
        Renderer plain = A<MeshRenderer>(casey.gameObject, "Casey_mesh_baton"), gold = A<MeshRenderer>(casey.gameObject, "GoldBaton");
        gold.enabled = false;
        Frames();

        shop.currentShopTab = ShopTab.Inventory;
        Open(shop);
        Assert.True(OnTab(ShopTab.Inventory));
        Assert.Equal(new[] { "$^ 30", "0" }, new[] { flareButton.priceLabel.text, flareButton.quantityLabel.text });
        // Buying the baton changes Casey's weapon death type and swaps from the plain renderer to
        // the gold one.
        Click(batonButton);
        Assert.True(Gems() == 80 && casey.currentWeapon.deathType == DeathType.CaseyUpgradedBaton && gold.enabled && !plain.enabled);
        for (int i = 0; i < 3; i++) Click(flareButton);
        Frames();
        Assert.Equal(new[] { 2, 20 }, new[] { InventoryManager.GetInstance.GetCount(InventoryCode.Flare), Gems() });
        Assert.Equal("2", flareButton.quantityLabel.text);

        shop.currentShopTab = ShopTab.CaseyCostumes;
        Frames();
        // Tapping a costume that costs more than the gems held turns the shop to the currency tab
        // and charges nothing.
        Tap(costumeButton);
        Assert.True(OnTab(ShopTab.Currency) && Gems() == 20 && ActorCasey.GetActiveCostume() == Costume.StandardCasey);
        // After 100 more gems, making 120, the first click buys the costume for 40 and the second
        // only wears it. The result is 80 gems, the unlocked flag at 1, and the Egyptian costume
        // active.
        InventoryManager.GetInstance.AddCount(InventoryCode.Gems, 100);
        shop.currentShopTab = ShopTab.CaseyCostumes;
        Frames();
        Click(costumeButton);
        Click(costumeButton);
        Assert.Equal(new[] { 80, 1 }, new[] { Gems(), PlayerPrefs.GetInt("Costume.EgyptianCasey.unlocked") });
        Assert.Equal(Costume.EgyptianCasey, ActorCasey.GetActiveCostume());
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void BronzeAnkhRevivesCaseyWhenAffordedElseOffersTheCurrencyTab()
    {
        // The bronze ankh costs 20, so with 10 gems the first try cannot be paid for.
        InventoryItem ankh = Item(InventoryCode.BronzeAnkh, QuipActor.Casey);
        PanelManager panels = Boot();
        InventoryManager.GetInstance.SetCount(InventoryCode.Gems, 10);
        ShopPanelController shop = Shop();
        DialogPanelController dialog = Dialog();
        var hud = W<HUDPanel>(Pg(panels.hudPanelController = Page<HUDPanelController>("HUD")));
        var death = panels.deathPanelController = Page<PanelController>("Death");
        ShopInventoryItem ankhItem;
        UIBronzeAnkhButton button = ShopButton<UIBronzeAnkhButton, ShopInventoryItem>(Pg(death), "Ankh", out ankhItem, 20);
        button.shopBronzeAnkh = ankhItem;
        ankhItem.inventoryItem = ankh;
        Level(LevelName.Level1, SceneType.Normal, LevelName.Tutorial, () => Hero<ActorCasey>("Casey"));
        Load(LevelName.Level1);
        // Casey is at zero lives before the death page opens.
        ActorCasey.currInstance.SetLives(0);

        Open(death);
        // Without enough gems, a yes/no dialog appears. Yes opens the shop's currency tab and
        // leaves the gems unchanged.
        Tap(button);
        Assert.True(Shown(dialog.yesButton) && Shown(dialog.noButton));
        Tap(dialog.yesButton);
        Assert.True(panels.currentPanelController == shop && OnTab(ShopTab.Currency) && Gems() == 10);

        // With 60 gems, the tap buys and uses the ankh at once. 40 gems are left, no ankh is kept,
        // Casey is back to 1 life, the HUD is current and the dead face is gone.
        InventoryManager.GetInstance.AddCount(InventoryCode.Gems, 50);
        Open(death);
        Tap(button);
        Assert.True(panels.currentPanelController == panels.hudPanelController && !Shown(death));
        Assert.Equal("x 1", hud.labelLives.text);
        Assert.NotEqual("CaseyFaceDead", hud.spriteLives.spriteName);
        Assert.Equal(new[] { 40, 0 }, new[] { Gems(), InventoryManager.GetInstance.GetCount(InventoryCode.BronzeAnkh) });
        Assert.Empty(PlayerLoop.exceptions);
    }

    /// <summary>
    /// The store's products (Resources "UI/Shop": a 500-gem pack and the level pack), InappManager, and
    /// the shop open over the main menu, its currency tab holding the packs' buttons and restore.
    /// </summary>
    static void Store(out UIShopButton gems, out UIShopLevelButton levels)
    {
        // Two store products with their prices. The buttons' price labels later show these
        // strings.
        IAP.testProducts.Add(new IAPProduct { productId = "gems500", price = "$0.99" });
        IAP.testProducts.Add(new IAPProduct { productId = "levels", price = "$2.99" });
        // The packs are prefabs registered under UI/Shop, and the gem pack gives 500 gems.
        var gemPack = Prefab("Gems500").AddComponent<ShopCurrencyItem>();
        var levelPack = Prefab("LevelPack").AddComponent<ShopLevelItem>();
        gemPack.ProductId = "gems500";
        gemPack.gemValue = 500;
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
        // Each button is first made with its own item and then pointed at the registered pack
        // prefab instead.
        gems = ShopButton<UIShopButton, ShopCurrencyItem>(tab, "Gems", out unused);
        gems.item = gemPack;
        levels = ShopButton<UIShopLevelButton, ShopLevelItem>(tab, "Levels", out unusedLevels);
        levels.levelItem = levelPack;
        // The Restore button on the currency tab is found by name later.
        A<UIRestoreIAP>(tab, "Restore");
        panels.mainMenuPanelController = Page<PanelController>("MainMenu");
        Frames();
        // The main menu is made current before the shop opens, so the shop sits over it.
        panels.currentPanelController = panels.mainMenuPanelController;
        Open(shop);
    }

    [Fact]
    public void GemAndLevelPacksFailUnpaidDeliverOncePaidAndTheLevelPackIsRestored()
    {
        // The IAP state is static, so finally clears the purchase answer, the products and the
        // restored ids.
        try
        {
            UIShopButton gems;
            UIShopLevelButton levels;
            Store(out gems, out levels);
            PanelManager panels = PanelManager.GetInstance;
            Assert.Equal(new[] { "$0.99", "$2.99" }, new[] { gems.priceLabel.text, levels.priceLabel.text });
            // Without a purchase answer, both packs fail: there are no gems and no unlocked
            // levels, and the dialog's OK returns to the shop.
            Click(gems);
            Tap(levels);
            Assert.True(Gems() == 0 && !SceneLoadManager.GetInstance.IsLevelAvailable(LevelName.Level2));
            Tap(panels.dialogPanelController.okButton);
            Assert.Same(panels.shopPanelController, panels.currentPanelController);

            // With purchases answered, the gem pack gives 500 gems and the level pack unlocks
            // every level from Cutscene2 through CutsceneFinal, which the loop walks in enum
            // order. The shop then returns to the main menu.
            IAP.testPurchaseAnswer = true;
            Click(gems);
            Tap(levels);
            for (LevelName level = LevelName.Cutscene2; level <= LevelName.CutsceneFinal; level++)
                Assert.True(SceneLoadManager.GetInstance.IsLevelAvailable(level));
            Assert.Same(panels.mainMenuPanelController, panels.currentPanelController);
            // After a restart, which rereads PlayerPrefs, the saved gem count is still 500.
            RestartEngine();
            Assert.Equal(500, PlayerPrefs.GetInt("InventoryManager.Gems.count`"));

            // A fresh store where both ids can be restored. Restore unlocks the levels but gives
            // no gems, so only the level pack comes back.
            PlayerPrefs.DeleteAll();
            IAP.testProducts.Clear();
            IAP.testRestoredProductIds.AddRange(new[] { "gems500", "levels" });
            Store(out gems, out levels);
            Click(PanelManager.GetInstance.shopPanelController.tabPages[(int)ShopTab.Currency].transform.Find("Restore").gameObject);
            Assert.True(SceneLoadManager.GetInstance.IsLevelAvailable(LevelName.CutsceneFinal) && Gems() == 0);
            Assert.Empty(PlayerLoop.exceptions);
        }
        finally { IAP.testPurchaseAnswer = false; IAP.testProducts.Clear(); IAP.testRestoredProductIds.Clear(); }
    }

    /// <summary>The main menu, holding the promotion, loaded from boot.</summary>
    static DialogPanelController StartWithPromotion()
    {
        // Boots, adds the dialog and the main menu page, and loads a MainMenu level holding a
        // Promotion. The extra half second gives the promotion time to act before the caller
        // checks.
        PanelManager panels = Boot();
        DialogPanelController dialog = Dialog();
        panels.mainMenuPanelController = Page<PanelController>("MainMenu");
        Level(LevelName.MainMenu, SceneType.MainMenu, LevelName.MainMenu, () => new GameObject("Promotion").AddComponent<Promotion>());
        Load(LevelName.MainMenu);
        Run(0.5f);
        return dialog;
    }

    [Fact]
    public void PromotionGivesGemsLevelsAndNoAdsOncePerInstall()
    {
        // The first start grants 3000 gems, the level pack and the no-ads flag. It shows the
        // message and removes the Promotion object.
        DialogPanelController dialog = StartWithPromotion();
        Assert.Equal(3000, Gems());
        Assert.Equal("You now have 3000 Gems and Level Pack, thanks to App of the Day", Tx(dialog.localizeMessage));
        Assert.True(SceneLoadManager.GetInstance.IsLevelAvailable(LevelName.Level4) && VALVAVELStore.GetBool(AdManager.DISABLE_ADS_KEY, false));
        Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(Promotion)));
        // After a restart, the promotion does not grant again: the gems stay at 3000 and no dialog
        // shows.
        RestartEngine();
        dialog = StartWithPromotion();
        Assert.True(Gems() == 3000 && !Shown(dialog));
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
        // The pause page's restart, help, leaderboard and revision controls are each found by
        // name.
        A<UIRestartLevel>(Pg(pause), "Restart");
        A<UIHelpButton>(Pg(pause), "Help");
        A<UIOpenLeaderboard>(Pg(pause), "Leaderboard");
        UIRevision revision = A<UIRevision>(Pg(pause), "Revision");
        Level(LevelName.Level1);
        Load(LevelName.Level1);
        // Both tutorials are marked as seen before the pause opens.
        Progress.SetPermanentProgressValue(ProgressCode.AtlasSeen, 1);
        Progress.SetPermanentProgressValue(ProgressCode.TouchSeen, 1);

        Open(pause);
        // The revision label shows the version text.
        Assert.Equal("1.0.16", Tx(revision));
        // The leaderboard button leaves Pause current.
        Tap(pause, "Leaderboard");
        Assert.Same(pause, panels.currentPanelController);
        // Help opens the tutorial on its atlas page. It keeps AtlasSeen at 1 and resets TouchSeen
        // to 0.
        Tap(pause, "Help");
        Assert.True(panels.currentPanelController == tutorial && Shown(tutorial.atlasPage) && !Shown(tutorial.touchPage));
        Assert.Equal(new[] { 1, 0 }, new[] { Progress.GetPermanentProgressValue(ProgressCode.AtlasSeen), Progress.GetPermanentProgressValue(ProgressCode.TouchSeen) });

        Open(pause);
        // Restart asks first, and No returns to Pause.
        Tap(pause, "Restart");
        Tap(dialog.noButton);
        Assert.Same(pause, panels.currentPanelController);
        // Restart pressed twice: the second dialog keeps its own answers.
        Tap(pause, "Restart");
        Tap(pause, "Restart");
        Assert.True(Shown(dialog.yesButton) && Shown(dialog.noButton));
        // Yes reloads Level1 through an ad point and closes Pause.
        Click(dialog.yesButton);
        Run(0.5f);
        Assert.True(Ads() == 1 && Application.loadedLevelName == "Level1" && !Shown(pause));
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void TutorialTriggerWaitsForAnActorAndShowsOnlyUnseenAndShopTutorialShowsOnceForSphynx()
    {
        PanelManager panels = Boot();
        var hud = panels.hudPanelController = Page<HUDPanelController>("HUD");
        W<HUDPanel>(Pg(hud));
        var tutorial = panels.tutorialPanelController = Page<TutorialPanelController>("Tutorial");
        ShopPanelController shop = Shop();
        var shopTutorial = panels.shopTutorialPanelController = Page<PanelController>("ShopTutorial", true);
        ActorCasey casey = Hero<ActorCasey>("Casey");
        ActorSphynx sphynx = Hero<ActorSphynx>("Sphynx");
        TriggerTutorial zone = Trigger<TriggerTutorial>("Zone"), zone2 = Trigger<TriggerTutorial>("Zone2");
        var shopZone = Trigger<TriggerShopTutorial>("Shop zone");
        Frames();
        // The HUD is current when the triggers fire.
        panels.currentPanelController = hud;

        // A collider that belongs to neither hero does not open the tutorial.
        zone.SendMessage("OnTriggerEnter", new GameObject("Crate", typeof(BoxCollider)).collider);
        Run(0.2f);
        Assert.Same(hud, panels.currentPanelController);
        // Casey entering the zone shows the tutorial in place of the HUD.
        zone.SendMessage("OnTriggerEnter", casey.collider);
        Run(0.2f);
        Assert.True(Shown(tutorial) && !Shown(hud));
        panels.ClosePanel();
        // A second zone after the tutorial has been shown does nothing, and the HUD stays current.
        zone2.SendMessage("OnTriggerEnter", casey.collider);
        Run(0.2f);
        Assert.True(panels.currentPanelController == hud && Shown(hud) && !Shown(tutorial));

        // The shop tutorial ignores Casey. For Sphynx, it opens the shop with the shop tutorial on
        // top.
        shopZone.SendMessage("OnTriggerEnter", casey.collider);
        Frames();
        Assert.Same(hud, panels.currentPanelController);
        shopZone.SendMessage("OnTriggerEnter", sphynx.collider);
        Frames();
        Assert.True(panels.currentPanelController == shopTutorial && Shown(shop) && Shown(shopTutorial));
        // Two closes take both pages down, and a second entry by Sphynx no longer opens the shop
        // tutorial.
        panels.ClosePanel();
        panels.ClosePanel();
        shopZone.SendMessage("OnTriggerEnter", sphynx.collider);
        Frames();
        Assert.Same(hud, panels.currentPanelController);
        Assert.Empty(PlayerLoop.exceptions);
    }
}
