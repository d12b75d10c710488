using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Heroes, enemies, items, hazards and trigger zones, in a level built as a scene holds them.</summary>
public class ActorsTests : EngineTest
{
    static ActorCasey casey;
    static ActorSphynx sphynx;
    static GameObject shelf;
    static SceneLevelRoot levelRoot;

    /// <summary>
    /// Stands in for the engine's contact solver at one solid box: after each physics step it holds
    /// the bodies that reach it at its face (normal points out of that face) and sends them, and
    /// their LevelDetectors, the collision and trigger messages the engine would send.
    /// </summary>
    class SolidFace : MonoBehaviour
    {
        public Vector3 normal = Vector3.up;
        readonly HashSet<Collider> touching = new HashSet<Collider>();

        void Start() { StartCoroutine(Contacts()); }

        IEnumerator Contacts()
        {
            for (; ; )
            {
                yield return new WaitForFixedUpdate();
                Collider self = collider;
                Bounds solid = self.bounds;
                solid.Expand(0.02f);
                foreach (Rigidbody rb in (Rigidbody[])FindObjectsOfType(typeof(Rigidbody)))
                {
                    Collider body = rb.collider;
                    if (body == null || body.isTrigger || rb.gameObject == gameObject) continue;
                    bool now = body.bounds.Intersects(solid) && !rb.isKinematic;
                    if (now)
                    {
                        int a = normal.x != 0 ? 0 : normal.y != 0 ? 1 : 2;
                        float s = normal[a], pen = s > 0 ? self.bounds.max[a] - body.bounds.min[a] : body.bounds.max[a] - self.bounds.min[a];
                        if (pen > 0) rb.transform.position += normal * pen;
                        Vector3 v = rb.velocity;
                        if (v[a] * s < 0) { v[a] = 0; rb.velocity = v; }
                        var hit = new Collision(self, Vector3.zero, new ContactPoint(body.transform.position, normal, body, self));
                        if (touching.Add(body))
                        {
                            rb.SendMessage("OnCollisionEnter", hit, SendMessageOptions.DontRequireReceiver);
                            foreach (var d in rb.GetComponentsInChildren<LevelDetector>()) d.SendMessage("OnTriggerEnter", self);
                        }
                        rb.SendMessage("OnCollisionStay", hit, SendMessageOptions.DontRequireReceiver);
                    }
                    else if (touching.Remove(body))
                    {
                        rb.SendMessage("OnCollisionExit", new Collision(self, Vector3.zero), SendMessageOptions.DontRequireReceiver);
                        foreach (var d in rb.GetComponentsInChildren<LevelDetector>()) d.SendMessage("OnTriggerExit", self);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stands in for the engine's trigger detection at one trigger box: after each physics step it
    /// sends OnTriggerEnter/Stay/Exit to the box and to each collider of a body that overlaps it.
    /// </summary>
    class TriggerZone : MonoBehaviour
    {
        readonly HashSet<Collider> inside = new HashSet<Collider>();

        void Start() { StartCoroutine(Triggers()); }

        IEnumerator Triggers()
        {
            for (; ; )
            {
                yield return new WaitForFixedUpdate();
                Collider self = collider;
                foreach (Collider other in (Collider[])FindObjectsOfType(typeof(Collider)))
                {
                    if (self == null || !self.enabled) break;
                    if (other.gameObject == gameObject || (other.attachedRigidbody == null && self.attachedRigidbody == null)) continue;
                    string message = other.enabled && other.bounds.Intersects(self.bounds) ? inside.Add(other) ? "OnTriggerEnter" : "OnTriggerStay"
                        : inside.Remove(other) ? "OnTriggerExit" : null;
                    if (message == null) continue;
                    SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
                    if (other != null && self != null) other.SendMessage(message, self, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    static GameObject Zone(string name, Vector3 position, Vector3 size, params Type[] components)
    {
        var go = Box(name, position, size);
        go.collider.isTrigger = true;
        foreach (Type t in components) go.AddComponent(t);
        go.AddComponent<TriggerZone>();
        return go;
    }

    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.parent = parent.transform;
        go.transform.localPosition = Vector3.zero;
        return go;
    }

    /// <summary>An object kept inactive on a shelf, to be handed to the game as a prefab.</summary>
    static GameObject Prefab(string name, params Type[] components)
    {
        if (shelf == null) { shelf = new GameObject("Prefabs"); shelf.SetActive(false); UnityEngine.Object.DontDestroyOnLoad(shelf); }
        return Child(shelf, name, components);
    }

    static GameObject Box(string name, Vector3 position, Vector3 size, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.position = position;
        (go.GetComponent<BoxCollider>() ?? go.AddComponent<BoxCollider>()).size = size;
        return go;
    }

    static GameObject Solid(string name, Vector3 position, Vector3 size, Vector3 normal)
    {
        var go = Box(name, position, size);
        go.AddComponent<SolidFace>().normal = normal;
        return go;
    }

    static T Page<T>(PanelManager panels, string name, bool active = false) where T : PanelController
    {
        var page = new GameObject(name, typeof(UIPanel));
        page.transform.parent = panels.transform;
        page.SetActive(active);
        var controller = Child(panels.gameObject, name + "Controller").AddComponent<T>();
        controller.panelName = name;
        return controller;
    }

    /// <summary>
    /// What a level holds for the heroes: the managers, the UI pages the deaths open, the level
    /// root, the floor, Casey and the Sphynx. The one named in driven reads the keyboard.
    /// </summary>
    static void Level(string driven = "Casey", Action more = null)
    {
        PlayerLoop.RegisterLevel("Level1", () =>
        {
            var root = new GameObject("SceneLevelRoot");
            root.SetActive(false);
            (levelRoot = root.AddComponent<SceneLevelRoot>()).sceneType = SceneType.Normal;
            if (SceneLoadManager.GetInstance != null) { Built(driven, more); return; }
            var managers = new GameObject("Managers");
            UnityEngine.Object.DontDestroyOnLoad(managers);
            foreach (Type t in new[] { typeof(SceneLoadManager), typeof(InventoryManager), typeof(AchievementsManager),
                typeof(ProgressManager), typeof(MusicSystem), typeof(ReportingManager) })
                Child(managers, t.Name, t);
            var sound = Child(managers, "SoundSystem", typeof(AudioSource)).AddComponent<SoundSystem>();
            sound.SoundSource = sound.audio;
            MusicSystem.GetInstance.Tracks = new List<MusicSystem.MusicTrack>();
            Child(managers, "Main Camera", typeof(Camera)).AddComponent<GameCamera>().tag = "MainCamera";

            var panels = Child(managers, "UI Root (2D)").AddComponent<PanelManager>();
            panels.panelParent = panels.transform;
            panels.hudPanelController = Page<HUDPanelController>(panels, "HUD");
            var hud = panels.transform.Find("HUD").gameObject.AddComponent<HUDPanel>();
            hud.labelLives = Child(hud.gameObject, "Lives", typeof(UILabel)).GetComponent<UILabel>();
            hud.spriteLives = Child(hud.gameObject, "Face", typeof(UISprite)).GetComponent<UISprite>();
            panels.deathPanelController = Page<PanelController>(panels, "Death");
            panels.quipPanelController = Page<PanelController>(panels, "Quip", true);
            var quip = panels.transform.Find("Quip").gameObject.AddComponent<DeathQuipPanel>();
            quip.quipLocalizer = Child(quip.gameObject, "Text", typeof(UILocalize)).GetComponent<UILocalize>();
            quip.quipSprite = Child(quip.gameObject, "Face", typeof(UISprite)).GetComponent<UISprite>();
            quip.spriteNames = new[] { "CaseyFace", "SphynxFace" };
            quip.deathQuips = new DeathQuip[0];
            panels.pausePanelController = Page<ActorLockedPanelController>(panels, "Pause");
            panels.radialMenuPanelController = Page<RadialMenuPanelController>(panels, "RadialMenu");
            panels.achievementUnlockedPanelController = Page<AchievementUnlockedPanelController>(panels, "AchievementUnlocked");

            Built(driven, more);
        });
        Application.LoadLevel("Level1");
        Run(0.2f);
    }

    static void Built(string driven, Action more)
    {
        Solid("Floor", V(0, -0.5f, 0), V(200, 1, 4), Vector3.up);
        casey = Hero<ActorCasey>("Casey", V(0, 1, 0), 2f, QuipActor.Casey, driven == "Casey").GetComponent<ActorCasey>();
        sphynx = Hero<ActorSphynx>("Sphynx", V(-3, 0.5f, 0), 1f, QuipActor.Sphynx, driven == "Sphynx").GetComponent<ActorSphynx>();
        more?.Invoke();
        levelRoot.checkpoints = ((TriggerCheckpoint[])UnityEngine.Object.FindObjectsOfType(typeof(TriggerCheckpoint))).OrderBy(c => c.transform.position.x).ToArray();
        levelRoot.gameObject.SetActive(true);
    }

    static GameObject Hero<T>(string name, Vector3 at, float height, QuipActor who, bool driven) where T : ActorPlayerChar
    {
        var go = new GameObject(name, typeof(Rigidbody), typeof(CapsuleCollider), typeof(WalkingCollider), typeof(DarkSensitive));
        go.transform.position = at;
        go.GetComponent<CapsuleCollider>().height = height;
        go.GetComponent<CapsuleCollider>().radius = height / 4;
        go.AddComponent<Gamepad_AndroidKeys>().Enabled = driven;
        go.AddComponent<GameCameraTarget>().Enabled = driven;
        var model = Child(go, "CharacterModel", typeof(Animation));
        Child(model, "FloorDetector", typeof(BoxCollider), typeof(LevelDetector));
        Child(model, "EdgeDetector", typeof(BoxCollider), typeof(LevelDetector));
        var body = Child(model, "Body", typeof(SkinnedMeshRenderer));
        var mount = Child(go, "ItemMount");
        var hands = Child(mount, "Hands", typeof(BoxCollider));
        hands.GetComponent<BoxCollider>().size = V(3, 2, 2);
        hands.GetComponent<Collider>().isTrigger = true;
        hands.AddComponent<TriggerZone>();
        var weapon = Child(mount, who == QuipActor.Casey ? "Baton" : "Claws", typeof(Rigidbody), typeof(BoxCollider), typeof(TriggerZone)).AddComponent<WeaponItem>();
        weapon.GetComponent<BoxCollider>().size = V(3, 2, 2);
        weapon.code = ProgressCode.CaseyBaton;
        weapon.targetTypes = new[] { who == QuipActor.Casey ? TargetType.CaseyMonster : TargetType.SphynxMonster };
        weapon.GetComponent<Collider>().isTrigger = true;
        weapon.rigidbody.isKinematic = true;

        var night = Child(go, "NightVision", typeof(Light)).AddComponent<LightTweenToggle>();
        night.light.enabled = false;
        T actor = go.AddComponent<T>();
        actor.quipActor = who;
        actor.currentWeapon = weapon;
        actor.itemMount = mount.transform;
        actor.BodyMaterial = body.GetComponent<SkinnedMeshRenderer>();
        actor.CostumeMaterials = Enum.GetValues(typeof(Costume)).Cast<Costume>()
            .Select(c => new CostumeMaterial { CostumeCode = c, BodyMaterial = new Material((Shader)null) { name = c.ToString() } }).ToList();
        actor.HorizontalMoveForce = 1f;
        actor.MaxHorizontalSpeed = 6f;
        actor.JumpImpulse = 12f;
        actor.JumpHoldForce = 0.5f;
        if (actor is ActorCasey c)
        {
            hands.AddComponent<Unequipped>().targetTypes = new[] { TargetType.CaseyHandles, TargetType.Corpse };
            c.WaterSpray = Child(go, "WaterSpray", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            c.RespawnSprayPrefab = Prefab("RespawnSpray");
            c.CorpsePrefab = CaseyCorpsePrefab();
            var light = c.flashLight = Child(go, "Flashlight", typeof(BoxCollider), typeof(Light), typeof(TriggerZone)).AddComponent<Flashlight>();
            light.GetComponent<BoxCollider>().size = V(40, 20, 10);
            light.code = ProgressCode.CaseyFlashLight;
            light.targetTypes = new[] { TargetType.LightSensitive };
            light.lightRef = light.GetComponent<Light>();
            light.lightModel = Child(light.gameObject, "Model");
            light.toggleObjects = c.flashLightAdditional = new GameObject[0];
            Child(model, "Casey_mesh_baton", typeof(MeshRenderer));
            Child(model, "GoldBaton", typeof(MeshRenderer));
        }
        else
        {
            var s = (ActorSphynx)(ActorPlayerChar)actor;
            hands.AddComponent<SphynxUnequipped>().targetTypes = new[] { TargetType.SphynxHandles, TargetType.Sandy };
            hands.AddComponent<Digging>().targetTypes = new[] { TargetType.Sandy };
            s.DiggingParticles = Prefab("DigDust", typeof(ParticleSystem));
            s.DeathCloud = Prefab("DeathCloud");
            s.InjuryResetPosition = at;
        }
        actor.unequippedItem = hands.GetComponent<Unequipped>();
        if (actor is ActorCasey k) k.nightVision = new[] { night }; else ((ActorSphynx)(ActorPlayerChar)actor).nightVision = new[] { night };
        return go;
    }

    /// <summary>Casey's corpse prefab: a ragdoll body, its platform and its costume material.</summary>
    static GameObject CaseyCorpsePrefab()
    {
        var corpse = Prefab("CaseyCorpse");
        corpse.tag = "Enemy";
        var body = Child(corpse, "Body", typeof(Rigidbody), typeof(BoxCollider), typeof(SkinnedMeshRenderer), typeof(CaseyCorpseCostumeMaterial));
        var target = body.AddComponent<CaseyCorpse>();
        target.targetTypes = new[] { TargetType.Corpse };
        typeof(CaseyCorpse).GetField("entireCorpse", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(target, corpse);
        Child(corpse, "Platform", typeof(BoxCollider));
        return corpse;
    }

    static string Clip(Component actor)
    {
        foreach (AnimationState s in actor.GetComponentInChildren<Animation>()) if (s.enabled) return s.name;
        return null;
    }

    static void Run(float seconds) { PlayerLoop.Run(seconds); }
    static void Tap(KeyCode key) { PlayerLoop.TapKey(key); }
    static void Step() { PlayerLoop.Step(); }
    static Vector3 V(float x, float y, float z = 0) { return new Vector3(x, y, z); }
    static T Find<T>() where T : UnityEngine.Object { return (T)UnityEngine.Object.FindObjectOfType(typeof(T)); }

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
        Assert.True(casey.transform.position.x > 1f);
        Assert.Equal("Run", Clip(casey));
        Run(0.5f);

        float Peak(float held)
        {
            float y0 = casey.transform.position.y, top = y0;
            PlayerLoop.PressKey(KeyCode.Alpha1);
            for (float t = 0; t < 1.5f; t += 1f / 60)
            {
                if (t >= held) PlayerLoop.ReleaseKey(KeyCode.Alpha1);
                Step();
                top = Math.Max(top, casey.transform.position.y);
            }
            return top - y0;
        }
        float tapped = Peak(0.05f), held = Peak(1f);
        Assert.True(tapped > 1f && held > tapped + 0.5f);
        Assert.Equal(9, casey.Lives);
        Assert.Empty(PlayerLoop.exceptions);
    }

    static int Progress(string category, string field)
    {
        return PlayerPrefs.GetInt("AchievementsManager.Progress." + category + "." + field, 0);
    }

    [Fact]
    public void CaseyDiesFromAHighFallLeavesACorpseAndRespawnsInvulnerable()
    {
        Level();
        casey.transform.position = V(0, 9, 0);
        Run(1.5f);

        Assert.Equal(8, casey.Lives);
        Assert.Equal("x 8", HUDPanel.GetInstance.labelLives.text);
        Assert.Equal(1, Progress("CaseyDeaths", "Falling"));
        Assert.NotNull(GameObject.Find("CaseyCorpse(Clone)"));
        Assert.True(casey.transform.position.z < -50);

        Run(2f);
        Assert.Equal(V(0, 1, 0), casey.ResetPosition);
        Assert.True((casey.transform.position - casey.ResetPosition).magnitude < 0.1f);
        Assert.True(casey.IsInvulnerable);
        Assert.Same(PanelManager.GetInstance.quipPanelController, PanelManager.GetInstance.currentPanelController);
        casey.OnAttack(new Attackable.AttackInfo { Damage = 1, DeathTypeFromAttack = DeathType.Eaten });
        Assert.Equal(8, casey.Lives);

        Run(3f);
        Assert.False(casey.IsInvulnerable);
        casey.OnAttack(new Attackable.AttackInfo { Damage = 1, DeathTypeFromAttack = DeathType.Eaten });
        Assert.Equal(7, casey.Lives);
        Assert.Equal(1, Progress("CaseyDeaths", "Eaten"));
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void CaseyDrownsAndAfterTheSwimAHighFallStillKills()
    {
        Level(more: () => Zone("Water", V(12, 2, 0), V(4, 4, 4), typeof(Water)));
        casey.transform.position = V(12, 2, 0);
        Run(8.5f);
        Assert.Equal(9, casey.Lives);
        Assert.Equal("Fall", Clip(casey));
        Run(1f);
        Assert.Equal(8, casey.Lives);
        Assert.Equal(1, Progress("CaseyDeaths", "Drowning"));

        Run(11f);
        Assert.False(casey.Walker.Underwater);
        casey.transform.position = V(0, 9, 0);
        Run(1.5f);
        Assert.Equal(1, Progress("CaseyDeaths", "Falling"));
        Assert.Equal(7, casey.Lives);
    }

    static ActorMummy Mummy(Vector3 at, int health = 1)
    {
        var go = new GameObject("Mummy", typeof(Rigidbody), typeof(CapsuleCollider), typeof(Attackable));
        go.transform.position = at;
        go.rigidbody.drag = 3;
        go.GetComponent<CapsuleCollider>().height = 2;
        go.AddComponent<Target>().targetTypes = new[] { TargetType.CaseyMonster };
        Child(go, "CharacterModel", typeof(Animation));
        Child(go, "CliffDetector", typeof(BoxCollider), typeof(LevelDetector));
        var mummy = go.AddComponent<ActorMummy>();
        mummy.Health = health;
        mummy.CorpsePrefab = Prefab("MummyCorpse", typeof(Rigidbody), typeof(BoxCollider));
        mummy.CorpsePrefab.tag = "Enemy";
        return mummy;
    }

    [Fact]
    public void MummyRisesChasesCaseyAndKillsHimOnContact()
    {
        ActorMummy mummy = null;
        Level(more: () => mummy = Mummy(V(6, 1, 0)));
        Run(1f);
        Assert.Equal("Spawn", Clip(mummy));
        Assert.True(mummy.rigidbody.isKinematic);
        Run(3f);
        Assert.Equal("Shuffle_armsUp", Clip(mummy));
        Assert.Equal(1, casey.CombatMode);
        Assert.True(mummy.transform.position.x < 5.5f);

        mummy.SendMessage("OnCollisionEnter", new Collision(casey.collider, Vector3.zero));
        Run(0.1f);
        Assert.Equal(8, casey.Lives);
        Assert.Equal(1, Progress("CaseyDeaths", "Eaten"));
    }

    [Fact]
    public void CaseysBatonKnocksAMummyBackThenKillsItIntoACorpse()
    {
        ActorMummy mummy = null;
        Level(more: () => mummy = Mummy(V(1.5f, 1, 0), health: 2));
        ProgressManager.GetInstance.SetProgressValue(ProgressCode.CaseyBaton, 1);
        Run(4f);
        Assert.Equal(1, casey.CombatMode);

        Tap(KeyCode.Alpha3);
        Run(0.1f);
        Assert.Equal("Baton_Single", Clip(casey));
        Assert.Equal("TakeHitDamage", Clip(mummy));
        Assert.True(mummy.rigidbody.velocity.x > 3f);

        Run(2.5f);
        Assert.True(mummy.transform.position.x < 3f);
        Tap(KeyCode.Alpha3);
        Run(0.1f);
        Assert.True(mummy == null);
        Assert.NotNull(GameObject.Find("MummyCorpse(Clone)"));
        Assert.Equal(1, Progress("MonsterDeath", "KillMummies"));
        Assert.Equal(0, casey.CombatMode);
        Assert.Equal(9, casey.Lives);
    }

    [Fact]
    public void HazardsKillWithTheirDeathTypeAndAMummyKilledWhileChasingLetsCaseyLeaveCombat()
    {
        ActorMummy mummy = null;
        Level(more: () => { mummy = Mummy(V(6, 1, 0)); Zone("Spikes", V(3.5f, 1, 0), V(1, 2, 4), typeof(TriggerDeath)); Zone("Bouncy", V(-20, 3), V(4, 6, 4), typeof(BouncyDeadlyRegion)); });
        Run(6f);
        Assert.True(mummy == null);
        Assert.Equal(1, Progress("MonsterDeath", "KillMummies"));
        Assert.Equal(0, casey.CombatMode);
        casey.transform.position = V(-20, 1);
        Run(0.2f);
        Assert.Equal(1, Progress("CaseyDeaths", "GasCloud"));
    }

    [Fact]
    public void AtNoLivesABronzeAnkhIsSpentOtherwiseTheLevelEndsInFinalDeath()
    {
        Level(more: () => Zone("Spikes", V(20, 1, 0), V(1, 2, 4), typeof(TriggerDeath)));
        PanelManager panels = PanelManager.GetInstance;
        InventoryManager.GetInstance.SetCount(InventoryCode.BronzeAnkh, 1);
        casey.SetLives(1);
        casey.transform.position = V(20, 1, 0);
        Run(5f);
        Assert.Equal(1, casey.Lives);
        Assert.Equal(0, InventoryManager.GetInstance.GetCount(InventoryCode.BronzeAnkh));
        Assert.Same(panels.hudPanelController, panels.currentPanelController);

        Run(6f);
        casey.transform.position = V(20, 1, 0);
        Run(2.5f);
        Assert.Equal(0, casey.Lives);
        Assert.Equal(2, Progress("CaseyDeaths", "Impaled"));
        Assert.Same(panels.deathPanelController, panels.currentPanelController);
        Assert.Equal("x 0", HUDPanel.GetInstance.labelLives.text);
    }

    [Fact]
    public void AGoldAnkhUsedOnHisCorpseBringsCaseyBackThere()
    {
        var ankh = Prefab("GoldAnkh", typeof(BoxCollider), typeof(TriggerZone)).AddComponent<GoldAnkh>();
        ankh.code = InventoryCode.GoldAnkh;
        ankh.isConsumable = true;
        ankh.targetTypes = new[] { TargetType.Corpse };
        ankh.GetComponent<BoxCollider>().size = V(6, 4, 4);
        PlayerLoop.AddResource("Items/GoldAnkh", ankh);
        Level();
        InventoryManager.GetInstance.SetCount(InventoryCode.GoldAnkh, 1);

        casey.transform.position = V(30, 9, 0);
        Run(12f);
        var corpse = Find<CaseyCorpse>().gameObject;
        Assert.Equal(8, casey.Lives);
        casey.transform.position = corpse.transform.position + Vector3.left + Vector3.up;

        var button = new GameObject("GoldAnkhButton").AddComponent<ItemButton>();
        button.localize = button.gameObject.AddComponent<UILocalize>();
        button.sprite = button.gameObject.AddComponent<UISprite>();
        button.quantityLabel = button.gameObject.AddComponent<UILabel>();
        button.InitializeUsing(ankh, casey);
        button.SendMessage("OnClick");
        Run(0.1f);
        Vector3 at = corpse.transform.position;
        Tap(KeyCode.Alpha4);
        Run(0.1f);

        Assert.Equal(9, casey.Lives);
        Assert.True(corpse == null && GameObject.Find("CaseyCorpse(Clone)") == null);
        Assert.True((casey.transform.position - at).magnitude < 1f);
        Assert.Equal(0, InventoryManager.GetInstance.GetCount(InventoryCode.GoldAnkh));
        Assert.Same(casey.unequippedItem, casey.currentlyUsing);
    }

    [Fact]
    public void SphynxRunsJumpsAndClimbsOnlyATaggedWall()
    {
        Level("Sphynx", () =>
        {
            Solid("Wall", V(2, 5, 0), V(1, 10, 4), Vector3.left).tag = ActorSphynx.SPHYNX_CLIMBABLE_TAG;
            Solid("PlainWall", V(-8, 5, 0), V(1, 10, 4), Vector3.right);
        });
        Hold(KeyCode.LeftArrow, 1.5f);
        Assert.True(sphynx.transform.position.y < 0.6f && sphynx.transform.position.x < -7.2f);
        Assert.Equal("Run", Clip(sphynx));

        PlayerLoop.PressKey(KeyCode.Alpha1);
        Run(0.2f);
        PlayerLoop.ReleaseKey(KeyCode.Alpha1);
        Assert.True(sphynx.transform.position.y > 1.5f);
        Assert.Equal("Jump", Clip(sphynx));
        Run(1f);

        Hold(KeyCode.RightArrow, 3f);
        PlayerLoop.PressKey(KeyCode.RightArrow);
        Run(0.5f);
        float y = sphynx.transform.position.y;
        Run(0.5f);
        Assert.True(sphynx.transform.position.y > y + 1f);
        Assert.Equal("Climb", Clip(sphynx));
        Assert.False(sphynx.rigidbody.useGravity);
        PlayerLoop.ReleaseKey(KeyCode.RightArrow);
        Tap(KeyCode.Alpha1);
        Run(0.3f);
        Assert.True(sphynx.rigidbody.useGravity);
        Assert.True(sphynx.transform.position.x < 1f);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void SphynxHangsFromARoofOnlyWithTheHangingItem()
    {
        Level("Sphynx", () => Solid("Roof", V(-3, 3, 0), V(6, 1, 4), Vector3.down).tag = ActorSphynx.SPHYNX_ROOF_CLIMBABLE_TAG);
        Hold(KeyCode.Alpha1, 0.5f);
        Run(1f);
        Assert.True(sphynx.transform.position.y < 0.6f);

        InventoryManager.GetInstance.SetCount(InventoryCode.Hanging, 1);
        Hold(KeyCode.Alpha1, 0.5f);
        Run(1f);
        Assert.True(sphynx.transform.position.y > 1.9f);
        Assert.Equal(-1f, sphynx.transform.Find("CharacterModel").localScale.y);
        Hold(KeyCode.LeftArrow, 0.4f);
        Assert.True(sphynx.transform.position.x < -4f && sphynx.transform.position.y > 1.9f);

        Tap(KeyCode.Alpha1);
        Run(1f);
        Assert.True(sphynx.transform.position.y < 0.6f);
        Assert.Equal(1f, sphynx.transform.Find("CharacterModel").localScale.y);
    }

    [Fact]
    public void SphynxRidesCaseysHeadAndJumpsFromIt()
    {
        Level("Sphynx", () => Child(casey.gameObject, "HeadGrab", typeof(BoxCollider), typeof(TriggerSphynxHeadGrab), typeof(TriggerZone))
            .transform.localPosition = Vector3.up * 1.5f);
        casey.transform.Find("HeadGrab").collider.isTrigger = true;
        sphynx.transform.position = V(0, 3, 0);
        Run(0.5f);
        Assert.True(sphynx.IsInClingToTransformMode());
        Assert.Equal("HeadBalance", Clip(sphynx));
        casey.transform.position += Vector3.right * 0.05f;
        Run(0.1f);
        Assert.True((sphynx.transform.position - casey.transform.Find("HeadGrab").position).magnitude < 0.01f);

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
            sand = Box("Sand", V(-2, 0.5f, 0), Vector3.one);
            var dig = Box("DigHere", V(-2, 0.5f, 0), Vector3.one).AddComponent<SphynxDigRegion>();
            dig.targetTypes = new[] { TargetType.Sandy };
            dig.objectToDig = sand;
        });
        Tap(KeyCode.Alpha4);
        Run(1.5f);
        Assert.False(sand == null);

        InventoryManager.GetInstance.SetCount(InventoryCode.Digging, 1);
        Tap(KeyCode.Alpha4);
        Run(0.3f);
        Assert.True(sphynx.IsDigging);
        Assert.Equal("Dig", Clip(sphynx));
        Run(1f);
        Assert.True(sand == null);
        Assert.False(sphynx.IsDigging);
        Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(ParticleSystem)).Where(p => p.name == "DigDust(Clone)"));
    }

    static GasCloud GasCloud(Vector3 at)
    {
        var puff = Prefab("Gas", typeof(BoxCollider), typeof(TriggerZone));
        puff.collider.isTrigger = true;
        var burns = puff.AddComponent<Combustable>();
        burns.targetTypes = new[] { TargetType.Combustable };
        burns.GetComponent<Target>().targetTypes = new[] { TargetType.Combustable };
        puff.AddComponent<Gas>().visibleGas = Child(puff, "Visible");
        var cloud = Zone("GasCloud", at, Vector3.one).AddComponent<GasCloud>();
        cloud.gasPrefab = puff;
        return cloud;
    }

    static Combustable Burnable(GameObject on, Vector3 at, bool burning = false, float incinerate = 6f)
    {
        var go = on.name == "Crate" ? on : Child(on, "Burnable", typeof(BoxCollider));
        go.transform.position = at;
        go.collider.isTrigger = go != on;
        var fire = go.AddComponent<Combustable>();
        fire.targetTypes = new[] { TargetType.Combustable, TargetType.Water };
        fire.GetComponent<Target>().targetTypes = new[] { TargetType.Combustable };
        fire.isPlayer = on.GetComponent<ActorPlayerChar>() != null;
        fire.isBurning = burning;
        fire.secondsToIncinerate = incinerate;
        go.AddComponent<TriggerZone>();
        return fire;
    }

    [Fact]
    public void GasFireSteamAndDeepWaterInjureTheSphynxAndSheRespawnsAtHerResetPoint()
    {
        var zones = new List<GameObject>();
        Level("Sphynx", () =>
        {
            zones.Add(GasCloud(V(10, 2, 0)).gameObject);
            zones.Add(Box("Crate", V(20, 0.5f, 0), Vector3.one));
            Burnable(zones[1], zones[1].transform.position, burning: true, incinerate: 0f);
            Burnable(sphynx.gameObject, sphynx.transform.position, incinerate: 1f);
            zones.Add(Zone("Steam", V(30, 1, 0), V(2, 2, 4), typeof(Steam)));
            zones.Add(Zone("Water", V(40, 1, 0), V(4, 2, 4), typeof(Water)));
            zones.Add(Zone("Bouncy", V(50, 3), V(4, 6, 4), typeof(BouncyDeadlyRegion)));
        });
        int injuries = 0;
        sphynx.OnInjure += (o, e) => injuries++;
        foreach (GameObject zone in zones)
        {
            sphynx.transform.position = zone.transform.position + Vector3.left * 0.5f;
            for (int i = 0; i < 150 && sphynx.transform.position.x > -500; i++) Step();
            Assert.True(sphynx.transform.position.x < -500, zone.name);
            Run(4f);
            Assert.True((sphynx.transform.position - V(-3, 0.5f, 0)).magnitude < 0.1f);
        }
        Assert.True(injuries >= 4);
        Assert.Equal(9, casey.Lives);
    }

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
        Assert.Equal(new[] { true, false, true }, parts.Select(p => p.enabled));
        Assert.Equal("StandardSphynx", sphynx.BodyMaterial.sharedMaterial.name);
        Assert.Equal(Costume.StandardSphynx, ActorSphynx.GetActiveCostume());

        ActorCasey.SetActiveCostume(Costume.EgyptianCasey);
        ActorSphynx.SetActiveCostume(Costume.CopSphynx);
        Assert.Equal(new[] { false, true, false }, parts.Select(p => p.enabled));
        Assert.Equal("EgyptianCasey", casey.BodyMaterial.sharedMaterial.name);
        Assert.Equal("CopSphynx", sphynx.BodyMaterial.sharedMaterial.name);
        Assert.Equal((int)Costume.EgyptianCasey, PlayerPrefs.GetInt("Costume.Casey.current"));

        casey.transform.position = V(0, 9, 0);
        Run(1.5f);
        Assert.Equal("EgyptianCasey", Find<CaseyCorpse>().renderer.sharedMaterial.name);
    }

    static GameObject Enemy(string name, Vector3 at, TargetType type, params Type[] components)
    {
        var go = new GameObject(name, new[] { typeof(Rigidbody), typeof(CapsuleCollider), typeof(Attackable) }.Concat(components).ToArray());
        go.transform.position = at;
        go.AddComponent<Target>().targetTypes = new[] { type };
        Child(go, "CharacterModel", typeof(Animation));
        return go;
    }

    [Fact]
    public void ScarabClimbsOutWalksChasesAndHurtsTheSphynxAndDiesToHerClaws()
    {
        ActorScarab scarab = null;
        Level("Sphynx", () =>
        {
            scarab = Enemy("Scarab", V(-12, 0.5f, 0), TargetType.SphynxMonster, typeof(WalkingCollider)).AddComponent<ActorScarab>();
            scarab.GetComponent<CapsuleCollider>().height = 1;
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

        scarab.SendMessage("OnCollisionStay", new Collision(sphynx.collider, Vector3.zero));
        Assert.True(sphynx.rigidbody.velocity.y > 7f);
        Run(0.5f);
        sphynx.rigidbody.velocity = Vector3.zero;
        scarab.SendMessage("OnCollisionStay", new Collision(sphynx.collider, Vector3.zero));
        Assert.True(sphynx.rigidbody.velocity.y < 1f);

        Run(1.5f);
        scarab.transform.position = sphynx.transform.position + Vector3.left;
        Run(0.1f);
        Tap(KeyCode.Alpha3);
        Run(0.1f);
        Assert.True(scarab == null);
        Assert.Equal(1, Progress("MonsterDeath", "KillScarabs"));
    }

    [Fact]
    public void AHexDollsGhostEatsACorpseIsFrozenByTheFlashlightAndDiesWhenTheDollIsSmashed()
    {
        HexDoll doll = null;
        Flashlight light = null;
        Level(more: () =>
        {
            Zone("Dark", V(0, 5, 0), V(100, 20, 10), typeof(TriggerTheDark));
            var ghost = Prefab("Ghost", typeof(Rigidbody), typeof(BoxCollider), typeof(MeshRenderer));
            ghost.AddComponent<Target>().targetTypes = new[] { TargetType.LightSensitive };
            var g = ghost.AddComponent<Ghost>();
            g.ColoredSkin = ghost.renderer;
            Child(ghost, "Model", typeof(Animation));
            var senses = Child(ghost, "Senses", typeof(BoxCollider), typeof(TriggerZone));
            senses.GetComponent<BoxCollider>().size = V(30, 30, 10);
            senses.collider.isTrigger = true;
            (g.corpseDetector = senses.AddComponent<TargetDetector>()).targetTypes = new[] { TargetType.Corpse };
            doll = Box("HexDoll", V(12, 1.5f, 0), Vector3.one, typeof(Attackable)).AddComponent<HexDoll>();
            doll.gameObject.AddComponent<Target>().targetTypes = new[] { TargetType.CaseyMonster };
            doll.PrefabToSpawn = ghost;
            UnityEngine.Object.Instantiate(casey.CorpsePrefab, V(16, 1, 0), Quaternion.identity);
            (light = casey.flashLight).secondsToDrain = 1;
        });
        var spawned = Find<Ghost>();
        Assert.Same(doll, spawned.hexDoll);
        Run(4f);
        Assert.Equal(GhostState.CorpseFocused, spawned.ghostState);
        Assert.Equal("Consume", Clip(spawned));

        ProgressManager.GetInstance.SetProgressValue(ProgressCode.CaseyFlashLight, 1);
        Run(3.5f);
        Assert.False(light.lightRef.enabled);
        for (int i = 0; i < 120 && !light.lightRef.enabled; i++) Step();
        Step();
        Assert.Equal(GhostState.Frozen, spawned.ghostState);
        Assert.Equal("Stun", Clip(spawned));
        Assert.True(Progress("MonsterDeath", "StunGhosts") >= 1);
        Run(1.2f);
        Assert.False(light.lightRef.enabled);

        ProgressManager.GetInstance.SetProgressValue(ProgressCode.CaseyBaton, 1);
        casey.transform.position = V(11, 1, 0);
        Run(0.1f);
        Tap(KeyCode.Alpha3);
        Run(0.5f);
        Assert.True(doll == null && spawned == null);
        Assert.Equal(1, Progress("MonsterDeath", "KillHexDolls"));
        Assert.Equal(1, ProgressManager.GetInstance.GetLevelProgressValue(ProgressCode.SmashedSmashables));
        Assert.Equal(1, ProgressManager.GetInstance.GetLevelProgressValue(ProgressCode.IlluminatedGhosts));
    }

    static T Item<T>(string name, Vector3 at, float size, params TargetType[] types) where T : UsableItem
    {
        var go = name.StartsWith("Items/") ? Prefab(name.Substring(6), typeof(BoxCollider)) : Box(name, at, V(size, size, 4), typeof(Rigidbody));
        go.transform.position = at;
        go.GetComponent<BoxCollider>().size = V(size, size, 4);
        go.collider.isTrigger = name.StartsWith("Items/");
        go.AddComponent<TriggerZone>();
        var item = go.AddComponent<T>();
        item.targetTypes = types;
        if (item is InventoryItem i) { i.code = (InventoryCode)Enum.Parse(typeof(InventoryCode), go.name); i.isConsumable = true; PlayerLoop.AddResource(name, item); }
        else go.AddComponent<Target>().targetTypes = new[] { TargetType.CaseyHandles };
        return item;
    }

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

    [Fact]
    public void CrowbarAndFlareSpendTheirStoredCountsOnAJammedDoorAndAGasCloudThatExplodes()
    {
        var crowbar = Item<Crowbar>("Items/Crowbar", V(0, 0), 6, TargetType.JammedDoor);
        var flare = Item<Flare>("Items/Flare", V(0, 0), 6, TargetType.Combustable);
        GameObject door = null, corpse = null;
        ActorMummy mummy = null;
        Level(more: () =>
        {
            (door = Box("Door", V(-1.5f, 1), V(1, 2, 4))).AddComponent<Target>().targetTypes = new[] { TargetType.JammedDoor };
            GasCloud(V(4, 1));
            mummy = Mummy(V(5, 1));
            corpse = UnityEngine.Object.Instantiate(casey.CorpsePrefab, V(6, 1), Quaternion.identity) as GameObject;
        });
        InventoryManager.GetInstance.SetCount(InventoryCode.Crowbar, 2);
        InventoryManager.GetInstance.SetCount(InventoryCode.Flare, 1);
        Choose(casey, crowbar);
        Tap(KeyCode.Alpha4);
        Assert.Equal("Crowbar_smash", Clip(casey));
        Run(1.2f);
        Assert.True(door == null);
        Assert.Equal(1, PlayerPrefs.GetInt("InventoryManager.Crowbar.count`"));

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
            key = Item<KeyItem>("Key", V(1, 1), 3, TargetType.Door);
            door = Box("Door", V(12, 1), V(1, 2, 4), typeof(Switchable)).AddComponent<DoorTarget>();
            other = Box("OtherDoor", V(-12, 1), V(1, 2, 4), typeof(Switchable)).AddComponent<DoorTarget>();
            foreach (var d in new[] { door, other }) { d.targetTypes = new[] { TargetType.Door }; d.switchable = d.GetComponents<Switchable>(); }
            other.keys = new[] { Item<KeyItem>("OtherKey", V(-30, 1), 1) };
            Item<OilCan>("OilCan", V(31, 1), 3, TargetType.Greaseable);
            (crate = Box("Crate", V(32, 1), V(1, 1, 1), typeof(MetalCrate)).GetComponent<MetalCrate>()).targetTypes = new[] { TargetType.Greaseable };
            crate.rigidbody.isKinematic = true;
        });
        Tap(KeyCode.Alpha4);
        Assert.Same(key, casey.currentlyUsing);
        Assert.Same(casey.itemMount, key.transform.parent);
        casey.transform.position = V(6, 1);
        Run(0.2f);
        Tap(KeyCode.Alpha4);
        Assert.Same(casey.unequippedItem, casey.currentlyUsing);
        Assert.True(key.rigidbody.useGravity && key.transform.position.x > 5);

        Tap(KeyCode.Alpha4);
        Assert.Same(key, casey.currentlyUsing);
        casey.transform.position = V(-11, 1);
        Run(0.2f);
        Tap(KeyCode.Alpha4);
        Assert.False(other.GetComponent<Switchable>().SwitchedOn);
        casey.transform.position = V(11, 1);
        Run(0.2f);
        Tap(KeyCode.Alpha4);
        Assert.True(door.GetComponent<Switchable>().SwitchedOn);
        Run(0.1f);
        Assert.True(key == null);

        casey.transform.position = V(30, 1);
        Run(0.2f);
        Tap(KeyCode.Alpha4);
        Tap(KeyCode.Alpha4);
        Assert.False(crate.rigidbody.isKinematic);
        Assert.Same(casey.unequippedItem, casey.currentlyUsing);
    }

    [Fact]
    public void AFlashlightPickupAutoEquipsCountsOnceAndLightsCaseysFlashlightWhoeverTakesIt()
    {
        var pickups = new List<Flashlight>();
        Level("Sphynx", () =>
        {
            foreach (float x in new[] { -3.5f, 0.5f })
            {
                var pickup = Item<Flashlight>("FlashlightPickup", V(x, 1), 1);
                pickup.usableOnlyVersion = false;
                pickup.code = ProgressCode.CaseyFlashLight;
                pickup.lightRef = pickup.gameObject.AddComponent<Light>();
                pickup.gameObject.AddComponent<AutoEquip>().ForSphynx = pickup.gameObject.AddComponent<AutoEquip>().ForCasey = true;
                pickups.Add(pickup);
            }
        });
        Run(0.3f);
        Assert.True(pickups.All(p => p == null));
        Assert.Equal(1, ProgressManager.GetInstance.GetLevelProgressValue(ProgressCode.CaseyFlashLight));
        Assert.True(casey.flashLight.lightModel.activeSelf);
        Assert.Same(sphynx.unequippedItem, sphynx.currentlyUsing);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void ACheckpointSetsBothRespawnPointsSavesSelectsItsIdolAndRefillsLivesAndALoadStartsThereAgain()
    {
        Switchable idol = null;
        Level(more: () =>
        {
            Zone("Start", V(-20, 1), V(1, 2, 4), typeof(TriggerCheckpoint));
            var cp = Zone("Checkpoint", V(10, 1), V(1, 2, 4), typeof(TriggerCheckpoint)).GetComponent<TriggerCheckpoint>();
            cp.CatIdol = Box("Idol", V(10, 3), Vector3.one, typeof(Switchable)).AddComponent<CatIdol>();
            cp.CatIdol.ThingToToggle = idol = cp.CatIdol.GetComponent<Switchable>();
        });
        casey.SetLives(4);
        casey.transform.position = V(10, 1);
        Run(0.1f);
        Assert.Equal(V(10, 1), casey.ResetPosition);
        Assert.Equal(V(10, 1), sphynx.InjuryResetPosition);
        Assert.Equal(1, ProgressManager.GetInstance.GetCheckpointID());
        Assert.True(idol.SwitchedOn);
        Assert.Equal(9, casey.Lives);

        SceneLoadManager.GetInstance.LoadLevel(LevelName.Level1);
        Run(0.5f);
        Assert.Equal(V(-20, 1), casey.ResetPosition);
        Assert.Equal(V(-20, 1), sphynx.InjuryResetPosition);
        sphynx.Injure();
        Run(2f);
        Assert.True((sphynx.transform.position - V(-20, 1)).magnitude < 0.5f);
    }

    [Fact]
    public void DarknessLightsEachHerosNightVisionAndDarkensTheSceneOnlyWhenBothAreInItWithMaterialsOfItsOwnLevel()
    {
        PlayerLoop.AddResource("TheDark", new Material((Shader)null) { name = "TheDark" });
        var textures = new Queue<Texture>(new[] { new Texture2D(1, 1), new Texture2D(1, 1) });
        Renderer wall = null;
        Level(more: () =>
        {
            Zone("Dark", V(20, 2), V(12, 6, 4), typeof(TriggerTheDark));
            wall = Child(levelRoot.gameObject, "Wall", typeof(MeshRenderer)).GetComponent<Renderer>();
            wall.sharedMaterial = new Material((Shader)null) { name = "Wall", mainTexture = textures.Dequeue() };
            wall.gameObject.AddComponent<TheDark>();
        });
        Light caseys = casey.nightVision[0].light, hers = sphynx.nightVision[0].light;
        casey.transform.position = V(20, 1);
        Run(1f);
        Assert.True(caseys.enabled && !hers.enabled);
        Assert.Equal(Color.white, RenderSettings.ambientLight);
        sphynx.transform.position = V(22, 1);
        Run(1f);
        Assert.True(hers.enabled);
        Assert.Equal(Color.black, RenderSettings.ambientLight);
        casey.transform.position = V(0, 1);
        Run(1f);
        Assert.False(caseys.enabled);
        Assert.Equal(Color.white, RenderSettings.ambientLight);

        Texture first = wall.sharedMaterial.mainTexture;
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
            foreach (float x in new[] { 10f, 10.9f, 11.8f })
                fires.Add(Burnable(Box("Crate", V(x, 0.5f), Vector3.one, typeof(Rigidbody)), V(x, 0.5f), x == 10, x == 10.9f ? 2f : 0f));
            fires.ForEach(f => f.rigidbody.isKinematic = true);
            Box("Pool", V(12.7f, 0.5f), Vector3.one, typeof(Water)).AddComponent<Target>().targetTypes = new[] { TargetType.Water };
        });
        Run(0.4f);
        Assert.Equal(new[] { true, false, false }, fires.Select(f => f.isBurning));
        Run(1f);
        Assert.True(fires[1].isBurning && fires[2].isBurning);
        Run(1.6f);
        Assert.True(fires[1] == null && fires[0].isBurning && !fires[2].isBurning);
    }

    [Fact]
    public void TriggerZonesMoveTheSphynxsRespawnTeleportTheOtherHeroAndStartTalkAndBanter()
    {
        var skin = ScriptableObject.CreateInstance<GUISkin>();
        skin.customStyles = new[] { new GUIStyle { name = "WordBubble" } };
        PlayerLoop.AddResource("MainGUISkin", skin);
        Level(more: () =>
        {
            Zone("Mini", V(-10, 1), V(1, 2, 4), typeof(TriggerSphynxMiniCheckpt));
            Zone("Teleport", V(10, 1), V(1, 2, 4), typeof(TriggerTeleport)).GetComponent<TriggerTeleport>().externalRespawnPoint = new GameObject("There").transform;
            GameObject.Find("There").transform.position = V(12, 1);
            var talk = Zone("Talk", V(30, 1), V(1, 2, 4), typeof(TriggerTalk)).GetComponent<TriggerTalk>();
            talk.TalkLine = "hello";
            talk.TriggeredBy = TriggerTalk.cr.Casey;
            var banter = Zone("Banter", V(40, 1), V(1, 2, 4), typeof(TriggerBanter)).GetComponent<TriggerBanter>();
            banter.triggeredBy = new[] { QuipActor.Casey };
            banter.banter = new List<Quip> { new Quip { textKey = "b1", saidBy = QuipActor.Sphynx }, new Quip { textKey = "b2" } };
        });
        sphynx.transform.position = V(-10, 0.5f);
        Run(0.1f);
        Assert.Equal(V(-10, 1), sphynx.InjuryResetPosition);
        casey.transform.position = V(10, 1);
        Run(0.1f);
        Assert.Equal(12, sphynx.transform.position.x, 1);
        casey.transform.position = V(30, 1);
        Run(0.1f);
        Assert.Equal("hello", casey.GetComponent<WordBubble>().Text);
        casey.transform.position = V(40, 1);
        Run(0.1f);
        DeathQuipPanel quips = DeathQuipPanel.GetInstance;
        Assert.Same(PanelManager.GetInstance.quipPanelController, PanelManager.GetInstance.currentPanelController);
        Assert.Equal("b1", quips.quipLocalizer.key);
        Assert.Equal("SphynxFace", quips.quipSprite.spriteName);
        Assert.Null(GameObject.Find("Banter"));
        quips.ContinueBanter();
        Assert.Equal("b2", quips.quipLocalizer.key);
        quips.ContinueBanter();
        Run(0.1f);
        Assert.Same(PanelManager.GetInstance.hudPanelController, PanelManager.GetInstance.currentPanelController);
    }
}
