/*
 * Drives the player character as a state machine of nested states: idle, run, jump, fall, attack,
 * jump attack, swim, dead, resurrect and free body. Each fixed step reads the gamepad, counts down
 * invulnerability and lets the current state apply horizontal velocity changes and choose the next
 * state. _fallStartY and _cushionedFall carry one fall's start height across the jump, fall and
 * jump-attack states, so a landing can decide between death and running on. DieAndGetCorpse
 * records stats, spawns a corpse, takes a life and starts a minor or final death, and the dead
 * state then counts down to resurrection. Crowbar, flare and celebration animations override the
 * states' animation until a coroutine clears their flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class ActorCasey : ActorPlayerChar
{
	/// <summary>
	/// Used twice per death. MinorDeath waits this many seconds before calling the level root, and
	/// the dead state counts _waitingToRespawnCounter down from it before moving Casey back to
	/// ResetPosition.
	/// </summary>
	private const float RESPAWN_TIME	= 2.5f;
	
	// Costume stuff
	private const string PREF_COSTUME_KEY = "Costume.Casey.current";
	
	/// <summary>
	/// Sound names set in the inspector. actorStart maps some of them to death types, and the run
	/// state loops Footsteps.
	/// </summary>
	[System.Serializable]
	public class CaseySounds
	{
		[SoundNameAttribute]	public string Jump;
		[SoundNameAttribute]	public string JumpLand;
		[SoundNameAttribute]	public string Burn;
		[SoundNameAttribute]	public string CatOnHead;
		[SoundNameAttribute]	public string Drown;
		[SoundNameAttribute]	public string Eaten;
		[SoundNameAttribute]	public string FallAndImpact;
		[SoundNameAttribute]	public string FallScream;
		[SoundNameAttribute]	public string Footsteps;
		[SoundNameAttribute]	public string FootstepsMetal;
		[SoundNameAttribute]	public string Impaled;
		[SoundNameAttribute]	public string Sliding;
		[SoundNameAttribute]	public string SlidingWhoa;
		[SoundNameAttribute]	public string Warning;
		[SoundNameAttribute]	public string Warp;
	}
	public CaseySounds								SoundBindings = new CaseySounds();
	
	// MEMBERS ////////////////////////////////////////////////////////
	
	private Dictionary<DeathType, string>			soundsForDeaths;
	
	/// <summary>
	/// Each light is switched on or off with the isDark flag in ApplyDarkness.
	/// </summary>
	public LightTweenToggle[]						nightVision;
	/// <summary>
	/// Its child particle systems stop emitting in actorStart and emit only while the swim state is
	/// active.
	/// </summary>
	public ParticleSystem							WaterSpray;
	/// <summary>
	/// The resurrect state instantiates this, keeps it 0.2 below Casey and destroys it on exit.
	/// </summary>
	public GameObject								RespawnSprayPrefab;
	public AudioClip[]								DeathSounds;
	
	public Flashlight								flashLight;
	public GameObject[]								flashLightAdditional;
	
	/// <summary>
	/// DieAndGetCorpse lowers this by one per death through SetLives, which also refreshes the HUD.
	/// </summary>
	public int 										Lives = 9;
	
	/// <summary>
	/// Cleared on every landing. While set, releasing the stick in the air gives no braking force.
	/// </summary>
	public bool ThrowMode {get; set;}
	/// <summary>
	/// The idle state uses the combat idle clip when this is 1 or more and the weapon is available.
	/// </summary>
	public int CombatMode {get; set;}
	
	/// <summary>
	/// Playback speed of Baton_Single in PlayAttackAnimation and of Baton_Ground in the jump-attack
	/// state. The grounded attack state uses its own ATTACK_TIME_SCALE instead.
	/// </summary>
	public float									AttackTimeScale = 1.5f;
	/// <summary>
	/// Gates jumping on button edges. tryJump clears it when it grants a jump, and tryJump_framely
	/// sets it again only after the button is released, so holding jump gives a single jump.
	/// </summary>
	private bool									jumpAvailable = true;
	/// <summary>
	/// A landing that drops more than this below _fallStartY kills Casey unless the fall is
	/// cushioned. The fall animation also switches to its death clip beyond this height.
	/// </summary>
	public float									KillHeight = 6.5f;
	/// <summary>
	/// Null means no fall is being measured. It is set on jump exit and on fall or jump-attack
	/// entry, and cleared by the fall and jump-attack exits and by the dead state.
	/// </summary>
	private float?									_fallStartY;
	/// <summary>
	/// Set to RESPAWN_TIME on death and counted down only by the dead state.
	/// </summary>
	private float									_waitingToRespawnCounter;
	
	/// <summary>
	/// Sheathed and cleared when the override-animation coroutine finishes.
	/// </summary>
	public InventoryItem							LastUsedInventoryItem {get; set;}
	public bool										IsUsingFlare {get; set;}
	public bool										IsUsingCrowbar {get; set;}
	public bool 									IsCelebrating {get; set;}

	/// <summary>
	/// Chooses the resurrection clip in CaseyResurrectState.
	/// </summary>
	private DeathType								_lastDeathType;
	private float 									_invulnTimeCurrent;
	
	/// <summary>
	/// True while an override coroutine is waiting. It stops updateAnimation from starting another
	/// coroutine on each call.
	/// </summary>
	private bool 									_startedAnimationCoroutine;
	/// <summary>
	/// While true, the celebration clip is skipped and the state machine animates. The coroutine
	/// resets it.
	/// </summary>
	private bool 									_breakOverrideAnimation;
	
	/// <summary>
	/// Read by the landing kill checks. It is reset wherever _fallStartY is cleared.
	/// </summary>
	private bool									_cushionedFall;
	
	/// <summary>
	/// Marks the current fall as survivable, so the fall and jump-attack landing checks skip the
	/// kill until an exit or the dead state resets the fall.
	/// </summary>
	public void CushionFall()
	{
		// Only a body in the air has a fall to cushion; walking into water gives none.
		if(Walker.FloorCollision == null)
			_cushionedFall = true;
	}
	
	/// <summary>
	/// A clip counts as playing when its time lies strictly between 0 and its length, so an
	/// unstarted or finished clip gives false.
	/// </summary>
	private bool PlayingAttackAnimation
	{
		get
		{
			System.Func<string, bool> isPlaying = s =>
				AnimationComponent[s].time > 0f && AnimationComponent[s].time < AnimationComponent[s].length;
			return isPlaying("Baton_Single") || isPlaying("Baton_Melee") || isPlaying("Baton_Ground");
		}
	}
	
	/// <summary>
	/// Sets the static instance before actorStart runs. SetActiveCostume needs it there to
	/// broadcast the saved costume.
	/// </summary>
	private void Awake()
	{
		currInstance = this;
	}
	
	protected override void actorStart()
	{
		// DieAndGetCorpse plays the Generic entry for any death type without its own entry,
		// Falling among them.
		soundsForDeaths = new Dictionary<DeathType, string>{
			{DeathType.Generic, SoundBindings.JumpLand},
			{DeathType.Impaled, SoundBindings.Impaled},
			{DeathType.Drowning, SoundBindings.Drown},
			{DeathType.Eaten, SoundBindings.Eaten},
			{DeathType.Incinerated, SoundBindings.Burn},
			{DeathType.Haunted, SoundBindings.Eaten},
		};

		// Reapplies the costume stored in PlayerPrefs so the model matches the saved choice when
		// play starts.
		SetActiveCostume(GetActiveCostume());
		if(flashLight!=null)
		{
			flashLight.Equip(this);
			foreach(var go in flashLightAdditional) go.SetActive(false);
		}
		
		base.actorStart();
		foreach(var particleSystem in WaterSpray.GetComponentsInChildren<ParticleSystem>())
			particleSystem.enableEmission = false;
		
		// Only the types listed here can be entered. ChangeState receives one of these types.
		_stateMachine = new StateMachine<ActorCasey>(
			this,
			new System.Type[]{
				typeof(CaseyIdleState),
				typeof(CaseyRunState),
				typeof(CaseyJumpState),
				typeof(CaseyFallState),
				typeof(CaseyAttackState),
				typeof(CaseyJumpAttackState),
				typeof(CaseySwimState),
				typeof(CaseyDeadState),
				typeof(CaseyResurrectState),
				typeof(CaseyFreeBody)
			},
			null
		);

		Walker.OnLand += Walker_OnLand;
	}

	/// <summary>
	/// Landing clears ThrowMode and picks Run when horizontal speed is above 0.3, otherwise Idle.
	/// The active state may still change the clip afterwards.
	/// </summary>
	void Walker_OnLand (object sender, System.EventArgs e)
	{
		ThrowMode = false;
		SetAnimation( Mathf.Abs(RB.velocity.x) > 0.3f ? "Run" : "Idle" );
	}	

	/// <summary>
	/// Runs every fixed step before the state machine, so a released button re-arms jumping before
	/// any state calls tryJump.
	/// </summary>
	private void tryJump_framely()
	{
		if(!jumpAvailable)
		{
			var cur = CurInputState;
			if(!cur.jump.held)
			{
				jumpAvailable = true;
			}
		}
	}
	
	/// <summary>
	/// Grants a jump only when the button is held and re-armed. Granting it disarms further jumps
	/// until the button is released.
	/// </summary>
	private bool tryJump()
	{
		var cur = CurInputState;
		if(cur.jump.held && jumpAvailable)
		{
			jumpAvailable = false;
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns an x velocity change; callers apply it with ForceMode.VelocityChange. With the stick
	/// inside the 0.2 dead zone it brakes: at MaxHorizontalSpeed 6 and vx 4 it returns -1.2, and at
	/// 0.05 or below it returns -vx, a full stop. Otherwise, with stick 0.5 the target minimum is
	/// 6·0.5 = 3, and it pushes HorizontalMoveForce·stick while |vx| &lt; 3 or while moving against
	/// the stick. Otherwise it returns 0.
	/// </summary>
	private static float horizontalForceGround(ActorCasey actor)
	{
		float targetVelocity = actor.MaxHorizontalSpeed;
		float targetVelocityMin = targetVelocity * Mathf.Abs(actor.CurInputState.leftStick.x);
		
		// if stick is in neutral position
		if(Mathf.Abs(actor.CurInputState.leftStick.x) < 0.2f)
		{
			// just delay him if he's going fast
			if(Mathf.Abs(actor.RB.velocity.x) > 0.05f)
				return -0.05f * actor.RB.velocity.x * actor.MaxHorizontalSpeed;
			else
				return -actor.RB.velocity.x; // full stop
		}
		
		// if velocity is under min threshold or velocity is against the input stick
		if(Mathf.Abs(actor.RB.velocity.x) < targetVelocityMin || 
		   (Mathf.Sign(actor.RB.velocity.x) != Mathf.Sign(actor.CurInputState.leftStick.x)) )
		{
			// then apply the force
			return actor.HorizontalMoveForce * actor.CurInputState.leftStick.x;
		}
		
		// else don't add any force
		return 0.0f;
	}
	
	
	/// <summary>
	/// Same as the ground version except with a neutral stick. ThrowMode gives 0; otherwise the
	/// result is -sign(vx)·|vx/MaxHorizontalSpeed|·0.7, so vx 4 at max 8 gives -0.35, a gentler
	/// brake than on the ground.
	/// </summary>
	private static float horizontalForceAir(ActorCasey actor)
	{
		float targetVelocity = actor.MaxHorizontalSpeed;
		float targetVelocityMin = targetVelocity * Mathf.Abs(actor.CurInputState.leftStick.x);
		
		// if stick is in neutral position
		if(Mathf.Abs(actor.CurInputState.leftStick.x) < 0.2f)
		{
			// not if throwing something, den just hold still
			return actor.ThrowMode ? 0f :
				// else don't break so hard in the air
				-Mathf.Sign(actor.RB.velocity.x) *
            	Mathf.Abs(actor.RB.velocity.x / actor.MaxHorizontalSpeed)
            	* 0.7f;
		}
		
		// if velocity is under min threshold or velocity is against the input stick
		if(Mathf.Abs(actor.RB.velocity.x) < targetVelocityMin || 
		   (Mathf.Sign(actor.RB.velocity.x) != Mathf.Sign(actor.CurInputState.leftStick.x)) ) {
			// then apply the force
			return actor.HorizontalMoveForce * actor.CurInputState.leftStick.x;
		}
		// else don't add any force
		return 0.0f;
	}
	/// <summary>
	/// The gravity terms cancel against rigidbody gravity, so with useGravity on the body gains a
	/// net 40 units/s² downward whatever Physics.gravity is.
	/// </summary>
	private void antiFloat()
	{
		RB.AddForce( 40f*Vector3.down - Physics.gravity , ForceMode.Acceleration);
	}
	
	/// <summary>
	/// In the dead state only the state machine runs, so input, invulnerability and the z-plane
	/// hold are paused. While the crowbar or flare is in use, the state machine does not run at
	/// all, so no forces are applied and no state changes happen.
	/// </summary>
	protected override void actorFixedUpdate ()
	{
		if (_stateMachine.CurrentState is CaseyDeadState) {
			_stateMachine.fixedUpdate();
			return;
		}

		HACK_keepActorOnZplane();
		
		updateInvulnerability();
		
		// Fetched every step. Without a GamepadMonitor the input is GamepadState.Zero, so Casey
		// receives no input.
		var gm = GetComponent<GamepadMonitor>();
        CurInputState = gm != null ? gm.CurrentState : GamepadState.Zero;

		if(!IsUsingCrowbar && !IsUsingFlare){
			// A press breaks a running celebration until its coroutine ends.
			_breakOverrideAnimation = _startedAnimationCoroutine && (_breakOverrideAnimation || CurInputState.attack.pressed || CurInputState.interact.pressed || CurInputState.jump.pressed);

			if(CurInputState.interact.pressed)
				pressUseButton();
			
			// Gravity is off while on a slope unless in free-body mode, where it stays on.
			RB.useGravity = !(Walker.Sloping && !p_freeBodyMode);
			
			// This runs every step, so while WaterslideMode holds, any state other than free body
			// lasts at most until the next step.
			if(WaterslideMode && !(_stateMachine.CurrentState is CaseyFreeBody))
				// because the player shouldn't be able to control this state
				_stateMachine.ChangeState<CaseyFreeBody>();
			
			tryJump_framely();
			
			_stateMachine.fixedUpdate();
		}	
	}
	
	/// <summary>
	/// Facing changes only when the stick is past 0.2 either way and is kept inside the dead zone.
	/// The crowbar override takes priority, then the flare, then the celebration; each starts one
	/// clearing coroutine, and only with none active does the state machine animate.
	/// </summary>
	protected override void updateAnimation()
	{
		if(CurInputState.leftStick.x < -0.2f)
			p_animFacingRight = false;
		else if(CurInputState.leftStick.x > 0.2f)
			p_animFacingRight = true;
		
		// A 180 degree turn about the up axis faces the model left.
		transform.FindChild( "CharacterModel" ).localRotation = Quaternion.AngleAxis(p_animFacingRight ? 0f : 180f, Vector3.up);
		
		if(IsUsingCrowbar)
			{
				SetAnimation("Crowbar_smash");
				
				if(!_startedAnimationCoroutine)
					StartCoroutine(hackClearAnimationOverrideFlagsAndSheathAnimatingItemWhenDone(LastUsedInventoryItem, 1f));
			}
		else if(IsUsingFlare)
		{
			SetAnimation("Flare_burnDoor");
			
			if(!_startedAnimationCoroutine)
				StartCoroutine(hackClearAnimationOverrideFlagsAndSheathAnimatingItemWhenDone(LastUsedInventoryItem, 1f));
		}
		else if(IsCelebrating && !_breakOverrideAnimation)
		{
			SetAnimation("Celebrate_01");
			
			if(!_startedAnimationCoroutine)
				StartCoroutine(hackClearAnimationOverrideFlagsAndSheathAnimatingItemWhenDone(null, Time.timeScale * Singleton<PanelManager>.GetInstance.achievementUnlockedPanelController.secondsToDisplay));
		}
		
		else
			_stateMachine.updateAnimation();
	}

	/// <summary>
	/// The most recent Awake wins. Static costume methods and the jump-attack exit reach Casey
	/// through it.
	/// </summary>
	public static ActorCasey currInstance
	{
		get;
		private set;
	}
	
	/// <summary>
	/// Static, so every instance shares it. Idle and run entry reset it, and so does standing up
	/// out of water.
	/// </summary>
	public static float _swimTimer = 0;
	public bool IsInvulnerable {get; set;}
	private const float InvulnTimeMax = 3f;
	
	/// <summary>
	/// Only called outside the dead state, so the count pauses while dead. Once 3 s of fixed steps
	/// have added up, invulnerability ends and the blink coroutine stops.
	/// </summary>
	private void updateInvulnerability()
	{
		if(!IsInvulnerable)
			return;
		
		_invulnTimeCurrent += Time.fixedDeltaTime;
		if(_invulnTimeCurrent >= InvulnTimeMax)
		{
			IsInvulnerable = false;
			_invulnTimeCurrent = 0f;
		}
	}
	
	/// <summary>
	/// Finds both baton meshes by name in the scene and shows only the one for the current weapon,
	/// and only if that weapon is available. Other weapon death types change neither mesh.
	/// </summary>
	public void ShowBaton()
	{
		if(currentWeapon.deathType == DeathType.CaseyBaton)
		{
			GameObject.Find("Casey_mesh_baton").renderer.enabled = currentWeapon.isAvailable;
			GameObject.Find("GoldBaton").renderer.enabled = false;
		}
		else if(currentWeapon.deathType == DeathType.CaseyUpgradedBaton)
		{
			GameObject.Find("Casey_mesh_baton").renderer.enabled = false;
			GameObject.Find("GoldBaton").renderer.enabled = currentWeapon.isAvailable;
		}
	}
	
	/// <summary>
	/// On the ground it plays Baton_Single once at AttackTimeScale. In the air it plays
	/// Baton_Ground once at its current speed.
	/// </summary>
	public override void PlayAttackAnimation()
	{
		if((Walker.Standing || Walker.Sloping)) {	
			SetAnimation("Baton_Single");
			AnimationComponent["Baton_Single"].wrapMode = WrapMode.Once;
			AnimationComponent["Baton_Single"].speed = AttackTimeScale;
		}
		else {
			SetAnimation("Baton_Ground");
			AnimationComponent["Baton_Ground"].wrapMode = WrapMode.Once;
		}
	}
	
	/// <summary>
	/// Scene darkness turns on only when Casey is dark and the sphynx's DarkSensitive also reports
	/// dark. The sphynx is read only when isDark is true.
	/// </summary>
	public override void ApplyDarkness(bool isDark)
	{
		foreach(var light in nightVision)
		{
			light.SetLightEnabled(isDark);
		}
		
		if(isDark && ActorSphynx.currInstance.GetComponent<DarkSensitive>().isDark)
		{
			Singleton<SceneLoadManager>.GetInstance.CurrLevelRoot.SetSceneDarkness(true);
		}
		else
		{
			Singleton<SceneLoadManager>.GetInstance.CurrLevelRoot.SetSceneDarkness(false);
		}
	}
	
	/// <summary>
	/// Returns the new count so callers can test it. The HUD refresh is skipped when no HUD panel
	/// exists.
	/// </summary>
	public int SetLives(int lives)
	{
		Lives = lives;
		if(null != Singleton<HUDPanel>.GetInstance)
		{
			Singleton<HUDPanel>.GetInstance.UpdateLivesCount();
		}
		
		return Lives;
	}
	
	/// <summary>
	/// Returns null without effect if Casey is already dead, or if invulnerable and hit by an
	/// Eaten, Haunted or Incinerated death. Falling, drowning and impaling kill even while
	/// invulnerable.
	/// </summary>
	public override GameObject DieAndGetCorpse(DeathType deathType)
	{
		if(_stateMachine.CurrentState.GetType() == typeof(CaseyDeadState))
			return null;
	
		if(IsInvulnerable) {
			if(deathType == DeathType.Eaten ||
			   	deathType == DeathType.Haunted ||
			   	deathType == DeathType.Incinerated)
				return null;
		}
		
		_lastDeathType = deathType;
		
		// Stats
		Singleton<AchievementsManager>.GetInstance.AddProgress( 
			new AchievementCategory{
				Name = "CaseyDeaths",
				Details = new List<AchievementDetail>{
					new AchievementDetail{FieldName = "Total", Value = 1},
					new AchievementDetail{FieldName = deathType.ToString(), Value = 1},
				}
			}
		);
		
		var sphynx = ActorSphynx.currInstance;
		if(sphynx != null && sphynx.IsInClingToTransformMode())
			sphynx.CancelSpecialMode();
		
		if(soundsForDeaths.ContainsKey(deathType))
			Singleton<SoundSystem>.GetInstance.Play(soundsForDeaths[deathType]);
		else
			Singleton<SoundSystem>.GetInstance.Play(soundsForDeaths[DeathType.Generic]);

		// Each corpse rigidbody gets a random x force between -50 and 50 from Random.value,
		// applied at the corpse root.
		var corpse = base.DieAndGetCorpse(deathType);
		foreach(var rb in corpse.GetComponentsInChildren<Rigidbody>()) {
			rb.AddForceAtPosition(new Vector3 {x = 100f*UnityEngine.Random.value-50f}, corpse.transform.position);
		}

		// Broadcasting to the corpse gives it the same costume as the living model.
		SetActiveCostume(GetActiveCostume(), corpse);
		
		// With Lives 1 the call returns 0. A bronze ankh then adds the life back, 0 to 1, and the
		// death stays minor; without one the final death starts. The dead state and countdown
		// below are set in every case.
		if(SetLives(Lives - 1) <= 0) {
			var hasAnkh = Singleton<InventoryManager>.GetInstance.HaveInventory(InventoryCode.BronzeAnkh);
			if(hasAnkh) {
				UseBronzeAnkh();
				
				StartCoroutine(MinorDeath(deathType));
			}
			else {
				FinalDeath(deathType);
			}
		}
		else {
			StartCoroutine(MinorDeath(deathType));
		}
		
		_waitingToRespawnCounter = RESPAWN_TIME;
		ChangeState(typeof(CaseyDeadState));
		return corpse;
	}
	
	/// <summary>
	/// Attacks are ignored while invulnerable or dead, so only direct calls to DieAndGetCorpse kill
	/// in those cases.
	/// </summary>
	public override void OnAttack(Attackable.AttackInfo attackInfo)
	{
		if(IsInvulnerable) return;
		
		if(_stateMachine.CurrentState.GetType() == typeof(CaseyDeadState))
			return;
		
		base.OnAttack(attackInfo);
	}
	
	/// <summary>
	/// Adds a life, shows an 8 s tooltip if a ToolTipMount is present, takes one ankh from the
	/// inventory and plays the music named after the loaded level.
	/// </summary>
	public void UseBronzeAnkh()
	{
		SetLives(Lives + 1);
		
		gameObject.IfComponent<ToolTipMount>(x => x.MarkAsActive("ankh_bronze", this, 8.0f));

		Singleton<InventoryManager>.GetInstance.AddCount(InventoryCode.BronzeAnkh, -1);
		Singleton<MusicSystem>.GetInstance.Play(Application.loadedLevelName);
	}
	
	private void FinalDeath(DeathType deathType)
	{
		Singleton<SceneLoadManager>.GetInstance.CurrLevelRoot.FinalDeath(QuipActor.Casey, deathType);
	}
	
	/// <summary>
	/// Plays the warp sound and reports the death to the level root after RESPAWN_TIME, alongside
	/// the dead state's own countdown.
	/// </summary>
	private IEnumerator MinorDeath (DeathType deathType)
	{
		yield return new WaitForSeconds( RESPAWN_TIME );
		Singleton<SoundSystem>.GetInstance.Play(SoundBindings.Warp);
		Singleton<SceneLoadManager>.GetInstance.CurrLevelRoot.MinorDeath(deathType);
	}
	
	/// <summary>
	/// Moves Casey to the corpse, destroys it and adds a life. The current state is left unchanged.
	/// </summary>
	public void ResurrectFrom(GameObject corpse)
	{
		transform.position = corpse.transform.position;
		Destroy(corpse);
		SetLives(Lives + 1);
	}
	
	// State stuff //////////////////////////////////////////////
	private StateMachine<ActorCasey> 						_stateMachine;
	/// <summary>
	/// The extra arguments reach the new state's enterState as configuration, such as the jump
	/// impulse or the fall reset flag.
	/// </summary>
	public void ChangeState(System.Type stateType, params object[] configuration)
	{
		_stateMachine.ChangeState(stateType, configuration);
	}
	
	/// <summary>
	/// Always stores the code. The broadcasts happen only when an instance exists, first to Casey
	/// and then to the given object.
	/// </summary>
	public static void SetActiveCostume(Costume code, GameObject go = null)
	{
		PlayerPrefs.SetInt(PREF_COSTUME_KEY, (int)code);
		
		if(null != currInstance)
		{
			CostumeID costumeID = new CostumeID
			{
				Actor = currInstance.quipActor,
				CostumeCode = code
			};
			currInstance.BroadcastMessage( "changeCostumeBroadcast",
				costumeID);
			if(null != go)
				go.BroadcastMessage( "changeCostumeBroadcast",
					costumeID);
		}
	}
	
	/// <summary>
	/// Returns costume value 0 when nothing has been stored.
	/// </summary>
	public static Costume GetActiveCostume()
	{
		return (Costume)PlayerPrefs.GetInt(PREF_COSTUME_KEY, 0);
	}
	
	//////////////////////////////////////////////////////////////

	private IEnumerator hackClearAnimationOverrideFlagsAndSheathAnimatingItemWhenDone(InventoryItem inventoryItemToSheath = null, float seconds = 1.0f)
	{
		// Set before waiting so updateAnimation does not start a second coroutine meanwhile. After
		// the wait all override flags clear, and the next updateAnimation falls back to the state
		// machine.
		_startedAnimationCoroutine = true;
		
		yield return new WaitForSeconds(seconds);
		
		IsUsingCrowbar = false;
		IsUsingFlare = false;
		IsCelebrating = false;
		_breakOverrideAnimation = false;
		
		if(null != inventoryItemToSheath)
		{
			inventoryItemToSheath.SheathItem();
			LastUsedInventoryItem = null;
		}
		
		_startedAnimationCoroutine = false;
	}

	#region State-Client-API

	/// <summary>
	/// Blinks renderers off and on every 0.1 s until invulnerability ends or Casey is destroyed. In
	/// both loops a renderer whose CostumeComponent is disabled sets the flag and is left
	/// untouched, so hidden costume pieces stay hidden. ShowBaton then sets the two baton meshes to
	/// match the weapon again.
	/// </summary>
	private IEnumerator flashWhenInvulnerable()
	{
		var lColors = GetComponentsInChildren<Renderer>();
		
		while(null != this && IsInvulnerable)
		{
			foreach(var color in lColors)
			{
				bool costumeDisabled = false;
				
				color.gameObject.IfComponent<CostumeComponent>(
					costumeComponent => costumeDisabled =! costumeComponent.Enabled
				);
				if(!costumeDisabled)
					color.enabled = false;
			}
			yield return new WaitForSeconds( 0.1f );
			
			foreach(var color in lColors)
			{
				bool costumeEnabled = false;

				color.gameObject.IfComponent<CostumeComponent>(
					costumeComponent => costumeEnabled =! costumeComponent.Enabled
				);
				if(!costumeEnabled)
					color.enabled = true;
			}
			ShowBaton();

			yield return new WaitForSeconds( 0.1f );
		}
	}

	private class CaseyIdleState : State<ActorCasey>
	{
		private const string ANIMATION_CLIP				= "Idle";
		private const string ANIMATION_CLIP_COMBAT		= "Baton_Idle";
		private const string ANIMATION_CLIP_ITEM		= "Idle_ItemInHand";

		public override void enterState(ActorCasey actor, params object[] configuration)
		{
			_swimTimer = 0;
		}

		public override void fixedUpdate(ActorCasey actor)
		{
			var forceVector = ActorCasey.horizontalForceGround(actor);
			  
			actor.RB.AddForce( new Vector3( forceVector, 0.0f) , ForceMode.VelocityChange);
			
			// Priority is attack, then jump, then run on a push, then falling once off the floor.
			// Only a settled idle zeroes the x velocity.
			if(actor.CurInputState.attack.pressed)
				actor.ChangeState(typeof(CaseyAttackState));
			else if(actor.tryJump())
				actor.ChangeState(typeof(CaseyJumpState));
			else if(Mathf.Abs( forceVector ) > 0.1f)
				actor.ChangeState(typeof(CaseyRunState));
			else if(actor.Walker.FloorCollision == null)
				actor.ChangeState(typeof(CaseyFallState));
			else
			{
				actor.RB.velocity = new Vector3(0, actor.RB.velocity.y, actor.RB.velocity.z);
			}
		}

		/// <summary>
		/// An item in the mount wins over the combat idle, which needs an available weapon and
		/// CombatMode 1 or more.
		/// </summary>
		public override void updateAnimation(ActorCasey actor)
		{
			if(actor.itemMount.gameObject.HasComponentInChildren<UsableItem>())
			{
				actor.SetAnimation(ANIMATION_CLIP_ITEM, 0.1f);
			}
			else if(actor.currentWeapon.isAvailable && actor.CombatMode >= 1)
			{
				actor.SetAnimation(ANIMATION_CLIP_COMBAT, 0.3f);
			}
			else
			{
				actor.SetAnimation(ANIMATION_CLIP, 0.1f);
			}
		}
	}

	/// <summary>
	/// The footstep loop starts on entry and stops on exit. It also stops while timeScale is below
	/// 0.5.
	/// </summary>
	private class CaseyRunState : State<ActorCasey> 
	{
		private const string ANIMATION_CLIP				= "Run";

		public override void enterState (ActorCasey actor, params object[] configuration)
		{
			_swimTimer = 0;
			Singleton<SoundSystem>.GetInstance.PlayLoop(actor.SoundBindings.Footsteps);
		}

		public override void fixedUpdate (ActorCasey actor)
		{
			var forceVector = ActorCasey.horizontalForceGround(actor);
			// AND GROUND SHALL STICK TO US FIRMLY
			if(actor.Walker.FloorCollision != null) {
				// Above 5 units/s it pushes back by -vx as acceleration, which damps speed further
				// on the ground.
				if(Mathf.Abs(actor.RB.velocity.x) > 5.0f) {
					actor.RB.AddForce( new Vector3( -actor.RB.velocity.x , 0 , 0) , ForceMode.Acceleration);
				}
			}
			
			if(actor.CurInputState.attack.pressed)
				actor.ChangeState(typeof(CaseyAttackState));
			else if(actor.tryJump())
				actor.ChangeState(typeof(CaseyJumpState));
			else
			{
				// Idle needs both a small push and |vx| under 0.3, so Casey keeps the run state
				// while still sliding.
				if( Mathf.Abs(forceVector) < 0.1f && Mathf.Abs(actor.RB.velocity.x) < 0.3f)
					actor.ChangeState(typeof(CaseyIdleState));
				else if(actor.Walker.FloorCollision == null)
					actor.ChangeState(typeof(CaseyFallState));
				else
					actor.RB.AddForce( new Vector3(forceVector, 0.0f), ForceMode.VelocityChange);
			}
		}

		public override void updateAnimation(ActorCasey actor)
		{if(Time.timeScale < 0.5f) {
				Singleton<SoundSystem>.GetInstance.StopLoop(actor.SoundBindings.Footsteps);
			}
			
			actor.AnimationComponent.CrossFade(ANIMATION_CLIP,0.3f);
			actor.AnimationComponent[ANIMATION_CLIP].wrapMode = WrapMode.Loop;
			// Clip speed follows ground speed: vx 5 gives speed 1.
			actor.AnimationComponent[ANIMATION_CLIP].speed = Mathf.Abs(actor.RB.velocity.x * 0.2f);
		}

		public override void exitState(ActorCasey actor)
		{
			base.exitState(actor);
			Singleton<SoundSystem>.GetInstance.StopLoop(actor.SoundBindings.Footsteps);
		}
	}

	private class CaseyJumpState : State<ActorCasey> 
	{
		private const string ANIMATION_CLIP				= "Jump";

		public override void enterState (ActorCasey actor, params object[] configuration)
		{
			// Set new Jump.
			var jumpImpulse = configuration.Length > 0 && (configuration[0] is float) ? (float)configuration[0] : actor.JumpImpulse;

			actor.RB.velocity = new Vector3( actor.RB.velocity.x , jumpImpulse , actor.RB.velocity.z );
			
			if(Singleton<SceneLoadManager>.GetInstance.CurrLevelName != LevelName.Tutorial)
				Singleton<SoundSystem>.GetInstance.Play(actor.SoundBindings.Jump);
		}

		public override void fixedUpdate (ActorCasey actor)
		{
			actor.antiFloat();

			float currentForce = 0.0f;
			// Holding jump adds JumpHoldForce every rising step, so a longer hold gives a higher
			// jump.
			if(actor.CurInputState.jump.held) {
				if(actor.RB.velocity.y > 0) {
					currentForce = actor.JumpHoldForce;
				}
			}
			
			var forceVector = ActorCasey.horizontalForceAir(actor);

			// ... add impulses
			actor.RB.AddForce(new Vector3( forceVector,
				currentForce
			), ForceMode.VelocityChange);

			// ... evaluate exit conditions
			if(actor.CurInputState.attack.pressed)
				actor.ChangeState(typeof(CaseyJumpAttackState));
			else if(actor.RB.velocity.y <= 0.0f)
				actor.ChangeState(typeof(CaseyFallState));
		}

		/// <summary>
		/// Records the height where the ascent ended. The fall state keeps it because it is not
		/// below the entry height.
		/// </summary>
		public override void exitState (ActorCasey actor)
		{
			actor._fallStartY = actor.transform.position.y;
		}

		public override void updateAnimation(ActorCasey actor)
		{
			actor.AnimationComponent["Baton_Single"].wrapMode = WrapMode.Once;
			
			actor.SetAnimation(ANIMATION_CLIP,0.1f);
		}
	}
	
	public class CaseyFallState : State<ActorCasey>
	{
		private const string ANIMATION_CLIP_FALL			= "Jump";
		private const string ANIMATION_CLIP_LAND			= "Fall_Land";
		private const string ANIMATION_CLIP_DEATH_FALL		= "Fall";
		
		private const float FALL_FROM_DEATH_HEIGHT_TIME_SCALE = 2.0f;

		/// <summary>
		/// Keeps an earlier start height unless none exists or Casey is now higher. A true bool in
		/// configuration forces a reset to the current height.
		/// </summary>
		public override void enterState (ActorCasey actor, params object[] configuration)
		{
			// Check for previous fall start.
			if(actor._fallStartY == null || actor.transform.position.y > actor._fallStartY.Value)
			{
				actor._fallStartY = actor.transform.position.y;
			}
			else if(configuration.Length > 0 && (configuration[0] is bool) && (bool)configuration[0])
			{
				actor._fallStartY = actor.transform.position.y;
			}
		}

		public override void fixedUpdate (ActorCasey actor)
		{
			actor.antiFloat();
			var forceVector = ActorCasey.horizontalForceAir(actor);
				
			actor.RB.AddForce( new Vector3( forceVector, 0.0f), ForceMode.VelocityChange);
			
			if(actor.CurInputState.attack.pressed)
				actor.ChangeState(typeof(CaseyJumpAttackState));
			else if(actor.Walker.FloorCollision != null)
			{
				// Always set by enterState. A jump peaking at 10 with KillHeight 6.5 kills on
				// landing at 3 (a drop of 7) but survives at 4 (a drop of 6).
				float fallHeight = actor._fallStartY.Value - actor.transform.position.y; 
				
				if(!actor._cushionedFall && fallHeight > actor.KillHeight)
				{
					Singleton<SoundSystem>.GetInstance.Play(actor.SoundBindings.JumpLand);
					// Kill casey.
					actor.DieAndGetCorpse( DeathType.Falling );
				}
				else {
					// Landing goes to run, and the run state drops to idle once slow.
					actor.ChangeState(typeof(CaseyRunState));
				}
			}
			else if(actor.Walker.Underwater)
                actor.ChangeState(typeof(CaseySwimState));
		}

		public override void exitState (ActorCasey actor)
		{
			// Clearing it makes the next fall state measure from its own entry height; a water
			// cushion covers only the fall it was given in. An attack in mid-air goes on with the
			// same fall.
			if(actor._stateMachine.CurrentState is CaseyJumpAttackState)
				return;
			actor._fallStartY = null;
			actor._cushionedFall = false;
		}

		/// <summary>
		/// This check ignores _cushionedFall, so a cushioned long fall still shows the death-fall
		/// clip.
		/// </summary>
		public override void updateAnimation (ActorCasey actor)
		{
			float fallHeight = actor._fallStartY.Value - actor.transform.position.y;
			if(fallHeight > actor.KillHeight)
			{
				actor.AnimationComponent.CrossFade (ANIMATION_CLIP_DEATH_FALL, 0.1f );
				actor.AnimationComponent[ANIMATION_CLIP_DEATH_FALL].speed = FALL_FROM_DEATH_HEIGHT_TIME_SCALE;
				return;
			}
			else if(actor.FloorDetector.IsCollision)
				actor.SetAnimation(ANIMATION_CLIP_LAND, 0.2f, 0.4f);
			else
				actor.SetAnimation(ANIMATION_CLIP_FALL, 0.1f);
		}
	}

	private class CaseyAttackState : State<ActorCasey> 
	{
		private const string ANIMATION_CLIP				= "Baton_Single";
		private const float ACTION_DELAY				= 0.3f;
		private const float ATTACK_TIME_SCALE			= 1.5f;
		private float _actionDelayTimer;
		private bool _animationHasRunOnce;

		public override void enterState (ActorCasey actor, params object[] configuration)
		{
			// The weapon is used once per entry.
			actor.currentWeapon.Use();

			_actionDelayTimer = 0.0f;
			_animationHasRunOnce = false;
		}

		public override void fixedUpdate (ActorCasey actor)
		{
			_actionDelayTimer += Time.fixedDeltaTime;
			
			var forceVector = ActorCasey.horizontalForceGround(actor);
			// AND GROUND SHALL STICK TO US FIRMLY
			if(actor.Walker.FloorCollision != null) {
				if(Mathf.Abs(actor.RB.velocity.x) > 5.0f) {
					actor.RB.AddForce( new Vector3( -actor.RB.velocity.x , 0 , 0) , ForceMode.Acceleration);
				}
			}

			actor.RB.AddForce( new Vector3( forceVector, 0.0f), ForceMode.VelocityChange);
			
			// The state ends into idle once the clip stops. After 0.3 s an attack press requests
			// this state again, and a jump or run input leaves it.
			if(!actor.AnimationComponent.IsPlaying(ANIMATION_CLIP))
				actor.ChangeState(typeof(CaseyIdleState));
			
			else if(_actionDelayTimer > ACTION_DELAY)
			{
				if(actor.CurInputState.attack.pressed)
					actor.ChangeState(typeof(CaseyAttackState));
				else if(actor.tryJump())
					actor.ChangeState(typeof(CaseyJumpState));
				else if(Mathf.Abs(forceVector) > 0.1f)
					actor.ChangeState(typeof(CaseyRunState));
			}
		}

		public override void updateAnimation (ActorCasey actor)
		{
			// The flag makes the crossfade start only once per entry, at ATTACK_TIME_SCALE.
			if(actor.AnimationComponent != null && !_animationHasRunOnce)
			{
				actor.AnimationComponent.CrossFade(ANIMATION_CLIP,0.1f);
				actor.AnimationComponent[ANIMATION_CLIP].wrapMode = WrapMode.Once;
				actor.AnimationComponent[ANIMATION_CLIP].speed = ATTACK_TIME_SCALE;
				_animationHasRunOnce = true;
			}
		}

	}

	private class CaseyJumpAttackState : State<ActorCasey> 
	{
		private const string ANIMATION_CLIP				= "Baton_Ground";
		private bool _animationHasRunOnce;

		public override void enterState (ActorCasey actor, params object[] configuration)
		{
			actor.currentWeapon.Use();

			// Keeps the higher start height, so an attack after a jump's apex still measures from
			// the apex.
			if(actor._fallStartY == null || actor.transform.position.y > actor._fallStartY.Value)
			{
				actor._fallStartY = actor.transform.position.y;
			}

			_animationHasRunOnce = false;
		}

		public override void fixedUpdate (ActorCasey actor)
		{
			var forceVector = ActorCasey.horizontalForceAir(actor);
			actor.RB.AddForce( new Vector3( forceVector, 0.0f), ForceMode.VelocityChange);
			
			// When the clip ends the fall state takes over the same fall. A landing before that
			// uses the same kill test, then goes to idle or run by push strength.
			if(!actor.AnimationComponent.IsPlaying(ANIMATION_CLIP))
				actor.ChangeState(typeof(CaseyFallState));
			
			else if(actor.Walker.FloorCollision != null)
			{
				float fallHeight = actor._fallStartY.Value - actor.transform.position.y;
				
				if(!actor._cushionedFall && fallHeight > actor.KillHeight)
				{
					actor.DieAndGetCorpse( DeathType.Falling );
				}
				else
				{
					if(Mathf.Abs( forceVector ) < 0.1f)
						actor.ChangeState(typeof(CaseyIdleState));
					else
						actor.ChangeState(typeof(CaseyRunState));
				}
			}
		}

		public override void exitState (ActorCasey actor)
		{
			// Falling on after the clip is the same fall.
			if(actor._stateMachine.CurrentState is CaseyFallState)
				return;
			actor._fallStartY = null;
			actor._cushionedFall = false;
		}

		public override void updateAnimation(ActorCasey actor)
		{
			// Starts the clip once per entry, at AttackTimeScale.
			if( actor.AnimationComponent != null && !_animationHasRunOnce ) {
				actor.AnimationComponent.CrossFade( ANIMATION_CLIP , 0.1f );
				actor.AnimationComponent[ANIMATION_CLIP].wrapMode = WrapMode.Once;
				actor.AnimationComponent[ANIMATION_CLIP].speed = actor.AttackTimeScale;
				_animationHasRunOnce = true;
			}
		}
	}

	private class CaseySwimState : State<ActorCasey>
	{
		private const string ANIMATION_CLIP_SWIMMING		      = "Walk";
		private const string ANIMATION_CLIP_STRUGGLING		      = "Fall";
		
		private const float STRUGGLING_ANIMATION_TIME_SCALE		= 1.5f;
		private const float SWIM_TIME_BEFORE_STRUGGLING			= 5f;
		private const float TIME_TO_DROWN_AFTER_STRUGGLING		= 4f;
		private const float TIME_TO_STOP_WATER_PARTICLES_AFTER_EXITING	= 0.5f;
		
		public override void enterState (ActorCasey actor, params object[] configuration)
		{
			foreach (ParticleSystem particleSystem in actor.WaterSpray.GetComponentsInChildren<ParticleSystem>()) {
				particleSystem.enableEmission = true;
			}
		}

		public override void fixedUpdate (ActorCasey actor)
		{
			// Uses the ground force rules while in water.
			var forceVector = ActorCasey.horizontalForceGround(actor);

			actor.RB.AddForce( new Vector3( forceVector, 0.0f), ForceMode.VelocityChange);

			_swimTimer += Time.fixedDeltaTime;
			
			// Death comes at 5 + 4 = 9 s in water, and the struggle clip starts at 5 s. Jumping
			// out leaves the timer running, so quickly re-entering the water continues the count.
			if(_swimTimer > SWIM_TIME_BEFORE_STRUGGLING + TIME_TO_DROWN_AFTER_STRUGGLING) {
				actor.DieAndGetCorpse( DeathType.Drowning );
			}
			else if( actor.tryJump() ) {
				actor.ChangeState(typeof(CaseyJumpState), 20f);
			}
			else if(actor.Walker.Standing) {
				_swimTimer = 0;
				actor.ChangeState(typeof(CaseyIdleState));
			}
		}

		public override void updateAnimation(ActorCasey actor)
		{
			if( _swimTimer < SWIM_TIME_BEFORE_STRUGGLING ) {
				actor.SetAnimation( ANIMATION_CLIP_SWIMMING , 0.1f );
			}
			else {
				actor.AnimationComponent.CrossFade( ANIMATION_CLIP_STRUGGLING , 0.3f);
				actor.AnimationComponent[ANIMATION_CLIP_STRUGGLING].speed = STRUGGLING_ANIMATION_TIME_SCALE;
			}
		}
		
		public override void exitState (ActorCasey actor)
		{
			foreach (ParticleSystem particleSystem in actor.WaterSpray.GetComponentsInChildren<ParticleSystem>()) {
				particleSystem.enableEmission = false;
			}
		}
	}

	/// <summary>
	/// FinalDeath also enters this state, so the same countdown runs after a final death.
	/// </summary>
	private class CaseyDeadState : State<ActorCasey> 
	{
		public override void enterState (ActorCasey actor, params object[] configuration)
		{
			// Reset death stack.
			actor._fallStartY = null;
			actor._cushionedFall = false;
			// ... teleport Casey away into oblivion
			actor.transform.position = actor.ResetPosition + 100.0f * Vector3.back;
			// ... disable controls
			actor.rigidbody.useGravity = false;
			actor.rigidbody.velocity = Vector3.zero;
		}

		public override void fixedUpdate (ActorCasey actor)
		{
			// ensure Casey will not die infinitely
			actor.rigidbody.useGravity = false;
			// Gravity is reasserted off every step. When the counter reaches zero, Casey returns
			// to ResetPosition with gravity on and the resurrect state begins.
			if(actor._waitingToRespawnCounter > 0.0f)
			{
				actor._waitingToRespawnCounter -= Time.fixedDeltaTime;
				if(actor._waitingToRespawnCounter <= 0.0f)
				{
					// Everything ready now. Ressurect.
					actor.transform.position = actor.ResetPosition;
					actor.rigidbody.useGravity = true;
					actor.ShowBaton();
					actor.ChangeState(typeof(CaseyResurrectState));
				}
			}
		}
	}

	private class CaseyFreeBody : State<ActorCasey>
	{
		private const string ANIMATION_CLIP_SLIDE		= "Slide";

		public override void enterState (ActorCasey actor, params object[] configuration)
		{
			// While this is set, actorFixedUpdate keeps gravity on even on slopes.
			actor.p_freeBodyMode = true;
		}

		public override void fixedUpdate (ActorCasey actor)
		{
			// Outside a waterslide, any floor contact or water ends the free-body mode.
			if(!actor.WaterslideMode)
			{
				if(actor.Walker.FloorCollision != null || actor.Walker.Underwater)
					actor.p_freeBodyMode = false;
			}
			// On a waterslide only a floor with normal.y above 0.9, about 26 degrees or less from
			// flat, ends it.
			if(actor.WaterslideMode && actor.Walker.FloorCollision != null && actor.Walker.FloorCollision.Normal.y > 0.9f)
				actor.p_freeBodyMode = false;
			
			// Ends into the fall state. While WaterslideMode holds, actorFixedUpdate puts Casey
			// back into free body on the next step.
			if(!actor.p_freeBodyMode)
				actor.ChangeState(typeof(CaseyFallState));
		}

		public override void updateAnimation(ActorCasey actor)
		{
			actor.SetAnimation(ANIMATION_CLIP_SLIDE, 0.1f);
		}
	}
	
	private class CaseyResurrectState : State<ActorCasey>
	{
		/// <summary>
		/// After 8 s with no input the state moves to idle. The same value is passed for both
		/// timing arguments of SetAnimation.
		/// </summary>
		private const float RESURRECT_TIME				= 8f;
		private const string ANIMATION_CLIP_INCINERATED	= "Resurection_Fire";
		private const string ANIMATION_CLIP_IMPALED		= "Resurection_Impale";
		private const string ANIMATION_CLIP_GENERIC		= "Resurection_Generic";
		
		private GameObject respawnSpray;
		private float _timeCounter;
		
		public override void enterState (ActorCasey actor, params object[] configuration)
		{
			// Invulnerability starts here and updateInvulnerability clears it after InvulnTimeMax
			// (3 s) of fixed steps, which also ends the blinking coroutine started below. After a
			// death while still invulnerable the count starts over and the running blink goes on.
			bool blinking = actor.IsInvulnerable;
			actor.IsInvulnerable = true;
			actor._invulnTimeCurrent = 0f;
			
			// play visual effect
			respawnSpray = (GameObject)Instantiate( actor.RespawnSprayPrefab,
				new Vector3( actor.transform.position.x, actor.transform.position.y-0.2f, actor.transform.position.z ), Quaternion.identity);
			// A blink already running is reused rather than doubled.
			if(!blinking)
				actor.StartCoroutine(actor.flashWhenInvulnerable());
			
			_timeCounter = 0.0f;
		}
		
		public override void fixedUpdate (ActorCasey actor)
		{
			var forceVector = ActorCasey.horizontalForceGround(actor);
			actor.RB.AddForce( new Vector3( forceVector, 0.0f), ForceMode.VelocityChange);
			
			respawnSpray.transform.position = new Vector3( actor.transform.position.x, actor.transform.position.y-0.2f, actor.transform.position.z);
			
			// Any input leaves the state early. Each exit destroys the spray.
			if(actor.CurInputState.attack.pressed)
				actor.ChangeState(typeof(CaseyAttackState));
			else if(actor.tryJump())
				actor.ChangeState(typeof(CaseyJumpState));
			else if(Mathf.Abs(forceVector) > 0.1f)
				actor.ChangeState(typeof(CaseyRunState));
			
				
			_timeCounter += Time.fixedDeltaTime;
			if(_timeCounter > RESURRECT_TIME)
				actor.ChangeState(typeof(CaseyIdleState));
		}
		
		public override void updateAnimation(ActorCasey actor)
		{
			// Incinerated and impaled deaths get their own clips; every other death type uses the
			// generic clip.
			if(actor._lastDeathType == DeathType.Incinerated)
			{
				playAnimationOnce(actor, ANIMATION_CLIP_INCINERATED);
			}
			else if(actor._lastDeathType == DeathType.Impaled)
			{
				playAnimationOnce(actor, ANIMATION_CLIP_IMPALED);
			}
			else
			{
				playAnimationOnce(actor, ANIMATION_CLIP_GENERIC);
			}
		}
		
		public override void exitState (ActorCasey actor)
		{
			Destroy(respawnSpray);
		}
		
		private void playAnimationOnce(ActorCasey actor, string clip)
		{
			actor.SetAnimation(clip, RESURRECT_TIME, RESURRECT_TIME);
		}
	}
	
	#endregion
}
