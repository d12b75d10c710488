/*
 * Drives a player-controlled character on top of the shared Actor loop. Start equips items and
 * finds the model and detector children. Each frame reads gamepad input, eases the model toward
 * its render offset and toggles menus. Each physics step reads input again, handles the use
 * button, sets gravity and runs stepMotion, which branches into digging, free-body, swimming or
 * walking and jumping. updateAnimation picks clips and facing from the state that stepMotion and
 * Walker leave behind.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class ActorPlayerChar : Actor
{
	#region Properties

	/// <summary>
	/// Written by both actorUpdate and actorFixedUpdate, so its value depends on which loop ran
	/// last; it is GamepadState.Zero when no GamepadMonitor is attached.
	/// </summary>
	public GamepadState CurInputState 
	{
		get;
		protected set;
	}
	
	/// <summary>
	/// Found only for ActorSphynx in actorStart; for other characters it stays null.
	/// </summary>
	public LevelDetector EdgeDetector
	{
		get;
		private set;
	}
	
	public LevelDetector FloorDetector
	{
		get;
		private set;
	}

	public bool IsDigging { get; set; }

	public Vector3 RenderOffset { get; set; }

	#endregion

	public float WalkAnimationTimeScale = 1.0f;

	public float MaxHorizontalSpeed = 1.0f;

	public float HorizontalMoveForce = 1.0f;
	
	public float JumpImpulse = 1.0f;

	public float JumpHoldForce = 1.0f;

	public List<CostumeMaterial> CostumeMaterials;

	public SkinnedMeshRenderer BodyMaterial;

	public QuipActor quipActor;

	/// <summary>
	/// Seconds underwater before the struggling animation starts; drowning follows
	/// TIME_TO_DROWN_AFTER_STRUGGLING seconds later, so 5 + 4 = 9 seconds with the defaults.
	/// </summary>
	public float SwimTimeBeforeStruggling = 5f;

	private const float TERMINAL_VEL = 20.0f;

	private const float TIME_TO_DROWN_AFTER_STRUGGLING = 4f;

	public GameObject DiggingParticles;

    protected string p_jumpSound;
	
	protected bool p_interruptAction = false;
	
	/// <summary>
	/// When true, actorFixedUpdate leaves RB.useGravity untouched.
	/// </summary>
	protected bool p_gravityOverride = false;

	public UsableItem currentlyUsing;

	public WeaponItem currentWeapon;

	public Unequipped unequippedItem;
	
	public Transform itemMount;

	public Transform Head;

    protected bool p_freeBodyMode;

    protected bool p_animFacingRight = true;

    protected float p_timeSinceLastAction = float.MaxValue;

    protected float p_swimTimer;

	private Vector3 _defaultRenderOffset;

	private Transform _charModel;

	private bool _wasFlooring;

	/// <summary>
	/// Fixed steps of grace after leaving the floor during which a jump is still accepted.
	/// </summary>
	private int _jumpAllowCooldown;

	/// <summary>
	/// Blocks a second jump while the body is still rising from the first.
	/// </summary>
	private bool _jumpingUpwards;

	/// <summary>
	/// Guards against starting more than one endDig coroutine per dig.
	/// </summary>
	private bool _endingDig;

    private float moveForce;

	protected override void actorStart()
	{
		// The weapon is equipped before the used item, so the used item's Equip runs last.
		if (currentWeapon != null)
		{
			currentWeapon.Equip(this);
		}

        if (null == currentlyUsing)
        {
            SetUnequipped();
        }
        else
        {
            currentlyUsing.Equip(this);
        }

		_charModel = transform.FindChild("CharacterModel");
		// Captured once as the base that RenderOffset is added to in actorUpdate.
		_defaultRenderOffset = _charModel.transform.localPosition;
		if (this is ActorSphynx)
		{
			EdgeDetector = transform.Find("CharacterModel/EdgeDetector").GetComponent<LevelDetector>();
			if (DiggingParticles == null)
			{
				UnityTool.Fail("DiggingParticles is null", this);
			}
		}

		FloorDetector = transform.Find("CharacterModel/FloorDetector").GetComponent<LevelDetector>();

        base.actorStart();
	}
	
	protected override void actorUpdate()
	{
        updateAnimation();

        // RenderOffset is divided by the actor's scale because the model's local position lives in
        // the actor's scaled space; with scale 2, an offset of 1 becomes 0.5 locally.
        Vector3 newOffset = new Vector3(RenderOffset.x / transform.localScale.x, RenderOffset.y / transform.localScale.y, RenderOffset.z / transform.localScale.z);


		// Moves half the remaining gap each frame, so a gap of 1 shrinks to 0.5, then 0.25, an
		// easing that depends on frame rate.
		_charModel.transform.localPosition += (newOffset + _defaultRenderOffset - _charModel.transform.localPosition)/2.0f;

        GamepadMonitor monitor = GetComponent<GamepadMonitor>();
		CurInputState = (monitor != null) ? monitor.CurrentUpdateState : GamepadState.Zero;


        // Item menu takes priority; pause is only checked when the item menu button was not
        // pressed this frame.
        if( CurInputState.itemMenu.pressed)
        {
            Singleton<PanelManager>.GetInstance.ToggleLockedMenu(this, Singleton<PanelManager>.GetInstance.radialMenuPanelController);
        }
        else if(CurInputState.pause.pressed)
        {
            Singleton<PanelManager>.GetInstance.ToggleLockedMenu(this, Singleton<PanelManager>.GetInstance.pausePanelController);
        }

        base.actorUpdate();
    }

	protected override void actorFixedUpdate()
	{
		GamepadMonitor monitor = GetComponent<GamepadMonitor>();
		// Fixed steps read CurrentState rather than CurrentUpdateState, so button presses are
		// sampled separately for physics.
		CurInputState = (monitor != null) ? monitor.CurrentState : GamepadState.Zero;
        if (CurInputState.interact.pressed)
        {
            pressUseButton();
        }

		if (!p_gravityOverride)
		{
			// Physics gravity is switched off on slopes so the body does not slide, except in
			// free-body mode.
			RB.useGravity = !(Walker.Sloping && !p_freeBodyMode) ;
		}

        stepMotion();
	}

    /// <summary>
    /// Unequipped, the plain use is tried first and interaction is the fallback; holding an item,
    /// interaction wins and the item is used only if nothing was interacted with.
    /// </summary>
    protected void pressUseButton()
    {
        if(currentlyUsing == unequippedItem)
        {
            if(!currentlyUsing.Use())
            {
                unequippedItem.TryInteractUseButtonTarget();
            }
        }
        else
        {
            if(!unequippedItem.TryInteractUseButtonTarget())
            {
                currentlyUsing.Use();
            }
        }
    }

    public void SetUnequipped()
    {
        currentlyUsing = unequippedItem;
        currentlyUsing.Equip(this);
    }

	public void EnterFreeBodyMode()
	{
		p_freeBodyMode = true;
	}

    protected virtual void stepMotion()
    {
        if( IsDigging )
        {
            RB.velocity = Vector3.zero;
            return;
        }

        // Waterslide mode forces free-body mode on every step it is active.
        p_freeBodyMode |= WaterslideMode;
        if( p_freeBodyMode)
        {
            // Without a waterslide, touching a floor or water clears the flag, but the else branch
            // below still returns, so normal control resumes on the next step.
            if( !WaterslideMode && ( Walker.FloorCollision != null || Walker.Underwater ) )
            {
                p_freeBodyMode = false;
            }
            // On a waterslide, only a nearly flat floor (normal.y above 0.9) ends free-body mode
            // and lets this step continue.
            if (WaterslideMode && Walker.FloorCollision != null && Walker.FloorCollision.Normal.y > 0.9f)
            {
                p_freeBodyMode = false;
            }
            else
            {
                return;
            }
        }

        if (Walker.Underwater)
        {
            // The timer only resets while standing out of water, so it keeps counting across short
            // surfacings.
            p_swimTimer += Time.fixedDeltaTime;
            if (p_swimTimer > SwimTimeBeforeStruggling + TIME_TO_DROWN_AFTER_STRUGGLING)
            {
                DieAndGetCorpse(DeathType.Drowning);
            }
            swimmingControls();
            return;
        }

        if (Walker.Standing)
        {
            p_swimTimer = 0f;
        }

        // On the first step that touches the floor, all velocity is zeroed unless the stick is
        // pushed past half, which stops sliding on landing.
        if( !_wasFlooring && Walker.FloorCollision != null)
        {
            if( Mathf.Abs(CurInputState.leftStick.x) < .5f )
            {
                rigidbody.velocity = Vector3.zero;   
            }
        }
        _wasFlooring = Walker.FloorCollision != null;


		// Makes you sink a lot nicer than physic's gravity
        if (!Walker.Sloping || (GetComponent<ActorSphynx>() == null))
        {
            // When physics gravity is on, subtracting Physics.gravity cancels it, so the net pull
            // is 50 units per second squared downward.
            RB.AddForce(50f*Vector3.down - Physics.gravity, ForceMode.Acceleration);
        }

        if( RB.velocity.y < -TERMINAL_VEL)
        {
            RB.velocity = new Vector3(RB.velocity.x, -TERMINAL_VEL, RB.velocity.z);
        }

        horizontalMovement();


        // Coyote time: leaving the floor, the counter goes 5, 4, 3, 2, 1, 0, so a jump is still
        // accepted on the first four airborne steps.
        if (Walker.FloorCollision != null)
        {
            _jumpAllowCooldown = 5;
        }
        else if(_jumpAllowCooldown > 0)
        {
            _jumpAllowCooldown--;
        }

        _jumpingUpwards &= RB.velocity.y > 0;
        if( CurInputState.jump.pressed && _jumpAllowCooldown > 0 && !_jumpingUpwards)
        {
            _jumpAllowCooldown = 5;
            _jumpingUpwards = true;
            SoundSystem.GetInstance.Play(p_jumpSound);
            RB.velocity = new Vector3(RB.velocity.x, JumpImpulse, RB.velocity.z);
        }

        // Holding jump adds JumpHoldForce every rising step, so longer holds give higher jumps.
        if( CurInputState.jump.held)
        {
            if( RB.velocity.y > 0 )
            {
                RB.AddForce(JumpHoldForce * Vector3.up, ForceMode.VelocityChange);
            }
        }
    }

    void swimmingControls()
    {
        horizontalMovement();
        if (CurInputState.jump.pressed && !_jumpingUpwards)
        {
            _jumpAllowCooldown = 5;
            _jumpingUpwards = true;
            SoundSystem.GetInstance.Play(p_jumpSound);
            // Swimming jumps ignore the floor cooldown and use 1.5 times the normal impulse.
            RB.velocity = new Vector3(RB.velocity.x, 1.5f * JumpImpulse, RB.velocity.z);
        }
    }

    void horizontalMovement()
    {
        moveForce = HorizontalMoveForce * CurInputState.leftStick.x;

        if (Walker.FloorCollision == null)
        {
            moveForce *= 1.5f;
            // Decelerate if no horizontal input
            if(Mathf.Abs(CurInputState.leftStick.x) < .2f )
            {
                // Airborne with no input, the force opposes the velocity in proportion to it: vx 2
                // with MaxHorizontalSpeed 1 gives -1 × 2 × 0.9 = -1.8.
                moveForce = -Mathf.Sign(RB.velocity.x) * Mathf.Abs(RB.velocity.x / MaxHorizontalSpeed) * .9f;
            }
        }
        // If just changed direction, apply more force
        if (CurInputState.leftStick.x!=0 && Mathf.Sign(CurInputState.leftStick.x) != Mathf.Sign(RB.velocity.x))
        {
            moveForce *= 2f;
            if (Walker.FloorCollision != null)
            {
                moveForce *= 1.5f;
            }
        }

        // Force is skipped only when already at or above max speed and pushing the same way, so
        // braking always works.
        bool shouldApplyForce = Mathf.Abs(RB.velocity.x) < MaxHorizontalSpeed
            || !(Mathf.Sign(moveForce) == Mathf.Sign(RB.velocity.x));
        Vector3 forceToApply = shouldApplyForce ? moveForce * Vector3.right : Vector3.zero;
        RB.AddForce(forceToApply, ForceMode.VelocityChange);
      
        // Decelerating
        if (Walker.FloorCollision != null && Mathf.Abs(moveForce) < DEFAULT_ANIMATION_BLEND_TIME)
        {
            // Ground friction: an acceleration of eight times the horizontal velocity against the
            // motion when there is almost no input.
            RB.AddForce(new Vector3(-RB.velocity.x*8f,0,0), ForceMode.Acceleration);
        }

        // Manually scale velocity to max limit
        if( Walker.FloorCollision != null)
        {
            if (RB.velocity.x < -MaxHorizontalSpeed)
            {
                RB.velocity = new Vector3(-MaxHorizontalSpeed, RB.velocity.y, RB.velocity.z);
            }   
            else if ( Walker.FloorCollision != null) 
            {
                if (RB.velocity.x > MaxHorizontalSpeed)
                {
                    RB.velocity = new Vector3(MaxHorizontalSpeed, RB.velocity.y, RB.velocity.z);
                }   
            }
        }
        // Snaps small leftover drift to zero so the character comes to a full stop.
        if(Mathf.Abs(RB.velocity.x) < 0.5f && Mathf.Abs(moveForce) < DEFAULT_ANIMATION_BLEND_TIME)
        {
            RB.velocity = new Vector3(0,RB.velocity.y, RB.velocity.z);
        }

        if (Elevator != null)
        {
            // A descending elevator's vertical velocity is added each step so the player stays on
            // it instead of falling behind.
            if( Elevator.velocity.y < 0)
            {
                RB.AddForce(Vector3.up*Elevator.velocity.y, ForceMode.VelocityChange);   
            }
        }
    }

	public virtual void PlayAttackAnimation() { }

    protected virtual void updateAnimation()
    {
        // On the ground or in water, facing follows the stick past a 0.2 dead zone; in the air it
        // follows velocity once the jump grace has run out.
        if (Walker.FloorCollision != null || Walker.Underwater)  // The latter is to fix flopping in the air when facing backwards in water
        {
            if (CurInputState.leftStick.x < -0.2f) p_animFacingRight = false;
            else if (CurInputState.leftStick.x > 0.2f) p_animFacingRight = true;
        }
        else if( _jumpAllowCooldown == 0)
        {
            if (RB.velocity.x > DEFAULT_ANIMATION_BLEND_TIME) p_animFacingRight = true;
            else  if (RB.velocity.x < -0.1f) p_animFacingRight = false;
        }
        
		if (Walker.Underwater)
		{
			if (p_swimTimer > SwimTimeBeforeStruggling)
			{
				// Animation for struggling to swim
				SetAnimation("Fall");
			}
			else
			{
				// Animation for resting in water
				SetAnimation("Idle");
			}
		}
        else
        {
			float movingPlatformVel = 0f;
			if (Walker.FloorCollision != null && Walker.FloorCollision.Target != null && Walker.FloorCollision.Target.rigidbody != null)
			{
				movingPlatformVel = Walker.FloorCollision.Target.rigidbody.velocity.x;
			}
			// Speed relative to a moving floor, so standing still on a moving platform plays idle
			// instead of run.
			float relativeVel = RB.velocity.x - movingPlatformVel;

            /// Now switch animations
            if (!Walker.Standing && !Walker.Sloping)
            {
                SetAnimation("Jump", .3f);
            }
            else if (IsDigging)
            {
                SetAnimation("Dig");
                // One dig ends once, however many frames it shows.
                if (!_endingDig)
                {
                    _endingDig = true;
                    StartCoroutine(endDig());
                }
            }
            else if(Mathf.Abs(relativeVel) > DEFAULT_ANIMATION_BLEND_TIME || Mathf.Abs(moveForce) > DEFAULT_ANIMATION_BLEND_TIME)
            {
                SetAnimation("Run");
                // Playback speed grows with speed: with a time scale of 1 and relative speed 2,
                // Run plays at 2.5.
                AnimationComponent["Run"].speed = .5f + WalkAnimationTimeScale * Mathf.Abs(relativeVel);
            }
            else 
            {
                if(GetType()==typeof(ActorCasey))
                {
                    SetAnimation("Baton_Idle");
                }
                else 
                {
                    SetAnimation("Idle");
                }
            }
        
        }

        // Relies on FloorCollision being set whenever Walker.Sloping is true; a normal with x 0.5
        // gives asin 30 degrees, so the model rolls -30 degrees about z.
        Quaternion groundRot = Walker.Sloping ? Quaternion.AngleAxis(Mathf.Asin(Walker.FloorCollision.Normal.x) * -180.0f/Mathf.PI, Vector3.forward) : Quaternion.identity;

        /// Facing Left or right
        _charModel.localRotation = groundRot * Quaternion.AngleAxis(p_animFacingRight ? 0 : 180, Vector3.up);
    }

    System.Collections.IEnumerator endDig(float seconds = 1)
	{
        // Particles are spawned once per dig at the actor's position and are not moved with it.
        GameObject go = SceneLevelRoot.Instance.InstantiateUnderRoomAtPoint(DiggingParticles, transform.position, Quaternion.identity);
        go.IfComponent<ParticleSystem>(x => x.Play());
        yield return new WaitForSeconds(seconds);
        go.IfComponent<ParticleSystem>(x => x.Stop());
		// Clearing IsDigging here is what ends the zero-velocity hold in stepMotion.
		IsDigging = false;
		_endingDig = false;
	}

	void changeCostumeBroadcast( CostumeID costumeID )
	{
		// Returns on the first pass if quipActor is not the costume's actor; otherwise each entry
		// with a matching code sets the body material, so the last match wins.
		foreach(CostumeMaterial costume in CostumeMaterials)
		{
			if (quipActor != costumeID.Actor)
			{
				return;
			}

			if (costume.CostumeCode != costumeID.CostumeCode )
			{
				continue;
			}

			BodyMaterial.renderer.material = costume.BodyMaterial;
		}
	}

}
