/*
 * Tests level pieces (rooms, the camera, the switch network, elevators, puzzles and props) by
 * building their objects in code and stepping the simulated player loop. Tests that need the level
 * root, loader, HUD or panels go through PlayLevel, which boots the game and builds the level's
 * objects inside the scene loader's callback. The other tests make their objects loose and Step
 * once so their start code runs before use. Trigger and collision messages are sent straight to
 * objects through Enter, Exit, Stay and SendMessage, so no physics overlap is needed, and heroes
 * come from Hero with their own scripts switched off.
 */
using System;
using System.Collections.Generic;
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
		StartTheGame();
		// A HUD page with its lives sprite and label, plus an inactive Death page, gives the
		// level's panels something to open.
		var hud = Make<HUDPanel>("HUD", parent: PanelManager.GetInstance.panelParent);
		hud.gameObject.AddComponent<UIPanel>();
		hud.spriteLives = Make<UISprite>("Lives", parent: hud);
		hud.labelLives = Make<UILabel>("Count", parent: hud);
		hud.gameObject.SetActive(false);
		Make<UIPanel>("Death", parent: hud.transform.parent).gameObject.SetActive(false);
		// The loader calls this builder when Level1 loads, handing it a fresh SceneLevelRoot, so
		// the test's objects exist inside the level scene.
		PlayerLoop.RegisterLevel(LevelName.Level1.ToString(), () => build(new GameObject("SceneLevelRoot").AddComponent<SceneLevelRoot>()));
		SceneLoadManager.GetInstance.LoadLevel(LevelName.Level1);
		// One frame after the load; callers read the root from SceneLevelRoot.Instance.
		Step();
		return SceneLevelRoot.Instance;
	}

	static T Make<T>(string name, float x = 0, float y = 0, Component parent = null) where T : Component
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.parent = parent.transform;
		go.transform.position = new Vector3(x, y, 0);
		// Returns a component already on the new object if there is one, which is how
		// Make<Transform> and the Spot helper get the object's own transform. Every object starts
		// at z 0.
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	static Switchable Sw(string name, float x = 0) { return Make<Switchable>(name, x); }
	static Transform Spot(string name, float x = 0, float y = 0, Component parent = null) { return Make<Transform>(name, x, y, parent); }
	static GameObject Obj(string name) { return new GameObject(name); }
	static Vector3 V(float x, float y, float z = 0) { return new Vector3(x, y, z); }
	/// <summary>
	/// Passes when the two points are within 0.01 units; the message shows both points.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual) { Assert.True((expected - actual).magnitude < 0.01f, expected + " != " + actual); }
	static void Run(float seconds) { PlayerLoop.Run(seconds); }
	static void Step(float dt = 1 / 60f) { PlayerLoop.Step(dt); }
	/// <summary>
	/// Sets a public instance field by name, for components whose type is looked up by name.
	/// </summary>
	static void Set(object o, string field, object value) { o.GetType().GetField(field).SetValue(o, value); }
	/// <summary>
	/// Counts every object whose name starts with the prefix, such as all "Crate(Clone)" copies,
	/// inactive ones excepted.
	/// </summary>
	static int Count(string name) { return UnityEngine.Object.FindObjectsOfType(typeof(Transform)).Count(t => t.name.StartsWith(name)); }
	/// <summary>
	/// 1 for on and 0 for off, so whole switch sets compare as arrays.
	/// </summary>
	static int[] States(Switchable[] s) { return s.Select(x => x.SwitchedOn ? 1 : 0).ToArray(); }
	/// <summary>
	/// n switchables named name0 to name(n-1), all at the origin.
	/// </summary>
	static Switchable[] Lamps(string name, int n) { return Enumerable.Range(0, n).Select(i => Sw(name + i)).ToArray(); }

	// The boot scene's sound system, for what is tested without a whole level.
	static void Sound() { Make<SoundSystem>("SoundSystem").SoundSource = Make<AudioSource>("Source"); }

	// A hero as the level holds it, its own scripts kept still (their job is another part's): the
	// body standing on the floor, the camera target and the empty hand that finds use targets.
	static T Hero<T>(string name, float x = 0, float y = 0) where T : ActorPlayerChar
	{
		// Gravity is off, so the hero stays where it is put; the sound system is made only if none
		// exists yet.
		var go = new GameObject(name, typeof(Rigidbody), typeof(CapsuleCollider), typeof(GameCameraTarget));
		go.transform.position = V(x, y);
		go.rigidbody.useGravity = false;
		if (SoundSystem.GetInstance == null) Sound();
		T hero = go.AddComponent<T>();
		hero.enabled = false;
		// The empty hand is a child at the hero's point; its use centre is its own transform, and
		// it is equipped before being returned.
		hero.unequippedItem = Make<Unequipped>("Hand", x, y, hero);
		hero.unequippedItem.useCenter = hero.unequippedItem.transform;
		hero.unequippedItem.Equip(hero);
		return hero;
	}

	// The hero walks up to the target, presses the use button with empty hands and walks away.
	static void UseButton(ActorPlayerChar hero, Component target)
	{
		Enter(hero.unequippedItem, target);
		hero.unequippedItem.TryInteractUseButtonTarget();
		// Leaving afterwards keeps the hand from still touching the target on later calls.
		Exit(hero.unequippedItem, target);
	}

	// The hero picks the item up and uses it where it stands.
	static bool UseItem(ActorPlayerChar hero, UsableItem item, Component target)
	{
		// currentlyUsing is set before Equip, and the result of Use is passed back to the test.
		hero.currentlyUsing = item;
		item.Equip(hero);
		Enter(item, target);
		return item.Use();
	}

	static T Key<T>(string name) where T : KeyItem
	{
		var key = Make<T>(name);
		key.gameObject.AddComponent<Rigidbody>();
		key.gameObject.AddComponent<BoxCollider>();
		// Every key made here targets doors.
		key.targetTypes = new[] { TargetType.Door };
		return key;
	}

	static Room MakeRoom(string name, float x)
	{
		var room = Make<Room>(name, x);
		// 10 by 10 around x, so MakeRoom(…, 8) spans 3 to 13 on x.
		room.GetComponent<Bounds2D>().Size = new Vector2(10, 10);
		return room;
	}

	/// <summary>
	/// The object's own collider, or a box added on first use, so anything can enter a trigger.
	/// </summary>
	static Collider Body(Component c) { return c.GetComponent<Collider>() ?? c.gameObject.AddComponent<BoxCollider>(); }
	static void Enter(Component region, Component who) { region.gameObject.SendMessage("OnTriggerEnter", Body(who)); }
	static void Exit(Component region, Component who) { region.gameObject.SendMessage("OnTriggerExit", Body(who)); }
	static void Stay(Component region, Component who) { region.gameObject.SendMessage("OnTriggerStay", Body(who)); }
	/// <summary>
	/// One point of damage with the given death type; a Barrel, an urn and a pipe each give way to
	/// a single hit here.
	/// </summary>
	static void Hit(Component target, DeathType how = DeathType.Impaled) { target.GetComponent<Attackable>().Attack(new Attackable.AttackInfo { Damage = 1, DeathTypeFromAttack = how }); }

	static Combustable Burnable(string name, float x = 0, Component parent = null)
	{
		var c = Make<Combustable>(name, x, 0, parent);
		// The combustable and its Target component are both given the Combustable type.
		c.GetComponent<Target>().targetTypes = c.targetTypes = new[] { TargetType.Combustable };
		return c;
	}

	// ---- Rooms and the level root

	[Fact]
	public void RoomShowsItsContentsWhileSeenAndHidesThem5sAfter()
	{
		Room tomb = null;
		GameObject lamp = null, torch = null;
		RoomDetectorCamera view = null;
		PlayLevel(root =>
		{
			// Tomb spans -5 to 5 and Hall 55 to 65; the view at x -30 sees neither, so only Hall,
			// loaded on start, shows.
			tomb = MakeRoom("Tomb", 0);
			lamp = Spot("Lamp", 0, 0, tomb).gameObject;
			var hall = MakeRoom("Hall", 60);
			hall.LoadOnStart = true;
			torch = Spot("Torch", 60, 0, hall).gameObject;
			view = Make<RoomDetectorCamera>("View");
			view.transform.position = V(-30, 0, -10);
		});
		var lampOnWhenWarned = new List<bool>();
		// Records whether the lamp was still showing when the room warned that it would hide.
		tomb.OnBeforeRoomDisable += (s, e) => lampOnWhenWarned.Add(lamp.activeSelf);
		Run(0.1f);
		Assert.True(!lamp.activeSelf && torch.activeSelf);
		view.transform.position = V(0, 0, -10);
		Run(0.1f);
		Assert.True(lamp.activeSelf);
		view.transform.position = V(-30, 0, -10);
		// 4.8 s after the view leaves, the room still shows; by 5.2 s it has hidden, so rooms hide
		// about 5 s after they are last seen.
		Run(4.8f);
		Assert.True(lamp.activeSelf);
		Run(0.4f);
		Assert.False(lamp.activeSelf);
		// One warning only, given while the lamp was still on.
		Assert.Equal(new[] { true }, lampOnWhenWarned);
	}

	[Fact]
	public void ObjectsGoUnderTheActiveRoomAtTheirPoint()
	{
		Room west = null, east = null;
		RoomChild crate = null;
		var root = PlayLevel(r =>
		{
			// West spans -5 to 5 and East 5 to 15; the viewer at 12 keeps East active, and West
			// loads on start.
			west = MakeRoom("West", 0);
			west.LoadOnStart = true;
			east = MakeRoom("East", 10);
			Make<RoomDetectorObject>("Viewer", 12);
			crate = Make<RoomChild>("Crate", -2);
		});
		Run(0.1f);
		Assert.True(west.RoomActive);
		Assert.Same(west.transform, crate.transform.parent);
		// Moving the crate to x 12 puts it under East.
		crate.transform.position = V(12, 0);
		Run(0.1f);
		Assert.Same(east.transform, crate.transform.parent);
		Assert.Same(east, root.GetRoomAtPoint(V(13, 1)));
		// Outside every room the lookup gives null, and InstantiateUnderRoomAtPoint falls back to
		// the level root.
		Assert.Null(root.GetRoomAtPoint(V(40, 0)));
		Assert.Same(west.transform, root.InstantiateUnderRoomAtPoint(Obj("Coin"), V(-3, 0), Quaternion.identity).transform.parent);
		Assert.Same(root.transform, root.InstantiateUnderRoomAtPoint(Obj("Coin"), V(40, 0), Quaternion.identity).transform.parent);
	}

	[Fact]
	public void DroppedObjectMovesToTheNextRoomWhenItsRoomGoesOff()
	{
		Room west = null, east = null;
		RoomDetectorObject eastViewer = null;
		RoomChild crate = null;
		PlayLevel(r =>
		{
			west = MakeRoom("West", 0);
			// West spans -5 to 5 and East 3 to 13, so the crate at x 4 sits in both.
			east = MakeRoom("East", 8);
			Make<RoomDetectorObject>("West viewer", -3);
			eastViewer = Make<RoomDetectorObject>("East viewer", 11);
			crate = Make<RoomChild>("Crate", 4);
		});
		Run(0.1f);
		// The crate is placed under East by hand before the drop.
		crate.transform.parent = east.transform;
		Run(0.1f);
		crate.enabled = false;   // picked up and dropped where it was, as a DroppableItem does
		crate.enabled = true;
		Run(0.1f);
		// The east viewer leaves both rooms; after East hides, 5.5 s later, the crate has moved to
		// West and is still active.
		eastViewer.transform.position = V(40, 0);
		Run(5.5f);
		Assert.Same(west.transform, crate.transform.parent);
		Assert.True(crate.gameObject.activeInHierarchy);
	}

	[Fact]
	public void LevelRootLightsNumbersCheckpointsOpensTheHudDarkensAndShowsDeathQuips()
	{
		TriggerCheckpoint first = null, third = null;
		DeathQuipPanel quips = null;
		var root = PlayLevel(r =>
		{
			Hero<ActorCasey>("Casey");
			Hero<ActorSphynx>("Sphynx");
			r.sceneType = SceneType.Normal;
			r.ambientLight = Color.white;
			// The null entry keeps its place: checkpoint IDs are array indices, so Gate gets 0 and
			// Well gets 2.
			r.checkpoints = new[] { first = Make<TriggerCheckpoint>("Gate", 5), null, third = Make<TriggerCheckpoint>("Well", 9) };
			quips = Make<DeathQuipPanel>("Quip", parent: PanelManager.GetInstance.panelParent);
			quips.gameObject.AddComponent<UIPanel>();
			quips.quipSprite = Make<UISprite>("Face");
			quips.quipLocalizer = Make<UILocalize>("Text");
			quips.spriteNames = new[] { "casey", "sphynx" };
			quips.deathQuips = new[]
			{
				new DeathQuip { textKey = "spiked", deathFor = QuipActor.Casey, saidBy = QuipActor.Sphynx },
				new DeathQuip { textKey = "game_over", deathFor = QuipActor.Casey, onGameOver = true },
			};
		});
		PanelManager panels = PanelManager.GetInstance;
		Assert.Equal(Color.white, RenderSettings.ambientLight);
		Assert.Equal(0, first.checkpointID);
		Assert.Equal(2, third.checkpointID);
		// Sphynx's reset point is the first checkpoint, at (5, 0).
		Assert.Equal(V(5, 0), ActorSphynx.currInstance.ResetPosition);
		// Loading shows for the first frame and gives way to the HUD on the next one.
		Assert.Same(panels.loadingPanelController, panels.currentPanelController);
		Step();
		Assert.Same(panels.hudPanelController, panels.currentPanelController);

		root.SetSceneDarkness(true);
		Run(0.06f);
		// 0.06 s into the fade the red channel has dropped from 1 to 0.875; after 0.5 s more the
		// light is black.
		Assert.Equal(0.875f, RenderSettings.ambientLight.r, 3);
		Run(0.5f);
		Assert.Equal(Color.black, RenderSettings.ambientLight);
		root.SetSceneDarkness(false);
		Run(0.5f);
		Assert.Equal(Color.white, RenderSettings.ambientLight);

		// An impaling death picks the quip for Casey said by Sphynx, with a face, and shows it for
		// about 2 s before the HUD returns.
		root.MinorDeath(DeathType.Impaled);
		Assert.Equal("spiked", quips.quipLocalizer.key);
		Assert.Equal(1, quips.quipSprite.alpha);
		Assert.Same(panels.quipPanelController, panels.currentPanelController);
		Run(2.1f);
		Assert.Same(panels.hudPanelController, panels.currentPanelController);
		// Game over picks the onGameOver quip; having no speaker it hides the face, and the death
		// panel follows.
		root.FinalDeath(QuipActor.Casey, DeathType.Impaled);
		Assert.Equal("game_over", quips.quipLocalizer.key);
		Assert.Equal(0, quips.quipSprite.alpha);
		Run(2.1f);
		Assert.Same(panels.deathPanelController, panels.currentPanelController);
		root.Unload();
		// After Unload no room is found at any point.
		Assert.Null(root.GetRoomAtPoint(Vector3.zero));
		Assert.Empty(PlayerLoop.exceptions);
	}

	// ---- Camera

	static Vector3 CameraAt { get { return GameCamera.GetInstance.transform.position; } }

	[Fact]
	public void CameraFollowsTopTargetAndFramesTwoEqualOnes()
	{
		GameCameraTarget casey = null, sphynx = null;
		PlayLevel(r =>
		{
			casey = Make<GameCameraTarget>("Casey", 10);
			sphynx = Make<GameCameraTarget>("Sphynx", -10, 4);
			Make<GameCameraTarget>("Torch", 50).Priority = -1;
			casey.Priority = sphynx.Priority = 1;
		});
		GameCamera.GetInstance.StaticOffset = V(0, 2, -15);
		Run(3);
		// Midpoint (0, 2) plus the offset's 2 gives y 4; the camera pulls back by the span between
		// the targets, |(20, 4)| ≈ 20.40, so z ≈ -35.40. The torch's priority -1 leaves it out.
		Near(V(0, 4, -15 - new Vector2(20, 4).magnitude), CameraAt);
		sphynx.Enabled = false;
		Run(3);
		// With one target the camera sits at Casey (10, 0) plus the offset (0, 2, -15).
		Near(V(10, 2, -15), CameraAt);
		Assert.Equal(40, GameCamera.GetInstance.camera.fieldOfView, 1);
	}

	[Fact]
	public void CameraEventFreezesActorsSwitchesTargetsAndLetsGo()
	{
		SwitchableCameraEvent pan = null;
		Switchable door = null;
		PlayLevel(r =>
		{
			Make<GameCameraTarget>("Casey");
			pan = Make<SwitchableCameraEvent>("Pan to door");
			pan.transform.position = V(30, 0, -10);
			pan.SwitchTargets = new[] { door = Sw("Door", 30) };
		});
		Step();
		// The event starts on the next frame, freezing every actor and blocking input.
		pan.Switch(null, true);
		Step();
		Assert.True(Actor.FreezeAll && GamepadMonitor.BlockInput);
		Assert.False(door.SwitchedOn);
		Run(1.5f);
		// About 1.5 s in, the door switches and the camera is within 2 units of the event's point.
		Assert.True(door.SwitchedOn);
		Assert.True((CameraAt - V(30, 0, -10)).magnitude < 2);
		Run(1.6f);
		// After 3.1 s in all, actors and input are free and the event object is destroyed.
		Assert.False(Actor.FreezeAll || GamepadMonitor.BlockInput);
		Assert.True(pan == null);
		Run(3);
		// The camera then drifts back to Casey at the origin.
		Assert.True(CameraAt.x < 1);
	}

	[Fact]
	public void ZoomTriggerHoldsTheCameraWhileAHeroIsIn()
	{
		GameCameraZoomTrigger zoom = null;
		ActorCasey casey = null;
		PlayLevel(r =>
		{
			casey = Hero<ActorCasey>("Casey");
			Hero<ActorSphynx>("Sphynx", -5);
			zoom = Make<GameCameraZoomTrigger>("Altar zoom", 20, 3);
		});
		// A Stay message every 0.02 s step for 150 steps, 3 s in all, holds the camera on the zoom
		// point.
		for (int i = 0; i < 150; i++) { Stay(zoom, casey); Step(0.02f); }
		Assert.True(zoom.Enabled);
		Near(V(20, 3), CameraAt);
		// One step without a Stay message turns the zoom off.
		Step(0.02f);
		Assert.False(zoom.Enabled);
	}

	[Fact]
	public void FixedCamConfigPicksTheSectionHoldingBothHeroes()
	{
		ActorCasey casey = null;
		PlayLevel(r =>
		{
			casey = Hero<ActorCasey>("Casey", 10);
			Hero<ActorSphynx>("Sphynx", 12);
			var config = Make<FixedCamConfig>("Puzzle cameras");
			config.FullViewCamera = Make<Camera>("Full view");
			config.FullViewCamera.transform.position = V(0, 5, -40);
			var section = new FixedCamConfig.CameraSection { camera = Make<Camera>("Right room"), triggerBounds = Make<Bounds2D>("Right room bounds", 10) };
			section.camera.transform.position = V(10, 2, -12);
			section.triggerBounds.Size = new Vector2(10, 10);
			// One section, its bounds spanning 5 to 15 on x and -5 to 5 on y.
			config.CameraSections = new[] { section };
		});
		Run(3);
		// With both heroes inside the section, its camera's position is used.
		Near(V(10, 2, -12), CameraAt);
		casey.transform.position = V(-20, 0);
		Run(3);
		// Once Casey leaves the section the full view camera is used.
		Near(V(0, 5, -40), CameraAt);
	}

	[Fact]
	public void FogOfWarFadesOutAndGoes()
	{
		var fog = Make<MeshRenderer>("Fog");
		var trigger = Make<FogOfWarTrigger>("Fog trigger");
		trigger.Fogs = new Renderer[] { fog };
		Step();
		Enter(trigger, Make<BoxCollider>("Casey"));
		Run(1);
		// Halfway through the fade, 1 s after entry, the alpha is near 0.5.
		Assert.Equal(0.5f, fog.material.color.a, 1);
		Run(1.1f);
		// After 2.1 s both the fog and its trigger are destroyed.
		Assert.True(fog == null && trigger == null);
	}

	// ---- The switch network

	[Fact]
	public void RegionsProxiesAndSwitchboardsPassStatesOn()
	{
		// A pool that starts on, meaning drained, hides its renderer on the first step.
		var pool = Make<Water>("Drained pool");
		pool.gameObject.AddComponent<MeshRenderer>();
		pool.InitiallyOn = true;
		Switchable lampA = Sw("Lamp A"), lampB = Sw("Lamp B"), lever = Sw("Lever"), gate = Sw("Gate");
		var proxy = Make<SwitchProxy>("Proxy");
		proxy.Targets = new[] { lampA, lampB };
		var crate = Make<BoxCollider>("Crate");
		var plate = Make<SwitchRegion>("Pressure plate");
		// The plate drives the proxy, which passes the state to both lamps; only the crate counts
		// as a source.
		plate.Targets = new Switchable[] { proxy };
		plate.LimitSources = new[] { crate.gameObject };
		// The gate is on only while lamp A is on and the lever is off.
		Make<SwitchSetMultiState>("Switchboard").StateConditions = new[] { new SwitchSetMultiState.StateCondition {
			SourceStates = new[] { new SwitchSetMultiState.SwitchState { Switch = lampA, On = true }, new SwitchSetMultiState.SwitchState { Switch = lever, On = false } },
			TargetStates = new[] { new SwitchSetMultiState.SwitchState { Switch = gate, On = true } } } };
		Step();
		Assert.False(pool.renderer.enabled);
		// The rock is not in LimitSources and switches nothing.
		Enter(plate, Make<BoxCollider>("Rock"));
		Step();
		Assert.False(lampA.SwitchedOn || gate.SwitchedOn);
		Enter(plate, crate);
		Step();
		Assert.True(lampA.SwitchedOn && lampB.SwitchedOn && gate.SwitchedOn);
		// The lever going on breaks the condition, and the gate goes off.
		lever.Switch(null, true);
		Step();
		Assert.False(gate.SwitchedOn);
		lever.Switch(null, false);
		// The crate leaving switches the lamps off, and the gate with them.
		Exit(plate, crate);
		Step();
		Assert.False(lampA.SwitchedOn || lampB.SwitchedOn || gate.SwitchedOn);
	}

	[Fact]
	public void OscillatorFlipsEachPeriod()
	{
		var spout = Sw("Spout");
		var clock = Make<SwitchOscillator>("Clock");
		clock.Targets = new[] { spout };
		Step();
		clock.Switch(null, true);
		// Switching the clock on switches its target on at once.
		Assert.True(spout.SwitchedOn);
		// About one second per half period: off at 1.05 s and on again at 2.05 s.
		Run(1.05f);
		Assert.False(spout.SwitchedOn);
		Run(1);
		Assert.True(spout.SwitchedOn);
		clock.Switch(null, false);
		// Switching the clock off leaves the spout off.
		Run(2);
		Assert.False(spout.SwitchedOn);
	}

	[Fact]
	public void RegionFiltersHeroesAndStickyOneHoldsTillReleased()
	{
		var casey = Hero<ActorCasey>("Casey");
		var sphynx = Hero<ActorSphynx>("Sphynx");
		Switchable flap = Sw("Cat flap"), bridge = Sw("Bridge");
		var paw = Make<SwitchRegion>("Paw plate");
		paw.Targets = new[] { flap };
		paw.SimpleCaseyOrSphynx = paw.SphynxCanUse = true;
		var sticky = Make<SwitchRegion>("Sticky plate");
		sticky.Targets = new[] { bridge };
		sticky.Sticky = true;
		Step();
		Enter(paw, casey);
		// Casey alone does nothing on the paw plate.
		Assert.False(flap.SwitchedOn);
		Enter(paw, sphynx);
		Exit(paw, casey);
		// Sphynx keeps the flap on after Casey has left.
		Assert.True(flap.SwitchedOn && paw.On);
		Exit(paw, sphynx);
		Assert.False(flap.SwitchedOn);

		Enter(sticky, casey);
		Exit(sticky, casey);
		// The sticky plate stays on after Casey steps off.
		Assert.True(bridge.SwitchedOn);
		// Switching the region itself on releases it, and the bridge goes off.
		sticky.Switch(null, true);
		Assert.False(bridge.SwitchedOn);
		// A new entry switches the bridge on again.
		Enter(sticky, casey);
		Assert.True(bridge.SwitchedOn);
	}

	[Fact]
	public void SpawnerSpawnsUpToItsMaximum()
	{
		SwitchBasedSpawner dropper = null;
		var root = PlayLevel(r =>
		{
			dropper = Make<SwitchBasedSpawner>("Dropper", 3);
			dropper.PrefabToSpawn = Obj("Crate");
			// Gems are spawned, not crates, so the random choice takes the place of the prefab.
			dropper.RandomlyChosen = new[] { Obj("Gem") };
			dropper.MaxSpawn = 2;
		});
		Step();
		foreach (bool on in new[] { true, false, true, true }) dropper.Switch(null, on);
		// Three on-switches make only two gems, placed directly under the level root.
		Assert.Equal(2, root.GetComponentsInChildren<Transform>().Count(t => t.parent == root.transform && t.name == "Gem(Clone)"));
	}

	[Fact]
	public void FanPushesSliderSlidesRotatorSwingsBackEachTime()
	{
		Sound();
		var fan = Make<SwitchableFan>("Fan");
		fan.Force = 5;
		var leaf = Make<Rigidbody>("Leaf");
		var slab = Make<SwitchableSlider>("Slab");
		leaf.useGravity = slab.rigidbody.useGravity = false;
		slab.TargetPosition = Spot("Slab up", 0, 3);
		// The rotator is reached by its type name and its fields set by reflection.
		var arm = (Switchable)Obj("Arm").AddComponent(typeof(Switchable).Assembly.GetType("SwitchableRotate"));
		Set(arm, "AutoSwitchOff", true);
		Set(arm, "ASODelay", 0.5f);
		Set(arm, "rotationWhenOn", V(0, 0, 90));
		Step();
		fan.Switch(null, true);
		slab.Switch(null, true);
		// 50 Stay messages 0.02 s apart, 1 s of push, send the leaf below -4 on x: the fan pushes
		// towards negative x.
		for (int i = 0; i < 50; i++) { Stay(fan, leaf); Step(0.02f); }
		Assert.True(leaf.velocity.x < -4);
		Near(V(0, 3), slab.transform.position);
		slab.Switch(null, false);
		Run(1);
		// After switching off, the slab returns to within 0.11 of its start.
		Assert.InRange(slab.transform.position.y, 0f, 0.11f);   // it stops within one step's travel
		// Two swings show the arm returns after each switch: at 90° by 0.3 s, and back to 0 by 0.9
		// s, after the 0.5 s auto-off.
		for (int swing = 0; swing < 2; swing++)
		{
			arm.Switch(null, true);
			Run(0.3f);
			Assert.Equal(90, arm.transform.rotation.eulerAngles.z, 1);
			Run(0.6f);
			Assert.Equal(0, arm.transform.rotation.eulerAngles.z, 1);
		}
	}

	[Fact]
	public void WaterSpoutRisesAndSinks()
	{
		var spout = Make<WaterSpoutPlatform>("Spout");
		var column = Make<BoxCollider>("Column", 0, 0.5f, spout);
		column.gameObject.AddComponent<MeshRenderer>();
		spout.TopPlatform = Make<Rigidbody>("Top");
		spout.TopPlatform.useGravity = false;
		spout.ParticleEffectParent = Obj("Spray");
		var spray = Make<ParticleSystem>("Drops", 0, 0, spout.ParticleEffectParent.transform);
		Step();
		// On start the spout removes its column's mesh renderer.
		Assert.Null(column.GetComponent<MeshRenderer>());
		spout.Switch(null, true);
		Run(3);
		// After 3 s the spout has risen to scale 1 and carried the top platform to y 1, with spray
		// flowing.
		Assert.Equal(1, spout.transform.localScale.y, 1);
		Assert.Equal(1, spout.TopPlatform.position.y, 1);
		Assert.True(spray.enableEmission);
		spout.Switch(null, false);
		Run(1);
		// Switched off, it shrinks to nothing within 1 s and stops the spray.
		Assert.True(spout.transform.localScale.y < 0.01f);
		Assert.False(spray.enableEmission);
	}

	[Fact]
	public void WaterFloatsCarriesPoisonsAndDrains()
	{
		var sphynx = Hero<ActorSphynx>("Sphynx", 50, -1);
		int injuries = 0;
		sphynx.OnInjure += (s, e) => injuries++;
		var river = Make<Water>("River");
		// The river box is 40 by 4 by 4 around the origin, with a current of 2 to the right.
		river.GetComponent<BoxCollider>().size = V(40, 4, 4);
		river.RightwardsCurrentSpeed = 2;
		river.gameObject.AddComponent<MeshRenderer>();
		var poison = Make<Water>("Poison pool", 50);
		poison.DeadlyDeadlyPoisonWater = true;
		var barrel = Make<Rigidbody>("Barrel", 0, -1);
		var anchor = Make<WaterSinker>("Anchor", 0, -1);
		Step();
		Enter(river, barrel);
		Enter(river, anchor);
		Enter(poison, sphynx);
		Run(4);
		// The barrel floats up to between 1.5 and 3 and drifts at up to the current's 2 units per
		// second.
		Assert.InRange(barrel.position.y, 1.5f, 3f);
		Assert.InRange(barrel.velocity.x, 1.5f, 2f);
		// The sinker falls well below the water.
		Assert.True(anchor.transform.position.y < -20);
		Assert.True(injuries > 0);
		river.Switch(null, true);
		Run(1);
		// Switching the river on drains it: its renderer hides and the barrel drops below 0.
		Assert.False(river.renderer.enabled);
		Assert.True(barrel.position.y < 0);
	}

	// ---- Elevators and movers

	[Fact]
	public void ElevatorAnswersSwitchAndButtonsWithLights()
	{
		var sphynx = Hero<ActorSphynx>("Sphynx");
		Transform bottom = Spot("Bottom stop"), top = Spot("Top stop", 0, 10);
		var car = Make<NewElevator>("Car");
		car.Stops = new[] { bottom, top };
		car.Speed = 5;
		// The car starts disabled, so its own button does nothing until power arrives.
		car.Disabled = true;
		var inCar = Make<NewElevatorButton>("Car button");
		inCar.ElevatorToCall = car;
		inCar.IsMainButton = true;
		inCar.UpLight = Obj("Up light");
		inCar.DownLight = Obj("Down light");
		var callDown = Make<NewElevatorButton>("Call button");
		callDown.ElevatorToCall = car;
		callDown.TargetPoint = bottom;
		var power = Make<SwitchableElevatorCall>("Power switch");
		power.ElevatorToCall = car;
		power.TargetPoint = top;
		Step();
		UseButton(sphynx, inCar);
		Run(0.5f);
		Assert.Equal(Vector3.zero, car.transform.position);
		Assert.False(inCar.UpLight.activeSelf || inCar.DownLight.activeSelf);
		// The power switch sends the car to the top stop and lights Up only.
		power.Switch(null, true);
		Run(0.5f);
		Assert.True(inCar.UpLight.activeSelf && !inCar.DownLight.activeSelf);
		Run(2);
		// 10 units at speed 5 take 2 s, so by 2.5 s the car is at the top with the light off.
		Assert.Equal(top.position, car.transform.position);
		Assert.False(inCar.UpLight.activeSelf);
		// The call button sends the car back to the bottom, and Down lights while it travels.
		UseButton(sphynx, callDown);
		Run(0.5f);
		Assert.True(inCar.DownLight.activeSelf);
		Run(2);
		Assert.Equal(bottom.position, car.transform.position);
	}

	[Fact]
	public void MoverTakesOneTripPerSwitchAndCallButtonsAimIt()
	{
		var casey = Hero<ActorCasey>("Casey");
		var points = new[] { Spot("P0"), Spot("P1", 5), Spot("P2", 10) };
		var lift = Make<SwitchableMover>("Lift");
		lift.Points = points;
		lift.Speed = 5;
		var call = Make<ElevatorCallButton>("Call to P0");
		call.Targets = new Switchable[] { lift };
		call.elevatorNextTarget = points[0];
		Step();
		lift.Switch(null, true);
		// Each switch, on or off, is one trip of 5 units at speed 5, about 1 s.
		Run(1.5f);
		Assert.Equal(points[1].position, lift.transform.position);
		lift.Switch(null, false);
		Run(1.5f);
		Assert.Equal(points[2].position, lift.transform.position);
		// After the last point the next target wraps to the first.
		Assert.Same(points[0], lift.NextTarget);
		lift.NextTarget = points[1];
		// The call button overrides the NextTarget set above and sends the lift 10 units to P0 in
		// 2 s.
		UseButton(casey, call);
		Run(2.5f);
		Assert.Equal(points[0].position, lift.transform.position);
		Assert.True(call.On);
	}

	[Fact]
	public void LockElevatorRidesWithBothHeroesWhenUnlocked()
	{
		var casey = Hero<ActorCasey>("Casey");
		var sphynx = Hero<ActorSphynx>("Sphynx");
		var lights = Sw("Shaft lights");
		var lift = Make<LockElevator>("Lock elevator");
		lift.Locked = true;
		lift.Platform = Make<Rigidbody>("Platform");
		lift.Platform.useGravity = false;
		GameObject bars = lift.JailObject = Obj("Bars");
		lift.TargetPosition = Spot("Top", 0, 10);
		lift.Speed = 5;
		lift.TargetSwitchables = new[] { lights };
		lift.LoopMovingSound = "elevator_loop";
		lift.DingSound = "ding";
		Step();
		// The bars are hidden at the start.
		Assert.False(bars.activeSelf);
		Enter(lift, casey);
		Exit(lift, casey);
		Enter(lift, sphynx);
		// Casey has left, so Sphynx alone with the switch on starts nothing.
		lift.Switch(null, true);
		Run(0.5f);
		Assert.False(lights.SwitchedOn);
		// With both heroes inside, the lift starts: lights on, bars up.
		Enter(lift, casey);
		Run(1);
		Assert.True(lights.SwitchedOn && bars.activeSelf);
		// At speed 5 over 10 units the platform is between 3 and 7 after about a second.
		Assert.InRange(lift.Platform.position.y, 3f, 7f);
		Run(2);
		Near(V(0, 10), lift.Platform.position);
		Assert.False(bars.activeSelf);
		// At the top the bars go away and the elevator object is destroyed.
		Assert.True(lift == null);
	}

	[Fact]
	public void LevelFourElevatorSwitchesSetsAtItsSwitchPoint()
	{
		var casey = Hero<ActorCasey>("Casey");
		Transform baseNode = Spot("Base"), switchPoint = Spot("Switch point", 0, 5), setOne = Spot("Set one", 5, 10), setTwo = Spot("Set two", -5, 10);
		var lift = Make<LvlFourElevMover>("Lift");
		lift.Points = new[] { baseNode, setOne };
		lift.SetOneNode = setOne;
		lift.SetTwoNode = setTwo;
		lift.SetBaseNode = baseNode;
		lift.SwitchPoint = switchPoint;
		lift.Speed = 10;
		lift.TrapDoor = Obj("Trap door");
		var up = Make<LvlFourElevatorUpTrig>("Up trigger");
		up.ElevatorButton = Obj("Lift button");
		up.ElevatorButton.SetActive(false);
		up.TargetNode = switchPoint.gameObject;
		up.ElevatorPlatform = lift;
		up.TrapDoor = lift.TrapDoor;
		Step();
		// Casey's entry hides the trap door, shows the lift button and sends the lift to the
		// switch point, 5 units at speed 10.
		Enter(up, casey);
		Assert.True(!up.TrapDoor.activeSelf && up.ElevatorButton.activeSelf);
		Run(1);
		Assert.Equal(switchPoint.position, lift.transform.position);
		Assert.Same(setOne, lift.NextTarget);

		lift.NextTarget = switchPoint;
		// At the switch point a new trip turns towards set two and replaces Points with {setTwo,
		// setTwo}.
		lift.Switch(null, true);
		Run(0.5f);
		Assert.Same(setTwo, lift.NextTarget);
		Assert.True(lift.TrapDoor.activeSelf);
		Assert.Equal(new[] { setTwo, setTwo }, lift.Points);
		Run(6);
		// About 6 s later the original Points come back.
		Assert.Equal(new[] { baseNode, setOne }, lift.Points);
	}

	[Fact]
	public void ElectricDoorsOpenOnceForAHero()
	{
		var doors = new[] { Make<LvlTwoElecDoorListen>("Door A"), Make<LvlTwoElecDoorListen>("Door B") };
		var trigger = Make<LvlTwoElecDoorTrig>("Door trigger");
		Step();
		// A collider named Rat does not open the doors; one named Sphynx opens both.
		Enter(trigger, Make<BoxCollider>("Rat"));
		Assert.True(doors.All(d => d.gameObject.activeSelf));
		Enter(trigger, Make<BoxCollider>("Sphynx"));
		Assert.True(doors.All(d => !d.gameObject.activeSelf));
	}

	[Fact]
	public void DestroyedElectricDoorLeavesTheStaticEvent()
	{
		var door = Make<LvlTwoElecDoorListen>("Door");
		door.gameObject.SetActive(false);   // its room hidden and shown again
		door.gameObject.SetActive(true);
		UnityEngine.Object.Destroy(door.gameObject);
		Step();
		// Reads the private static event by reflection; after the door is destroyed, no handler on
		// it may remain.
		var open = (Delegate)typeof(LvlTwoElecDoorTrig).GetField("onElectricDoorOpen", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
		Assert.DoesNotContain(open?.GetInvocationList() ?? new Delegate[0], d => ReferenceEquals(d.Target, door));
	}

	// ---- Puzzles

	[Fact]
	public void PuzzleLeftByTheElevatorEndsOnce()
	{
		PuzzleObserver puzzle = null;
		PlayLevel(r =>
		{
			Hero<ActorCasey>("Casey");
			Hero<ActorSphynx>("Sphynx");
			Make<PlayerInputManager>("Players").enabled = false;
			puzzle = Make<PuzzleObserver>("Puzzle");
			puzzle.PuzzleConfig = new PuzzleObserver.PuzzleScoreRange { PerfectTime = 60 };
			puzzle.Entrance = Make<BoxCollider>("Entrance", -5).gameObject.AddComponent<AirlockDoor>();
			Spot("Slider", -4, 0, puzzle.Entrance);
			(puzzle.ElevatorExit = Make<Bounds2D>("Lift", 20)).Size = new Vector2(4, 4);
		});
		var page = PanelManager.GetInstance.puzzleSummaryPanelController;
		page.LabelTime = page.LabelLivesUsed = page.LabelScore = Make<UILabel>("Label");
		page.puzzleTitle = Make<UILocalize>("Title");
		page.twitterButton = Make<UIButton>("Tweet");
		page.medals = new[] { Make<UISprite>("Gold"), Make<UISprite>("Silver"), Make<UISprite>("Bronze") };
		// The entrance starts the puzzle.
		puzzle.Entrance.trigger();
		// Casey is moved into the exit bounds, which span 18 to 22 on x.
		ActorCasey.currInstance.transform.position = V(20, 0);
		string log = Logged(() => Run(0.2f));
		// Split giving 2 parts means the log holds exactly one "Puzzle " event id: the end is
		// reported once.
		Assert.Equal(2, log.Split("\"eventId\":\"Puzzle ").Length);
		Assert.Empty(PlayerLoop.exceptions);
	}

	// Stands a stone on each plate whose pattern entry is 1 and takes it off the others.
	static void Press(SwitchRegion[] plates, params int[] pattern)
	{
		for (int i = 0; i < plates.Length; i++)
		{
			// The plate is its own stone, entering itself through the collider Body finds or adds.
			if (pattern[i] != 0) Enter(plates[i], plates[i]);
			else Exit(plates[i], plates[i]);
		}
		// 0.3 s lets the puzzle react before the next pattern.
		Run(0.3f);
	}

	static SwitchRegion[] Plates(int n)
	{
		return Enumerable.Range(0, n).Select(i =>
		{
			// Plates 3 units apart with no targets, so only the puzzle reads them.
			var plate = Make<SwitchRegion>("Plate " + i, i * 3);
			plate.Targets = new Switchable[0];
			return plate;
		}).ToArray();
	}

	static WaterPuzzleCrate Crate()
	{
		var crate = Make<WaterPuzzleCrate>("Crate");
		crate.DestructionPrefab = Obj("Splinters");
		return crate;
	}

	[Fact]
	public void WaterfallPuzzleAdvancesFailsAndResetsOnABrokenCrate()
	{
		Level3Puzzle1 puzzle = null;
		PlayLevel(r =>
		{
			puzzle = Make<Level3Puzzle1>("Waterfall puzzle");
			puzzle.Switches = Plates(5);
			puzzle.TargetProxies = Lamps("Waterfall", 6);
			var dropper = Make<SwitchBasedSpawner>("Box dropper");
			dropper.PrefabToSpawn = Crate().gameObject;
			puzzle.BoxDropper = dropper;
		});
		Run(0.3f);
		SwitchRegion[] plates = puzzle.Switches;
		Press(plates, 0, 1, 0, 1, 0);
		// The first pattern spawns one crate.
		Assert.Equal(1, Count("Crate(Clone)"));
		Press(plates, 1, 0, 0, 1, 0);
		Assert.Equal(new[] { 0, 1, 0, 0, 0, 0 }, States(puzzle.TargetProxies));
		Press(plates, 1, 1, 0, 1, 0);
		// Each correct pattern lights one more lamp.
		Assert.Equal(new[] { 0, 1, 1, 0, 0, 0 }, States(puzzle.TargetProxies));

		var spikes = Make<WaterPuzzleCrateBreaker>("Spikes", 0, -10);
		spikes.PuzzleHandler = puzzle;
		spikes.ItemToReveal = Obj("Gem");
		var dropped = GameObject.Find("Crate(Clone)");
		// The dropped crate hits the spikes, and the puzzle resets all six lamps.
		Enter(spikes, dropped.transform);
		Step();
		Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, States(puzzle.TargetProxies));
		Assert.True(dropped == null);
		Assert.Equal(1, Count("Gem(Clone)"));
		// The crate is replaced by one set of splinters and the gem it held.
		Assert.Equal(1, Count("Splinters(Clone)"));

		Press(plates, 0, 1, 0, 1, 0);
		Press(plates, 1, 0, 0, 1, 0);
		Press(plates, 1, 0, 0, 0, 1);
		Press(plates, 0, 0, 1, 0, 1);
		// The sequence from the start works again after the reset and lights lamps 1, 3 and 4.
		Assert.Equal(new[] { 0, 1, 0, 1, 1, 0 }, States(puzzle.TargetProxies));
	}

	[Fact]
	public void RoutingPuzzleRunsOneCrateAndResetsWhenItLands()
	{
		Level3Puzzle3 puzzle = null;
		ActorSphynx sphynx = null;
		WaterPuzzleCrateStackRegion goal = null;
		PlayLevel(r =>
		{
			sphynx = Hero<ActorSphynx>("Sphynx");
			puzzle = Make<Level3Puzzle3>("Routing puzzle");
			puzzle.SwitchSpawner1 = Make<SwitchToggle>("Lever 1");
			puzzle.SwitchSpawner2 = Make<SwitchToggle>("Lever 2", 3);
			var spawner = Make<SwitchBasedSpawner>("Spawner 1");
			spawner.PrefabToSpawn = Obj("Crate one");
			puzzle.Spawner1 = spawner;
			puzzle.Spawner2 = Sw("Spawner 2");
			puzzle.Door1 = Sw("Door 1");
			puzzle.Door2 = Sw("Door 2");
			puzzle.Switches = Plates(4);
			puzzle.EffectProxies = Lamps("Chute", 6);
			goal = Make<WaterPuzzleCrateStackRegion>("Stack");
			goal.CratesNeeded = 1;
			goal.ControllersToReset = new WaterPuzzle[] { puzzle };
			goal.PuzzleCompleteTargets = new[] { Sw("Exit") };
		});
		Step();
		SwitchRegion[] plates = puzzle.Switches;
		// Using lever 1 spawns one crate, opens door 1 and disables both levers until the crate is
		// done.
		UseButton(sphynx, puzzle.SwitchSpawner1);
		Step();
		Assert.Equal(1, Count("Crate one(Clone)"));
		Assert.True(puzzle.Door1.SwitchedOn);
		Assert.False(puzzle.SwitchSpawner1.Enabled || puzzle.SwitchSpawner2.Enabled);
		Press(plates, 1, 0, 0, 1);
		Press(plates, 0, 1, 0, 1);
		// The two patterns light lamps 2 and 5.
		Assert.Equal(new[] { 0, 0, 1, 0, 0, 1 }, States(puzzle.EffectProxies));
		// A crate in the stack, which needs one, resets the lamps and door 1; lever 2 becomes
		// usable, and lever 1 stays on but disabled.
		Enter(goal, Crate());
		Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, States(puzzle.EffectProxies));
		Assert.False(puzzle.Door1.SwitchedOn);
		Assert.True(puzzle.SwitchSpawner1.On && !puzzle.SwitchSpawner1.Enabled && puzzle.SwitchSpawner2.Enabled);

		Assert.True(goal.PuzzleCompleteTargets[0].SwitchedOn);
	}

	[Fact]
	public void CauldronTakesFourIngredientsThenTheHairball()
	{
		PuzMixologyCauldron cauldron = null;
		ActorCasey casey = null;
		PlayLevel(r =>
		{
			casey = Hero<ActorCasey>("Casey");
			Hero<ActorSphynx>("Sphynx", -8);
			cauldron = Make<PuzMixologyCauldron>("Cauldron");
			cauldron.targetTypes = new[] { TargetType.Door };
			cauldron.switchable = new Switchable[0];
			cauldron.vfxSplash = Make<ParticleSystem>("Splash", 0, 0, cauldron);
			cauldron.goSphynxWarp = Spot("Warp", 4, 2).gameObject;
			cauldron.goHairball = Obj("Hairball spot");
			cauldron.goHairball.SetActive(false);
			(cauldron.BanterHairball = Make<TriggerBanter>("Hairball banter")).triggeredBy = new QuipActor[0];
			cauldron.goShard = Make<SwitchableMover>("Shard", 0, 10);
			cauldron.goShard.Points = new[] { cauldron.goShard.transform, Spot("Shard ledge", 0, 6) };
		});
		Step();
		foreach (string name in new[] { "Crushed Scarab Juice", "Mummified Princess Head", "Ounce of Slime", "Drowned Rat", "Hairball" })
		{
			var item = Key<PuzMixologyItem>(name);
			item.Cauldron = cauldron;
			Step();
			// Each ingredient is accepted and destroyed by the next step.
			Assert.True(UseItem(casey, item, cauldron));
			Step();
			Assert.True(item == null);
			if (name == "Drowned Rat")
			{
				// After the fourth ingredient Sphynx is moved to the warp point and the hairball
				// spot shows, but the shard has not dropped yet.
				Assert.Equal(V(4, 2), ActorSphynx.currInstance.transform.position);
				Assert.True(cauldron.goHairball.activeSelf && !cauldron.EventShardDrop);
			}
		}
		Assert.True(cauldron.EventShardDrop);
		Run(2);
		// The hairball drops the shard, which moves 4 units down to its ledge within 2 s.
		Assert.Equal(V(0, 6), cauldron.goShard.transform.position);
	}

	[Fact]
	public void KeyOpensOnlyItsDoor()
	{
		var casey = Hero<ActorCasey>("Casey");
		var gate = Sw("Gate");
		DoorTarget door = Make<DoorTarget>("Tomb door"), other = Make<DoorTarget>("Other door");
		door.targetTypes = other.targetTypes = new[] { TargetType.Door };
		door.switchable = new[] { gate };
		KeyItem wrongKey = Key<KeyItem>("Other key"), tombKey = Key<KeyItem>("Tomb key");
		wrongKey.doors = new[] { other };
		tombKey.doors = new[] { door };
		Step();
		// The wrong key fails and stays; the tomb key opens its door, switches the gate and is
		// destroyed a step later.
		Assert.False(UseItem(casey, wrongKey, door) || gate.SwitchedOn);
		Assert.True(UseItem(casey, tombKey, door) && gate.SwitchedOn);
		Step();
		Assert.True(tombKey == null);
		Assert.False(wrongKey == null);
	}

	[Fact]
	public void CatDoorLetsOnlyTheSphynxThrough()
	{
		var casey = Hero<ActorCasey>("Casey", -3);
		var sphynx = Hero<ActorSphynx>("Sphynx", -3);
		var door = Make<CatDoor>("Cat door");
		var top = Make<BoxCollider>("Top", 0, 2, door);
		var bottom = Make<BoxCollider>("Bottom", 0, -1, door);
		var swing = Make<BoxCollider>("Swing", 0, 0, door);
		door.TopCollider = top.gameObject;
		door.BottomCollider = bottom.gameObject;
		door.AnimationTrigger = swing.gameObject;
		door.DoorCollider = Make<BoxCollider>("Door", 0, 0, door).gameObject;
		Transform flap = Spot("Flap", 0, 0, door);
		door.ProgArtBlockToFlip = flap.gameObject;
		// The door's collider is on "Level" while shut and on "LevelMinusSphynx" while open.
		int level = LayerMask.NameToLayer("Level"), open = LayerMask.NameToLayer("LevelMinusSphynx");
		door.DoorCollider.layer = level;
		Step();
		Enter(bottom, casey);
		Enter(swing, casey);
		UseButton(casey, top);
		// Casey at the bottom, in the swing area and pressing use changes nothing.
		Assert.Equal(level, door.DoorCollider.layer);
		Assert.Equal(Quaternion.identity, flap.localRotation);
		Enter(bottom, sphynx);
		Enter(swing, sphynx);
		// Sphynx entering opens the door and turns the flap 90°.
		Assert.Equal(open, door.DoorCollider.layer);
		Assert.Equal(90, flap.localRotation.eulerAngles.z, 1);
		Exit(bottom, sphynx);
		Exit(swing, sphynx);
		// Sphynx leaving shuts it again.
		Assert.Equal(level, door.DoorCollider.layer);
		Assert.Equal(Quaternion.identity, flap.localRotation);
		UseButton(sphynx, top);
		// The use button at the top opens it for Sphynx.
		Assert.Equal(open, door.DoorCollider.layer);
	}

	// ---- Props

	[Fact]
	public void BarrelsBreakIntoPrefabOrWeightedItemMetalCratesOnlyGrease()
	{
		Barrel barrel = null;
		RandomSpawningBarrel urn = null;
		MetalCrate crate = null;
		var root = PlayLevel(r =>
		{
			(crate = Make<MetalCrate>("Metal crate", 9)).rigidbody.isKinematic = true;
			barrel = Make<Barrel>("Barrel", 2);
			barrel.PrefabToSpawn = Obj("Coin");
			urn = Make<RandomSpawningBarrel>("Urn", 4);
			urn.DestroyFXPrefab = Obj("Shards");
			urn.ItemLookupTable = ScriptableObject.CreateInstance<LookupTable>();
			urn.ItemLookupTable.Table = new List<LookupTable.GameObjectWeightPair>
			{
				new LookupTable.GameObjectWeightPair { GameObject = Obj("Scarab"), RelativeWeight = 0 },
				new LookupTable.GameObjectWeightPair { GameObject = Obj("Ankh"), RelativeWeight = 2 },
			};
		});
		Step();
		int smashed = ProgressManager.GetInstance.GetLevelProgressValue(ProgressCode.SmashedSmashables);
		Hit(barrel);
		Hit(urn);
		Hit(crate);
		Step();
		Assert.True(barrel == null && urn == null && crate != null);
		// Grease works once only.
		Assert.True(crate.Grease());
		Assert.False(crate.Grease());
		// The coin appears at the barrel's point, (2, 0).
		Assert.Equal(V(2, 0), root.transform.Find("Coin(Clone)").position);
		// Weight 2 against 0: only the ankh can be picked.
		Assert.NotNull(root.transform.Find("Ankh(Clone)"));
		Assert.Equal(0, Count("Scarab(Clone)"));
		Assert.Equal(1, Count("Shards(Clone)"));
		// Two smashed things count, the barrel and the urn; the metal crate does not.
		Assert.Equal(smashed + 2, ProgressManager.GetInstance.GetLevelProgressValue(ProgressCode.SmashedSmashables));
	}

	[Fact]
	public void IncendiaryBarrelLightsAroundItAndItsDrop()
	{
		IncendiaryBarrel barrel = null;
		Combustable hay = null;
		var root = PlayLevel(r =>
		{
			barrel = Make<IncendiaryBarrel>("Oil barrel");
			barrel.GetComponent<Combustable>().targetTypes = new[] { TargetType.Combustable };
			var torch = Obj("Torch");
			Burnable("Flame", 0, torch.transform);
			barrel.PrefabToSpawn = torch;
			hay = Burnable("Hay", 1);
		});
		Step();
		// The hay is inside the barrel's trigger before the barrel burns.
		Enter(barrel, hay);
		Hit(barrel, DeathType.Incinerated);
		Step();
		Assert.True(barrel == null);
		Assert.True(hay.isBurning);
		// The barrel lights the hay next to it and the flame inside the torch it drops.
		Assert.True(root.transform.Find("Torch(Clone)").GetComponentInChildren<Combustable>().isBurning);
	}

	[Fact]
	public void SteamPipeStopsWhenHitAndSteamHurts()
	{
		var sphynx = Hero<ActorSphynx>("Sphynx");
		int injuries = 0;
		sphynx.OnInjure += (s, e) => injuries++;
		var pipe = Make<SteamPipe>("Pipe");
		var steam = Make<Steam>("Steam", 0, -1, pipe);
		pipe.SteamLeak = steam.gameObject;
		var torch = Burnable("Torch");
		Step();
		torch.Ignite(false);
		Enter(steam, torch);
		Enter(steam, sphynx);
		// The steam puts out the torch and hurts Sphynx once.
		Assert.False(torch.isBurning);
		Assert.Equal(1, injuries);
		// A hit stops the leak for about 5 s: still off at 4.8 s and back on by 5.2 s.
		Hit(pipe);
		Assert.False(steam.gameObject.activeSelf);
		Run(4.8f);
		Assert.False(steam.gameObject.activeSelf);
		Run(0.4f);
		Assert.True(steam.gameObject.activeSelf);
		// Switched on, the pipe leaves the leak off 6 s later.
		pipe.Switch(null, true);
		Run(6);
		Assert.False(steam.gameObject.activeSelf);
	}

	[Fact]
	public void SineAndShakyPlatforms()
	{
		var casey = Hero<ActorCasey>("Casey", 0, -2);
		var lift = Make<Platform_Sine>("Sine lift", 5);
		lift.rigidbody.useGravity = false;
		lift.DeltaHeight = 2;
		lift.PeriodSeconds = 4;
		lift.Offset = 0;
		var shaky = Make<ShakyPlatform>("Shaky");
		shaky.animation.clip = new AnimationClip { name = "Collapse" };
		shaky.StableForXSeconds = 1;
		shaky.RespawnAfterXSeconds = 2;
		Step();
		// A collision from Casey downward starts the countdown.
		shaky.SendMessage("OnCollisionEnter", new Collision(casey.collider, Vector3.down));
		Run(0.9f);
		Assert.False(shaky.animation.isPlaying);
		Run(0.2f);
		// StableForXSeconds 1: not collapsing at 0.9 s, collapsing at 1.1 s.
		Assert.True(shaky.animation.IsPlaying("Collapse"));
		// The height follows 2(1 - cos(πt/2)) for the period of 4 s: 2 at t = 1, 4 at t = 2, back
		// to 0 at t = 4.
		Assert.InRange(lift.transform.position.y - 2 * (1 - Mathf.Cos(Mathf.PI * Time.time / 2)), -0.1f, 0.1f);   // it rides the curve
		Run(2);
		// The platform has come back 2 s later and is still.
		Assert.False(shaky.animation.isPlaying);
	}

	[Fact]
	public void ExplosivesBlowOnAHardHitOrOnceForTwoHitsAndKillOnlyWhenSetTo()
	{
		var rat = Make<Actor>("Rat", 1);
		Body(rat);
		int deaths = 0;
		rat.OnDie += (s, e) => deaths++;
		var keg = Make<ExplodeOnImpact>("Keg");
		keg.rigidbody.useGravity = false;
		keg.minExplodeVelocity = 5;
		var crate = Make<BoxCollider>("Crate", -1);
		var barrel = Make<Attackable>("Barrel", 2).gameObject.AddComponent<Explodes>();
		barrel.KillActorsInRange = true;
		Step();
		// A hit of speed 2 is below minExplodeVelocity 5, so the keg stays; one of 8 destroys it.
		keg.SendMessage("OnCollisionEnter", new Collision(crate, V(2, 0)));
		Step();
		Assert.False(keg == null);
		keg.SendMessage("OnCollisionEnter", new Collision(crate, V(8, 0)));
		Step();
		Assert.True(keg == null);
		// The keg kills nothing; the barrel has KillActorsInRange set.
		Assert.Equal(0, deaths);
		Hit(barrel);
		Hit(barrel);   // both heroes strike in one frame
		// Two hits in one frame kill the rat once.
		Assert.Equal(1, deaths);
	}

	[Fact]
	public void GasComesBackForEveryBurntPuffAndASpikedCorpseFreesAfterItsLastFreeze()
	{
		var puff = Burnable("Puff", -50);
		puff.gameObject.AddComponent<BoxCollider>();
		puff.gameObject.AddComponent<Gas>().visibleGas = Spot("Look", -50, 0, puff).gameObject;
		var cloud = Make<BoxCollider>("Cloud").gameObject.AddComponent<GasCloud>();
		cloud.gasPrefab = puff.gameObject;
		cloud.densityY = 1;
		var corpse = Make<Rigidbody>("Corpse", 9);
		corpse.useGravity = false;
		corpse.constraints = RigidbodyConstraints.FreezeRotation;
		var spikes = corpse.gameObject.AddComponent<SpikeableObject>();
		// The first 0.1 s lets the cloud fill itself.
		Run(0.1f);
		// Burning every puff leaves no gas.
		foreach (Gas gas in cloud.GetComponentsInChildren<Gas>()) gas.GetComponent<Combustable>().Ignite(false);
		spikes.Freeze(1);
		Run(0.5f);
		spikes.Freeze(1);
		// The second freeze, 0.5 s after the first, runs to 1.5 s: still frozen at 1.2 s and free
		// at 1.7 s, after the first freeze's 1 s.
		Run(0.7f);
		Assert.Equal(RigidbodyConstraints.FreezeAll, corpse.constraints);
		Run(0.5f);
		Assert.Equal(RigidbodyConstraints.FreezeRotation, corpse.constraints);
		Assert.Empty(cloud.GetComponentsInChildren<Gas>());
		Run(21);
		// After 21 s two puffs are back.
		Assert.Equal(2, cloud.GetComponentsInChildren<Gas>().Length);
	}

	[Fact]
	public void ZonesBlowSlideAndLiftHeroes()
	{
		var casey = Hero<ActorCasey>("Casey");
		var wind = Make<ForceZone>("Wind");
		wind.Force = 20;
		wind.DirectionTarget = Spot("Downwind", 10);
		var slide = Make<WaterslideRegion>("Slide");
		var step = Make<RaisedFloor>("Step", 0, -0.5f);
		var torch = Burnable("Torch", 0, casey);
		Step();
		torch.Ignite(false);
		Enter(wind, casey);
		Stay(wind, casey);
		// Wind of force 20 towards (10, 0) sets the velocity to (2, 0), turns on throw mode and
		// puts out the torch Casey holds.
		Near(V(2, 0), casey.rigidbody.velocity);
		Assert.True(casey.ThrowMode);
		Assert.False(torch.isBurning);
		Enter(slide, casey);
		Assert.True(casey.WaterslideMode);
		Exit(slide, casey);
		Assert.False(casey.WaterslideMode);
		casey.transform.position = V(0, -0.5f);
		Stay(step, casey);
		// On the floor at -0.5 Casey is drawn 0.5 higher, and leaving clears the offset.
		Near(V(0, 0.5f), casey.RenderOffset);
		Exit(step, casey);
		Assert.Equal(Vector3.zero, casey.RenderOffset);
	}

	[Fact]
	public void SconceFollowsItsTorchAndEffectsPlayOut()
	{
		var sconce = Make<Sconce>("Sconce");
		sconce.particles = Obj("Flames");
		var torch = Burnable("Torch", 0, sconce);
		Make<Camera>("Main Camera").tag = "MainCamera";
		var sparks = new GameObject("Sparks", typeof(MeshRenderer));
		Material tiles = sparks.renderer.sharedMaterial = new Material((Shader)null);
		sparks.SetActive(false);
		var anim = sparks.AddComponent(typeof(Sconce).Assembly.GetType("AnimateTiledTexture"));
		Set(anim, "columns", 2);
		Set(anim, "rows", 2);
		Set(anim, "framesPerSecond", 10f);
		Set(anim, "bOnceThenDestroy", true);
		sparks.SetActive(true);
		var smoke = Make<AutoDestruct>("Smoke");
		smoke.TimeToLive = 1;
		Step();
		Assert.False(sconce.particles.activeSelf);
		torch.Ignite(false);
		// The flames follow the torch: on when lit, off when put out.
		Assert.True(sconce.particles.activeSelf);
		torch.Extinguish();
		Assert.False(sconce.particles.activeSelf);

		// A 2 by 2 grid has tiles 0.5 wide, so the first offset is (0.5, 0).
		Assert.Equal(new Vector2(0.5f, 0), tiles.GetTextureOffset("_MainTex"));
		Run(0.25f);
		// At 10 frames per second, 0.25 s later the offset is (0.5, 0.5).
		Assert.Equal(new Vector2(0.5f, 0.5f), tiles.GetTextureOffset("_MainTex"));
		Run(0.8f);
		// Played once, the sparks are destroyed, and the smoke too after its 1 s life.
		Assert.True(sparks == null && smoke == null);
	}
}
