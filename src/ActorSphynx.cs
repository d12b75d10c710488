/****************************** USINGS ******************************/
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/******************************** CODE ******************************/
public sealed class ActorSphynx : ActorPlayerChar
{
    /// <summary>
    /// Sound names the actor plays. Awake hands Jump to the base class as its jump sound.
    /// ClingToTransformMode plays JumpLandOnCasey when it starts and JumpOffCasey on the jump off.
    /// InjuredMode plays Die.
    /// </summary>
    [System.Serializable]
    public class SphynxSounds
    {
        [SoundName]
        public string                   Jump;
        [SoundName]
        public string                   JumpLand;
        [SoundName]
        public string                   JumpOffCasey;
        [SoundName]
        public string                   JumpLandOnCasey;
        [SoundName]
        public string                   Die;
    }

    private sealed class ClimbingMode : ISpecialMode
    {
        /// <summary>
        /// Set from Mathf.Sign of the wall normal's x, so it is 1 or -1 and points away from the
        /// wall.
        /// </summary>
        private float _climbingNormal;

        public ClimbingMode(ActorSphynx sphynx, float normalX)
        {
            sphynx.p_gravityOverride = true;
            sphynx.RB.useGravity = false;
            sphynx.RB.velocity = Vector3.zero;
            _climbingNormal = normalX;
        }

        public bool fixedUpdate(ActorSphynx sphynx, GamepadState padState)
        {
            // Pushing the stick toward the wall gives a positive x term, because x is multiplied
            // by -normal. That term is combined with the stick's vertical axis.
            float climbSpeed = VALVAVELMath.MaxMagnitude(-_climbingNormal * padState.leftStick.x, padState.leftStick.y);
            // The x part of -normal moves her into the wall at one unit per second while she
            // climbs at three times climbSpeed. For example, a wall normal of 1 gives an x
            // velocity of -1.
            sphynx.RB.velocity = new Vector3(-_climbingNormal, 3f * climbSpeed, 0f);
            if (padState.jump.pressed)
            {
                // This is added on top of the velocity just set. Returning false makes
                // exitSpecialMode run onExit and start the cooldown, so scanning cannot grab the
                // same wall at once.
                sphynx.RB.AddForce(
                    new Vector3(10f * _climbingNormal, 10f), ForceMode.VelocityChange
                );
                return false;
            }

            // With no wall contact she has climbed past its top or slid off its end. Only when she
            // is climbing upward is she launched toward the wall's side; for a normal of 1 that is
            // (-10, 10). Otherwise she keeps the climbing velocity.
            if (sphynx.Walker.WallCollision == null)
            {
                if (climbSpeed > 0f)
                    sphynx.RB.velocity = new Vector3(-10f * _climbingNormal, 10f);

                return false;
            }

            return true;
        }

        public void updateAnimation(ActorSphynx sphynx)
        {
            Transform tform = sphynx.transform.FindChild("CharacterModel");

            // The clip speed follows vertical velocity, so climbing down (for example y = -3 gives
            // speed -1.5) plays the clip backwards. When it runs back to the start, time jumps to
            // the end so the reversed loop continues.
            if (Mathf.Abs(sphynx.rigidbody.velocity.y) > 0f)
            {
                sphynx.AnimationComponent.CrossFade("Climb", 0.1f);
                AnimationState climbAnim = sphynx.AnimationComponent["Climb"];
                climbAnim.speed = 0.5f * sphynx.RB.velocity.y;
                if (sphynx.RB.velocity.y < 0f && climbAnim.time < 1e-09f)
                    climbAnim.time = climbAnim.length;
            }
            else
                sphynx.AnimationComponent.CrossFade("ClimbIdle", 0.1f);

            // The x scale of -normal turns the model to face the wall. onExit resets the scale to
            // one.
            tform.localScale = new Vector3(-_climbingNormal, 1f, 1f);
            tform.rotation = Quaternion.identity;
        }

        public void onExit(ActorSphynx sphynx)
        {
            sphynx.transform.FindChild("CharacterModel").localScale = Vector3.one;
            sphynx.RB.useGravity = true;
            sphynx.p_gravityOverride = false;
        }
    }

    private sealed class HangingMode : ISpecialMode
    {
        private bool _facingRight;
        /// <summary>
        /// These fixed steps are a grace period. The mode holds during them even before ceiling
        /// contact registers, but jump still ends it.
        /// </summary>
        private int _initCountdown;

        public HangingMode(ActorSphynx sphynx)
        {
            sphynx.p_gravityOverride = true;
            sphynx.RB.useGravity = false;
            // The upward speed of 1, also set on each step, keeps her pressed against the ceiling.
            sphynx.RB.velocity = new Vector3(0f, 1f, 0f);
            _initCountdown = 10;    // 10 frames
        }

        public bool fixedUpdate(ActorSphynx sphynx, GamepadState padState)
        {
            if (_initCountdown > 0)
                _initCountdown--;

            sphynx.RB.velocity = new Vector3(5f * padState.leftStick.x, 1f, 0f);
            // The mode holds only while jump is not pressed and either the grace countdown runs or
            // she still has the Hanging item and touches a RoofClimbable ceiling.
            return !padState.jump.pressed && (
                _initCountdown > 0
                || (
                    sphynx.hangingAvailable && sphynx.Walker.CeilingCollision != null
                    && sphynx.Walker.CeilingCollision.Target != null
                    && sphynx.Walker.CeilingCollision.Target.tag == SPHYNX_ROOF_CLIMBABLE_TAG
                )
            );
        }

        public void updateAnimation(ActorSphynx sphynx)
        {
            sphynx.SetAnimation("Run", 0.1f);

            Transform tform = sphynx.transform.FindChild("CharacterModel");

            AnimationState runAnim = sphynx.AnimationComponent["Run"];
            // For example, full stick gives a speed of 5, so the Run clip plays at 1.25.
            runAnim.speed = 0.25f * Mathf.Abs(sphynx.RB.velocity.x);

            // Between -0.1 and 0.1 the last facing is kept, so a stop does not flip her.
            if (sphynx.RB.velocity.x < -0.1f)
                _facingRight = false;
            else if (sphynx.RB.velocity.x > 0.1f)
                _facingRight = true;
            tform.localRotation =
                Quaternion.AngleAxis(
                    _facingRight ? 0f : 180f,
                    Vector3.up
                );
            // A y scale of -1 hangs the model upside down under the ceiling.
            tform.localScale = new Vector3(1f, -1f, 1f);
        }

        public void onExit(ActorSphynx sphynx)
        {
            sphynx.transform.FindChild("CharacterModel").localScale = Vector3.one;
            sphynx.RB.useGravity = true;
            sphynx.p_gravityOverride = false;
        }
    }

    private sealed class ClingToTransformMode : ISpecialMode
    {
        private Transform _clingPoint;
        private float _curTilt;
        private float _timeCount;

        public ClingToTransformMode(ActorSphynx sphynx, Transform clingPoint)
        {
            sphynx.p_gravityOverride = true;
            _clingPoint = clingPoint;
            sphynx.RB.useGravity = false;
            sphynx.RB.velocity = Vector3.zero;
            sphynx.p_freeBodyMode = false;
            _curTilt = 0f;
            _timeCount = 0f;
            // The sound is skipped on the main menu, and so are the jump sound and the achievement
            // below.
            if (Singleton<SceneLoadManager>.GetInstance.CurrLevelName != LevelName.MainMenu)
                Singleton<SoundSystem>.GetInstance.Play(sphynx.SoundBindings.JumpLandOnCasey);
        }

        public bool fixedUpdate(ActorSphynx sphynx, GamepadState padState)
        {
            // A velocity of delta / fixedDeltaTime would reach the point in one step. Above a
            // speed of 5 (squared speed 25) she is snapped there instead. With a step of 0.02, a
            // gap of 0.1 is followed by velocity, while a gap of 0.12 (speed 6) snaps.
            Vector3 delta = _clingPoint.position - sphynx.transform.position;
            Vector3 velocity = delta / Time.fixedDeltaTime;
            if (velocity.sqrMagnitude > 25f)
            {
                sphynx.transform.position = _clingPoint.position;
                sphynx.RB.velocity = Vector3.zero;
            }
            else
                sphynx.RB.velocity = velocity;

            sphynx.transform.rotation = _clingPoint.transform.rotation;
            float desiredTilt = -30f * padState.leftStick.x;
            // The tilt closes a tenth of the gap on each step. With full right stick the target is
            // -30, so the tilt goes to -3, then -5.7, and so on.
            _curTilt += (desiredTilt - _curTilt) / 10f;
            sphynx.transform.Rotate(0f, 0f, _curTilt);

            if (padState.jump.pressed)
            {
                // Jumping off sets a purely vertical velocity and ends the mode.
                sphynx.RB.velocity = new Vector3(0f, CaseysHeadJumpPower);
                if (Singleton<SceneLoadManager>.GetInstance.CurrLevelName != LevelName.MainMenu)
                {
                    Singleton<SoundSystem>.GetInstance.Play(sphynx.SoundBindings.JumpOffCasey);
                    Singleton<AchievementsManager>.GetInstance.AddProgress(
                        new AchievementCategory
                        {
                            Name = "Tutorial",
                            Details = new List<AchievementDetail>
                            {
                                new AchievementDetail
                                {
                                    FieldName = "HeadJump",
                                    Value = 1
                                }
                            }
                        }
                    );
                }
                return false;
            }

            if (ActorCasey.currInstance.Walker.Underwater)
                _timeCount = 0f;    // Always reset the timer when entering water, so Casey has time to get back on shore
            else
                _timeCount += Time.fixedDeltaTime;

            // The mode ends after HEAD_GRAB_TIME_LIMIT seconds of out-of-water time in a row.
            return _timeCount < HEAD_GRAB_TIME_LIMIT;
        }

        public void updateAnimation(ActorSphynx sphynx)
        {
            sphynx.SetAnimation("HeadBalance", 0.1f);
        }

        public void onExit(ActorSphynx sphynx)
        {
            sphynx.p_gravityOverride = false;
            sphynx.RB.useGravity = true;
            sphynx.transform.localRotation = Quaternion.identity;
        }
    }

    private sealed class StunnedMode : ISpecialMode
    {
        private const float STUN_TIME = 1f;
        private const float INVULNERABLE_TIME = 1.4f;
        private float _timeCounter;

        public StunnedMode(ActorSphynx sphynx)
        {
            // Invoke calls the method by its string name. Invulnerability lasts 0.4 seconds longer
            // than the stun itself.
            sphynx._invulnerable = true;
            sphynx.Invoke("PostStunInvulnerableReset", INVULNERABLE_TIME);
        }

        public bool fixedUpdate(ActorSphynx sphynx, GamepadState padState)
        {
            // The counter is checked before it grows, so the mode lasts a little over STUN_TIME.
            // While it is active, stepMotion skips input and base motion, so the knockback from
            // OnAttack carries her under gravity.
            if (_timeCounter > STUN_TIME)
                return false;
            _timeCounter += Time.fixedDeltaTime;

            return true;
        }

        public void updateAnimation(ActorSphynx sphynx) {}

        public void onExit(ActorSphynx sphynx) {}
    }

    private sealed class InjuredMode : ISpecialMode
    {
        /// <summary>
        /// The camera target spawned below holds this point at priority 9000 and is destroyed after
        /// INJURY_VIEW_TIME. This keeps the view on the death spot while PostInjuryReset moves her
        /// away.
        /// </summary>
        private Vector3 _start;
        public InjuredMode(ActorSphynx sphynx)
        {
            _start = sphynx.transform.position;
            sphynx.RB.useGravity = false;
            GameObject camTargGobj = new GameObject();
            GameCameraTarget injuryCamTarg = camTargGobj.AddComponent<GameCameraTarget>();
            injuryCamTarg.transform.position = _start;
            injuryCamTarg.Priority = 9000;
            injuryCamTarg.CameraDistance = sphynx.GetComponent<GameCameraTarget>().CameraDistance;
            injuryCamTarg.gameObject.AddComponent<AutoDestruct>().TimeToLive = INJURY_VIEW_TIME;
            Debug.Log("camTarg.transform.position: " + injuryCamTarg.transform.position);
            Singleton<SoundSystem>.GetInstance.Play(sphynx.SoundBindings.Die);
            UnityTool.InstantiateUnderComponent<SceneLevelRoot>(sphynx.DeathCloud, sphynx.transform.position, Quaternion.identity);
            // fixedUpdate never returns false, so this coroutine's final exitSpecialMode, or
            // CancelSpecialMode, is what ends the mode.
            sphynx.StartCoroutine(sphynx.PostInjuryReset());
        }

        public bool fixedUpdate(ActorSphynx sphynx, GamepadState padState)
        {
            // Held off on each step, since an old mode's onExit and the base fixed update turn it on.
            sphynx.RB.useGravity = false;
            sphynx.RB.velocity = Vector3.zero;
            return true;
        }

        public void updateAnimation(ActorSphynx sphynx) {}

        public void onExit(ActorSphynx sphynx)
        {
            sphynx.RB.useGravity = true;
        }
    }

    /// <summary>
    /// Each mode does its entry setup in its constructor. stepMotion calls fixedUpdate once per
    /// physics step, and false ends the mode. updateAnimation replaces the base animation, and
    /// onExit undoes the setup.
    /// </summary>
    private interface ISpecialMode
    {
        bool fixedUpdate(ActorSphynx sphynx, GamepadState padState);
        void updateAnimation(ActorSphynx sphynx);
        void onExit(ActorSphynx sphynx);
    }

    public const string SPHYNX_CLIMBABLE_TAG = "Climbable";
    public const string SPHYNX_ROOF_CLIMBABLE_TAG = "RoofClimbable";

    public LightTweenToggle[] nightVision;
    public SphynxSounds SoundBindings = new SphynxSounds();

    private const string PREF_COSTUME_KEY = "Costume.Sphynx.current";
    private const float HEAD_GRAB_TIME_LIMIT = 5f;
    private const float INJURY_VIEW_TIME = 1.5f;
    private const float RESURRECT_VIEW_TIME = 2.2f;
    private const float CaseysHeadJumpPower = 14f;
    public GameObject DeathCloud;
    /// <summary>
    /// PostInjuryReset respawns her at this position.
    /// </summary>
    public Vector3 InjuryResetPosition;

    /// <summary>
    /// When this is null, normal motion applies and stepMotion scans for climbable surfaces.
    /// </summary>
    private ISpecialMode _specialMode;
    /// <summary>
    /// These are seconds after a mode exits during which scanning is skipped, so she does not grab
    /// a surface again at once.
    /// </summary>
    private float _specialModeCooldown;
    private bool _invulnerable;

    /// <summary>
    /// This is raised on every Injure call, even when she is already injured, with null event args.
    /// </summary>
    public event EventHandler OnInjure;

    public static ActorSphynx currInstance { get; private set; }

    /// <summary>
    /// This is false when no InventoryManager exists.
    /// </summary>
    public bool hangingAvailable
    {
        get
        {
            return Singleton<InventoryManager>.GetInstance == null ? false
                : Singleton<InventoryManager>.GetInstance.HaveInventory(
                    InventoryCode.Hanging
                );
        }
    }

    public bool diggingAvailable
    {
        get
        {
            return Singleton<InventoryManager>.GetInstance == null ? false
                : Singleton<InventoryManager>.GetInstance.HaveInventory(
                    InventoryCode.Digging
                );
        }
    }

    public bool goldAnkhAvailable
    {
        get
        {
            return Singleton<InventoryManager>.GetInstance == null ? false
                : Singleton<InventoryManager>.GetInstance.HaveInventory(
                    InventoryCode.GoldAnkh
                );
        }
    }

    /// <summary>
    /// This is true only while the Attack clip's time lies strictly between zero and its length.
    /// </summary>
    private bool PlayingAttackAnimation
    {
        get
        {
            Func<string, bool> isAnimPlaying = (s) =>
                AnimationComponent[s].time > 0f && AnimationComponent[s].time < AnimationComponent[s].length;
            return isAnimPlaying("Attack");
        }
    }

    private void Awake()
    {
        currInstance = this;
        p_jumpSound = SoundBindings.Jump;
    }

    protected override void OnIncinerate()
    {
        Injure();
    }

    protected override void actorStart()
    {
        base.actorStart();

        // On landing she picks Run above a horizontal speed of 0.3 and Idle otherwise.
        Walker.OnLand
            += (object sender, System.EventArgs e) =>
            {
                SetAnimation(
                    Mathf.Abs(RB.velocity.x) > 0.3f ? "Run" : "Idle", DEFAULT_ANIMATION_BLEND_TIME
                );
            };

        // Going through SetActiveCostume both saves the costume again and broadcasts it to the
        // model's costume parts.
        SetActiveCostume((Costume)PlayerPrefs.GetInt(PREF_COSTUME_KEY, (int)Costume.StandardSphynx));
    }

    protected override void actorFixedUpdate()
    {
        base.actorFixedUpdate();
        HACK_keepActorOnZplane();
    }

    /// <summary>
    /// The new mode's constructor has already run before the old mode's onExit is called here. So
    /// the old onExit can undo settings the new constructor made, such as gravity.
    /// </summary>
    private void enterSpecialMode(ISpecialMode mode)
    {
        if (_specialMode != null)
            exitSpecialMode();

        _specialMode = mode;
    }

    /// <summary>
    /// This does nothing when no mode is active. Otherwise it starts the scan cooldown.
    /// </summary>
    private void exitSpecialMode()
    {
        if (_specialMode == null)
            return;

        _specialMode.onExit(this);
        _specialMode = null;
        _specialModeCooldown = DEFAULT_ANIMATION_BLEND_TIME;
    }

    /// <summary>
    /// She is parked far off at x = -1000 for INJURY_VIEW_TIME while the camera holds the death
    /// spot. Then she reappears at InjuryResetPosition with a second death cloud and plays the
    /// resurrect and land clips. The mode ends after RESURRECT_VIEW_TIME.
    /// </summary>
    private IEnumerator PostInjuryReset()
    {
        yield return 0;
        transform.position = Vector3.left * 1000f;
        yield return new WaitForSeconds(INJURY_VIEW_TIME);
        transform.position = InjuryResetPosition;
        RB.velocity = Vector3.zero;
        UnityTool.InstantiateUnderComponent<SceneLevelRoot>(DeathCloud, transform.position, Quaternion.identity);
        SetAnimation("Resurect", 0f);
        yield return 0;
        SetAnimation("Land", 0.5f, RESURRECT_VIEW_TIME);
        yield return new WaitForSeconds(RESURRECT_VIEW_TIME);
        exitSpecialMode();
    }

    private void PostStunInvulnerableReset()
    {
        _invulnerable = false;
    }

    /// <summary>
    /// The costume is saved even when no instance exists. Otherwise BroadcastMessage sends
    /// changeCostumeBroadcast to the instance's own components and those of its children.
    /// </summary>
    public static void SetActiveCostume(Costume code)
    {
        PlayerPrefs.SetInt(PREF_COSTUME_KEY, (int)code);
        if (currInstance != null)
        {
            currInstance.BroadcastMessage(
                "changeCostumeBroadcast", new CostumeID
                {
                    Actor = currInstance.quipActor,
                    CostumeCode = code
                });
        }
    }

    public static Costume GetActiveCostume()
    {
        return (Costume)PlayerPrefs.GetInt(PREF_COSTUME_KEY, (int)Costume.StandardSphynx);
    }

    /// <summary>
    /// A climbable wall is checked first, so it wins when a roof contact is also present. Hanging
    /// also needs the Hanging item.
    /// </summary>
    private ISpecialMode scanForSpecialMode()
    {
        if (
            Walker.WallCollision != null && Walker.WallCollision.Target != null
            && Walker.WallCollision.Target.tag == SPHYNX_CLIMBABLE_TAG
        )
        {
            return new ClimbingMode(this, Mathf.Sign(Walker.WallCollision.Normal.x));
        }

        if (
            hangingAvailable && Walker.CeilingCollision != null &&
            Walker.CeilingCollision.Target != null
            && Walker.CeilingCollision.Target.tag == SPHYNX_ROOF_CLIMBABLE_TAG
        )
        {
            return new HangingMode(this);
        }

        return null;
    }

    protected override void stepMotion()
    {
        if (_specialModeCooldown > 0f)
            _specialModeCooldown -= Time.fixedDeltaTime;

        // While a mode is active, only its fixedUpdate moves her. Attacks and base motion are
        // skipped.
        if (_specialMode != null)
        {
            if (!_specialMode.fixedUpdate(this, CurInputState))
                exitSpecialMode();
        }
        else
        {
            GamepadState padState = CurInputState;
            if (padState.attack.pressed)
                currentWeapon.Use();

            base.stepMotion();

            // Assigns directly rather than through enterSpecialMode, since no mode is active here
            // unless this step's motion injured her (drowning).
            if (_specialModeCooldown <= 0f && _specialMode == null)
                _specialMode = scanForSpecialMode();
        }
    }

    /// <summary>
    /// An active mode's animation takes priority. With no mode, a running Attack clip is not
    /// interrupted by the base animation.
    /// </summary>
    protected override void updateAnimation()
    {
        if (_specialMode != null)
            _specialMode.updateAnimation(this);
        else if (!PlayingAttackAnimation)
            base.updateAnimation();
        // else let the attacking animation continue
    }

    /// <summary>
    /// Attacks are only animated outside special modes, and at 1.5 times speed.
    /// </summary>
    public override void PlayAttackAnimation()
    {
        if (_specialMode == null)
        {
            AnimationComponent.CrossFade("Attack", DEFAULT_ANIMATION_BLEND_TIME);
            AnimationComponent["Attack"].speed = 1.5f;
        }
    }

    public override void OnAttack(Attackable.AttackInfo attackInfo)
    {
        // Hits during the post-stun window or the injury's death and respawn are ignored entirely.
        if (_invulnerable || _specialMode is InjuredMode)
            return;

        // She is knocked away from the enemy. An x of 0 counts as -1.
        int direction = attackInfo.VectorFromEnemy.x > 0 ? 1 : -1;
        rigidbody.velocity = new Vector3(6 * direction, 8f);
        enterSpecialMode(new StunnedMode(this));
    }

    public override void ApplyDarkness(bool isDark)
    {
        foreach (LightTweenToggle light in nightVision)
            light.SetLightEnabled(isDark);
        ActorCasey currCasey = ActorCasey.currInstance;
        // The scene goes dark only when both this call and Casey's DarkSensitive report darkness.
        // For example, darkness here while Casey is in light leaves the scene lit.
        if (isDark && currCasey.GetComponent<DarkSensitive>().isDark)
            Singleton<SceneLoadManager>.GetInstance.CurrLevelRoot.SetSceneDarkness(true);
        else
            Singleton<SceneLoadManager>.GetInstance.CurrLevelRoot.SetSceneDarkness(false);
    }

    public void ClingToTransform(Transform clingPoint)
    {
        // Clinging starts only with no active mode, so it cannot cut into climbing, a stun or an
        // injury.
        if (_specialMode == null)
            enterSpecialMode(new ClingToTransformMode(this, clingPoint));
    }

    public bool IsInClingToTransformMode()
    {
        return _specialMode != null && _specialMode.GetType() == typeof(ClingToTransformMode);
    }

    public void CancelSpecialMode()
    {
        exitSpecialMode();
    }

    public void Injure()
    {
        // A repeated injury does not restart the death sequence, but OnInjure is still raised.
        if (!(_specialMode is InjuredMode))
            enterSpecialMode(new InjuredMode(this));
        if (OnInjure != null)
            OnInjure(this, null);
    }

    protected override void EnterGas()
    {
        Injure();
    }

    /// <summary>
    /// Death zones and drowning injure her as her other deaths do; she leaves no corpse.
    /// </summary>
    public override GameObject DieAndGetCorpse(DeathType deathType)
    {
        Injure();
        return null;
    }
}
