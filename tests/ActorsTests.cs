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
    /// sends OnTriggerEnter/Stay/Exit to the box and to each body whose collider overlaps it.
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
                foreach (Rigidbody rb in (Rigidbody[])FindObjectsOfType(typeof(Rigidbody)))
                {
                    Collider body = rb.collider;
                    if (body == null || rb.gameObject == gameObject || self == null) continue;
                    string message = body.bounds.Intersects(self.bounds) ? inside.Add(body) ? "OnTriggerEnter" : "OnTriggerStay"
                        : inside.Remove(body) ? "OnTriggerExit" : null;
                    if (message == null) continue;
                    SendMessage(message, body, SendMessageOptions.DontRequireReceiver);
                    if (body != null) body.SendMessage(message, self, SendMessageOptions.DontRequireReceiver);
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
        if (shelf == null) { shelf = new GameObject("Prefabs"); shelf.SetActive(false); }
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
            var managers = new GameObject("Managers");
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

            new GameObject("SceneLevelRoot").AddComponent<SceneLevelRoot>().sceneType = SceneType.Normal;
            Solid("Floor", new Vector3(0, -0.5f, 0), new Vector3(200, 1, 4), Vector3.up);
            casey = Hero<ActorCasey>("Casey", new Vector3(0, 1, 0), 2f, QuipActor.Casey, driven == "Casey").GetComponent<ActorCasey>();
            sphynx = Hero<ActorSphynx>("Sphynx", new Vector3(-3, 0.5f, 0), 1f, QuipActor.Sphynx, driven == "Sphynx").GetComponent<ActorSphynx>();
            more?.Invoke();
        });
        Application.LoadLevel("Level1");
        PlayerLoop.Run(0.2f);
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
        hands.GetComponent<Collider>().isTrigger = true;
        var weapon = Child(mount, who == QuipActor.Casey ? "Baton" : "Claws", typeof(Rigidbody), typeof(BoxCollider)).AddComponent<WeaponItem>();
        weapon.code = ProgressCode.CaseyBaton;
        weapon.targetTypes = new[] { who == QuipActor.Casey ? TargetType.CaseyMonster : TargetType.SphynxMonster };
        weapon.GetComponent<Collider>().isTrigger = true;
        weapon.rigidbody.isKinematic = true;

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
            c.nightVision = new[] { Child(go, "NightVision", typeof(Light)).AddComponent<LightTweenToggle>() };
            c.CorpsePrefab = CaseyCorpsePrefab();
            Child(model, "Casey_mesh_baton", typeof(MeshRenderer));
            Child(model, "GoldBaton", typeof(MeshRenderer));
        }
        else
        {
            var s = (ActorSphynx)(ActorPlayerChar)actor;
            hands.AddComponent<SphynxUnequipped>().targetTypes = new[] { TargetType.SphynxHandles, TargetType.Sandy };
            hands.AddComponent<Digging>().targetTypes = new[] { TargetType.Sandy };
            s.nightVision = new[] { Child(go, "NightVision", typeof(Light)).AddComponent<LightTweenToggle>() };
            s.DiggingParticles = Prefab("DigDust", typeof(ParticleSystem));
            s.DeathCloud = Prefab("DeathCloud");
        }
        actor.unequippedItem = hands.GetComponent<Unequipped>();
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

    static string Clip(Actor actor)
    {
        foreach (AnimationState s in actor.AnimationComponent) if (s.enabled) return s.name;
        return null;
    }

    static void Hold(KeyCode key, float seconds)
    {
        PlayerLoop.PressKey(key);
        PlayerLoop.Run(seconds);
        PlayerLoop.ReleaseKey(key);
    }

    [Fact]
    public void CaseyRunsAndJumpsHigherWhileJumpIsHeld()
    {
        Level();
        Hold(KeyCode.RightArrow, 0.5f);
        Assert.True(casey.transform.position.x > 1f, "ran to " + casey.transform.position.x);
        Assert.Equal("Run", Clip(casey));
        PlayerLoop.Run(0.5f);

        float Peak(float held)
        {
            float y0 = casey.transform.position.y, top = y0;
            PlayerLoop.PressKey(KeyCode.Alpha1);
            for (float t = 0; t < 1.5f; t += 1f / 60)
            {
                if (t >= held) PlayerLoop.ReleaseKey(KeyCode.Alpha1);
                PlayerLoop.Step();
                top = Math.Max(top, casey.transform.position.y);
            }
            return top - y0;
        }
        float tapped = Peak(0.05f), held = Peak(1f);
        Assert.True(tapped > 1f && held > tapped + 0.5f, "tapped " + tapped + ", held " + held);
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
        casey.transform.position = new Vector3(0, 9, 0);
        PlayerLoop.Run(1.5f);

        Assert.Equal(8, casey.Lives);
        Assert.Equal("x 8", HUDPanel.GetInstance.labelLives.text);
        Assert.Equal(1, Progress("CaseyDeaths", "Falling"));
        Assert.NotNull(GameObject.Find("CaseyCorpse(Clone)"));
        Assert.True(casey.transform.position.z < -50, "parked at " + casey.transform.position);

        PlayerLoop.Run(2f);
        Assert.Equal(new Vector3(0, 1, 0), casey.ResetPosition);
        Assert.True((casey.transform.position - casey.ResetPosition).magnitude < 0.1f, "respawned at " + casey.transform.position);
        Assert.True(casey.IsInvulnerable);
        Assert.Same(PanelManager.GetInstance.quipPanelController, PanelManager.GetInstance.currentPanelController);
        casey.OnAttack(new Attackable.AttackInfo { Damage = 1, DeathTypeFromAttack = DeathType.Eaten });
        Assert.Equal(8, casey.Lives);

        PlayerLoop.Run(3f);
        Assert.False(casey.IsInvulnerable);
        casey.OnAttack(new Attackable.AttackInfo { Damage = 1, DeathTypeFromAttack = DeathType.Eaten });
        Assert.Equal(7, casey.Lives);
        Assert.Equal(1, Progress("CaseyDeaths", "Eaten"));
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void CaseyDrownsAndAfterTheSwimAHighFallStillKills()
    {
        Level(more: () => Zone("Water", new Vector3(12, 2, 0), new Vector3(4, 4, 4), typeof(Water)));
        casey.transform.position = new Vector3(12, 2, 0);
        PlayerLoop.Run(8.5f);
        Assert.Equal(9, casey.Lives);
        Assert.Equal("Fall", Clip(casey));
        PlayerLoop.Run(1f);
        Assert.Equal(8, casey.Lives);
        Assert.Equal(1, Progress("CaseyDeaths", "Drowning"));

        PlayerLoop.Run(11f);
        Assert.False(casey.Walker.Underwater);
        casey.transform.position = new Vector3(0, 9, 0);
        PlayerLoop.Run(1.5f);
        Assert.Equal(1, Progress("CaseyDeaths", "Falling"));
        Assert.Equal(7, casey.Lives);
    }
}
