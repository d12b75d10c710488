/*
 * Play-tests the game's heroes, enemies, items, hazards and trigger zones: each test builds Level1
 * through a builder registered with PlayerLoop, loads it, advances the player loop in simulated
 * time and presses keys, then asserts on lives, PlayerPrefs progress counts, animation clips,
 * current panels and whether objects were destroyed. Helper methods assemble objects with the
 * components and fields each game behaviour is given, and the builder fills the static fields
 * casey, sphynx and levelRoot while it runs, so tests read them inside Level's more callback or
 * after Level returns. The nested Contacts behaviour turns box overlaps after each fixed step into
 * collision and trigger messages. Prefabs live on an inactive shelf kept across loads, and the
 * tests that need items, clips or skins as resources at load register them before calling Level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Heroes, enemies, items, hazards and trigger zones, in a level built as a scene holds them.</summary>
public class ActorsTests : EngineTest
{
    /// <summary>
    /// Filled by the Level1 builder each time it runs, so after a reload they refer to that load's
    /// heroes and root; the builder lambda, the helpers and the tests all share them.
    /// </summary>
    static ActorCasey casey;
    static ActorSphynx sphynx;
    /// <summary>
    /// Created on first use by Shelf and reused after that; the null test also catches a destroyed
    /// shelf, since a destroyed Unity object compares equal to null, which the tests' own mummy ==
    /// null checks rely on.
    /// </summary>
    static GameObject shelf;
    static SceneLevelRoot levelRoot;

    /// <summary>
    /// Stands in for the engine's physics at one box, after each physics step. A solid box holds
    /// the bodies that reach it at its face (normal points out of it) and sends them collision
    /// messages, and their LevelDetectors trigger messages; a trigger box sends OnTriggerEnter/
    /// Stay/Exit to itself and to each collider of a body that overlaps it.
    /// </summary>
    class Contacts : MonoBehaviour
    {
        /// <summary>
        /// Zero makes the box a trigger zone; any other value makes it solid, with the face axis
        /// taken as x when normal.x is non-zero and y otherwise, so a floor with normal up works on
        /// axis 1.
        /// </summary>
        public Vector3 normal;
        /// <summary>
        /// Colliders found overlapping at the last step: Add returning true marks a first overlap
        /// (Enter) and Remove returning true the end of one (Exit), which keeps each pair's
        /// messages in Enter, Stay, Exit order.
        /// </summary>
        readonly HashSet<Collider> inside = new HashSet<Collider>();

        /// <summary>
        /// The checks run in a coroutine so they can wait for each fixed step.
        /// </summary>
        void Start() { StartCoroutine(Step()); }

        /// <summary>
        /// DontRequireReceiver lets a message reach an object with no handler for it, such as a
        /// plain box, without an error.
        /// </summary>
        void Send(Component to, string message, object arg) { to.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver); }

        IEnumerator Step()
        {
            // The collider is read again on every pass, so the loop ends once this object's
            // collider is gone.
            for (Collider self = collider; self != null; self = collider)
            {
                // Waiting for the fixed step means the positions checked are the ones the
                // rigidbodies reached in that step.
                yield return new WaitForFixedUpdate();
                foreach (Collider other in (Collider[])FindObjectsOfType(typeof(Collider)))
                {
                    Rigidbody rb = other.attachedRigidbody;
                    // Skips this box's own object, a box destroyed by a handler earlier in this
                    // pass, and pairs where neither side has a rigidbody, as in the engine, where
                    // two static colliders raise no contacts.
                    if (other.gameObject == gameObject || self == null || (rb == null && self.attachedRigidbody == null)) continue;
                    bool solid = normal != Vector3.zero;
                    Bounds reach = self.bounds;
                    // A solid box reaches 0.02 beyond its faces, so a body pushed out to rest on a
                    // face still overlaps and gets Stay rather than Exit: the floor, centred at y
                    // -0.5 with height 1, reaches up to y 0.02, above a body resting at y 0.
                    reach.Expand(solid ? 0.02f : 0f);
                    // A disabled collider on either side counts as apart, so disabling one ends
                    // its contact with an Exit.
                    bool now = other.enabled && self.enabled && other.bounds.Intersects(reach);
                    // A solid box only holds a body by its main, non-trigger collider; child
                    // detectors and trigger colliders are skipped before inside changes, and the
                    // LevelDetectors among them hear of the contact at the end of the loop
                    // instead.
                    if (solid && (rb == null || rb.collider != other || other.isTrigger)) continue;
                    // null means the pair was apart before and is still apart, so nothing is sent.
                    string message = now ? inside.Add(other) ? "Enter" : "Stay" : inside.Remove(other) ? "Exit" : null;
                    if (message == null || !solid)
                    {
                        if (message == null) continue;
                        // Sent first to this box's own object, where zone behaviours such as Water
                        // or TriggerDeath get it, then to the other collider's object with this
                        // box as argument; the first message may destroy the other, hence the null
                        // test.
                        Send(this, "OnTrigger" + message, other);
                        if (other != null) Send(other, "OnTrigger" + message, self);
                        continue;
                    }
                    int a = normal.x != 0 ? 0 : 1;
                    // Depth of the body past the face along axis a: with normal up it is the box's
                    // top minus the body's bottom, so for the floor (top y 0) a base at y -0.1
                    // gives 0.1 and the body is lifted by 0.1.
                    float pen = normal[a] > 0 ? self.bounds.max[a] - other.bounds.min[a] : other.bounds.max[a] - self.bounds.min[a];
                    // Kinematic bodies are not pushed; they stay where their own code puts them.
                    if (now && pen > 0 && !rb.isKinematic) rb.transform.position += normal * pen;
                    Vector3 v = rb.velocity;
                    // Only velocity into the face is cleared: falling at -5 onto a floor with
                    // normal up gives -5 × 1 < 0, so y velocity becomes 0, while a body leaving
                    // the face keeps its speed.
                    if (now && v[a] * normal[a] < 0) { v[a] = 0; rb.velocity = v; }
                    // The contact point is the body's position after the push, with this box's
                    // normal.
                    var hit = new Collision(self, Vector3.zero, new ContactPoint(rb.transform.position, normal, other, self));
                    Send(rb, "OnCollision" + message, hit);
                    // An Enter is followed by a Stay in the same step, so handlers that only watch
                    // OnCollisionStay see the first touch at once.
                    if (message == "Enter") Send(rb, "OnCollisionStay", hit);
                    // The body's LevelDetectors, such as the hero's floor and edge detectors, get
                    // trigger Enter and Exit naming this box, but never Stay.
                    if (message != "Stay") foreach (var d in rb.GetComponentsInChildren<LevelDetector>()) Send(d, "OnTrigger" + message, self);
                }
            }
        }
    }

    /// <summary>
    /// The parent is set first and the local position zeroed after, because parenting keeps the
    /// world position and would leave the child wherever it was made.
    /// </summary>
    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.parent = parent.transform;
        go.transform.localPosition = Vector3.zero;
        return go;
    }

    /// <summary>An object on an inactive shelf kept across loads, handed to the game as a prefab.</summary>
    static GameObject Prefab(string name, params Type[] components) { return Child(Shelf(), name, components); }

    /// <summary>
    /// The shelf is inactive, so anything made on it is inactive too and its behaviours do not run
    /// until a copy is instantiated; DontDestroyOnLoad keeps it through level loads.
    /// </summary>
    static GameObject Shelf()
    {
        if (shelf == null) { shelf = new GameObject("Prefabs"); shelf.SetActive(false); UnityEngine.Object.DontDestroyOnLoad(shelf); }
        return shelf;
    }

    /// <summary>
    /// A BoxCollider among the given components is reused, otherwise one is added; either way it
    /// gets the given size around the point at.
    /// </summary>
    static GameObject Box(string name, Vector3 at, Vector3 size, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.position = at;
        (go.GetComponent<BoxCollider>() ?? go.AddComponent<BoxCollider>()).size = size;
        return go;
    }

    /// <summary>
    /// The non-zero normal is what makes the Contacts on this box treat it as solid.
    /// </summary>
    static GameObject Solid(string name, Vector3 at, Vector3 size, Vector3 normal)
    {
        var go = Box(name, at, size);
        go.AddComponent<Contacts>().normal = normal;
        return go;
    }

    /// <summary>
    /// The collider is made a trigger before the zone's own behaviours are added; Contacts, added
    /// last with a zero normal, sends them their trigger messages.
    /// </summary>
    static GameObject Zone(string name, Vector3 at, Vector3 size, params Type[] components)
    {
        var go = Box(name, at, size);
        go.collider.isTrigger = true;
        foreach (Type t in components) go.AddComponent(t);
        go.AddComponent<Contacts>();
        return go;
    }

    /// <summary>
    /// Returns the T on a new child, reusing one already made from the components list and adding
    /// one otherwise.
    /// </summary>
    static T Add<T>(GameObject parent, string name, params Type[] components) where T : Component
    {
        var go = Child(parent, name, components);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>
    /// Builds a page as two children of the panel manager: a UIPanel object with the page's name,
    /// active only when asked, and a controller named name + "Controller" whose panelName refers to
    /// it.
    /// </summary>
    static T Page<T>(PanelManager panels, string name, bool active = false) where T : PanelController
    {
        Add<UIPanel>(panels.gameObject, name).gameObject.SetActive(active);
        var controller = Add<T>(panels.gameObject, name + "Controller");
        controller.panelName = name;
        return controller;
    }

    /// <summary>
    /// Loads a level holding what the heroes' jobs need: the managers (kept across loads) with the
    /// UI pages that deaths open, the floor, Casey, the Sphynx, what more adds, and the level root.
    /// The hero named in driven reads the keyboard.
    /// </summary>
    static void Level(string driven = "Casey", Action more = null)
    {
        // The builder is registered rather than run here, so it runs on every load of Level1,
        // including the reloads in the checkpoint and darkness tests, and each run builds the
        // floor, heroes and extras again.
        PlayerLoop.RegisterLevel("Level1", () =>
        {
            // The root is inactive while the level is built and activated last, so SceneLevelRoot
            // starts only once the heroes, extras and sorted checkpoints are in place.
            var root = new GameObject("SceneLevelRoot");
            root.SetActive(false);
            (levelRoot = root.AddComponent<SceneLevelRoot>()).sceneType = SceneType.Normal;
            // Managers are built only when none exist; kept across loads by DontDestroyOnLoad,
            // they are reused with their state by later loads.
            if (SceneLoadManager.GetInstance == null)
            {
                var managers = new GameObject("Managers");
                UnityEngine.Object.DontDestroyOnLoad(managers);
                foreach (Type t in new[] { typeof(SceneLoadManager), typeof(InventoryManager), typeof(AchievementsManager), typeof(ProgressManager), typeof(MusicSystem) })
                    Child(managers, t.Name, t);
                // An empty track list gives the music system nothing to play.
                MusicSystem.GetInstance.Tracks = new List<MusicSystem.MusicTrack>();
                var sound = Add<SoundSystem>(managers, "SoundSystem", typeof(AudioSource));
                // The sound system plays through the AudioSource made beside it; the baton test
                // reads its lastOneShotClip.
                sound.SoundSource = sound.audio;
                // The tag makes this the camera that Camera.main returns.
                Add<GameCamera>(managers, "Main Camera", typeof(Camera)).tag = "MainCamera";
                var panels = Add<PanelManager>(managers, "UI Root (2D)");
                panels.panelParent = panels.transform;
                // The HUD page starts inactive; its panel gets the lives label, face sprite and
                // flashlight gauge that the tests read.
                panels.hudPanelController = Page<HUDPanelController>(panels, "HUD");
                var hud = panels.transform.Find("HUD").gameObject.AddComponent<HUDPanel>();
                hud.labelLives = Add<UILabel>(hud.gameObject, "Lives");
                hud.spriteLives = Add<UISprite>(hud.gameObject, "Face");
                hud.flashlightSprite = Add<UIFilledSprite>(hud.gameObject, "Flashlight");
                panels.deathPanelController = Page<PanelController>(panels, "Death");
                // Quip is the only page built active; its panel gets a localized text, a face
                // sprite whose names are listed Casey first and Sphynx second, and no death quips.
                panels.quipPanelController = Page<PanelController>(panels, "Quip", true);
                var quip = panels.transform.Find("Quip").gameObject.AddComponent<DeathQuipPanel>();
                quip.quipLocalizer = Add<UILocalize>(quip.gameObject, "Text");
                quip.quipSprite = Add<UISprite>(quip.gameObject, "Face");
                quip.spriteNames = new[] { "CaseyFace", "SphynxFace" };
                quip.deathQuips = new DeathQuip[0];
            }
            // Centred at y -0.5 with height 1, so its top is at y 0; 200 wide, it spans x -100 to
            // 100, past every x the tests place heroes at, and its up normal makes it solid.
            Solid("Floor", V(0, -0.5f), V(200, 1, 4), Vector3.up);
            // Casey, 2 tall, starts at y 1 and the Sphynx, 1 tall, at y 0.5; these starting
            // points, (0, 1) and (-3, 0.5), are the respawn points the tests compare against.
            casey = Hero<ActorCasey>("Casey", V(0, 1), 2f, driven);
            sphynx = Hero<ActorSphynx>("Sphynx", V(-3, 0.5f), 1f, driven);
            // Extras are added after the heroes so they can attach to them, as the head-grab and
            // burnable setups do.
            more?.Invoke();
            // Checkpoints are ordered by x, so the index follows position: with Start at x -20 and
            // Checkpoint at x 10, the one at 10 is index 1, the ID the checkpoint test expects.
            levelRoot.checkpoints = ((TriggerCheckpoint[])UnityEngine.Object.FindObjectsOfType(typeof(TriggerCheckpoint))).OrderBy(c => At(c).x).ToArray();
            root.SetActive(true);
        });
        Application.LoadLevel("Level1");
        // A fifth of a second lets the new objects run their start-up before the test goes on.
        Run(0.2f);
    }

    static T Hero<T>(string name, Vector3 at, float height, string driven) where T : ActorPlayerChar
    {
        // The hero's body is a rigidbody with a capsule whose radius is a quarter of its height,
        // so the 1-tall Sphynx reaches 0.25 to each side.
        var go = new GameObject(name, typeof(Rigidbody), typeof(CapsuleCollider), typeof(WalkingCollider), typeof(DarkSensitive));
        go.transform.position = at;
        var capsule = go.GetComponent<CapsuleCollider>();
        capsule.height = height;
        capsule.radius = height / 4;
        // The chained assignment gives keyboard input and the camera target the same value, true
        // only for the driven hero.
        go.AddComponent<Gamepad_AndroidKeys>().Enabled = go.AddComponent<GameCameraTarget>().Enabled = name == driven;
        var model = Child(go, "CharacterModel", typeof(Animation));
        // Floor and edge detectors sit under the model, where the solid boxes' Contacts send them
        // trigger Enter and Exit.
        Child(model, "FloorDetector", typeof(BoxCollider), typeof(LevelDetector));
        Child(model, "EdgeDetector", typeof(BoxCollider), typeof(LevelDetector));
        var night = Add<LightTweenToggle>(go, "NightVision", typeof(Light));
        night.light.enabled = false;
        var mount = Child(go, "ItemMount");
        // Bare hands for Casey or paws for the Sphynx, reaching 3 and aimed at the handles each
        // hero can use.
        var hands = name == "Casey" ? Item<Unequipped>(mount, "Hands", 3, TargetType.CaseyHandles) : Item<SphynxUnequipped>(mount, "Paws", 3, TargetType.SphynxHandles);
        // Both heroes' weapons get the CaseyBaton progress code, the one the baton and hex doll
        // tests set to 1.
        var weapon = Item<WeaponItem>(mount, name == "Casey" ? "Baton" : "Claws", 3, name == "Casey" ? TargetType.CaseyMonster : TargetType.SphynxMonster);
        weapon.code = ProgressCode.CaseyBaton;
        // Its own kinematic body means the weapon's trigger box always has a rigidbody, so
        // Contacts reports targets that have none, such as the hex doll's box.
        weapon.gameObject.AddComponent<Rigidbody>().isKinematic = true;

        T actor = go.AddComponent<T>();
        actor.quipActor = name == "Casey" ? QuipActor.Casey : QuipActor.Sphynx;
        actor.currentWeapon = weapon;
        actor.unequippedItem = hands;
        actor.itemMount = mount.transform;
        actor.BodyMaterial = Add<SkinnedMeshRenderer>(model, "Body");
        // One material per Costume value, named after it; the costume test reads these names on
        // the body renderer and on the corpse.
        actor.CostumeMaterials = Enum.GetValues(typeof(Costume)).Cast<Costume>()
            .Select(c => new CostumeMaterial { CostumeCode = c, BodyMaterial = new Material((Shader)null) { name = c.ToString() } }).ToList();
        actor.MaxHorizontalSpeed = 6f;
        actor.JumpImpulse = 12f;
        actor.JumpHoldForce = 0.5f;
        // The pattern match gives Casey's own fields; everything in this branch is Casey-only.
        if (actor is ActorCasey c)
        {
            c.nightVision = new[] { night };
            c.WaterSpray = Add<ParticleSystem>(go, "WaterSpray");
            c.RespawnSprayPrefab = Prefab("RespawnSpray");
            c.CorpsePrefab = Prefab("CaseyCorpse");
            // The corpse prefab's root is tagged Enemy, as the mummy's corpse is.
            c.CorpsePrefab.tag = "Enemy";
            var body = Add<CaseyCorpse>(c.CorpsePrefab, "Body", typeof(Rigidbody), typeof(BoxCollider), typeof(SkinnedMeshRenderer), typeof(CaseyCorpseCostumeMaterial));
            body.targetTypes = new[] { TargetType.Corpse };
            // The private entireCorpse field of the body part is set by reflection to the corpse
            // prefab's root.
            typeof(CaseyCorpse).GetField("entireCorpse", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(body, c.CorpsePrefab);
            Child(c.CorpsePrefab, "Platform", typeof(BoxCollider));
            Child(model, "Casey_mesh_baton", typeof(MeshRenderer));
            Child(model, "GoldBaton", typeof(MeshRenderer));
            // A reach of 40 lets the flashlight touch LightSensitive targets far off, such as the
            // ghost.
            var light = c.flashLight = Item<Flashlight>(go, "Flashlight", 40, TargetType.LightSensitive);
            light.code = ProgressCode.CaseyFlashLight;
            light.lightRef = light.gameObject.AddComponent<Light>();
            light.lightModel = Child(light.gameObject, "Model");
            // One empty array serves as both the light's toggle objects and Casey's additional
            // flashlight objects, so there is nothing extra to switch.
            light.toggleObjects = c.flashLightAdditional = new GameObject[0];
        }
        else
        {
            // The cast goes through ActorPlayerChar because C# has no direct conversion from the
            // type parameter T to an unrelated class.
            var s = (ActorSphynx)(ActorPlayerChar)actor;
            s.nightVision = new[] { night };
            // Digging rides on the paws and targets Sandy, the type the dig region test uses.
            hands.gameObject.AddComponent<Digging>().targetTypes = new[] { TargetType.Sandy };
            s.DiggingParticles = Prefab("DigDust", typeof(ParticleSystem));
            s.DeathCloud = Prefab("DeathCloud");
            // Her injury respawn point starts where she is placed, (-3, 0.5) in Level.
            s.InjuryResetPosition = at;
        }
        return actor;
    }

    /// <summary>
    /// An item on its parent (an inventory item is a prefab on the shelf, handed to Resources under
    /// "Items/"); its box is what it reaches.
    /// </summary>
    static T Item<T>(GameObject parent, string name, float size, params TargetType[] types) where T : UsableItem
    {
        // With no parent the item is a scene root, which Droppable needs.
        var go = parent == null ? new GameObject(name, typeof(BoxCollider)) : Child(parent, name, typeof(BoxCollider));
        // The box, size by size and 4 deep, is the item's reach: a size of 6 reaches 3 to each
        // side of its centre.
        go.GetComponent<BoxCollider>().size = V(size, size, 4);
        go.collider.isTrigger = true;
        // Contacts with a zero normal makes the reach box report trigger overlaps.
        go.AddComponent<Contacts>();
        var item = go.AddComponent<T>();
        item.targetTypes = types;
        if (item is InventoryItem i)
        {
            // The InventoryCode is parsed from the name, so an inventory item's name must match a
            // member exactly or Enum.Parse throws.
            i.code = (InventoryCode)Enum.Parse(typeof(InventoryCode), name);
            i.isConsumable = true;
            // Registered as a resource under Items/ plus its name; tests that use such items make
            // them before Level.
            PlayerLoop.AddResource("Items/" + name, item);
        }
        return item;
    }

    /// <summary>
    /// A pickup lying in the world: its reach box becomes non-trigger with a rigidbody so the floor
    /// holds it, and a CaseyHandles target lets hands pick it up.
    /// </summary>
    static T Droppable<T>(string name, Vector3 at, float size, params TargetType[] types) where T : DroppableItem
    {
        var item = Item<T>(null, name, size, types);
        item.transform.position = at;
        item.collider.isTrigger = false;
        item.gameObject.AddComponent<Rigidbody>();
        item.gameObject.AddComponent<Target>().targetTypes = new[] { TargetType.CaseyHandles };
        return item;
    }

    /// <summary>
    /// Equips an item as tapping its inventory button would: the button is set up for the item and
    /// hero, sent OnClick, and a tenth of a second runs.
    /// </summary>
    static void Choose(ActorPlayerChar who, UsableItem item)
    {
        var button = new GameObject("ItemButton", typeof(UILocalize), typeof(UISprite), typeof(UILabel)).AddComponent<ItemButton>();
        button.localize = button.GetComponent<UILocalize>();
        button.sprite = button.GetComponent<UISprite>();
        button.quantityLabel = button.GetComponent<UILabel>();
        button.InitializeUsing(item, who);
        button.SendMessage("OnClick");
        Run(0.1f);
    }

    /// <summary>
    /// Names the first enabled animation state under the component, or null when none is enabled;
    /// only one clip is reported even if several are enabled.
    /// </summary>
    static string Clip(Component actor)
    {
        foreach (AnimationState s in actor.GetComponentInChildren<Animation>()) if (s.enabled) return s.name;
        return null;
    }

    static void Put(Component c, float x, float y) { c.transform.position = V(x, y); }
    static Vector3 At(Component c) { return c.transform.position; }
    static void Own(InventoryCode code, int count) { InventoryManager.GetInstance.SetCount(code, count); }
    static ProgressManager Saved { get { return ProgressManager.GetInstance; } }
    static PanelManager Panels { get { return PanelManager.GetInstance; } }
    static void Run(float seconds) { PlayerLoop.Run(seconds); }
    static void Tap(KeyCode key) { PlayerLoop.TapKey(key); }
    static void Step() { PlayerLoop.Step(); }
    static Vector3 V(float x, float y, float z = 0) { return new Vector3(x, y, z); }
    static T Find<T>() where T : UnityEngine.Object { return (T)UnityEngine.Object.FindObjectOfType(typeof(T)); }
    /// <summary>
    /// Reads an achievement counter straight from PlayerPrefs, 0 when never written.
    /// </summary>
    static int Progress(string category, string field) { return PlayerPrefs.GetInt("AchievementsManager.Progress." + category + "." + field, 0); }

    /// <summary>
    /// Keeps the key down for the given simulated time, then releases it.
    /// </summary>
    static void Hold(KeyCode key, float seconds)
    {
        PlayerLoop.PressKey(key);
        Run(seconds);
        PlayerLoop.ReleaseKey(key);
    }

    [Fact]
    public void CaseyRunsAndJumpsHigherWhileJumpIsHeld()
    {
        Level();
        Hold(KeyCode.RightArrow, 0.5f);
        Assert.True(At(casey).x > 1f);
        Assert.Equal("Run", Clip(casey));
        // The extra half second lets him settle before the jumps are measured.
        Run(0.5f);

        // Presses jump, releases it once held seconds have passed, and steps 90 frames of 1/60 s,
        // returning the highest rise above the start.
        float Peak(float held)
        {
            float y0 = At(casey).y, top = y0;
            PlayerLoop.PressKey(KeyCode.Alpha1);
            for (float t = 0; t < 1.5f; t += 1f / 60)
            {
                if (t >= held) PlayerLoop.ReleaseKey(KeyCode.Alpha1);
                Step();
                top = Math.Max(top, At(casey).y);
            }
            return top - y0;
        }
        // A 0.05 s tap against a hold through the whole jump; the held jump must rise over half a
        // unit more.
        float tapped = Peak(0.05f), held = Peak(1f);
        Assert.True(tapped > 1f && held > tapped + 0.5f);
        // Nine lives means neither jump hurt him.
        Assert.Equal(9, casey.Lives);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void CaseyDiesFromAHighFallLeavesACorpseAndRespawnsInvulnerable()
    {
        Level();
        int deaths = 0;
        casey.OnDie += (o, e) => deaths++;
        // Dropped from y 9, eight units above his standing height.
        Put(casey, 0, 9);
        Run(1.5f);

        Assert.Equal(1, deaths);
        Assert.Equal(8, casey.Lives);
        Assert.Equal("x 8", HUDPanel.GetInstance.labelLives.text);
        Assert.Equal(1, Progress("CaseyDeaths", "Falling"));
        Assert.NotNull(GameObject.Find("CaseyCorpse(Clone)"));
        // While dead he is expected far back along z, out of the play plane.
        Assert.True(At(casey).z < -50);

        Run(2f);
        Assert.Equal(V(0, 1), casey.ResetPosition);
        Assert.True((At(casey) - casey.ResetPosition).magnitude < 0.1f);
        Assert.True(casey.IsInvulnerable);
        // After the respawn the quip page is current, and an attack while invulnerable must cost
        // no life.
        Assert.Same(Panels.quipPanelController, Panels.currentPanelController);
        casey.OnAttack(new Attackable.AttackInfo { Damage = 1, DeathTypeFromAttack = DeathType.Eaten });
        Assert.Equal(8, casey.Lives);

        // Three more seconds end the invulnerability.
        Run(3f);
        Assert.False(casey.IsInvulnerable);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void CaseyDrownsAndAfterTheSwimAHighFallStillKills()
    {
        Level(more: () =>
        {
            Zone("Water", V(12, 2), V(4, 4, 4), typeof(Water));
            Zone("Poison", V(30, 2), V(4, 4, 4), typeof(Water)).GetComponent<Water>().DeadlyDeadlyPoisonWater = true;
            Zone("Shallows", V(70, 0), V(8, 1, 4), typeof(Water));
        });
        // Placed in the middle of the 4 by 4 water box, which spans y 0 to 4.
        Put(casey, 12, 2);
        // After 8.5 s underwater he is still alive and shown falling; the death comes within the
        // next second.
        Run(8.5f);
        Assert.Equal(9, casey.Lives);
        Assert.Equal("Fall", Clip(casey));
        Run(1f);
        Assert.Equal(8, casey.Lives);
        Assert.Equal(1, Progress("CaseyDeaths", "Drowning"));

        // Eleven seconds let him respawn and leave the water state before the fall.
        Run(11f);
        Assert.False(casey.Walker.Underwater);
        Put(casey, 0, 9);
        Run(1.5f);
        Assert.Equal(1, Progress("CaseyDeaths", "Falling"));
        Assert.Equal(7, casey.Lives);

        Run(2f);
        // The poison pool kills within 0.2 s and counts as ToxicPool.
        Put(casey, 30, 2);
        Run(0.2f);
        Assert.Equal(1, Progress("CaseyDeaths", "ToxicPool"));
        Assert.Equal(6, casey.Lives);

        // Neither poison he jumped into nor shallows he stood in cushion a later fall.
        foreach (float x in new[] { 27f, 70f })
        {
            Run(12f);
            Put(casey, x, 1);
            Run(0.2f);
            PlayerLoop.PressKey(KeyCode.RightArrow);
            // Only from x 27 does he jump, so the run right carries him into the poison pool
            // spanning x 28 to 32; at x 70 he walks within the shallows.
            if (x < 30) Tap(KeyCode.Alpha1);
            Run(0.3f);
            PlayerLoop.ReleaseKey(KeyCode.RightArrow);
            Run(12f);
            Put(casey, 0, 9);
            Run(1.5f);
        }
        // The loop adds one ToxicPool death, from the jump into poison, and two falls, giving 2
        // and 3.
        Assert.Equal(2, Progress("CaseyDeaths", "ToxicPool"));
        Assert.Equal(3, Progress("CaseyDeaths", "Falling"));
    }

    [Fact]
    public void AnAttackLowInAHighFallKeepsTheFallsStartSoTheFallStillKills()
    {
        Level();
        Put(casey, 0, 9);
        Run(0.4f);
        Assert.True(At(casey).y < 7f);
        // The attack comes mid-fall; the fall must still count from where it began at y 9.
        Tap(KeyCode.Alpha3);
        Run(1f);
        Assert.Equal(1, Progress("CaseyDeaths", "Falling"));
        Assert.Equal(8, casey.Lives);
    }

    /// <summary>
    /// A generic enemy: body, capsule, attackable, walker and a target of the given type, with an
    /// animated model.
    /// </summary>
    static GameObject Enemy(string name, Vector3 at, float height, TargetType type)
    {
        var go = new GameObject(name, typeof(Rigidbody), typeof(CapsuleCollider), typeof(Attackable), typeof(WalkingCollider));
        go.transform.position = at;
        go.GetComponent<CapsuleCollider>().height = height;
        go.AddComponent<Target>().targetTypes = new[] { type };
        Child(go, "CharacterModel", typeof(Animation));
        return go;
    }

    static ActorMummy Mummy(Vector3 at, int health = 1)
    {
        var mummy = Enemy("Mummy", at, 2, TargetType.CaseyMonster).AddComponent<ActorMummy>();
        // The cliff detector is a LevelDetector, so solid boxes send it trigger Enter and Exit.
        Child(mummy.gameObject, "CliffDetector", typeof(BoxCollider), typeof(LevelDetector));
        mummy.rigidbody.drag = 3;
        mummy.Health = health;
        // Its corpse prefab sits on the shelf; a kill is expected to leave a MummyCorpse(Clone).
        mummy.CorpsePrefab = Prefab("MummyCorpse", typeof(Rigidbody), typeof(BoxCollider));
        mummy.CorpsePrefab.tag = "Enemy";
        return mummy;
    }

    [Fact]
    public void MummyRisesChasesCaseyAndKillsHimOnContact()
    {
        ActorMummy mummy = null;
        Level(more: () => mummy = Mummy(V(6, 1)));
        // One second in it is still in Spawn and kinematic; by four seconds it shuffles toward
        // Casey at x 0 and he is in combat mode.
        Run(1f);
        Assert.Equal("Spawn", Clip(mummy));
        Assert.True(mummy.rigidbody.isKinematic);
        Run(3f);
        Assert.Equal("Shuffle_armsUp", Clip(mummy));
        Assert.Equal(1, casey.CombatMode);
        Assert.True(At(mummy).x < 5.5f);

        // The contact is sent by hand, since Contacts only raises collisions from solid boxes and
        // trigger zones.
        mummy.SendMessage("OnCollisionEnter", new Collision(casey.collider, Vector3.zero));
        Run(0.1f);
        Assert.Equal(8, casey.Lives);
        Assert.Equal(1, Progress("CaseyDeaths", "Eaten"));
    }

    [Fact]
    public void CaseysBatonKnocksAMummyBackThenKillsItIntoACorpse()
    {
        ActorMummy mummy = null;
        var miss = new AudioClip { name = "BatonMiss" };
        // The miss sound is registered before load: it must not play when a swing hits and must
        // play when a swing hits nothing.
        PlayerLoop.AddResource("Files/BatonMiss", miss);
        Level(more: () => mummy = Mummy(V(1.5f, 1), health: 2));
        // Setting CaseyBaton progress to 1 arms Casey before the swings.
        Saved.SetProgressValue(ProgressCode.CaseyBaton, 1);
        Run(4f);
        Assert.Equal(1, casey.CombatMode);

        Tap(KeyCode.Alpha3);
        Run(0.1f);
        Assert.Equal("Baton_Single", Clip(casey));
        Assert.Equal("TakeHitDamage", Clip(mummy));
        Assert.NotSame(miss, SoundSystem.GetInstance.SoundSource.lastOneShotClip);
        // The first hit takes one of the mummy's two health points and sends it away at over 3
        // units a second.
        Assert.True(mummy.rigidbody.velocity.x > 3f);

        // By 2.5 s later the mummy has come back within reach.
        Run(2.5f);
        Assert.True(At(mummy).x < 3f);
        Tap(KeyCode.Alpha3);
        Run(0.1f);
        Assert.True(mummy == null);
        Assert.NotNull(GameObject.Find("MummyCorpse(Clone)"));
        Assert.Equal(1, Progress("MonsterDeath", "KillMummies"));
        Assert.Equal(0, casey.CombatMode);
        Assert.Equal(9, casey.Lives);

        // With the mummy gone, this swing hits nothing.
        Run(1f);
        Tap(KeyCode.Alpha3);
        Run(0.1f);
        Assert.Equal("Baton_Single", Clip(casey));
        Assert.Same(miss, SoundSystem.GetInstance.SoundSource.lastOneShotClip);
    }

    [Fact]
    public void HazardsKillWithTheirDeathTypeAndAChasingMummysDeathEndsCaseysCombat()
    {
        ActorMummy mummy = null;
        // The spikes at x 3.5 lie between Casey at 0 and the mummy at 6, so the chasing mummy
        // walks into them; the bouncy region is far off at x -20.
        Level(more: () => { mummy = Mummy(V(6, 1)); Zone("Spikes", V(3.5f, 1), V(1, 2, 4), typeof(TriggerDeath)); Zone("Bouncy", V(-20, 3), V(4, 6, 4), typeof(BouncyDeadlyRegion)); });
        Run(6f);
        Assert.True(mummy == null);
        Assert.Equal(1, Progress("MonsterDeath", "KillMummies"));
        Assert.Equal(0, casey.CombatMode);
        // Casey is then put inside the bouncy region, which is expected to count as a GasCloud
        // death.
        Put(casey, -20, 1);
        Run(0.2f);
        Assert.Equal(1, Progress("CaseyDeaths", "GasCloud"));
    }

    [Fact]
    public void AtNoLivesABronzeAnkhIsSpentOtherwiseTheLevelEndsInFinalDeath()
    {
        Level(more: () => Zone("Spikes", V(20, 1), V(1, 2, 4), typeof(TriggerDeath)));
        // With one bronze ankh and one life, the spike death is expected to spend the ankh and
        // keep the life, with the HUD still current.
        Own(InventoryCode.BronzeAnkh, 1);
        casey.SetLives(1);
        Put(casey, 20, 1);
        Run(5f);
        Assert.Equal(1, casey.Lives);
        Assert.Equal(0, InventoryManager.GetInstance.GetCount(InventoryCode.BronzeAnkh));
        Assert.Same(Panels.hudPanelController, Panels.currentPanelController);

        // After the respawn, a second spike death with no ankh left takes the last life and opens
        // the death page.
        Run(6f);
        Put(casey, 20, 1);
        Run(2.5f);
        Assert.Equal(0, casey.Lives);
        Assert.Equal(2, Progress("CaseyDeaths", "Impaled"));
        Assert.Same(Panels.deathPanelController, Panels.currentPanelController);
        Assert.Equal("x 0", HUDPanel.GetInstance.labelLives.text);
    }

    [Fact]
    public void AGoldAnkhUsedOnHisCorpseBringsCaseyBackThere()
    {
        // Made on the shelf before load, so it is registered under Items/GoldAnkh; its reach of 6
        // and Corpse target let it act on the corpse.
        var ankh = Item<GoldAnkh>(Shelf(), "GoldAnkh", 6, TargetType.Corpse);
        Level();
        Own(InventoryCode.GoldAnkh, 1);
        // A fall from y 9 at x 30, then twelve seconds for the corpse to appear and Casey to
        // respawn.
        Put(casey, 30, 9);
        Run(12f);
        var corpse = Find<CaseyCorpse>().gameObject;
        Assert.Equal(8, casey.Lives);
        // One unit left and one up from the corpse keeps it inside the ankh's reach of 3 to each
        // side.
        casey.transform.position = corpse.transform.position + Vector3.left + Vector3.up;
        Choose(casey, ankh);
        // The corpse's place is read before use, because the corpse is expected to be destroyed.
        Vector3 at = corpse.transform.position;
        Tap(KeyCode.Alpha4);
        Run(0.1f);

        Assert.Equal(9, casey.Lives);
        Assert.True(corpse == null && GameObject.Find("CaseyCorpse(Clone)") == null);
        Assert.True((At(casey) - at).magnitude < 1f);
        Assert.Equal(0, InventoryManager.GetInstance.GetCount(InventoryCode.GoldAnkh));
        Assert.Same(casey.unequippedItem, casey.currentlyUsing);
    }

    [Fact]
    public void SphynxRunsJumpsAndClimbsOnlyATaggedWall()
    {
        Level("Sphynx", () =>
        {
            // The tagged wall's left face is at x 1.5 and faces her; the plain wall at x -8 has
            // its right face at -7.5.
            Solid("Wall", V(2, 5), V(1, 10, 4), Vector3.left).tag = ActorSphynx.SPHYNX_CLIMBABLE_TAG;
            Solid("PlainWall", V(-8, 5), V(1, 10, 4), Vector3.right);
        });
        Hold(KeyCode.LeftArrow, 1.5f);
        // Against the plain wall her centre can get no closer than its radius 0.25 past -7.5, so
        // about -7.25, which is below -7.2.
        Assert.True(At(sphynx).y < 0.6f && At(sphynx).x < -7.2f);
        Assert.Equal("Run", Clip(sphynx));

        PlayerLoop.PressKey(KeyCode.Alpha1);
        Run(0.2f);
        PlayerLoop.ReleaseKey(KeyCode.Alpha1);
        Assert.True(At(sphynx).y > 1.5f);
        Assert.Equal("Jump", Clip(sphynx));
        Run(1f);

        // Three seconds of running right bring her to the tagged wall; pressing on into it must
        // lift her over a unit in half a second, without gravity.
        Hold(KeyCode.RightArrow, 3f);
        PlayerLoop.PressKey(KeyCode.RightArrow);
        Run(0.5f);
        float y = At(sphynx).y;
        Run(0.5f);
        Assert.True(At(sphynx).y > y + 1f);
        Assert.Equal("Climb", Clip(sphynx));
        Assert.False(sphynx.rigidbody.useGravity);
        PlayerLoop.ReleaseKey(KeyCode.RightArrow);
        // Jumping off restores gravity and carries her back left of x 1.
        Tap(KeyCode.Alpha1);
        Run(0.3f);
        Assert.True(sphynx.rigidbody.useGravity);
        Assert.True(At(sphynx).x < 1f);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void SphynxHangsFromARoofOnlyWithTheHangingItem()
    {
        // The roof's bottom face is at y 2.5 and faces down.
        Level("Sphynx", () => Solid("Roof", V(-3, 3), V(6, 1, 4), Vector3.down).tag = ActorSphynx.SPHYNX_ROOF_CLIMBABLE_TAG);
        // Without the Hanging item a held jump only brings her back to the floor.
        Hold(KeyCode.Alpha1, 0.5f);
        Run(1f);
        Assert.True(At(sphynx).y < 0.6f);

        Own(InventoryCode.Hanging, 1);
        Hold(KeyCode.Alpha1, 0.5f);
        Run(1f);
        Assert.True(At(sphynx).y > 1.9f);
        // Hanging shows as the model flipped upside down, scale y -1.
        Assert.Equal(-1f, sphynx.transform.Find("CharacterModel").localScale.y);
        // She must move along the roof while hanging.
        Hold(KeyCode.LeftArrow, 0.4f);
        Assert.True(At(sphynx).x < -4f && At(sphynx).y > 1.9f);

        // A jump lets go; she lands and the model is upright again.
        Tap(KeyCode.Alpha1);
        Run(1f);
        Assert.True(At(sphynx).y < 0.6f);
        Assert.Equal(1f, sphynx.transform.Find("CharacterModel").localScale.y);
    }

    [Fact]
    public void SphynxRidesCaseysHeadAndJumpsFromIt()
    {
        // The head grab is a child 1.5 above Casey's centre, with Contacts; Child does not make it
        // a trigger, so that is done after load.
        Level("Sphynx", () => Child(casey.gameObject, "HeadGrab", typeof(BoxCollider), typeof(TriggerSphynxHeadGrab), typeof(Contacts))
            .transform.localPosition = Vector3.up * 1.5f);
        casey.transform.Find("HeadGrab").collider.isTrigger = true;
        Put(sphynx, 0, 3);
        Run(0.5f);
        Assert.True(sphynx.IsInClingToTransformMode());
        Assert.Equal("HeadBalance", Clip(sphynx));
        // When Casey moves a little she must follow the grab point to within 0.01.
        casey.transform.position += Vector3.right * 0.05f;
        Run(0.1f);
        Assert.True((At(sphynx) - casey.transform.Find("HeadGrab").position).magnitude < 0.01f);

        // The checks follow the tap directly: she has left the head upward at over 10 and the
        // HeadJump tutorial step is counted.
        Tap(KeyCode.Alpha1);
        Assert.False(sphynx.IsInClingToTransformMode());
        Assert.True(sphynx.rigidbody.velocity.y > 10f);
        Assert.Equal(1, Progress("Tutorial", "HeadJump"));
    }

    [Fact]
    public void SphynxDigsWithTheDiggingItemOnce()
    {
        GameObject sand = null;
        Level("Sphynx", () =>
        {
            // The sand and the dig region are unit boxes at the same spot left of her, the region
            // naming the sand as what to dig.
            sand = Box("Sand", V(-2, 0.5f), Vector3.one);
            var dig = Box("DigHere", V(-2, 0.5f), Vector3.one).AddComponent<SphynxDigRegion>();
            dig.targetTypes = new[] { TargetType.Sandy };
            dig.objectToDig = sand;
        });
        // Without the Digging item the use key leaves the sand in place.
        Tap(KeyCode.Alpha4);
        Run(1.5f);
        Assert.False(sand == null);

        Own(InventoryCode.Digging, 1);
        Tap(KeyCode.Alpha4);
        Run(0.3f);
        Assert.True(sphynx.IsDigging);
        Assert.Equal("Dig", Clip(sphynx));
        Run(1f);
        Assert.True(sand == null);
        Assert.False(sphynx.IsDigging);
        // Exactly one dig dust copy is expected, so the dig ran once.
        Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(ParticleSystem)), p => p.name == "DigDust(Clone)");
    }

    /// <summary>
    /// Gas puffs are a shelf prefab: a trigger box that can burn, with its Combustable and the
    /// Target found on it both typed Combustable, and a visible part; the cloud zone is given this
    /// puff as its prefab.
    /// </summary>
    static GasCloud GasCloud(Vector3 at)
    {
        var puff = Prefab("Gas", typeof(BoxCollider), typeof(Contacts));
        puff.collider.isTrigger = true;
        var burns = puff.AddComponent<Combustable>();
        burns.targetTypes = new[] { TargetType.Combustable };
        burns.GetComponent<Target>().targetTypes = new[] { TargetType.Combustable };
        puff.AddComponent<Gas>().visibleGas = Child(puff, "Visible");
        // The cloud itself is a unit trigger zone at the given point.
        var cloud = Zone("GasCloud", at, Vector3.one).AddComponent<GasCloud>();
        cloud.gasPrefab = puff;
        return cloud;
    }

    /// <summary>
    /// A crate burns as itself and keeps its solid box; anything else gets a child trigger box at
    /// the given point.
    /// </summary>
    static Combustable Burnable(GameObject on, Vector3 at, bool burning = false, float incinerate = 6f)
    {
        var go = on.name == "Crate" ? on : Child(on, "Burnable", typeof(BoxCollider));
        go.transform.position = at;
        go.collider.isTrigger = go != on;
        var fire = go.AddComponent<Combustable>();
        // The Combustable's own targetTypes list Combustable and Water, while the Target on the
        // object lists only Combustable.
        fire.targetTypes = new[] { TargetType.Combustable, TargetType.Water };
        fire.GetComponent<Target>().targetTypes = new[] { TargetType.Combustable };
        // isPlayer is true when the object carries a hero actor, as the Sphynx does in the injury
        // test.
        fire.isPlayer = on.GetComponent<ActorPlayerChar>() != null;
        fire.isBurning = burning;
        fire.secondsToIncinerate = incinerate;
        go.AddComponent<Contacts>();
        return fire;
    }

    [Fact]
    public void GasFireSteamWaterSpikesAndDrowningInjureTheSphynxAndSheRespawnsAtHerResetPoint()
    {
        // Seven hazards spread along x; zones[1] is the crate burning from the start, and the
        // Sphynx herself is made burnable with secondsToIncinerate 1.
        var zones = new List<GameObject>();
        Level("Sphynx", () =>
        {
            zones.Add(GasCloud(V(10, 2)).gameObject);
            zones.Add(Box("Crate", V(20, 0.5f), Vector3.one));
            Burnable(zones[1], zones[1].transform.position, burning: true, incinerate: 0f);
            Burnable(sphynx.gameObject, At(sphynx), incinerate: 1f);
            zones.Add(Zone("Steam", V(30, 1), V(2, 2, 4), typeof(Steam)));
            zones.Add(Zone("Water", V(40, 1), V(4, 2, 4), typeof(Water)));
            zones.Add(Zone("Bouncy", V(50, 3), V(4, 6, 4), typeof(BouncyDeadlyRegion)));
            zones.Add(Zone("Spikes", V(60, 1), V(1, 2, 4), typeof(TriggerDeath)));
            zones.Add(Zone("Shallows", V(70, 0), V(8, 1, 4), typeof(Water)));
        });
        int injuries = 0, deaths = 0;
        sphynx.OnInjure += (o, e) => injuries++;
        sphynx.OnDie += (o, e) => deaths++;
        foreach (GameObject zone in zones)
        {
            // She drowns after nine seconds afloat in the shallows.
            sphynx.transform.position = zone.transform.position + Vector3.left * 0.5f;
            // Up to 600 steps of 1/60 s, ten seconds, for the injury to move her beyond x -500.
            for (int i = 0; i < 600 && At(sphynx).x > -500; i++) Step();
            Assert.True(At(sphynx).x < -500, zone.name);
            // Four seconds for her to come back to her start at (-3, 0.5).
            Run(4f);
            Assert.True((At(sphynx) - V(-3, 0.5f)).magnitude < 0.1f);
        }
        // At least one injury per zone and no deaths; Casey keeps all nine lives.
        Assert.True(injuries >= 7);
        Assert.Equal(0, deaths);
        // Each injury runs its death sequence once: a cloud where she fell and one where she rises.
        Assert.Equal(2 * zones.Count, levelRoot.GetComponentsInChildren<Transform>().Count(t => t.name.StartsWith("DeathCloud")));
        Assert.Equal(9, casey.Lives);
    }

    /// <summary>
    /// A costume part under a hero, marked with the hero and costume it belongs to; its renderer's
    /// enabled flag shows whether that costume is worn.
    /// </summary>
    static MeshRenderer Part(Actor who, QuipActor actor, Costume costume)
    {
        var part = Child(who.gameObject, costume + "Part", typeof(MeshRenderer));
        part.AddComponent<CostumeComponent>().ID = new CostumeID { Actor = actor, CostumeCode = costume };
        return part.GetComponent<MeshRenderer>();
    }

    [Fact]
    public void ChosenCostumesAreStoredShownOnTheHeroesAndCarriedToCaseysCorpse()
    {
        var parts = new List<MeshRenderer>();
        Level(more: () => parts.AddRange(new[] { Part(casey, QuipActor.Casey, Costume.StandardCasey),
            Part(casey, QuipActor.Casey, Costume.EgyptianCasey), Part(sphynx, QuipActor.Sphynx, Costume.StandardSphynx) }));
        // At first the standard costumes show and the Egyptian one does not.
        Assert.Equal(new[] { true, false, true }, parts.Select(p => p.enabled));
        Assert.Equal("StandardSphynx", sphynx.BodyMaterial.sharedMaterial.name);
        Assert.Equal(Costume.StandardSphynx, ActorSphynx.GetActiveCostume());

        ActorCasey.SetActiveCostume(Costume.EgyptianCasey);
        ActorSphynx.SetActiveCostume(Costume.CopSphynx);
        Assert.Equal(new[] { false, true, false }, parts.Select(p => p.enabled));
        Assert.Equal("EgyptianCasey", casey.BodyMaterial.sharedMaterial.name);
        Assert.Equal("CopSphynx", sphynx.BodyMaterial.sharedMaterial.name);
        // Casey's choice is stored in PlayerPrefs as the costume's number.
        Assert.Equal((int)Costume.EgyptianCasey, PlayerPrefs.GetInt("Costume.Casey.current"));

        // A deadly fall leaves a corpse, which must wear the Egyptian body material.
        Put(casey, 0, 9);
        Run(1.5f);
        Assert.Equal("EgyptianCasey", Find<CaseyCorpse>().renderer.sharedMaterial.name);
    }

    [Fact]
    public void ScarabClimbsOutWalksChasesAndHurtsTheSphynxAndDiesToHerClaws()
    {
        ActorScarab scarab = null;
        Level("Sphynx", () =>
        {
            scarab = Enemy("Scarab", V(-12, 0.5f), 1, TargetType.SphynxMonster).AddComponent<ActorScarab>();
            // Facing right turns it toward the Sphynx, who stands at x -3.
            scarab.StartsFacingLeft = false;
            scarab.AnimationComponent.Play("ClimbOutOfGround"); // its default clip, which the engine plays on load
        });
        Run(0.5f);
        Assert.Equal("ClimbOutOfGround", Clip(scarab));
        Run(0.9f);
        Assert.Equal("Walk", Clip(scarab));
        Assert.InRange(scarab.rigidbody.velocity.x, 0.5f, 2.9f);
        Run(2f);
        Assert.True(scarab.rigidbody.velocity.x > 2.9f);

        // A contact with the Sphynx must throw her upward at over 7; half a second later, with her
        // velocity zeroed first, another contact must not.
        scarab.SendMessage("OnCollisionStay", new Collision(sphynx.collider, Vector3.zero));
        Assert.True(sphynx.rigidbody.velocity.y > 7f);
        Run(0.5f);
        sphynx.rigidbody.velocity = Vector3.zero;
        scarab.SendMessage("OnCollisionStay", new Collision(sphynx.collider, Vector3.zero));
        Assert.True(sphynx.rigidbody.velocity.y < 1f);

        Run(1.5f);
        // Put one unit left of her, within her claws' reach, so the claw attack kills it.
        scarab.transform.position = At(sphynx) + Vector3.left;
        Run(0.1f);
        Tap(KeyCode.Alpha3);
        Run(0.1f);
        Assert.True(scarab == null);
        Assert.Equal(1, Progress("MonsterDeath", "KillScarabs"));
    }

    /// <summary>A hex doll with its ghost prefab; the ghost senses corpses and repellents.</summary>
    static HexDoll Doll(Vector3 at)
    {
        // The ghost prefab is a body with a coloured renderer and an animated model,
        // LightSensitive so the flashlight reaches it.
        var ghost = Prefab("Ghost", typeof(Rigidbody), typeof(BoxCollider), typeof(MeshRenderer));
        ghost.AddComponent<Target>().targetTypes = new[] { TargetType.LightSensitive };
        var g = ghost.AddComponent<Ghost>();
        g.ColoredSkin = ghost.renderer;
        Child(ghost, "Model", typeof(Animation));
        // Its senses are a 30 by 30 trigger box, 15 to each side, detecting corpses and ghost
        // repellents.
        var senses = Child(ghost, "Senses", typeof(BoxCollider), typeof(Contacts));
        senses.GetComponent<BoxCollider>().size = V(30, 30, 10);
        senses.collider.isTrigger = true;
        (g.corpseDetector = senses.AddComponent<TargetDetector>()).targetTypes = new[] { TargetType.Corpse, TargetType.GhostRepellant };
        // The doll is a unit box that is hit as a CaseyMonster, with the ghost as the prefab it
        // spawns.
        var doll = Box("HexDoll", at, Vector3.one, typeof(Attackable)).AddComponent<HexDoll>();
        doll.gameObject.AddComponent<Target>().targetTypes = new[] { TargetType.CaseyMonster };
        doll.PrefabToSpawn = ghost;
        return doll;
    }

    [Fact]
    public void AHexDollsGhostEatsACorpseIsFrozenByTheFlashlightAndDiesWithTheDoll()
    {
        HexDoll doll = null;
        Flashlight light = null;
        Level(more: () =>
        {
            // The dark zone spans x -50 to 50, covering the doll, the corpse and Casey.
            Zone("Dark", V(0, 5), V(100, 20, 10), typeof(TriggerTheDark));
            doll = Doll(V(12, 1.5f));
            var g = doll.PrefabToSpawn.GetComponent<Ghost>();
            g.GemPrefab = Prefab("Gem");
            g.GemCount = 3;
            // A Casey corpse at x 16, four units from the doll and inside the ghost's senses.
            UnityEngine.Object.Instantiate(casey.CorpsePrefab, V(16, 1), Quaternion.identity);
            (light = casey.flashLight).secondsToDrain = 1;
        });
        // The ghost already exists once Level returns, tied to its doll.
        var spawned = Find<Ghost>();
        Assert.Same(doll, spawned.hexDoll);
        Run(4f);
        Assert.Equal(GhostState.CorpseFocused, spawned.ghostState);
        Assert.Equal("Consume", Clip(spawned));

        // Casey gets the flashlight; with one second to drain, 3.5 s later it is off and the gauge
        // is red and part-filled.
        Saved.SetProgressValue(ProgressCode.CaseyFlashLight, 1);
        Run(3.5f);
        UIFilledSprite gauge = HUDPanel.GetInstance.flashlightSprite;
        Assert.False(light.lightRef.enabled);
        Assert.True(gauge.color == Color.red && gauge.fillAmount < 1f);
        // Up to 120 steps, two seconds, for the light to come back on, then one more step before
        // the checks.
        for (int i = 0; i < 120 && !light.lightRef.enabled; i++) Step();
        Step();
        Assert.True(gauge.color == Color.white && gauge.fillAmount < 1f);
        Assert.Equal(GhostState.Frozen, spawned.ghostState);
        Assert.Equal("Stun", Clip(spawned));
        Assert.True(Progress("MonsterDeath", "StunGhosts") >= 1);
        // The light drains and goes out again within 1.2 s.
        Run(1.2f);
        Assert.False(light.lightRef.enabled);

        Saved.SetProgressValue(ProgressCode.CaseyBaton, 1);
        // From x 11, next to the doll at 12, one baton blow breaks the doll, the ghost goes with
        // it and GemCount gems are left.
        Put(casey, 11, 1);
        Run(0.1f);
        Tap(KeyCode.Alpha3);
        Run(0.5f);
        Assert.True(doll == null && spawned == null);
        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType(typeof(ItemGem)).Length);
        Assert.Equal(1, Progress("MonsterDeath", "KillHexDolls"));
        Assert.Equal(1, Saved.GetLevelProgressValue(ProgressCode.SmashedSmashables));
        Assert.Equal(1, Saved.GetLevelProgressValue(ProgressCode.IlluminatedGhosts));
    }

    [Fact]
    public void AGhostWandersFleesARepellentHeadsHomeInTheLightAndChargesCasey()
    {
        Level(more: () =>
        {
            // This dark zone spans x 20 to 60, so x below 20 is in the light.
            Zone("Dark", V(40, 5), V(40, 20, 10), typeof(TriggerTheDark));
            var g = Doll(V(22, 3)).PrefabToSpawn.GetComponent<Ghost>();
            // Paces between 0 and 1 keep its wandering short.
            g.MinPaces = 0;
            g.MaxPaces = 1;
        });
        var ghost = Find<Ghost>();
        Run(1f);
        Assert.Equal(GhostState.Ambivalent, ghost.ghostState);
        Assert.Equal("Roam_L/R", Clip(ghost));

        // A kinematic GhostRepellant placed under the ghost, inside its senses.
        var charm = Box("Charm", V(22, 1), Vector3.one, typeof(Rigidbody));
        charm.rigidbody.isKinematic = true;
        charm.AddComponent<Target>().targetTypes = new[] { TargetType.GhostRepellant };
        Run(0.5f);
        Assert.Equal(GhostState.Fleeing, ghost.ghostState);
        // With the charm gone and Casey moved to x 30, the ghost is expected to head home out of
        // the dark.
        UnityEngine.Object.Destroy(charm);
        Put(casey, 30, 1);
        Run(2f);
        Assert.Equal(GhostState.Homesick, ghost.ghostState);
        Assert.True(At(ghost).x < 20);

        // A further 3.5 s for it to turn on Casey and 2 more for the attack to kill him.
        Run(3.5f);
        Assert.Equal(GhostState.CaseyAggressive, ghost.ghostState);
        Assert.Equal("Attack", Clip(ghost));
        Run(2f);
        Assert.Equal(8, casey.Lives);
        Assert.Equal(1, Progress("CaseyDeaths", "Haunted"));
    }

    [Fact]
    public void CrowbarAndFlareSpendStoredCountsOnAJammedDoorAndAGasCloudThatExplodes()
    {
        // Both items are made on the shelf before load, each reaching 3 to each side; the crowbar
        // targets jammed doors and the flare combustables.
        var crowbar = Item<Crowbar>(Shelf(), "Crowbar", 6, TargetType.JammedDoor);
        var flare = Item<Flare>(Shelf(), "Flare", 6, TargetType.Combustable);
        GameObject door = null, corpse = null;
        ActorMummy mummy = null;
        Level(more: () =>
        {
            (door = Box("Door", V(-1.5f, 1), V(1, 2, 4))).AddComponent<Target>().targetTypes = new[] { TargetType.JammedDoor };
            // A gas cloud at x 4, a mummy at 5 and a Casey corpse at 6 lie to Casey's right; the
            // door at x -1.5 is on his left.
            GasCloud(V(4, 1));
            mummy = Mummy(V(5, 1));
            corpse = UnityEngine.Object.Instantiate(casey.CorpsePrefab, V(6, 1), Quaternion.identity) as GameObject;
        });
        // Two crowbars and one flare in store.
        Own(InventoryCode.Crowbar, 2);
        Own(InventoryCode.Flare, 1);
        Choose(casey, crowbar);
        Tap(KeyCode.Alpha4);
        Assert.Equal("Crowbar_smash", Clip(casey));
        Run(1.2f);
        Assert.True(door == null);
        // The stored crowbar count, read directly from its PlayerPrefs key, has dropped from 2 to
        // 1.
        Assert.Equal(1, PlayerPrefs.GetInt("InventoryManager.Crowbar.count`"));

        // The flare is expected to ignite the gas, killing the mummy and throwing the corpse
        // upward while Casey keeps his lives.
        Choose(casey, flare);
        Tap(KeyCode.Alpha4);
        Run(0.1f);
        Assert.Equal("Flare_burnDoor", Clip(casey));
        Assert.Equal(0, InventoryManager.GetInstance.GetCount(InventoryCode.Flare));
        Assert.True(mummy == null);
        Assert.Equal(1, Progress("MonsterDeath", "KillMummies"));
        Assert.True(corpse.GetComponentInChildren<Rigidbody>().velocity.y > 1f);
        Assert.Equal(9, casey.Lives);
    }

    [Fact]
    public void KeysAndOilCansArePickedUpDroppedAndUsedOnTheDoorsAndCratesTheyFit()
    {
        KeyItem key = null;
        DoorTarget door = null, other = null;
        MetalCrate crate = null;
        Level(more: () =>
        {
            // The key lies at x 1, within the hands' reach of 3 from Casey, so the first tap picks
            // it up.
            key = Droppable<KeyItem>("Key", V(1, 1), 3, TargetType.Door);
            door = Box("Door", V(12, 1), V(1, 2, 4), typeof(Switchable)).AddComponent<DoorTarget>();
            other = Box("OtherDoor", V(-12, 1), V(1, 2, 4), typeof(Switchable)).AddComponent<DoorTarget>();
            // Both doors are Door targets that switch their own Switchables; only the other door
            // lists keys, and its list holds only OtherKey.
            foreach (var d in new[] { door, other }) { d.targetTypes = new[] { TargetType.Door }; d.switchable = d.GetComponents<Switchable>(); }
            other.keys = new[] { Droppable<KeyItem>("OtherKey", V(-30, 1), 1) };
            // An oil can at x 31 beside a kinematic greaseable crate at x 32.
            Droppable<OilCan>("OilCan", V(31, 1), 3, TargetType.Greaseable);
            (crate = Box("Crate", V(32, 1), V(1, 1, 1), typeof(MetalCrate)).GetComponent<MetalCrate>()).targetTypes = new[] { TargetType.Greaseable };
            crate.rigidbody.isKinematic = true;
        });
        Tap(KeyCode.Alpha4);
        Assert.Same(key, casey.currentlyUsing);
        Assert.Same(casey.itemMount, key.transform.parent);
        Put(casey, 6, 1);
        Run(0.2f);
        // A second tap at x 6 drops the key, which falls under gravity near him.
        Tap(KeyCode.Alpha4);
        Assert.Same(casey.unequippedItem, casey.currentlyUsing);
        Assert.True(key.rigidbody.useGravity && At(key).x > 5);

        Tap(KeyCode.Alpha4);
        Assert.Same(key, casey.currentlyUsing);
        Put(casey, -11, 1);
        Run(0.2f);
        // The wrong door stays shut.
        Tap(KeyCode.Alpha4);
        Assert.False(other.GetComponent<Switchable>().SwitchedOn);
        Put(casey, 11, 1);
        Run(0.2f);
        // The door with no key list opens, and the key is used up a moment later.
        Tap(KeyCode.Alpha4);
        Assert.True(door.GetComponent<Switchable>().SwitchedOn);
        Run(0.1f);
        Assert.True(key == null);

        Put(casey, 30, 1);
        Run(0.2f);
        // From x 30 the first tap takes the oil can and the second uses it on the crate, which
        // stops being kinematic, leaving the hands equipped.
        Tap(KeyCode.Alpha4);
        Tap(KeyCode.Alpha4);
        Assert.False(crate.rigidbody.isKinematic);
        Assert.Same(casey.unequippedItem, casey.currentlyUsing);
    }

    [Fact]
    public void AFlashlightPickupAutoEquipsCountsOnceAndLightsCaseysFlashlight()
    {
        var pickups = new List<Flashlight>();
        Level("Sphynx", () =>
        {
            // One pickup beside each hero: x -3.5 near the Sphynx and 0.5 near Casey.
            foreach (float x in new[] { -3.5f, 0.5f })
            {
                var pickup = Droppable<Flashlight>("FlashlightPickup", V(x, 1), 1);
                pickup.usableOnlyVersion = false;
                pickup.code = ProgressCode.CaseyFlashLight;
                pickup.lightRef = pickup.gameObject.AddComponent<Light>();
                // Two AutoEquips: the first added gets ForSphynx and the second ForCasey, both
                // true, since C# evaluates the left target first.
                pickup.gameObject.AddComponent<AutoEquip>().ForSphynx = pickup.gameObject.AddComponent<AutoEquip>().ForCasey = true;
                pickups.Add(pickup);
            }
        });
        UIFilledSprite gauge = HUDPanel.GetInstance.flashlightSprite;
        Run(0.3f);
        Assert.True(pickups.All(p => p == null));
        // Both pickups are gone but the flashlight progress counts once; Casey's light model shows
        // while the Sphynx keeps her paws.
        Assert.Equal(1, Saved.GetLevelProgressValue(ProgressCode.CaseyFlashLight));
        Assert.True(casey.flashLight.lightModel.activeSelf);
        Assert.Same(sphynx.unequippedItem, sphynx.currentlyUsing);
        // The light recharges from empty, off in the light: the gauge shows it filling, grey.
        Assert.True(gauge.gameObject.activeSelf && gauge.color == Color.grey);
        float before = gauge.fillAmount;
        Run(1f);
        Assert.InRange(gauge.fillAmount - before, 0.2f, 0.3f);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void ACheckpointSetsRespawnsSavesSelectsItsIdolRefillsLivesAndALoadRestoresIt()
    {
        Switchable idol = null;
        Level(more: () =>
        {
            // Start at x -20 sorts before Checkpoint at x 10, giving IDs 0 and 1.
            Zone("Start", V(-20, 1), V(1, 2, 4), typeof(TriggerCheckpoint));
            var cp = Zone("Checkpoint", V(10, 1), V(1, 2, 4), typeof(TriggerCheckpoint)).GetComponent<TriggerCheckpoint>();
            cp.CatIdol = Box("Idol", V(10, 3), Vector3.one, typeof(Switchable)).AddComponent<CatIdol>();
            cp.CatIdol.ThingToToggle = idol = cp.CatIdol.GetComponent<Switchable>();
        });
        // Four lives, expected to be refilled to nine at the checkpoint.
        casey.SetLives(4);
        Put(casey, 10, 1);
        Run(0.1f);
        Assert.Equal(V(10, 1), casey.ResetPosition);
        Assert.Equal(V(10, 1), sphynx.InjuryResetPosition);
        Assert.Equal(1, Saved.GetCheckpointID());
        Assert.True(idol.SwitchedOn);
        Assert.Equal(9, casey.Lives);

        // On reload the respawn points fall back to Start, the first checkpoint, and an injured
        // Sphynx comes back there.
        SceneLoadManager.GetInstance.LoadLevel(LevelName.Level1);
        Run(0.5f);
        Assert.Equal(V(-20, 1), casey.ResetPosition);
        Assert.Equal(V(-20, 1), sphynx.InjuryResetPosition);
        sphynx.Injure();
        Run(2f);
        Assert.True((At(sphynx) - V(-20, 1)).magnitude < 0.5f);
    }

    [Fact]
    public void DarknessLightsNightVisionDarkensTheSceneWithBothHeroesInItAndMaterialsOfItsLevel()
    {
        // Registered under TheDark before load.
        PlayerLoop.AddResource("TheDark", new Material((Shader)null) { name = "TheDark" });
        // One texture per load: the first build takes the first and the reload the second, which
        // is how the last check tells a rebuilt wall.
        var textures = new Queue<Texture>(new[] { new Texture2D(1, 1), new Texture2D(1, 1) });
        Renderer wall = null;
        Level(more: () =>
        {
            // The dark zone spans x 14 to 26.
            Zone("Dark", V(20, 2), V(12, 6, 4), typeof(TriggerTheDark));
            // The wall is a child of the level root, with its own material named Wall.
            wall = Child(levelRoot.gameObject, "Wall", typeof(MeshRenderer)).GetComponent<Renderer>();
            wall.sharedMaterial = new Material((Shader)null) { name = "Wall", mainTexture = textures.Dequeue() };
            wall.gameObject.AddComponent<TheDark>();
        });
        Light caseys = casey.nightVision[0].light, hers = sphynx.nightVision[0].light;
        // With only Casey inside, his night vision lights and the scene stays lit; with both
        // inside the ambient light goes black; with Casey out again it returns.
        Put(casey, 20, 1);
        Run(1f);
        Assert.True(caseys.enabled && !hers.enabled);
        Assert.Equal(Color.white, RenderSettings.ambientLight);
        Put(sphynx, 22, 1);
        Run(1f);
        Assert.True(hers.enabled);
        Assert.Equal(Color.black, RenderSettings.ambientLight);
        Put(casey, 0, 1);
        Run(1f);
        Assert.False(caseys.enabled);
        Assert.Equal(Color.white, RenderSettings.ambientLight);

        Texture first = wall.sharedMaterial.mainTexture;
        // The darkness has renamed the material; after the reload the new wall has that name
        // again, with the second texture.
        Assert.Equal("Dark Wall", wall.sharedMaterial.name);
        SceneLoadManager.GetInstance.LoadLevel(LevelName.Level1);
        Run(0.5f);
        Assert.Equal("Dark Wall", wall.sharedMaterial.name);
        Assert.NotSame(first, wall.sharedMaterial.mainTexture);
    }

    [Fact]
    public void FireSpreadsBetweenCombustablesBurnsThemAwayAndWaterInRangePutsItOut()
    {
        var fires = new List<Combustable>();
        Level(more: () =>
        {
            // Unit crates at x 10, 10.9 and 11.8 overlap their neighbours by 0.1; only the first
            // starts burning, and only the middle one has secondsToIncinerate 2, the others 0.
            foreach (float x in new[] { 10f, 10.9f, 11.8f })
                fires.Add(Burnable(Box("Crate", V(x, 0.5f), Vector3.one, typeof(Rigidbody)), V(x, 0.5f), x == 10, x == 10.9f ? 2f : 0f));
            fires.ForEach(f => f.rigidbody.isKinematic = true);
            // A water pool at x 12.7, overlapping the third crate only.
            Box("Pool", V(12.7f, 0.5f), Vector3.one, typeof(Water)).AddComponent<Target>().targetTypes = new[] { TargetType.Water };
        });
        Run(0.4f);
        // At 0.4 s only the first burns; by 1.4 s the fire has reached both others.
        Assert.Equal(new[] { true, false, false }, fires.Select(f => f.isBurning));
        Run(1f);
        Assert.True(fires[1].isBurning && fires[2].isBurning);
        // By 3 s the middle crate has burned away, the first still burns and the water has put out
        // the third.
        Run(1.6f);
        Assert.True(fires[1] == null && fires[0].isBurning && !fires[2].isBurning);
    }

    [Fact]
    public void TriggerZonesMoveTheSphynxsRespawnTeleportAndStartTalkAndBanter()
    {
        // A skin with a WordBubble style, registered for the word bubble.
        var skin = ScriptableObject.CreateInstance<GUISkin>();
        skin.customStyles = new[] { new GUIStyle { name = "WordBubble" } };
        PlayerLoop.AddResource("MainGUISkin", skin);
        Level(more: () =>
        {
            // Each zone is a 1 by 2 trigger at its own x, entered by putting a hero on it.
            Zone("Mini", V(-10, 1), V(1, 2, 4), typeof(TriggerSphynxMiniCheckpt));
            // Entering the teleport moves the Sphynx to the object There, placed at (12, 1).
            Zone("Teleport", V(10, 1), V(1, 2, 4), typeof(TriggerTeleport)).GetComponent<TriggerTeleport>().externalRespawnPoint = new GameObject("There").transform;
            GameObject.Find("There").transform.position = V(12, 1);
            var talk = Zone("Talk", V(30, 1), V(1, 2, 4), typeof(TriggerTalk)).GetComponent<TriggerTalk>();
            talk.TalkLine = "hello";
            talk.TriggeredBy = TriggerTalk.cr.Casey;
            var banter = Zone("Banter", V(40, 1), V(1, 2, 4), typeof(TriggerBanter)).GetComponent<TriggerBanter>();
            // Casey starts the banter; its first line is said by the Sphynx, and the second names
            // no speaker.
            banter.triggeredBy = new[] { QuipActor.Casey };
            banter.banter = new List<Quip> { new Quip { textKey = "b1", saidBy = QuipActor.Sphynx }, new Quip { textKey = "b2" } };
        });
        Put(sphynx, -10, 0.5f);
        Run(0.1f);
        Assert.Equal(V(-10, 1), sphynx.InjuryResetPosition);
        Put(casey, 10, 1);
        Run(0.1f);
        // Her x must be 12 to one decimal place.
        Assert.Equal(12, At(sphynx).x, 1);
        Put(casey, 30, 1);
        Run(0.1f);
        Assert.Equal("hello", casey.GetComponent<WordBubble>().Text);
        Put(casey, 40, 1);
        Run(0.1f);
        DeathQuipPanel quips = DeathQuipPanel.GetInstance;
        Assert.Same(Panels.quipPanelController, Panels.currentPanelController);
        // The first line shows with the Sphynx's face, the second sprite name, and the banter zone
        // is gone.
        Assert.Equal("b1", quips.quipLocalizer.key);
        Assert.Equal("SphynxFace", quips.quipSprite.spriteName);
        Assert.Null(GameObject.Find("Banter"));
        quips.ContinueBanter();
        Assert.Equal("b2", quips.quipLocalizer.key);
        quips.ContinueBanter();
        Run(0.1f);
        // After the last line the HUD page is current again.
        Assert.Same(Panels.hudPanelController, Panels.currentPanelController);
    }
}
