/*
 * Tests the game's input layer by building scenes in code and driving them with the simulated
 * player loop. They cover keyboard, joystick, touch and pad monitors, the hero input manager's
 * choice among them, Android keys, pad navigation of the menus and a few menu helpers. Each test
 * gets its own pad service gt, which the constructor installs as the shared instance; tests then
 * write its connection, button and axis tables directly, mostly through Pads and Tap. BuildBoot
 * sets uiRoot, panels, mainMenu, touchControls and uiCamera, so it must run before BuildPlayers,
 * TouchButton, Controller and Page, which read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Input: the monitors and their sources, controller discovery and hero assignment, Android keys,
/// Green Throttle menu navigation and the small input helpers of the menus.</summary>
public class InputTests : EngineTest, IDisposable
{
    /// <summary>
    /// PlayerPrefs key read for the desired player count; one test stores 2 under it before the
    /// scene is built.
    /// </summary>
    const string PLAYERS_KEY = "OptionsPanel.DESIRED_PLAYERS_KEY";
    /// <summary>
    /// One pad service per test instance. Because the constructor installs it as the shared
    /// instance, the tables the test writes are the ones the code under test reads.
    /// </summary>
    readonly GreenThrottle gt = new GreenThrottle();
    /// <summary>
    /// Set by BuildBoot and left null in tests that never call it.
    /// </summary>
    GameObject uiRoot, mainMenu, touchControls;
    PanelManager panels;
    UICamera uiCamera;

    public InputTests()
    {
        // Clears static input state first, so a flag or subscriber left by an earlier test in the
        // same process cannot change this one.
        ClearInput();
        GreenThrottle.Instance = gt;
    }

    // The engine's reset sends no OnDestroy, so a broadcaster of a test would stay subscribed.
    void IDisposable.Dispose()
    {
        ClearInput();
        // A fresh service replaces this test's gt, so no later code keeps reading its tables; the
        // engine reset in the base Dispose comes last.
        GreenThrottle.Instance = new GreenThrottle();
        Dispose();
    }

    static void ClearInput()
    {
        // Reflection sets the private static ButtonStateChange event to null, which drops every
        // subscriber at once, including broadcasters from earlier tests.
        typeof(GreenThrottle).GetField("ButtonStateChange", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // The block flag is static and outlives the scene, so it is cleared by hand along with the
        // touch controls and NGUI's selection.
        GamepadMonitor.BlockInput = false;
        NGUIControlHandler.NotifyControlsClose();
        UICamera.selectedObject = null;
    }

    // ---- Input snapshots and sources ----

    [Fact]
    public void MonitorGathersTheFramesBetweenFixedStepsAndIsZeroWhileDisabledOrBlocked()
    {
        // A keyboard source standing alone, with no hero or input manager around it.
        var keys = new GameObject("Sphynx").AddComponent<Gamepad_AndroidKeys>();
        keys.Enabled = true;
        // Frames of 0.005 s are shorter than the fixed step, so several frames pass before the
        // snapshot moves on.
        PlayerLoop.Step(0.005f);
        // Jump pressed in one frame and let go in the next, both before the fixed step.
        PlayerLoop.PressKey(KeyCode.Alpha1);
        PlayerLoop.Step(0.005f);
        PlayerLoop.ReleaseKey(KeyCode.Alpha1);
        PlayerLoop.Step(0.005f);
        // After two short frames the snapshot still shows nothing: the press and the release are
        // only gathered, not yet published.
        Assert.False(keys.CurrentState.jump.pressed);
        // This 0.01 s frame carries the fixed step, and the snapshot then holds pressed, held and
        // released together, although the key went down and up in separate earlier frames.
        PlayerLoop.Step(0.01f);
        GamepadButton jump = keys.CurrentState.jump;
        Assert.True(jump.pressed && jump.held && jump.released);

        // Held through a frame with two fixed steps: the second one keeps only what lasts.
        PlayerLoop.PressKey(KeyCode.Alpha1);
        PlayerLoop.PressKey(KeyCode.LeftArrow);
        // The key is down for this frame; the 0.04 s frame after it holds two fixed steps.
        PlayerLoop.Step(0.01f);
        PlayerLoop.Step(0.04f);
        GamepadState state = keys.CurrentState;
        // Held but no longer pressed: the press went to the first of the two fixed steps.
        Assert.True(state.jump.held && !state.jump.pressed);
        // The left arrow gives a full -1 on the left stick.
        Assert.Equal(-1f, state.leftStick.x);

        keys.Enabled = false;
        // Disabling clears the snapshot at once, although Alpha1 is still down.
        Assert.False(keys.CurrentState.jump.held);
        keys.Enabled = true;
        GamepadMonitor.BlockInput = true;
        PlayerLoop.Step();
        // With BlockInput set the fixed-step snapshot is empty while keys stay down.
        Assert.False(keys.CurrentState.jump.held);
        PlayerLoop.PressKey(KeyCode.Alpha7);
        PlayerLoop.Step();
        // The per-frame state still reports keys while input is blocked, as these two assertions
        // show.
        Assert.True(keys.CurrentUpdateState.itemMenu.pressed);
        Assert.True(keys.CurrentUpdateState.jump.held);
    }

    [Fact]
    public void GreenThrottlePadGivesItsButtonsAndScaledSticksOnlyWhileConnected()
    {
        // Marks slots 2 and 3 connected and the service active; slot 3 carries a button of its own
        // to check that it is ignored.
        Pads(2, 3);
        var pad = new GameObject("Casey").AddComponent<Gamepad_GreenThrottle>();
        pad.GamepadID = 2;
        pad.Enabled = true;
        // Raw axis values of 127 and -127 come out as 1 and -1 in the snapshot.
        gt.analogState[0, 2, 0] = 127;
        gt.analogState[1, 2, 0] = -127;
        gt.SetButton(8, 2, true);
        gt.SetButton(12, 2, true);
        // Button 0 is pressed on pad 3 only; the pad reads its own GamepadID, so jump below stays
        // off.
        gt.SetButton(0, 3, true);
        PlayerLoop.Run(0.05f);
        GamepadState state = pad.CurrentState;
        Assert.Equal(1f, state.leftStick.x);
        Assert.Equal(-1f, state.leftStick.y);
        Assert.True(state.switchCharacter.held && state.itemMenu.held);
        Assert.False(state.jump.held);

        // Dropping the connection clears both buttons and sticks on the next steps, although the
        // tables still hold values.
        gt.connectedState[2] = false;
        PlayerLoop.Run(0.05f);
        Assert.False(pad.CurrentState.switchCharacter.held);
        Assert.Equal(0f, pad.CurrentState.leftStick.x);
    }

    [Fact]
    public void EngineJoystickReadsTheInputsNumberedAfterItsPad()
    {
        var pad = new GameObject("Casey").AddComponent<Gamepad_UnityJoystick>();
        // GamepadID 1 reads the inputs suffixed _2, one above the ID; A_1 belongs to another pad,
        // so jump stays off.
        pad.GamepadID = 1;
        pad.InvertYAxis = true;
        pad.Enabled = true;
        PlayerLoop.SetAxis("L_XAxis_2", -0.5f);
        PlayerLoop.SetAxis("L_YAxis_2", 0.25f);
        PlayerLoop.PressButton("TriggersR_2");
        PlayerLoop.PressButton("Y_2");
        PlayerLoop.PressButton("A_1");
        PlayerLoop.Run(0.05f);
        GamepadState state = pad.CurrentState;
        Assert.Equal(-0.5f, state.leftStick.x);
        // InvertYAxis flips the sign, so 0.25 read from the axis becomes -0.25.
        Assert.Equal(-0.25f, state.leftStick.y);
        Assert.True(state.itemMenu.held && state.interact.held);
        Assert.False(state.jump.held);
    }

    [Fact]
    public void KeyboardSourcesMapTheirKeysAndUpIsAPositiveStickY()
    {
        var pc = new GameObject("Casey").AddComponent<Gamepad_PCKeys>();
        var android = new GameObject("Sphynx").AddComponent<Gamepad_AndroidKeys>();
        // Both keyboard sources read the same keys at once, each with its own mapping.
        pc.Enabled = android.Enabled = true;
        foreach (KeyCode key in new[] { KeyCode.UpArrow, KeyCode.Space, KeyCode.Alpha6, KeyCode.C, KeyCode.A })
            PlayerLoop.PressKey(key);
        PlayerLoop.Run(0.05f);
        Assert.Equal(1f, pc.CurrentState.leftStick.y);
        // A key of the PC layout drives the right stick to -1 on x, and none of the pressed keys
        // sets debug.
        Assert.True(pc.CurrentState.rightStick.x == -1f && !pc.CurrentState.debug.held);
        Assert.True(pc.CurrentState.jump.held && pc.CurrentState.attack.held);
        Assert.Equal(1f, android.CurrentState.leftStick.y);
        Assert.True(android.CurrentState.switchCharacter.held);

        PlayerLoop.ReleaseKey(KeyCode.UpArrow);
        // S pushes the Android left stick and the PC right stick down to -1 in the same step.
        PlayerLoop.PressKey(KeyCode.S);
        PlayerLoop.Run(0.05f);
        Assert.Equal(-1f, android.CurrentState.leftStick.y);
        Assert.Equal(-1f, pc.CurrentState.rightStick.y);
    }

    [Fact]
    public void Pc360PadTurnsItsDownwardYAxisUpward()
    {
        var pad = new GameObject("Casey").AddComponent<Gamepad_PC360>();
        pad.Enabled = true;
        PlayerLoop.SetAxis("LeftX", 0.5f);
        // The pad reports LeftY -1 and the snapshot gives +1, so this pad's y axis is flipped.
        PlayerLoop.SetAxis("LeftY", -1f);
        PlayerLoop.PressButton("B");
        PlayerLoop.Run(0.05f);
        Assert.Equal(0.5f, pad.CurrentState.leftStick.x);
        Assert.Equal(1f, pad.CurrentState.leftStick.y);
        Assert.True(pad.CurrentState.switchCharacter.held);
    }

    [Fact]
    public void MenuHeroesRunAndJumpByThemselvesWithinSevenUnitsOfTheirStart()
    {
        // A fixed seed makes the menu heroes' random runs and jumps the same on every run.
        UnityEngine.Random.seed = 11;
        // The main menu's heroes; their actor scripts are switched off, only their input is under test.
        new GameObject("Casey").AddComponent<ActorCasey>().enabled = false;
        new GameObject("Sphynx").AddComponent<ActorSphynx>().enabled = false;
        new GameObject("MenuHeroes").AddComponent<MenuHeroInputs>();
        PlayerLoop.Step();
        // After one step the component on MenuHeroes is gone and two copies exist, which the later
        // lookup on Casey relies on.
        Assert.True(GameObject.Find("MenuHeroes").GetComponent<MenuHeroInputs>() == null);
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<MenuHeroInputs>().Length);
        GameObject casey = GameObject.Find("Casey");
        var heroInput = casey.GetComponent<MenuHeroInputs>();

        var runs = new List<float>();
        var holds = new List<int>();
        int held = 0;
        // 60 * 15 frames, which the hold check below counts as 15 s at 60 frames per second.
        for (int frame = 0; frame < 60 * 15; frame++)
        {
            PlayerLoop.Step();
            GamepadState state = heroInput.CurrentUpdateState;
            runs.Add(state.leftStick.x);
            // A hold is recorded only once it ends; a jump still held at the last frame is not
            // counted.
            if (state.jump.held) held++;
            else if (held > 0) { holds.Add(held); held = 0; }
        }
        Assert.Contains(runs, x => x < 0f);
        Assert.Contains(runs, x => x > 0f);
        // Each run value is either standing (0) or between 0.6 and 1 in size, never a small drift.
        Assert.All(runs, x => Assert.True(x == 0f || (Mathf.Abs(x) >= 0.6f && Mathf.Abs(x) <= 1f)));
        Assert.InRange(holds.Count, 2, 8);
        // 0.09 to 0.32 s at 60 frames per second means every finished hold lasted between 6 and 19
        // frames.
        Assert.All(holds, frames => Assert.InRange(frames / 60f, 0.09f, 0.32f));

        // Past seven units to the right it only stands or runs back.
        casey.transform.position = new Vector3(8f, 0f, 0f);
        // The hero stands at x 8, past the seven units from its starting point at the origin, so
        // every one of these 300 frames must show no rightward run.
        for (int frame = 0; frame < 60 * 5; frame++)
        {
            PlayerLoop.Step();
            Assert.True(heroInput.CurrentUpdateState.leftStick.x <= 0f);
        }
    }

    [Fact]
    public void TouchButtonsPressHoldAndReleaseTheActiveHerosInput()
    {
        // The touch buttons are children of touchControls, so BuildBoot comes first; BuildPlayers
        // comes after so the buttons exist when the monitors are chosen.
        BuildBoot();
        // Jump waits for NGUI's OnPress; Right has DetectThumbSlide set and watches the touches
        // itself.
        GameObject jump = TouchButton("Jump", GamepadState.DigitalInput.Jump, false, new Vector3(-5f, 0f, 10f));
        TouchButton("Right", GamepadState.DigitalInput.Right, true, new Vector3(0f, 0f, 10f));
        BuildPlayers();
        // No pad is connected, so the active hero is given the touch monitor.
        GamepadMonitor sphynx = Assert.IsType<Gamepad_TouchScreen>(Monitor("Sphynx"));

        // A finger on the jump button: NGUI sends it OnPress.
        PlayerLoop.SetTouches(new Touch { position = new Vector2(100f, 360f) });
        UICamera.Notify(jump, "OnPress", true);
        // Two steps pass before the press shows in the snapshot.
        PlayerLoop.Step();
        PlayerLoop.Step();
        Assert.True(sphynx.CurrentState.jump.pressed);
        PlayerLoop.Run(0.1f);
        // After 0.1 s more the button is still held but no longer a fresh press.
        Assert.True(sphynx.CurrentState.jump.held && !sphynx.CurrentState.jump.pressed);
        UICamera.Notify(jump, "OnPress", false);
        PlayerLoop.Run(0.1f);
        Assert.False(sphynx.CurrentState.jump.held);

        // The thumb slides onto the run-right button, which watches the touches itself.
        PlayerLoop.SetTouches(new Touch { position = new Vector2(640f, 360f) });
        // No OnPress is sent here; the right button finds the touch over itself.
        PlayerLoop.Run(0.1f);
        Assert.Equal(1f, sphynx.CurrentState.leftStick.x);
        // With no touches left, the run stops on the next steps.
        PlayerLoop.SetTouches();
        PlayerLoop.Run(0.1f);
        Assert.Equal(0f, sphynx.CurrentState.leftStick.x);
    }

    // ---- Controller discovery and hero assignment ----

    [Fact]
    public void HeroesGetTouchWithoutPadsAndThePadOnceOneConnects()
    {
        BuildBoot();
        // No pad is connected, so both heroes start on touch, and only the active one, Sphynx, has
        // its monitor and camera target enabled.
        PlayerInputManager input = BuildPlayers();
        Assert.IsType<Gamepad_TouchScreen>(Monitor("Sphynx"));
        Assert.IsType<Gamepad_TouchScreen>(Monitor("Casey"));
        Assert.Same(GameObject.Find("Sphynx"), input.ActiveChar);
        Assert.True(Monitor("Sphynx").Enabled && CameraTarget("Sphynx").Enabled);
        Assert.False(Monitor("Casey").Enabled || CameraTarget("Casey").Enabled);
        Assert.True(input.UsingTouchScreen && touchControls.activeSelf);

        Pads(0);
        // One connected pad is enough: within 0.1 s the active hero switches to a pad monitor and
        // the touch controls hide.
        PlayerLoop.Run(0.1f);
        Assert.True(Assert.IsType<Gamepad_GreenThrottle>(Monitor("Sphynx")).Enabled);
        Assert.False(Monitor("Casey").Enabled);
        Assert.False(input.UsingTouchScreen || touchControls.activeSelf);
    }

    [Fact]
    public void StoredTwoPlayerSettingGivesEachHeroItsOwnPadOnceTwoConnect()
    {
        // Two players are stored before the scene is built.
        PlayerPrefs.SetInt(PLAYERS_KEY, 2);
        BuildBoot();
        PlayerInputManager input = BuildPlayers();
        // With no pads the stored setting is not applied and one player is used.
        Assert.Equal(1, input.NumberOfPlayers);

        // Once two pads connect, Sphynx takes pad 0 and Casey pad 1, and both heroes are enabled
        // together.
        Pads(0, 1);
        PlayerLoop.Run(0.1f);
        var sphynx = Assert.IsType<Gamepad_GreenThrottle>(Monitor("Sphynx"));
        var casey = Assert.IsType<Gamepad_GreenThrottle>(Monitor("Casey"));
        Assert.Equal(2, input.NumberOfPlayers);
        Assert.Equal(0, sphynx.GamepadID);
        Assert.Equal(1, casey.GamepadID);
        Assert.True(sphynx.Enabled && casey.Enabled && CameraTarget("Casey").Enabled);
        Assert.False(touchControls.activeSelf);
        // The list is kept while the same pads stay connected.
        PlayerLoop.Run(0.1f);
        // A further run with the same pads returns the very same monitor, so the monitors are not
        // rebuilt while the pad set stays the same.
        Assert.Same(sphynx, Monitor("Sphynx"));
    }

    [Fact]
    public void LonePadInALaterSlotDrivesTheActiveHero()
    {
        BuildBoot();
        PlayerInputManager input = BuildPlayers();
        Pads(3);
        // Only slot 3 is connected, and its button 0 reaches the active hero although slots 0 to 2
        // are empty.
        gt.SetButton(0, 3, true);
        PlayerLoop.Run(0.1f);
        GamepadMonitor sphynx = Monitor("Sphynx");
        Assert.True(input.GetActiveGamepadState().jump.held);
        PlayerLoop.Run(0.1f);
        // The monitor is kept across the next run as well.
        Assert.Same(sphynx, Monitor("Sphynx"));
    }

    [Fact]
    public void TwoPlayersAreRefusedWithOnlyOneController()
    {
        BuildBoot();
        PlayerInputManager input = BuildPlayers();
        GamepadMonitor sphynx = Monitor("Sphynx");
        // Asking for multiplayer with the current list and no pads leaves one player and the same
        // monitor.
        input.SetControlMode(PlayerInputManager.MULTIPLAYER, input.Gamepads);
        PlayerLoop.Step();
        Assert.Equal(1, input.NumberOfPlayers);
        Assert.Same(sphynx, Monitor("Sphynx"));
    }

    [Fact]
    public void EngineJoystickDrivesTheHeroAndAnOuyaPadInvertsTheMenuJoystick()
    {
        BuildBoot();
        // The joystick name is set before the players are built, so the managers see it when they
        // first choose.
        PlayerLoop.SetJoysticks("OUYA Game Controller");
        PlayerInputManager input = BuildPlayers();
        PlayerLoop.PressButton("A_1");
        PlayerLoop.Run(0.1f);
        Assert.IsType<Gamepad_UnityJoystick>(Monitor("Sphynx"));
        Assert.True(input.GetActiveGamepadState().jump.held);
        // A joystick with this name sets the UI camera to invert its first joystick.
        Assert.True(uiCamera.invertJoystick1);
        Assert.False(touchControls.activeSelf);
    }

    [Fact]
    public void SwitchButtonSwapsTheActiveHeroInOnePlayerMode()
    {
        BuildBoot();
        PlayerInputManager input = BuildPlayers();
        Pads(0);
        PlayerLoop.Run(0.1f);
        int swaps = 0;
        // Counts swap events to check that one tap gives exactly one swap.
        input.OnCharacterSwap += (sender, args) => swaps++;
        // Button 8 on pad 0, pressed for one frame and released in the next.
        Tap(8, 0);
        PlayerLoop.Run(0.1f);
        Assert.Equal(1, swaps);
        Assert.Same(GameObject.Find("Casey"), input.ActiveChar);
        Assert.True(Monitor("Casey").Enabled && CameraTarget("Casey").Enabled);
        Assert.False(Monitor("Sphynx").Enabled || CameraTarget("Sphynx").Enabled);
    }

    [Fact]
    public void FlyModeSwipePansTheViewAndADoubleTapBringsBothHeroesThere()
    {
        BuildBoot();
        PlayerInputManager input = BuildPlayers();
        // Fly mode takes control from the active hero, turning off its monitor and camera target.
        input.FlyMode = true;
        Assert.False(Monitor("Sphynx").Enabled || CameraTarget("Sphynx").Enabled);
        Transform fly = UnityEngine.Object.FindObjectOfType<TouchGestureReader>().transform;
        float startX = fly.position.x;
        // A 200 px drag to the right moves the view 10 units to the left, one unit for each 20 px,
        // opposite to the finger.
        Touches(new Touch { phase = TouchPhase.Moved, position = new Vector2(300f, 100f), deltaPosition = new Vector2(200f, 0f) });
        Assert.Equal(startX - 10f, fly.position.x, 3);

        PlayerLoop.Run(0.1f);
        float flyX = fly.position.x;
        // Two taps at the same point, each a Began frame followed by an Ended frame, make the
        // double tap.
        foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Ended, TouchPhase.Began, TouchPhase.Ended })
            Touches(new Touch { phase = phase, position = new Vector2(900f, 360f) });
        Transform casey = GameObject.Find("Casey").transform, sphynx = GameObject.Find("Sphynx").transform;
        Assert.False(input.FlyMode);
        // Both heroes land on one point at depth 0, right of where the view was, and fly mode ends
        // with Sphynx active again.
        Assert.Equal(casey.position, sphynx.position);
        Assert.Equal(0f, casey.position.z, 3);
        Assert.True(casey.position.x > flyX);
        Assert.True(Monitor("Sphynx").Enabled && CameraTarget("Sphynx").Enabled);
        Assert.False(Monitor("Casey").Enabled);
    }

    // ---- Android keys ----

    [Fact]
    public void BackAsksToLeaveOnTheMainMenuAndTheHudAndClosesAnyOtherPanel()
    {
        BuildBoot();
        panels.OpenSceneRootPanel(SceneType.MainMenu);
        // On the main menu Escape opens the leave dialog, and a second Escape closes it again.
        PlayerLoop.TapKey(KeyCode.Escape);
        Assert.Same(panels.dialogPanelController, panels.currentPanelController);
        PlayerLoop.TapKey(KeyCode.Escape);
        Assert.Same(panels.mainMenuPanelController, panels.currentPanelController);

        panels.OpenSceneRootPanel(SceneType.Normal);
        // On the HUD Escape opens the same dialog instead of closing anything.
        PlayerLoop.TapKey(KeyCode.Escape);
        Assert.Same(panels.dialogPanelController, panels.currentPanelController);
        // Yes, the dialog's selection, sends the game to the background.
        Assert.Contains("moveTaskToBack", Logged(() => PlayerLoop.TapKey(KeyCode.Return)));
    }

    [Fact]
    public void PadBackDuringPlayLeavesTheStartsHudOpen()
    {
        // Starts the game as the boot does; the HUD page is made here by hand because BuildBoot is
        // not used.
        StartTheGame();
        panels = PanelManager.GetInstance;
        var hud = new GameObject("HUD", typeof(UIPanel), typeof(HUDPanel));
        hud.transform.parent = panels.panelParent;
        panels.OpenSceneRootPanel(SceneType.Normal);
        // The HUD is selected so the pad's B reaches it; the HUD must stay the current panel
        // afterwards.
        UICamera.selectedObject = hud;
        Pads(0);
        Tap(1, 0);
        Assert.Same(panels.hudPanelController, panels.currentPanelController);
    }

    [Fact]
    public void MenuKeyOpensAndClosesTheRadialMenuWhichBlocksInput()
    {
        BuildBoot();
        BuildPlayers();
        PlayerLoop.TapKey(KeyCode.Menu);
        Assert.Same(panels.radialMenuPanelController, panels.currentPanelController);
        // The open radial menu sets the static block flag.
        Assert.True(GamepadMonitor.BlockInput);
        PlayerLoop.TapKey(KeyCode.Menu);
        // After the second Menu tap the 0.1 s run brings back the HUD and clears the block.
        PlayerLoop.Run(0.1f);
        Assert.Same(panels.hudPanelController, panels.currentPanelController);
        Assert.False(GamepadMonitor.BlockInput);
    }

    [Fact]
    public void CodeOnTheCreditsOpensTheLinkFromTheKeysAndFromAPad()
    {
        BuildBoot();
        panels.OpenSceneRootPanel(SceneType.MainMenu);
        // The credits become current by direct assignment, and a step lets the panel react before
        // keys are sent.
        panels.currentPanelController = panels.creditsPanelController;
        PlayerLoop.Step();
        KeyCode[] code = { KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.LeftArrow,
            KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.B, KeyCode.A };
        // Logged gathers the log output of the action, and the ten keys in this order log the URL
        // being opened.
        Assert.Contains("OpenURL http", Logged(() => { foreach (KeyCode key in code) PlayerLoop.TapKey(key); }));

        // A pad's keys reach the listener through the broadcaster beside it; its B closes the
        // credits before the last key.
        Pads(0);
        string log = Logged(() => { foreach (int button in new[] { 5, 5, 4, 4, 6, 7, 6, 7, 1, 0 }) Tap(button, 0); });
        Assert.Same(panels.mainMenuPanelController, panels.currentPanelController);
        Assert.Contains("OpenURL http", log);
    }

    // ---- Green Throttle menus and the menus' input helpers ----

    [Fact]
    public void PadNavigatesClicksAndBacksOutFromTheFirstConnectedPadOnly()
    {
        BuildBoot();
        // Play and Credits are linked both ways for left and right navigation; Credits opens the
        // credits panel when clicked.
        var play = Child(mainMenu, "Play", typeof(BoxCollider), typeof(UIDraggingKeys)).GetComponent<UIDraggingKeys>();
        var credits = Child(mainMenu, "Credits", typeof(BoxCollider), typeof(UIDraggingKeys), typeof(UIOpenPanel)).GetComponent<UIDraggingKeys>();
        credits.GetComponent<UIOpenPanel>().panelController = panels.creditsPanelController;
        play.selectOnRight = credits;
        credits.selectOnLeft = play;
        // Play is the default selection whenever the main menu opens.
        panels.mainMenuPanelController.defaultActive = play.gameObject;
        panels.OpenSceneRootPanel(SceneType.MainMenu);
        Pads(0, 1);
        PlayerLoop.Step();

        // Button 7 on pad 0 moves the selection right to Credits.
        Tap(7, 0);
        Assert.Same(credits.gameObject, UICamera.selectedObject);
        // The same click from pad 1 does nothing: only the first connected pad drives the menus.
        Tap(0, 1);
        Assert.Same(panels.mainMenuPanelController, panels.currentPanelController);
        Tap(0, 0);
        Assert.Same(panels.creditsPanelController, panels.currentPanelController);
        Tap(1, 0);
        Assert.Same(panels.mainMenuPanelController, panels.currentPanelController);
        // Coming back to the main menu restores its default selection, Play.
        Assert.Same(play.gameObject, UICamera.selectedObject);

        // B on the main menu leaves the game; the first press after coming back is dropped.
        Assert.Contains("moveTaskToBack", Logged(() => Tap(1, 0)));
        // This first press after returning is dropped, so the selection stays on Play.
        Tap(7, 0);
        Assert.Same(play.gameObject, UICamera.selectedObject);
        // After 0.2 s presses are accepted again.
        PlayerLoop.Run(0.2f);
        Tap(7, 0);
        Assert.Same(credits.gameObject, UICamera.selectedObject);
    }

    [Fact]
    public void LosingAPadOpensTheNoticeWhichAOrATapCloses()
    {
        BuildBoot();
        GreenThrottleDisconnectPanelController notice = panels.greenThrottleDisconnectPanelController;
        // The tap handler lies on the notice's page and stays inactive until the notice opens.
        GameObject tap = Child(Page("GreenThrottleDisconnect"), "Tap", typeof(BoxCollider), typeof(GreenThrottleDisconnectPanelTapHandler));
        panels.OpenSceneRootPanel(SceneType.MainMenu);
        Pads(0, 1);
        PlayerLoop.Step();
        // One of two pads drops out; the next step opens the notice.
        gt.connectedState[1] = false;
        PlayerLoop.Step();
        Assert.Same(notice, panels.currentPanelController);
        // A on the remaining pad is held, not tapped, and still closes the notice.
        gt.SetButton(0, 0, true);
        PlayerLoop.Step();
        Assert.Same(panels.mainMenuPanelController, panels.currentPanelController);

        // A is released first so the held press cannot close the second notice; then the last pad
        // drops out.
        gt.SetButton(0, 0, false);
        gt.connectedState[0] = false;
        PlayerLoop.Run(0.05f);
        Assert.Same(notice, panels.currentPanelController);
        // With no pad left, a click on the tap area closes the notice.
        UICamera.Click(tap);
        Assert.Same(panels.mainMenuPanelController, panels.currentPanelController);
    }

    [Fact]
    public void GetAPadButtonStaysWithoutAPadAndOpensTheStore()
    {
        var button = new GameObject("GetGreenThrottle", typeof(BoxCollider), typeof(GreenThrottleAdButton));
        // No pad is connected, so the button survives its first step and a click logs the store
        // link.
        PlayerLoop.Step();
        Assert.Contains("OpenURL http://store.greenthrottle.com/", Logged(() => UICamera.Click(button)));
        // With a pad connected, a button made now is destroyed on its first step, while the older
        // one stays.
        gt.connectedState[1] = true;
        var other = new GameObject("GetGreenThrottle", typeof(BoxCollider), typeof(GreenThrottleAdButton));
        PlayerLoop.Step();
        Assert.True(button != null);
        Assert.True(other == null);
    }

    [Fact]
    public void ArrowKeysScrollAPanelToTheNextButtonAndReopeningItResetsTheScroll()
    {
        BuildBoot();
        // The level select is not one of the panel manager's fields, so it is built here and made
        // current by hand.
        PanelController levels = Controller<PanelController>("LevelSelect");
        GameObject page = Page("LevelSelect");
        GameObject list = Child(page, "List", typeof(UIPanel), typeof(UIPanelDragProxy));
        // ResetDraggableOnEnable sits on the page and is given the list's draggable panel to
        // reset.
        page.AddComponent<ResetDraggableOnEnable>().draggablePanel = list.GetComponent<UIDraggablePanel>();
        var first = Child(list, "Level1", typeof(UIDraggingKeys)).GetComponent<UIDraggingKeys>();
        var second = Child(list, "Level2", typeof(UIDraggingKeys)).GetComponent<UIDraggingKeys>();
        // Level2 lies 300 units right of Level1, so reaching it means scrolling.
        second.transform.position = new Vector3(300f, 0f, 0f);
        first.selectOnRight = second;
        levels.defaultActive = first.gameObject;
        panels.currentPanelController = levels;
        PlayerLoop.Step();

        PlayerLoop.TapKey(KeyCode.RightArrow);
        Assert.Same(second.gameObject, UICamera.selectedObject);
        // The list scrolls by -300, bringing Level2 to where Level1 was.
        Assert.Equal(-300f, list.transform.localPosition.x, 3);
        panels.ClosePanel();
        // Closing and reopening the panel with steps in between lets the page go inactive and
        // active again.
        PlayerLoop.Step();
        panels.currentPanelController = levels;
        PlayerLoop.Step();
        // Reopening returns the scroll to 0.
        Assert.Equal(0f, list.transform.localPosition.x, 3);
    }

    // ---- The scene ----

    /// <summary>What the boot scene holds for these jobs: the game camera, the UI root (2D) with its
    /// camera (the Android key listener and the pad broadcaster on it) and the panel manager with
    /// the pages opened here.</summary>
    void BuildBoot()
    {
        var root = new GameObject("LoadScene");
        // The root stays inactive while everything is added and wired, so the components' Awake
        // and OnEnable run only once all their references are set.
        root.SetActive(false);
        GameObject camera = Child(root, "Main Camera", typeof(Camera), typeof(GameCamera));
        camera.tag = "MainCamera";
        // The camera keeps 30 units back and follows with drag 1.
        camera.GetComponent<GameCamera>().StaticOffset = new Vector3(0f, 0f, -30f);
        camera.GetComponent<GameCamera>().FollowDrag = 1f;
        Child(root, "SceneLoadManager", typeof(SceneLoadManager));
        // An empty track list gives the music system nothing to play.
        Child(root, "MusicSystem", typeof(MusicSystem)).GetComponent<MusicSystem>().Tracks = new List<MusicSystem.MusicTrack>();
        uiRoot = Child(root, "UI Root (2D)");
        // The listener for Android keys and the pad broadcaster both sit on the UI camera.
        uiCamera = Child(uiRoot, "Camera", typeof(Camera), typeof(UICamera), typeof(AndroidKeyListener), typeof(GreenThrottleNGUIBroadcaster)).GetComponent<UICamera>();
        panels = uiRoot.AddComponent<PanelManager>();
        panels.panelParent = uiRoot.transform;

        panels.mainMenuPanelController = Controller<PanelController>("MainMenu");
        mainMenu = Page("MainMenu");
        panels.hudPanelController = Controller<HUDPanelController>("HUD");
        var hud = Page("HUD").AddComponent<HUDPanel>();
        hud.spriteLives = Child(hud.gameObject, "Lives", typeof(UISprite)).GetComponent<UISprite>();
        hud.touchControls = Child(hud.gameObject, "TouchControls", typeof(HUDTouchControlsPanel)).GetComponent<HUDTouchControlsPanel>();
        touchControls = hud.touchControls.gameObject;

        DialogPanelController dialog = panels.dialogPanelController = Controller<DialogPanelController>("Dialog");
        GameObject page = Page("Dialog");
        dialog.localizeTitle = Child(page, "Title", typeof(UILabel), typeof(UILocalize)).GetComponent<UILocalize>();
        dialog.localizeMessage = Child(page, "Message", typeof(UILabel), typeof(UILocalize)).GetComponent<UILocalize>();
        dialog.okButton = Button(page, "OK", dialog.gameObject, "ClickYes");
        dialog.yesButton = Button(page, "Yes", dialog.gameObject, "ClickYes");
        dialog.noButton = Button(page, "No", dialog.gameObject, "ClickNo");

        CreditsPanelController credits = panels.creditsPanelController = Controller<CreditsPanelController>("Credits");
        page = Page("Credits");
        // The credits' own scrolling text is not part of these jobs: its script is switched off.
        var creditsPanel = page.AddComponent<CreditsPanel>();
        creditsPanel.enabled = false;
        creditsPanel.window = page.GetComponent<UIPanel>();
        creditsPanel.scrollRoot = Child(page, "Lines", typeof(UIGrid)).GetComponent<UIGrid>();
        credits.backButton = Child(page, "Back", typeof(BoxCollider), typeof(BackButton)).GetComponent<BackButton>();
        credits.defaultActive = credits.backButton.gameObject;

        panels.radialMenuPanelController = Controller<RadialMenuPanelController>("RadialMenu");
        Page("RadialMenu");
        panels.greenThrottleDisconnectPanelController = Controller<GreenThrottleDisconnectPanelController>("GreenThrottleDisconnect");
        // Activating the root starts every component at once.
        root.SetActive(true);
    }

    /// <summary>A level's heroes under their input manager; the level opens the HUD.</summary>
    PlayerInputManager BuildPlayers()
    {
        // Inactive until both heroes exist, so the input manager finds them when it starts.
        var players = new GameObject("Players");
        players.SetActive(false);
        Child(players, "Casey", typeof(GameCameraTarget));
        Child(players, "Sphynx", typeof(GameCameraTarget));
        var input = players.AddComponent<PlayerInputManager>();
        players.SetActive(true);
        // The level opens the HUD, and the 0.1 s run lets the manager give each hero its monitor.
        panels.OpenSceneRootPanel(SceneType.Normal);
        PlayerLoop.Run(0.1f);
        return input;
    }

    GameObject TouchButton(string name, GamepadState.DigitalInput input, bool thumbSlide, Vector3 at)
    {
        GameObject button = Child(touchControls, name, typeof(BoxCollider), typeof(NGUIControlHandler));
        // Placed on the GUI layer at the given world point.
        button.layer = LayerMask.NameToLayer("GUI");
        button.transform.position = at;
        var handler = button.GetComponent<NGUIControlHandler>();
        handler.GameButton = input;
        // With DetectThumbSlide set, the handler follows touches that slide onto it; without it,
        // it relies on OnPress.
        handler.DetectThumbSlide = thumbSlide;
        return button;
    }

    T Controller<T>(string panelName) where T : PanelController
    {
        // The controller object is named panelName + "Controller"; panelName is what ties it to
        // the page that Page makes under the same name.
        T controller = Child(uiRoot, panelName + "Controller", typeof(T)).GetComponent<T>();
        controller.panelName = panelName;
        return controller;
    }

    GameObject Page(string panelName)
    {
        GameObject page = Child(uiRoot, panelName, typeof(UIPanel));
        // Pages start inactive, and opening a panel shows them.
        page.SetActive(false);
        return page;
    }

    static GameObject Button(GameObject page, string name, GameObject target, string functionName)
    {
        GameObject button = Child(page, name, typeof(UILabel), typeof(UIButtonMessage), typeof(BoxCollider), typeof(UIButton));
        button.GetComponent<UIButtonMessage>().target = target;
        // On click the button sends functionName to target, as NGUI's UIButtonMessage does.
        button.GetComponent<UIButtonMessage>().functionName = functionName;
        return button;
    }

    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        foreach (Type type in components) go.AddComponent(type);
        return go;
    }

    /// <summary>
    /// Finds the hero by name, so it assumes one object of that name in the scene.
    /// </summary>
    static GamepadMonitor Monitor(string hero) { return GameObject.Find(hero).GetComponent<GamepadMonitor>(); }

    static GameCameraTarget CameraTarget(string hero) { return GameObject.Find(hero).GetComponent<GameCameraTarget>(); }

    // ---- Devices ----

    void Pads(params int[] slots)
    {
        // Connects the given slots and never disconnects any; tests drop pads by writing
        // connectedState themselves.
        gt.isServiceActive = true;
        foreach (int slot in slots) gt.connectedState[slot] = true;
    }

    /// <summary>A pad button pressed for a frame and let go in the next, as the service reports it.</summary>
    void Tap(int button, int pad)
    {
        // The press table entry is set before the first step and cleared after it, so it lasts
        // exactly one frame.
        gt.buttonState[1, pad, button] = true;
        gt.SetButton(button, pad, true);
        PlayerLoop.Step();
        gt.buttonState[1, pad, button] = false;
        // The release entry likewise lasts only the second frame, so after Tap no trace of the
        // button is left.
        gt.buttonState[2, pad, button] = true;
        gt.SetButton(button, pad, false);
        PlayerLoop.Step();
        gt.buttonState[2, pad, button] = false;
    }

    /// <summary>The touches of one frame.</summary>
    static void Touches(params Touch[] touches)
    {
        PlayerLoop.SetTouches(touches);
        PlayerLoop.Step();
        // Clearing after the one step keeps later steps from seeing a finger still down.
        PlayerLoop.SetTouches();
    }
}
