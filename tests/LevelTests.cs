using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Rooms, camera, switches, elevators, puzzles and props of the level scenes.</summary>
public class LevelTests : EngineTest
{
    // Boots the game as the start does and loads Level1 through the scene loader; build makes what
    // the level scene holds beside its SceneLevelRoot. Returns after the level's first frame.
    static SceneLevelRoot PlayLevel(Action<SceneLevelRoot> build)
    {
        Console.SetIn(new StringReader(""));
        Program.Main();
        PlayerLoop.RegisterLevel(LevelName.Level1.ToString(), () =>
        {
            var root = new GameObject("SceneLevelRoot").AddComponent<SceneLevelRoot>();
            build(root);
        });
        SceneLoadManager.GetInstance.LoadLevel(LevelName.Level1);
        PlayerLoop.Step();
        return SceneLevelRoot.Instance;
    }

    static T Make<T>(string name, float x = 0f, float y = 0f, Component parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        go.transform.position = new Vector3(x, y, 0f);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    // The boot scene's sound system, for the props tested without a whole level.
    static void Sound()
    {
        var sound = Make<SoundSystem>("SoundSystem");
        sound.SoundSource = sound.gameObject.AddComponent<AudioSource>();
    }

    // A hero as the level holds it, its own scripts kept still (their job is another part's): the
    // body, the camera target and the empty hand that finds use-button targets.
    static T Hero<T>(string name, float x = 0f, float y = 0f) where T : ActorPlayerChar
    {
        var go = new GameObject(name, typeof(Rigidbody), typeof(CapsuleCollider), typeof(GameCameraTarget));
        go.transform.position = new Vector3(x, y, 0f);
        go.GetComponent<Rigidbody>().useGravity = false;   // standing on the floor
        if (SoundSystem.GetInstance == null) Sound();
        T hero = go.AddComponent<T>();
        hero.enabled = false;
        hero.unequippedItem = Make<Unequipped>("Hand", x, y, hero);
        hero.unequippedItem.useCenter = hero.unequippedItem.transform;
        hero.unequippedItem.Equip(hero);
        return hero;
    }

    // The hero with empty hands presses the use button near what its hand has found.
    static void UseButton(ActorPlayerChar hero) { hero.unequippedItem.TryInteractUseButtonTarget(); }

    // The quip page of the interface, as it is loaded beside a level.
    static DeathQuipPanel QuipPage()
    {
        var quips = Make<DeathQuipPanel>("Quip");
        quips.quipSprite = Make<UISprite>("Face", 0f, 0f, quips);
        quips.quipLocalizer = Make<UILocalize>("Text", 0f, 0f, quips);
        quips.spriteNames = new[] { "casey", "sphynx" };
        return quips;
    }

    static Room MakeRoom(string name, float x, float width)
    {
        var room = Make<Room>(name, x);
        room.GetComponent<Bounds2D>().Size = new Vector2(width, 10f);
        return room;
    }

    static Collider Body(Component c) { return c.GetComponent<Collider>() ?? c.gameObject.AddComponent<BoxCollider>(); }
    static void Enter(Component region, Component who) { region.gameObject.SendMessage("OnTriggerEnter", Body(who)); }
    static void Exit(Component region, Component who) { region.gameObject.SendMessage("OnTriggerExit", Body(who)); }
    static void Stay(Component region, Component who) { region.gameObject.SendMessage("OnTriggerStay", Body(who)); }

    static GameObject Prefab(string name) { return new GameObject(name); }

    static int Count(string name) { return UnityEngine.Object.FindObjectsOfType(typeof(Transform)).Count(t => t.name.StartsWith(name)); }

    // ---- Rooms and the level root

    [Fact]
    public void RoomShowsItsContentsWhileTheCameraSeesItAndHidesThemFiveSecondsAfter()
    {
        Room tomb = null;
        GameObject lamp = null, torch = null;
        RoomDetectorCamera view = null;
        PlayLevel(root =>
        {
            tomb = MakeRoom("Tomb", 0f, 10f);
            lamp = Make<Transform>("Lamp", 0f, 0f, tomb).gameObject;
            var hall = MakeRoom("Hall", 60f, 10f);
            hall.LoadOnStart = true;
            torch = Make<Transform>("Torch", 60f, 0f, hall).gameObject;
            view = Make<RoomDetectorCamera>("View", -30f);
            view.transform.position = new Vector3(-30f, 0f, -10f);
        });
        var lampOnWhenWarned = new List<bool>();
        tomb.OnBeforeRoomDisable += (s, e) => lampOnWhenWarned.Add(lamp.activeSelf);
        PlayerLoop.Run(0.1f);
        Assert.False(lamp.activeSelf);
        Assert.True(torch.activeSelf);

        view.transform.position = new Vector3(0f, 0f, -10f);
        PlayerLoop.Run(0.1f);
        Assert.True(lamp.activeSelf);

        view.transform.position = new Vector3(-30f, 0f, -10f);
        PlayerLoop.Run(4.8f);
        Assert.True(lamp.activeSelf);
        PlayerLoop.Run(0.4f);
        Assert.False(lamp.activeSelf);
        Assert.Equal(new[] { true }, lampOnWhenWarned);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void MovingObjectGoesUnderTheRoomThatHoldsItAndSpawnsGoUnderTheRoomAtTheirPoint()
    {
        Room west = null, east = null;
        RoomChild crate = null;
        var root = PlayLevel(r =>
        {
            west = MakeRoom("West", 0f, 10f);
            east = MakeRoom("East", 10f, 10f);
            var player = Make<RoomDetectorObject>("Viewer", 5f);
            player.GetComponent<Bounds2D>().Size = new Vector2(30f, 10f);
            crate = Make<RoomChild>("Crate", -2f);
        });
        PlayerLoop.Run(0.1f);
        Assert.Same(west.transform, crate.transform.parent);
        crate.transform.position = new Vector3(12f, 0f, 0f);
        PlayerLoop.Run(0.1f);
        Assert.Same(east.transform, crate.transform.parent);

        Assert.Same(east, root.GetRoomAtPoint(new Vector3(13f, 1f, 0f)));
        Assert.Null(root.GetRoomAtPoint(new Vector3(40f, 0f, 0f)));
        var coin = Prefab("Coin");
        Assert.Same(west.transform, root.InstantiateUnderRoomAtPoint(coin, new Vector3(-3f, 0f, 0f), Quaternion.identity).transform.parent);
        Assert.Same(root.transform, root.InstantiateUnderRoomAtPoint(coin, new Vector3(40f, 0f, 0f), Quaternion.identity).transform.parent);
    }

    [Fact]
    public void DroppedObjectStillMovesToTheNextRoomWhenItsRoomTurnsOff()
    {
        Room west = null, east = null;
        RoomDetectorObject eastViewer = null;
        RoomChild crate = null;
        PlayLevel(r =>
        {
            west = MakeRoom("West", 0f, 10f);
            east = MakeRoom("East", 8f, 10f);
            Make<RoomDetectorObject>("West viewer", -3f);
            eastViewer = Make<RoomDetectorObject>("East viewer", 11f);
            crate = Make<RoomChild>("Crate", 4f);
        });
        PlayerLoop.Run(0.1f);
        crate.transform.parent = east.transform;
        PlayerLoop.Run(0.1f);
        // Picked up and dropped again where it was, as a DroppableItem does.
        crate.enabled = false;
        crate.enabled = true;
        PlayerLoop.Run(0.1f);

        eastViewer.transform.position = new Vector3(40f, 0f, 0f);
        PlayerLoop.Run(5.5f);
        Assert.Same(west.transform, crate.transform.parent);
        Assert.True(crate.gameObject.activeInHierarchy);
    }

    [Fact]
    public void RoomLoadedOnStartTakesTheObjectsInIt()
    {
        Room hall = null;
        RoomChild crate = null;
        PlayLevel(r =>
        {
            hall = MakeRoom("Hall", 0f, 10f);
            hall.LoadOnStart = true;
            crate = Make<RoomChild>("Crate", 1f);
        });
        PlayerLoop.Run(0.1f);
        Assert.True(hall.RoomActive);
        Assert.Same(hall.transform, crate.transform.parent);
    }

    [Fact]
    public void LevelRootLightsTheSceneNumbersCheckpointsAndOpensTheHudAFrameLater()
    {
        TriggerCheckpoint first = null, third = null;
        PlayLevel(r =>
        {
            Hero<ActorCasey>("Casey");
            Hero<ActorSphynx>("Sphynx");
            r.sceneType = SceneType.Normal;
            r.ambientLight = new Color(0.2f, 0.3f, 0.4f);
            first = Make<TriggerCheckpoint>("Gate", 5f);
            third = Make<TriggerCheckpoint>("Well", 9f);
            r.checkpoints = new[] { first, null, third };
        });
        PanelManager panels = PanelManager.GetInstance;
        Assert.Equal(new Color(0.2f, 0.3f, 0.4f), RenderSettings.ambientLight);
        Assert.Equal(0, first.checkpointID);
        Assert.Equal(2, third.checkpointID);
        Assert.Same(panels.loadingPanelController, panels.currentPanelController);
        PlayerLoop.Step();
        Assert.Same(panels.hudPanelController, panels.currentPanelController);
        Assert.Equal(new Vector3(5f, 0f, 0f), ActorSphynx.currInstance.ResetPosition);
    }

    [Fact]
    public void SceneDarknessFadesInEqualStepsAndBack()
    {
        var root = PlayLevel(r => r.ambientLight = Color.white);
        root.SetSceneDarkness(true);
        PlayerLoop.Run(0.06f);
        Assert.Equal(0.875f, RenderSettings.ambientLight.r, 3);
        PlayerLoop.Run(0.5f);
        Assert.Equal(Color.black, RenderSettings.ambientLight);
        root.SetSceneDarkness(false);
        PlayerLoop.Run(0.5f);
        Assert.Equal(Color.white, RenderSettings.ambientLight);
    }

    [Fact]
    public void DeathsShowTheirQuipAndUnloadStopsTheLevel()
    {
        DeathQuipPanel quips = null;
        var root = PlayLevel(r =>
        {
            quips = QuipPage();
            quips.deathQuips = new[]
            {
                new DeathQuip { textKey = "spiked", deathFor = QuipActor.Casey, saidBy = QuipActor.Sphynx },
                new DeathQuip { textKey = "game_over", deathFor = QuipActor.Casey, onGameOver = true },
            };
        });
        PlayerLoop.Step();
        PanelManager panels = PanelManager.GetInstance;

        root.MinorDeath(DeathType.Impaled);
        Assert.Equal("spiked", quips.quipLocalizer.key);
        Assert.Equal(1f, quips.quipSprite.alpha);
        Assert.Same(panels.quipPanelController, panels.currentPanelController);
        PlayerLoop.Run(2.1f);
        Assert.Same(panels.hudPanelController, panels.currentPanelController);

        root.FinalDeath(QuipActor.Casey, DeathType.Impaled);
        Assert.Equal("game_over", quips.quipLocalizer.key);
        Assert.Equal(0f, quips.quipSprite.alpha);
        Assert.Same(panels.quipPanelController, panels.currentPanelController);
        PlayerLoop.Run(2.1f);
        Assert.Same(panels.deathPanelController, panels.currentPanelController);

        root.Unload();
        Assert.Null(root.GetRoomAtPoint(Vector3.zero));
        Assert.Empty(PlayerLoop.exceptions);
    }

    // ---- Camera

    static Vector3 CameraAt { get { return GameCamera.GetInstance.transform.position; } }

    [Fact]
    public void CameraFollowsTheTopTargetAndFramesTwoEqualOnesTogether()
    {
        GameCameraTarget casey = null, sphynx = null;
        PlayLevel(r =>
        {
            casey = Make<GameCameraTarget>("Casey", 10f);
            sphynx = Make<GameCameraTarget>("Sphynx", -10f, 4f);
            Make<GameCameraTarget>("Torch", 50f).Priority = -1;
            casey.Priority = sphynx.Priority = 1;
        });
        GameCamera.GetInstance.StaticOffset = new Vector3(0f, 2f, -15f);
        PlayerLoop.Run(3f);
        Assert.Equal(new Vector3(0f, 4f, -15f - new Vector2(20f, 4f).magnitude), CameraAt, new VectorNear());

        sphynx.Enabled = false;
        PlayerLoop.Run(3f);
        Assert.Equal(new Vector3(10f, 2f, -15f), CameraAt, new VectorNear());
        Assert.Equal(40f, GameCamera.GetInstance.camera.fieldOfView, 1);
    }

    [Fact]
    public void CameraEventTakesTheCameraFreezingActorsThenSwitchesItsTargetsAndLetsGo()
    {
        SwitchableCameraEvent pan = null;
        Switchable door = null;
        PlayLevel(r =>
        {
            Make<GameCameraTarget>("Casey");
            door = Make<Switchable>("Door", 30f);
            pan = Make<SwitchableCameraEvent>("Pan to door", 30f);
            pan.transform.position = new Vector3(30f, 0f, -10f);
            pan.SwitchTargets = new[] { door };
            pan.TimeAlive = 3f;
        });
        PlayerLoop.Step();
        pan.Switch(null, true);
        PlayerLoop.Step();
        Assert.True(Actor.FreezeAll);
        Assert.True(GamepadMonitor.BlockInput);
        Assert.False(door.SwitchedOn);

        PlayerLoop.Run(1.5f);
        Assert.True(door.SwitchedOn);
        Assert.True((CameraAt - new Vector3(30f, 0f, -10f)).magnitude < 2f);

        PlayerLoop.Run(1.6f);
        Assert.False(Actor.FreezeAll);
        Assert.False(GamepadMonitor.BlockInput);
        Assert.True(pan == null);
        PlayerLoop.Run(3f);
        Assert.True(CameraAt.x < 1f);
    }

    [Fact]
    public void ZoomTriggerTakesTheCameraWhileAHeroIsInside()
    {
        GameCameraZoomTrigger zoom = null;
        ActorCasey casey = null;
        PlayLevel(r =>
        {
            casey = Hero<ActorCasey>("Casey");
            Hero<ActorSphynx>("Sphynx", -5f);
            zoom = Make<GameCameraZoomTrigger>("Altar zoom", 20f, 3f);
        });
        for (int i = 0; i < 150; i++)
        {
            Stay(zoom, casey);
            PlayerLoop.Step(0.02f);
        }
        Assert.True(zoom.Enabled);
        Assert.Equal(new Vector3(20f, 3f, 0f), CameraAt, new VectorNear());
        PlayerLoop.Step(0.02f);
        Assert.False(zoom.Enabled);
    }

    [Fact]
    public void FixedCamConfigMovesTheCameraToTheSectionHoldingBothHeroes()
    {
        ActorCasey casey = null;
        PlayLevel(r =>
        {
            casey = Hero<ActorCasey>("Casey", 10f);
            Hero<ActorSphynx>("Sphynx", 12f);
            var config = Make<FixedCamConfig>("Puzzle cameras");
            config.FullViewCamera = Make<Camera>("Full view", 0f, 5f);
            config.FullViewCamera.transform.position = new Vector3(0f, 5f, -40f);
            var section = new FixedCamConfig.CameraSection { camera = Make<Camera>("Right room", 10f, 2f), triggerBounds = Make<Bounds2D>("Right room bounds", 10f) };
            section.camera.transform.position = new Vector3(10f, 2f, -12f);
            section.triggerBounds.Size = new Vector2(10f, 10f);
            config.CameraSections = new[] { section };
        });
        PlayerLoop.Run(3f);
        Assert.Equal(new Vector3(10f, 2f, -12f), CameraAt, new VectorNear());
        casey.transform.position = new Vector3(-20f, 0f, 0f);
        PlayerLoop.Run(3f);
        Assert.Equal(new Vector3(0f, 5f, -40f), CameraAt, new VectorNear());
    }

    [Fact]
    public void FogOfWarFadesOutOverTwoSecondsThenGoes()
    {
        var fog = Make<MeshRenderer>("Fog");
        var trigger = Make<FogOfWarTrigger>("Fog trigger");
        trigger.Fogs = new Renderer[] { fog };
        PlayerLoop.Step();
        Enter(trigger, Make<BoxCollider>("Casey"));
        PlayerLoop.Run(1f);
        Assert.Equal(0.5f, fog.material.color.a, 1);
        PlayerLoop.Run(1.1f);
        Assert.True(fog == null);
        Assert.True(trigger == null);
    }

    // ---- The switch network

    static void Set(object o, string field, object value) { o.GetType().GetField(field).SetValue(o, value); }

    [Fact]
    public void RegionsProxiesAndSwitchboardsCarryTheStateOnAndStartStatesApply()
    {
        var pool = Make<Water>("Drained pool");
        pool.gameObject.AddComponent<MeshRenderer>();
        pool.InitiallyOn = true;
        var lampA = Make<Switchable>("Lamp A");
        var lampB = Make<Switchable>("Lamp B");
        var lever = Make<Switchable>("Lever");
        var gate = Make<Switchable>("Gate");
        var proxy = Make<SwitchProxy>("Proxy");
        proxy.Targets = new[] { lampA, lampB };
        var crate = Make<BoxCollider>("Crate");
        var plate = Make<SwitchRegion>("Pressure plate");
        plate.Targets = new Switchable[] { proxy };
        plate.LimitSources = new[] { crate.gameObject };
        var board = Make<SwitchSetMultiState>("Switchboard");
        board.StateConditions = new[] { new SwitchSetMultiState.StateCondition {
            SourceStates = new[] { new SwitchSetMultiState.SwitchState { Switch = lampA, On = true }, new SwitchSetMultiState.SwitchState { Switch = lever, On = false } },
            TargetStates = new[] { new SwitchSetMultiState.SwitchState { Switch = gate, On = true } } } };
        PlayerLoop.Step();
        Assert.False(pool.renderer.enabled);

        Enter(plate, Make<BoxCollider>("Rock"));
        PlayerLoop.Step();
        Assert.False(lampA.SwitchedOn || gate.SwitchedOn);
        Enter(plate, crate);
        PlayerLoop.Step();
        Assert.True(lampA.SwitchedOn && lampB.SwitchedOn && gate.SwitchedOn);
        lever.Switch(null, true);
        PlayerLoop.Step();
        Assert.False(gate.SwitchedOn);
        lever.Switch(null, false);
        Exit(plate, crate);
        PlayerLoop.Step();
        Assert.False(lampA.SwitchedOn || lampB.SwitchedOn || gate.SwitchedOn);
    }

    [Fact]
    public void OscillatorFlipsItsTargetsEachPeriodWhileOn()
    {
        var spout = Make<Switchable>("Spout");
        var clock = Make<SwitchOscillator>("Clock");
        clock.Targets = new[] { spout };
        clock.Period = 1f;
        PlayerLoop.Step();
        clock.Switch(null, true);
        Assert.True(spout.SwitchedOn);
        PlayerLoop.Run(1.05f);
        Assert.False(spout.SwitchedOn);
        PlayerLoop.Run(1f);
        Assert.True(spout.SwitchedOn);
        clock.Switch(null, false);
        Assert.False(spout.SwitchedOn);
        PlayerLoop.Run(2f);
        Assert.False(spout.SwitchedOn);
    }

    [Fact]
    public void RegionForTheSphynxIgnoresCasey()
    {
        Sound();
        var casey = Hero<ActorCasey>("Casey");
        var sphynx = Hero<ActorSphynx>("Sphynx");
        var door = Make<Switchable>("Cat flap");
        var plate = Make<SwitchRegion>("Paw plate");
        plate.Targets = new[] { door };
        plate.SimpleCaseyOrSphynx = plate.SphynxCanUse = true;
        PlayerLoop.Step();
        Enter(plate, casey);
        Assert.False(door.SwitchedOn);
        Enter(plate, sphynx);
        Assert.True(door.SwitchedOn && plate.On);
        Exit(plate, casey);
        Assert.True(door.SwitchedOn);
        Exit(plate, sphynx);
        Assert.False(door.SwitchedOn);
    }

    [Fact]
    public void StickyRegionStaysOnUntilSwitchedFromOutside()
    {
        var bridge = Make<Switchable>("Bridge");
        var plate = Make<SwitchRegion>("Sticky plate");
        plate.Targets = new[] { bridge };
        plate.Sticky = true;
        var crate = Make<BoxCollider>("Crate");
        PlayerLoop.Step();
        Enter(plate, crate);
        Exit(plate, crate);
        Assert.True(bridge.SwitchedOn);
        plate.Switch(null, true);
        Assert.False(bridge.SwitchedOn);
        Enter(plate, crate);
        Assert.True(bridge.SwitchedOn);
    }

    [Fact]
    public void SpawnerSpawnsOnEachSwitchOnUpToItsMaximum()
    {
        SwitchBasedSpawner dropper = null, lucky = null;
        var root = PlayLevel(r =>
        {
            dropper = Make<SwitchBasedSpawner>("Dropper", 3f);
            dropper.PrefabToSpawn = Prefab("Crate");
            dropper.MaxSpawn = 2;
            lucky = Make<SwitchBasedSpawner>("Lucky dropper");
            lucky.PrefabToSpawn = Prefab("Crate");
            lucky.RandomlyChosen = new[] { Prefab("Gem") };
        });
        PlayerLoop.Step();
        foreach (bool on in new[] { true, false, true, true })
            dropper.Switch(null, on);
        lucky.Switch(null, true);
        var spawned = root.GetComponentsInChildren<Transform>().Where(t => t.parent == root.transform).Select(t => t.name).ToArray();
        Assert.Equal(2, spawned.Count(n => n.StartsWith("Crate")));
        Assert.Equal(1, spawned.Count(n => n.StartsWith("Gem")));
    }

    [Fact]
    public void FanPushesBodiesSliderSlidesAndRotatorSwingsBackEachTime()
    {
        Sound();
        var fan = Make<SwitchableFan>("Fan");
        fan.Force = 5;
        var leaf = Make<Rigidbody>("Leaf");
        leaf.useGravity = false;
        var slab = Make<SwitchableSlider>("Slab");
        slab.rigidbody.useGravity = false;
        slab.TargetPosition = Make<Transform>("Slab up", 0f, 3f);
        var arm = (Switchable)new GameObject("Arm").AddComponent(typeof(Switchable).Assembly.GetType("SwitchableRotate"));
        Set(arm, "AutoSwitchOff", true);
        Set(arm, "ASODelay", 0.5f);
        Set(arm, "rotationWhenOn", new Vector3(0f, 0f, 90f));
        PlayerLoop.Step();

        fan.Switch(null, true);
        slab.Switch(null, true);
        for (int i = 0; i < 50; i++) { Stay(fan, leaf); PlayerLoop.Step(0.02f); }
        Assert.True(leaf.velocity.x < -4f);
        Assert.Equal(new Vector3(0f, 3f, 0f), slab.transform.position, new VectorNear());
        slab.Switch(null, false);
        PlayerLoop.Run(1f);
        Assert.InRange(slab.transform.position.y, 0f, 0.11f);   // it stops within one step's travel

        for (int swing = 0; swing < 2; swing++)
        {
            arm.Switch(null, true);
            PlayerLoop.Run(0.3f);
            Assert.Equal(90f, arm.transform.rotation.eulerAngles.z, 1);
            PlayerLoop.Run(0.6f);
            Assert.Equal(0f, arm.transform.rotation.eulerAngles.z, 1);
        }
    }

    [Fact]
    public void WaterSpoutRisesWhileOnAndSinksWhileOff()
    {
        var spout = Make<WaterSpoutPlatform>("Spout");
        var column = Make<BoxCollider>("Column", 0f, 0.5f, spout);
        column.gameObject.AddComponent<MeshRenderer>();
        spout.TopPlatform = Make<Rigidbody>("Top");
        spout.TopPlatform.useGravity = false;
        spout.ParticleEffectParent = Make<Transform>("Spray").gameObject;
        var spray = Make<ParticleSystem>("Drops", 0f, 0f, spout.ParticleEffectParent.transform);
        PlayerLoop.Step();
        Assert.Null(column.GetComponent<MeshRenderer>());

        spout.Switch(null, true);
        PlayerLoop.Run(3f);
        Assert.Equal(1f, spout.transform.localScale.y, 1);
        Assert.Equal(1f, spout.TopPlatform.position.y, 1);
        Assert.True(spray.enableEmission);
        spout.Switch(null, false);
        PlayerLoop.Run(1f);
        Assert.True(spout.transform.localScale.y < 0.01f);
        Assert.False(spray.enableEmission);
    }

    [Fact]
    public void WaterFloatsBodiesCarriesThemAlongInjuresTheSphynxInPoisonAndDrains()
    {
        Sound();
        var river = Make<Water>("River");
        river.GetComponent<BoxCollider>().size = new Vector3(40f, 4f, 4f);
        river.RightwardsCurrentSpeed = 2f;
        river.gameObject.AddComponent<MeshRenderer>();
        var barrel = Make<Rigidbody>("Barrel", 0f, -1f);
        var anchor = Make<WaterSinker>("Anchor", 0f, -1f);
        Body(barrel);
        Body(anchor);
        PlayerLoop.Step();
        Enter(river, barrel);
        Enter(river, anchor);
        PlayerLoop.Run(4f);
        Assert.InRange(barrel.position.y, 1.5f, 3f);
        Assert.InRange(barrel.velocity.x, 1.5f, 2f);
        Assert.True(anchor.transform.position.y < -20f);

        river.Switch(null, true);
        PlayerLoop.Run(1f);
        Assert.False(river.renderer.enabled);
        Assert.True(barrel.position.y < 0f);

        var poison = Make<Water>("Poison pool", 50f);
        poison.DeadlyDeadlyPoisonWater = true;
        var sphynx = Hero<ActorSphynx>("Sphynx", 50f, -1f);
        int injuries = 0;
        sphynx.OnInjure += (s, e) => injuries++;
        PlayerLoop.Step();
        Enter(poison, sphynx);
        PlayerLoop.Step(0.02f);
        Assert.True(injuries > 0);
    }

    [Fact]
    public void LeverUsedWithTheUseButtonFlipsItsTargets()
    {
        Sound();
        var sphynx = Hero<ActorSphynx>("Sphynx");
        var gate = Make<Switchable>("Gate");
        var lever = Make<SwitchToggle>("Lever");
        lever.Targets = new[] { gate };
        PlayerLoop.Step();
        Enter(sphynx.unequippedItem, lever);
        UseButton(sphynx);
        Assert.True(gate.SwitchedOn && lever.On);
        UseButton(sphynx);
        Assert.False(gate.SwitchedOn);
        lever.Enabled = false;
        UseButton(sphynx);
        Assert.False(gate.SwitchedOn);
    }

    // ---- Elevators and movers

    [Fact]
    public void ElevatorCalledBySwitchAndButtonsTravelsWithItsLightsShowingTheWay()
    {
        Sound();
        var sphynx = Hero<ActorSphynx>("Sphynx");
        var bottom = Make<Transform>("Bottom stop");
        var top = Make<Transform>("Top stop", 0f, 10f);
        var car = Make<NewElevator>("Car");
        car.Stops = new[] { bottom, top };
        car.Speed = 5f;
        car.Disabled = true;
        var inCar = Make<NewElevatorButton>("Car button");
        inCar.ElevatorToCall = car;
        inCar.IsMainButton = true;
        inCar.UpLight = Make<Transform>("Up light").gameObject;
        inCar.DownLight = Make<Transform>("Down light").gameObject;
        var callDown = Make<NewElevatorButton>("Call button");
        callDown.ElevatorToCall = car;
        callDown.TargetPoint = bottom;
        var power = Make<SwitchableElevatorCall>("Power switch");
        power.ElevatorToCall = car;
        power.TargetPoint = top;
        PlayerLoop.Step();

        Enter(sphynx.unequippedItem, inCar);
        UseButton(sphynx);
        PlayerLoop.Run(0.5f);
        Assert.Equal(Vector3.zero, car.transform.position);
        Assert.False(inCar.UpLight.activeSelf || inCar.DownLight.activeSelf);

        power.Switch(null, true);
        PlayerLoop.Run(0.5f);
        Assert.True(inCar.UpLight.activeSelf && !inCar.DownLight.activeSelf);
        PlayerLoop.Run(2f);
        Assert.Equal(top.position, car.transform.position);
        Assert.False(inCar.UpLight.activeSelf);

        Exit(sphynx.unequippedItem, inCar);
        Enter(sphynx.unequippedItem, callDown);
        UseButton(sphynx);
        PlayerLoop.Run(0.5f);
        Assert.True(inCar.DownLight.activeSelf);
        PlayerLoop.Run(2f);
        Assert.Equal(bottom.position, car.transform.position);
        Exit(sphynx.unequippedItem, callDown);
        Enter(sphynx.unequippedItem, inCar);
        UseButton(sphynx);
        PlayerLoop.Run(2.5f);
        Assert.Equal(top.position, car.transform.position);
    }

    [Fact]
    public void MoverTakesOneTripPerSwitchAndCallButtonsChooseItsNextStop()
    {
        Sound();
        var casey = Hero<ActorCasey>("Casey");
        var points = new[] { Make<Transform>("P0"), Make<Transform>("P1", 5f), Make<Transform>("P2", 10f) };
        var lift = Make<SwitchableMover>("Lift");
        lift.Points = points;
        lift.Speed = 5f;
        var call = Make<ElevatorCallButton>("Call to P0");
        call.Targets = new Switchable[] { lift };
        call.elevatorNextTarget = points[0];
        PlayerLoop.Step();

        lift.Switch(null, true);
        PlayerLoop.Run(1.5f);
        Assert.Equal(points[1].position, lift.transform.position);
        lift.Switch(null, false);
        PlayerLoop.Run(1.5f);
        Assert.Equal(points[2].position, lift.transform.position);
        Assert.Same(points[0], lift.NextTarget);

        lift.NextTarget = points[1];
        Enter(casey.unequippedItem, call);
        UseButton(casey);
        PlayerLoop.Run(2.5f);
        Assert.Equal(points[0].position, lift.transform.position);
        Assert.True(call.On);
    }

    [Fact]
    public void LockElevatorRidesOnceBothHeroesAreInsideAndItIsUnlocked()
    {
        Sound();
        var casey = Hero<ActorCasey>("Casey");
        var sphynx = Hero<ActorSphynx>("Sphynx");
        var lights = Make<Switchable>("Shaft lights");
        var lift = Make<LockElevator>("Lock elevator");
        lift.Locked = true;
        lift.Platform = Make<Rigidbody>("Platform");
        lift.Platform.useGravity = false;
        lift.JailObject = Make<Transform>("Bars").gameObject;
        lift.TargetPosition = Make<Transform>("Top", 0f, 10f);
        lift.Speed = 5f;
        lift.TargetSwitchables = new[] { lights };
        lift.LoopMovingSound = "elevator_loop";
        lift.DingSound = "ding";
        PlayerLoop.Step();
        Assert.False(lift.JailObject.activeSelf);

        Enter(lift, casey);
        Exit(lift, casey);
        Enter(lift, sphynx);
        lift.Switch(null, true);
        PlayerLoop.Run(0.5f);
        Assert.False(lights.SwitchedOn);
        Enter(lift, casey);
        PlayerLoop.Run(1f);
        Assert.True(lights.SwitchedOn && lift.JailObject.activeSelf);
        Assert.InRange(lift.Platform.position.y, 3f, 7f);
        GameObject bars = lift.JailObject;
        PlayerLoop.Run(2f);
        Assert.Equal(new Vector3(0f, 10f, 0f), lift.Platform.position, new VectorNear());
        Assert.False(bars.activeSelf);
        Assert.True(lift == null);
    }

    [Fact]
    public void LevelFourElevatorSwitchesBetweenItsSetsAtTheSwitchPoint()
    {
        Sound();
        var casey = Hero<ActorCasey>("Casey");
        var baseNode = Make<Transform>("Base");
        var switchPoint = Make<Transform>("Switch point", 0f, 5f);
        var setOne = Make<Transform>("Set one", 5f, 10f);
        var setTwo = Make<Transform>("Set two", -5f, 10f);
        var lift = Make<LvlFourElevMover>("Lift");
        lift.Points = new[] { baseNode, setOne };
        lift.SetOneNode = setOne;
        lift.SetTwoNode = setTwo;
        lift.SetBaseNode = baseNode;
        lift.SwitchPoint = switchPoint;
        lift.Speed = 10f;
        lift.TrapDoor = Make<Transform>("Trap door").gameObject;
        var up = Make<LvlFourElevatorUpTrig>("Up trigger");
        up.ElevatorButton = Make<Transform>("Lift button").gameObject;
        up.ElevatorButton.SetActive(false);
        up.TargetNode = switchPoint.gameObject;
        up.ElevatorPlatform = lift;
        up.TrapDoor = lift.TrapDoor;
        PlayerLoop.Step();

        Enter(up, casey);
        Assert.False(up.TrapDoor.activeSelf);
        Assert.True(up.ElevatorButton.activeSelf);
        PlayerLoop.Run(1f);
        Assert.Equal(switchPoint.position, lift.transform.position);
        Assert.Same(setOne, lift.NextTarget);

        lift.NextTarget = switchPoint;
        lift.Switch(null, true);
        PlayerLoop.Run(0.5f);
        Assert.Same(setTwo, lift.NextTarget);
        Assert.True(lift.TrapDoor.activeSelf);
        Assert.Equal(new[] { setTwo, setTwo }, lift.Points);
        PlayerLoop.Run(6f);
        Assert.Equal(new[] { baseNode, setOne }, lift.Points);
    }

    [Fact]
    public void ElectricDoorsOpenWhenAHeroFirstPassesTheTrigger()
    {
        var doors = new[] { Make<LvlTwoElecDoorListen>("Door A"), Make<LvlTwoElecDoorListen>("Door B") };
        var trigger = Make<LvlTwoElecDoorTrig>("Door trigger");
        PlayerLoop.Step();
        Enter(trigger, Make<BoxCollider>("Rat"));
        Assert.True(doors.All(d => d.gameObject.activeSelf));
        Enter(trigger, Make<BoxCollider>("Sphynx"));
        Assert.True(doors.All(d => !d.gameObject.activeSelf));
        doors[0].gameObject.SetActive(true);
        Enter(trigger, Make<BoxCollider>("Casey"));
        Assert.True(doors[0].gameObject.activeSelf);
    }

    // ---- Puzzles

    // Stands a stone on each plate whose pattern entry is 1 and takes it off the others.
    static void Press(SwitchRegion[] plates, params int[] pattern)
    {
        for (int i = 0; i < plates.Length; i++)
        {
            if (pattern[i] != 0) Enter(plates[i], plates[i]);
            else Exit(plates[i], plates[i]);
        }
        PlayerLoop.Run(0.3f);
    }

    static SwitchRegion[] Plates(int n)
    {
        return Enumerable.Range(0, n).Select(i =>
        {
            var plate = Make<SwitchRegion>("Plate " + i, i * 3f);
            plate.Targets = new Switchable[0];
            return plate;
        }).ToArray();
    }

    static Switchable[] Lamps(string name, int n) { return Enumerable.Range(0, n).Select(i => Make<Switchable>(name + " " + i)).ToArray(); }
    static int[] States(Switchable[] s) { return s.Select(x => x.SwitchedOn ? 1 : 0).ToArray(); }

    static WaterPuzzleCrateBreaker Breaker(WaterPuzzle puzzle)
    {
        var breaker = Make<WaterPuzzleCrateBreaker>("Spikes", 0f, -10f);
        breaker.PuzzleHandler = puzzle;
        breaker.ItemToReveal = Prefab("Gem");
        return breaker;
    }

    static WaterPuzzleCrate Crate()
    {
        var crate = Make<WaterPuzzleCrate>("Crate");
        crate.DestructionPrefab = Prefab("Splinters");
        return crate;
    }

    [Fact]
    public void WaterfallPuzzleAdvancesOnItsPatternsFailsOnAWrongOneAndResetsWhenTheCrateBreaks()
    {
        Level3Puzzle1 puzzle = null;
        SwitchBasedSpawner dropper = null;
        PlayLevel(r =>
        {
            puzzle = Make<Level3Puzzle1>("Waterfall puzzle");
            puzzle.Switches = Plates(5);
            puzzle.TargetProxies = Lamps("Waterfall", 6);
            puzzle.BoxDropper = dropper = Make<SwitchBasedSpawner>("Box dropper");
            dropper.PrefabToSpawn = Crate().gameObject;
        });
        PlayerLoop.Run(0.3f);
        SwitchRegion[] plates = puzzle.Switches;
        Press(plates, 0, 1, 0, 1, 0);
        Assert.Equal(1, Count("Crate(Clone)"));
        Press(plates, 1, 0, 0, 1, 0);
        Assert.Equal(new[] { 0, 1, 0, 0, 0, 0 }, States(puzzle.TargetProxies));
        Press(plates, 1, 1, 0, 1, 0);
        Assert.Equal(new[] { 0, 1, 1, 0, 0, 0 }, States(puzzle.TargetProxies));

        var dropped = GameObject.Find("Crate(Clone)");
        Enter(Breaker(puzzle), dropped.transform);
        PlayerLoop.Step();
        Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, States(puzzle.TargetProxies));
        Assert.True(dropped == null);
        Assert.Equal(1, Count("Gem(Clone)"));
        Assert.Equal(1, Count("Splinters(Clone)"));

        Press(plates, 0, 1, 0, 1, 0);
        Assert.Equal(1, Count("Crate(Clone)"));
        Press(plates, 1, 0, 0, 1, 0);
        Press(plates, 1, 0, 0, 0, 1);
        Press(plates, 0, 0, 1, 0, 1);
        Assert.Equal(new[] { 0, 1, 0, 1, 1, 0 }, States(puzzle.TargetProxies));
        Press(plates, 1, 1, 1, 1, 1);
        Assert.Equal(new[] { 0, 1, 0, 1, 1, 0 }, States(puzzle.TargetProxies));
    }

    [Fact]
    public void RoutingPuzzleRunsOneCrateAtATimeAndResetsWhenItLandsOrBreaks()
    {
        Level3Puzzle3 puzzle = null;
        ActorSphynx sphynx = null;
        WaterPuzzleCrateStackRegion goal = null;
        PlayLevel(r =>
        {
            sphynx = Hero<ActorSphynx>("Sphynx");
            puzzle = Make<Level3Puzzle3>("Routing puzzle");
            puzzle.SwitchSpawner1 = Make<SwitchToggle>("Lever 1");
            puzzle.SwitchSpawner2 = Make<SwitchToggle>("Lever 2", 3f);
            var spawners = new[] { Make<SwitchBasedSpawner>("Spawner 1"), Make<SwitchBasedSpawner>("Spawner 2") };
            spawners[0].PrefabToSpawn = Prefab("Crate one");
            spawners[1].PrefabToSpawn = Prefab("Crate two");
            puzzle.Spawner1 = spawners[0];
            puzzle.Spawner2 = spawners[1];
            puzzle.Door1 = Make<Switchable>("Door 1");
            puzzle.Door2 = Make<Switchable>("Door 2");
            puzzle.Switches = Plates(4);
            puzzle.EffectProxies = Lamps("Chute", 6);
            goal = Make<WaterPuzzleCrateStackRegion>("Stack");
            goal.CratesNeeded = 2;
            goal.ControllersToReset = new WaterPuzzle[] { puzzle };
            goal.PuzzleCompleteTargets = new[] { Make<Switchable>("Exit") };
        });
        PlayerLoop.Step();
        SwitchRegion[] plates = puzzle.Switches;

        Enter(sphynx.unequippedItem, puzzle.SwitchSpawner1);
        UseButton(sphynx);
        PlayerLoop.Step();
        Assert.Equal(1, Count("Crate one(Clone)"));
        Assert.True(puzzle.Door1.SwitchedOn);
        Assert.False(puzzle.SwitchSpawner1.Enabled || puzzle.SwitchSpawner2.Enabled);
        Press(plates, 1, 0, 0, 1);
        Press(plates, 0, 1, 0, 1);
        Assert.Equal(new[] { 0, 0, 1, 0, 0, 1 }, States(puzzle.EffectProxies));
        Enter(goal, Crate());
        Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, States(puzzle.EffectProxies));
        Assert.False(puzzle.Door1.SwitchedOn);
        Assert.True(puzzle.SwitchSpawner1.On && !puzzle.SwitchSpawner1.Enabled && puzzle.SwitchSpawner2.Enabled);

        Exit(sphynx.unequippedItem, puzzle.SwitchSpawner1);
        Enter(sphynx.unequippedItem, puzzle.SwitchSpawner2);
        UseButton(sphynx);
        PlayerLoop.Step();
        Assert.Equal(1, Count("Crate two(Clone)"));
        Press(plates, 0, 1, 1, 0);
        Press(plates, 1, 0, 1, 0);
        Assert.Equal(new[] { 0, 0, 0, 1, 1, 0 }, States(puzzle.EffectProxies));
        Enter(Breaker(puzzle), Crate());
        Assert.True(!puzzle.SwitchSpawner2.On && puzzle.SwitchSpawner2.Enabled);
        Assert.False(goal.PuzzleCompleteTargets[0].SwitchedOn);
        Enter(goal, Crate());
        Assert.True(goal.PuzzleCompleteTargets[0].SwitchedOn);
    }

    [Fact]
    public void CauldronTakesItsFourIngredientsThenTheHairballDropsTheShard()
    {
        PuzMixologyCauldron cauldron = null;
        ActorCasey casey = null;
        DeathQuipPanel quips = null;
        PlayLevel(r =>
        {
            quips = QuipPage();
            casey = Hero<ActorCasey>("Casey");
            Hero<ActorSphynx>("Sphynx", -8f);
            cauldron = Make<PuzMixologyCauldron>("Cauldron");
            cauldron.targetTypes = new[] { TargetType.Door };
            cauldron.switchable = new Switchable[0];
            cauldron.UnlockOnce = false;
            cauldron.vfxSplash = Make<ParticleSystem>("Splash", 0f, 0f, cauldron);
            cauldron.goSphynxWarp = Make<Transform>("Warp", 4f, 2f).gameObject;
            cauldron.goHairball = Make<Transform>("Hairball spot").gameObject;
            cauldron.goHairball.SetActive(false);
            cauldron.BanterHairball = Make<TriggerBanter>("Hairball banter");
            cauldron.BanterHairball.triggeredBy = new[] { QuipActor.Casey };
            cauldron.BanterHairball.banter = new List<Quip> { new Quip { textKey = "hack_hack", saidBy = QuipActor.Sphynx } };
            cauldron.goShard = Make<SwitchableMover>("Shard", 0f, 10f);
            cauldron.goShard.Points = new[] { cauldron.goShard.transform, Make<Transform>("Shard ledge", 0f, 6f) };
        });
        PlayerLoop.Step();
        foreach (string name in new[] { "Crushed Scarab Juice", "Mummified Princess Head", "Ounce of Slime", "Drowned Rat", "Hairball" })
        {
            var item = Make<PuzMixologyItem>(name);
            item.gameObject.AddComponent<Rigidbody>();
            item.gameObject.AddComponent<BoxCollider>();
            item.targetTypes = new[] { TargetType.Door };
            item.Cauldron = cauldron;
            PlayerLoop.Step();
            casey.currentlyUsing = item;
            item.Equip(casey);
            Enter(item, cauldron);
            Assert.True(item.Use());
            PlayerLoop.Step();
            Assert.True(item == null);
            Assert.Same(casey.unequippedItem, casey.currentlyUsing);
            if (name == "Drowned Rat")
            {
                Assert.Equal(new Vector3(4f, 2f, 0f), ActorSphynx.currInstance.transform.position);
                Assert.True(cauldron.goHairball.activeSelf);
                Assert.Equal("hack_hack", quips.quipLocalizer.key);
            }
        }
        Assert.True(cauldron.EventShardDrop);
        PlayerLoop.Run(2f);
        Assert.Equal(new Vector3(0f, 6f, 0f), cauldron.goShard.transform.position);
    }

    [Fact]
    public void KeyOpensItsDoorOnceAndIsUsedUp()
    {
        Sound();
        var casey = Hero<ActorCasey>("Casey");
        var gate = Make<Switchable>("Gate");
        var door = Make<DoorTarget>("Tomb door");
        var other = Make<DoorTarget>("Other door");
        door.targetTypes = other.targetTypes = new[] { TargetType.Door };
        door.switchable = new[] { gate };
        other.switchable = new Switchable[0];
        Func<string, DoorTarget[], KeyItem> key = (name, doors) =>
        {
            var k = Make<KeyItem>(name);
            k.gameObject.AddComponent<Rigidbody>();
            k.gameObject.AddComponent<BoxCollider>();
            k.targetTypes = new[] { TargetType.Door };
            k.doors = doors;
            return k;
        };
        var wrongKey = key("Other key", new[] { other });
        var tombKey = key("Tomb key", new[] { door });
        var skeletonKey = key("Skeleton key", new DoorTarget[0]);
        PlayerLoop.Step();
        foreach (var k in new[] { wrongKey, tombKey, skeletonKey })
        {
            casey.currentlyUsing = k;
            k.Equip(casey);
            Enter(k, door);
            k.Use();
        }
        PlayerLoop.Step();
        Assert.True(gate.SwitchedOn);
        Assert.True(tombKey == null);
        Assert.False(wrongKey == null);
        Assert.False(skeletonKey == null);
    }

    [Fact]
    public void CheckpointSelectsItsCatIdolAndTurnsTheOthersOff()
    {
        Sound();
        var casey = Hero<ActorCasey>("Casey");
        var idols = new[] { Make<CatIdol>("Idol 1"), Make<CatIdol>("Idol 2") };
        var checkpoints = idols.Select((idol, i) =>
        {
            idol.ThingToToggle = Make<Switchable>("Idol light " + i);
            var cp = Make<TriggerCheckpoint>("Checkpoint " + i, i * 20f);
            cp.CatIdol = idol;
            cp.RestoreLives = false;
            return cp;
        }).ToArray();
        PlayerLoop.Step();
        Enter(checkpoints[0], casey);
        Assert.True(idols[0].ThingToToggle.SwitchedOn);
        Enter(checkpoints[1], casey);
        Assert.False(idols[0].ThingToToggle.SwitchedOn);
        Assert.True(idols[1].ThingToToggle.SwitchedOn);
    }

    [Fact]
    public void CatDoorLetsOnlyTheSphynxThrough()
    {
        Sound();
        var casey = Hero<ActorCasey>("Casey", -3f);
        var sphynx = Hero<ActorSphynx>("Sphynx", -3f);
        var door = Make<CatDoor>("Cat door");
        door.TopCollider = Make<BoxCollider>("Top", 0f, 2f, door).gameObject;
        door.DoorCollider = Make<BoxCollider>("Door", 0f, 0f, door).gameObject;
        door.BottomCollider = Make<BoxCollider>("Bottom", 0f, -1f, door).gameObject;
        door.AnimationTrigger = Make<BoxCollider>("Swing", 0f, 0f, door).gameObject;
        door.ProgArtBlockToFlip = Make<Transform>("Flap", 0f, 0f, door).gameObject;
        int level = LayerMask.NameToLayer("Level"), open = LayerMask.NameToLayer("LevelMinusSphynx");
        door.DoorCollider.layer = level;
        PlayerLoop.Step();

        Enter(door.BottomCollider.transform, casey);
        Enter(door.AnimationTrigger.transform, casey);
        Enter(casey.unequippedItem, door.TopCollider.transform);
        UseButton(casey);
        Assert.Equal(level, door.DoorCollider.layer);
        Assert.Equal(Quaternion.identity, door.ProgArtBlockToFlip.transform.localRotation);

        Enter(door.BottomCollider.transform, sphynx);
        Enter(door.AnimationTrigger.transform, sphynx);
        Assert.Equal(open, door.DoorCollider.layer);
        Assert.Equal(90f, door.ProgArtBlockToFlip.transform.localRotation.eulerAngles.z, 1);
        Exit(door.BottomCollider.transform, sphynx);
        Exit(door.AnimationTrigger.transform, sphynx);
        Assert.Equal(level, door.DoorCollider.layer);
        Assert.Equal(Quaternion.identity, door.ProgArtBlockToFlip.transform.localRotation);
        Enter(sphynx.unequippedItem, door.TopCollider.transform);
        UseButton(sphynx);
        Assert.Equal(open, door.DoorCollider.layer);
    }

    // ---- Props

    static void Hit(Component target, DeathType how = DeathType.Impaled)
    {
        target.GetComponent<Attackable>().Attack(new Attackable.AttackInfo { Damage = 1, DeathTypeFromAttack = how });
    }

    static Combustable Burnable(string name, float x = 0f, Component parent = null)
    {
        var c = Make<Combustable>(name, x, 0f, parent);
        c.GetComponent<Target>().targetTypes = new[] { TargetType.Combustable };
        c.targetTypes = new[] { TargetType.Combustable };
        return c;
    }

    [Fact]
    public void BarrelsBreakIntoTheirPrefabOrAWeightedItemAndCountAsSmashed()
    {
        Barrel barrel = null;
        RandomSpawningBarrel urn = null;
        var root = PlayLevel(r =>
        {
            barrel = Make<Barrel>("Barrel", 2f);
            barrel.PrefabToSpawn = Prefab("Coin");
            urn = Make<RandomSpawningBarrel>("Urn", 4f);
            urn.DestroyFXPrefab = Prefab("Shards");
            urn.ItemLookupTable = ScriptableObject.CreateInstance<LookupTable>();
            urn.ItemLookupTable.Table = new List<LookupTable.GameObjectWeightPair>
            {
                new LookupTable.GameObjectWeightPair { GameObject = Prefab("Scarab"), RelativeWeight = 0 },
                new LookupTable.GameObjectWeightPair { GameObject = Prefab("Ankh"), RelativeWeight = 2 },
            };
        });
        PlayerLoop.Step();
        int smashed = ProgressManager.GetInstance.GetLevelProgressValue(ProgressCode.SmashedSmashables);
        Hit(barrel);
        Hit(urn);
        PlayerLoop.Step();
        Assert.True(barrel == null && urn == null);
        Assert.Equal(new Vector3(2f, 0f, 0f), root.transform.Find("Coin(Clone)").position);
        Assert.NotNull(root.transform.Find("Ankh(Clone)"));
        Assert.Equal(0, Count("Scarab(Clone)"));
        Assert.Equal(1, Count("Shards(Clone)"));
        Assert.Equal(smashed + 2, ProgressManager.GetInstance.GetLevelProgressValue(ProgressCode.SmashedSmashables));
    }

    [Fact]
    public void IncendiaryBarrelSetsFireAroundItAndLightsWhatItDrops()
    {
        IncendiaryBarrel barrel = null;
        Combustable hay = null;
        var root = PlayLevel(r =>
        {
            barrel = Make<IncendiaryBarrel>("Oil barrel");
            Burnable("Oil barrel").targetTypes = new[] { TargetType.Combustable };
            barrel.GetComponent<Combustable>().targetTypes = new[] { TargetType.Combustable };
            var torch = Prefab("Torch");
            Burnable("Flame", 0f, torch.transform);
            barrel.PrefabToSpawn = torch;
            hay = Burnable("Hay", 1f);
        });
        PlayerLoop.Step();
        Enter(barrel, hay);
        Hit(barrel, DeathType.Incinerated);
        PlayerLoop.Step();
        Assert.True(barrel == null);
        Assert.True(hay.isBurning);
        Assert.True(root.transform.Find("Torch(Clone)").GetComponentInChildren<Combustable>().isBurning);
    }

    [Fact]
    public void MetalCrateShrugsOffHitsAndGreasesOnce()
    {
        var crate = Make<MetalCrate>("Metal crate");
        crate.rigidbody.isKinematic = true;
        PlayerLoop.Step();
        Hit(crate);
        PlayerLoop.Run(0.5f);
        Assert.Equal(Vector3.zero, crate.transform.position);
        Assert.True(crate.Grease());
        Assert.False(crate.Grease());
        PlayerLoop.Run(0.5f);
        Assert.True(crate.transform.position.y < -0.5f);
    }

    [Fact]
    public void HitSteamPipeStopsLeakingForFiveSecondsAndSteamHurtsTheSphynxAndPutsOutFire()
    {
        Sound();
        var sphynx = Hero<ActorSphynx>("Sphynx");
        int injuries = 0;
        sphynx.OnInjure += (s, e) => injuries++;
        var pipe = Make<SteamPipe>("Pipe");
        pipe.gameObject.AddComponent<AudioSource>();
        var steam = Make<Steam>("Steam", 0f, -1f, pipe);
        pipe.SteamLeak = steam.gameObject;
        var torch = Burnable("Torch");
        PlayerLoop.Step();
        torch.Ignite(false);
        Enter(steam, torch);
        Enter(steam, sphynx);
        Assert.False(torch.isBurning);
        Assert.Equal(1, injuries);

        Hit(pipe);
        Assert.False(steam.gameObject.activeSelf);
        PlayerLoop.Run(4.8f);
        Assert.False(steam.gameObject.activeSelf);
        PlayerLoop.Run(0.4f);
        Assert.True(steam.gameObject.activeSelf);
        pipe.Switch(null, true);
        PlayerLoop.Run(6f);
        Assert.False(steam.gameObject.activeSelf);
    }

    [Fact]
    public void PlatformsLetHeroesUpFromBelowRideASineAndCollapseAfterAStep()
    {
        var casey = Hero<ActorCasey>("Casey", 0f, -2f);
        var ledge = Make<OneWayPlatform>("Ledge");
        ledge.AffectedActors = new Actor[] { casey };
        var lift = Make<Platform_Sine>("Sine lift", 5f);
        lift.rigidbody.useGravity = false;
        lift.DeltaHeight = 2f;
        lift.PeriodSeconds = 4f;
        lift.Offset = 0f;
        var shaky = Make<ShakyPlatform>("Shaky");
        shaky.animation.clip = new AnimationClip { name = "Collapse" };
        shaky.StableForXSeconds = 1f;
        shaky.RespawnAfterXSeconds = 2f;
        PlayerLoop.Step();
        Assert.True(Physics.GetIgnoreCollision(casey.collider, ledge.collider));
        casey.transform.position = new Vector3(0f, 1f, 0f);
        PlayerLoop.Step(0.02f);
        Assert.False(Physics.GetIgnoreCollision(casey.collider, ledge.collider));

        shaky.SendMessage("OnCollisionEnter", new Collision(casey.collider, Vector3.down));
        PlayerLoop.Run(0.9f);
        Assert.False(shaky.animation.isPlaying);
        PlayerLoop.Run(0.2f);
        Assert.True(shaky.animation.IsPlaying("Collapse"));
        Assert.InRange(lift.transform.position.y, 0.5f, 4f);   // it trails the curve: each step closes 1/50 of the gap
        PlayerLoop.Run(2f);
        Assert.False(shaky.animation.isPlaying);
    }

    [Fact]
    public void ZonesBlowSlideAndLiftTheHeroes()
    {
        var casey = Hero<ActorCasey>("Casey");
        var wind = Make<ForceZone>("Wind");
        wind.Force = 20f;
        wind.DirectionTarget = Make<Transform>("Downwind", 10f);
        var slide = Make<WaterslideRegion>("Slide");
        var step = Make<RaisedFloor>("Step", 0f, -0.5f);
        var torch = Burnable("Torch", 0f, casey);
        PlayerLoop.Step();
        torch.Ignite(false);

        Enter(wind, casey);
        Stay(wind, casey);
        Assert.Equal(new Vector3(2f, 0f, 0f), casey.rigidbody.velocity, new VectorNear());
        Assert.True(casey.ThrowMode);
        Assert.False(torch.isBurning);

        Enter(slide, casey);
        Assert.True(casey.WaterslideMode);
        Exit(slide, casey);
        Assert.False(casey.WaterslideMode);

        Stay(step, casey);
        Assert.Equal(new Vector3(0f, 0f, 0f), casey.RenderOffset);
        casey.transform.position = new Vector3(0f, -0.5f, 0f);
        Stay(step, casey);
        Assert.Equal(new Vector3(0f, 0.5f, 0f), casey.RenderOffset, new VectorNear());
        Exit(step, casey);
        Assert.Equal(Vector3.zero, casey.RenderOffset);
    }

    [Fact]
    public void SconceShowsFlamesWhileItsTorchBurnsAndEffectsPlayOutAndGo()
    {
        var sconce = Make<Sconce>("Sconce");
        sconce.particles = Make<Transform>("Flames", 0f, 0f, sconce).gameObject;
        var torch = Burnable("Torch", 0f, sconce);
        var camera = Make<Camera>("Main Camera", 0f, 0f);
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0f, 0f, -10f);
        var sparks = new GameObject("Sparks", typeof(MeshRenderer));
        sparks.renderer.sharedMaterial = new Material((Shader)null);
        sparks.SetActive(false);
        var anim = sparks.AddComponent(typeof(Sconce).Assembly.GetType("AnimateTiledTexture"));
        Set(anim, "columns", 2);
        Set(anim, "rows", 2);
        Set(anim, "framesPerSecond", 10f);
        Set(anim, "bOnceThenDestroy", true);
        sparks.SetActive(true);
        var smoke = Make<AutoDestruct>("Smoke");
        smoke.TimeToLive = 1f;
        PlayerLoop.Step();
        Assert.False(sconce.particles.activeSelf);
        torch.Ignite(false);
        Assert.True(sconce.particles.activeSelf);
        torch.Extinguish();
        Assert.False(sconce.particles.activeSelf);

        Material tiles = sparks.renderer.sharedMaterial;
        Assert.Equal(new Vector2(0.5f, 0.5f), tiles.GetTextureScale("_MainTex"));
        Assert.Equal(new Vector2(0.5f, 0f), tiles.GetTextureOffset("_MainTex"));
        PlayerLoop.Run(0.25f);
        Assert.Equal(new Vector2(0.5f, 0.5f), tiles.GetTextureOffset("_MainTex"));
        PlayerLoop.Run(0.8f);
        Assert.True(sparks == null);
        Assert.True(smoke == null);
    }
}

class VectorNear : IEqualityComparer<Vector3>
{
    public bool Equals(Vector3 a, Vector3 b) { return (a - b).magnitude < 0.01f; }
    public int GetHashCode(Vector3 v) { return 0; }
}
