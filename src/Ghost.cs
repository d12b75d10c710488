using UnityEngine;
using System.Collections.Generic;
using System;
using Empress;
		
/**
 * 
 * GhostState is the state of the enemy using a Ghost class.
 * 
 * Ambivalent -- ghosts that don't see or hear anything, wandering a room
 * 
 * Frozen -- ghosts that have been illuminated, stunned and nonfunctional until recovered
 * 
 * CaseyAggressive -- ghosts that are aware of Casey/Trixie
 * 
 * CorpseFocused -- ghosts after corpses
 * 
 */

public class Ghost : VALVAVELBehaviour, IGhost {
	
	const float caseyKillRadius = 0.8f;
	const float travelSmoothing = 10.0f;	// How much to smooth out movement vector over multiple frames
	
	private static float dontTauntCountdown = 10.0f;
	// The time of the step that last counted the shared countdown down, so that it runs once a step
	// however many ghosts there are.
	private static float dontTauntCountedAt = -1f;
	// Lower/upper bounds, in seconds, on how long until the ghost will taunt when it hasn't yet seen Casey.
	private const float TAUNT_MIN_TIME = 5.0f;
	private const float TAUNT_MAX_TIME = 10.0f;
	
	/**
	 * Ghosts do not wander in the same way that the other enemies do. They will,
	 * however, gain interest in the Casey, the Sphynx, and corpses.
	 */
	
	/* Declarations for wandering, aware ghost */
	
	public float intrestRadius = 20f, repulsorRadius = 4.5f, caseyAggroRadius = 15f;
	public float secondsBeforeRecalculate = 0.15f, secondsToFlee = 2f;
	public float secondsFrozen = 0.3f;
	public float travelVelocity = 2.2f;
	public float fleeVelocity = 10.2f;
	public float aggroSpeedMultiplier = 1.6f, aggroHeight = 1f;
	public int MinPaces = 1, MaxPaces = 3;
	public Renderer ColoredSkin;
	public bool DebugMe;
	
	private Vector3 travelToward;
	private Vector3 caseyPosition;
	private Vector3 ghostPosition;
	private Vector3 smoothedVelocity;
	private bool committedAggro;
	
	public TargetDetector corpseDetector;
	private CaseyCorpse corpse;
	
	public HexDoll hexDoll = null;
	
	private readonly Color DefaultColor = new Color32(156, 247, 255, 0xff);
	private readonly Color AngryColor = new Color32(0xff, 0x44, 0x44, 0xff);
	private readonly Color StunColor = new Color32(206, 255, 129, 0xff);
	
	public GameObject GemPrefab;
	public int GemCount;
	
	public int paces = 0;
	private float _tauntCountdown;
	private bool _tauntedYet;
	
	public GhostState ghostState = GhostState.Ambivalent;
	
	private bool ccw = false;
	
	[Serializable]
	public class GhostSounds {
		[SoundName]
		public string Attack;
		[SoundName]
		public string Die; 
		[SoundName]
		public string Taunt;
	}
	public GhostSounds SoundBindings = new GhostSounds();
	
	// NEW
	private bool eating = false;		// Whether or not the ghost is currently eating
	
	// Animation Support -- NEW
	const string AnimRoamLR = "Roam_L/R";
	const string AnimRoamUp = "Roam_Up";
	const string AnimRoamDown = "Roam_Down";
	const string AnimChargeUp = "ChargeUp";
	const string AnimAttack = "Attack";
	const string AnimStun = "Stun";
	const string AnimConsume = "Consume";
	const float AnimationCrossfade = 1.5f;
	
	Animation anim;			// The actual animation component on the ghost object.
	/// <summary>
	/// sin 65° ≈ 0.906. The vertical animations play only when the travel direction is within 25°
	/// of straight up or down.
	/// </summary>
	readonly float VerticalLookCutoff = Mathf.Sin(Mathf.Deg2Rad * (90 - 25));	// The sin of the angle for deciding when vertical look animations kick in.
	
	// NOTE
	// The ghost here works with the rigidbody's velocity ... to set that directly (or MovePosition), we need the traveVelocity
	// of the object, in terms of unity units per seconds, to be defined here.
	// this line calculates that.
	private float travelPerFixedUpdate { get { return Time.fixedDeltaTime * travelVelocity; } }
	
	private void Start()
	{
		paces = UnityEngine.Random.Range(MinPaces, MaxPaces);
		SetStateFor(GhostState.Ambivalent, 0.5f, false);
		
		// NEW
		anim = GetComponentInChildren<Animation>();
		// The body is moved only through MovePosition, so physics must not push it.
		rigidbody.isKinematic = true;
		
		_tauntCountdown = UnityEngine.Random.value * TAUNT_MAX_TIME;
		
		if (ColoredSkin == null)
		{
			UnityTool.Fail("Must assign 'ColoredSkin' parameter in Ghost script.", null);
			return;
		}
		
		ColoredSkin.material.color = DefaultColor;
		ghostPosition = transform.position;
	}
	
	private bool isDark
	{
		get{ return TriggerTheDark.PointInDarkness(ghostPosition); }
	}
	
	void IGhost.BindToHexDoll(HexDoll doll)
	{
		hexDoll = doll;
	}
	
	void IGhost.Illuminate()
	{
		// This prevents repeated stuns, and the achievement progress that comes with them, while
		// the ghost is already frozen.
		if (ghostState == GhostState.Frozen) return;
		
		Singleton<AchievementsManager>.GetInstance.AddProgress(new AchievementCategory
		{
			Name = "MonsterDeath",
			Details = new List<AchievementDetail>()
			{
				new AchievementDetail() {FieldName = "StunGhosts", Value = 1}
			}
		});
		
		Singleton<SoundSystem>.GetInstance.Play(SoundBindings.Die);
		SetStateFor(GhostState.Frozen, secondsFrozen);
	}
	
	#region Animation
	
	// NEW
	private void SetAnimation(string clip)
	{
		if (anim == null) return;
		// This avoids restarting a clip that is already playing.
		if (anim.IsPlaying(clip)) return;
		
		// Reset the animation if it's a different animation
		anim.CrossFade(clip, AnimationCrossfade);
		anim[clip].wrapMode = WrapMode.Loop;
	}
	
	// NEW
	private void SetAnimationRoam()
	{
		float up = (travelToward - transform.position).normalized.y;
		if (up > VerticalLookCutoff)
			SetAnimation(AnimRoamUp);
		else if (up < -VerticalLookCutoff)
			SetAnimation(AnimRoamDown);
		else
			SetAnimation(AnimRoamLR);
		
	}
	
	#endregion

	void updateSkinColor(Color color){
		ColoredSkin.material.color = Color.Lerp(ColoredSkin.material.color, color, 0.1f);
	}
	

	void Update ()
	{
		if(Actor.FreezeAll) return;
		
		
		switch(ghostState)
		{
			case GhostState.Ambivalent:
			    SetAnimationRoam();
                updateSkinColor(DefaultColor);
				break;
			
			case GhostState.Frozen:
				SetAnimation(AnimStun);
				updateSkinColor(StunColor);
				break;
			
			case GhostState.CaseyAggressive:
				SetAnimation(AnimAttack);
				updateSkinColor(AngryColor);
				break;
			
			case GhostState.CorpseFocused:
				updateSkinColor(DefaultColor);
				if (eating) {
					SetAnimation(AnimConsume);
				} else {
					SetAnimationRoam();
				}
				break;
			
			case GhostState.SphynxFocused:
			    SetAnimationRoam();
                updateSkinColor(DefaultColor);
				break;
			
			case GhostState.CaseyFocused:
			    SetAnimationRoam();
                updateSkinColor(DefaultColor);
				break;
			
			case GhostState.Fleeing:
			    SetAnimationRoam();
			    updateSkinColor(DefaultColor);
				break;
				
			case GhostState.Homesick:
			    SetAnimationRoam();
                updateSkinColor(DefaultColor);
				break;
		}
		
		// Rotate ghost to move its head forward
		Quaternion q = Quaternion.Euler(0, travelToward.x < ghostPosition.x ? 0 : 180, 0);
		// Yaw 0 faces left, toward targets at a smaller x, and 180 faces right.
		transform.rotation = Quaternion.Slerp(transform.rotation, q, 0.1f);
		
	}
	
	private void move(float speedScale = 1.0f)
	{
		float distanceThisPass = travelPerFixedUpdate * speedScale;
		ghostPosition += distanceThisPass * (travelToward - ghostPosition).normalized;
		// ghostPosition is the logical position. The body closes only a tenth of the gap each
		// step, so it trails behind smoothly. At travelVelocity 2.2 and a 0.02 s step, the logical
		// point moves 0.044 units, or 0.0704 units at the 1.6 aggro multiplier.
		smoothedVelocity = (ghostPosition - transform.position) / travelSmoothing;	// Value of 10 determined arbitrarily
		rigidbody.MovePosition(transform.position + smoothedVelocity);
	}
	
	private void FixedUpdate()
	{
		if(Actor.FreezeAll) return;
		
		// The target point is 2 units above Casey's origin.
		caseyPosition = ActorCasey.currInstance.transform.position + Vector3.up * 2.0f;

		eating = false;
		
		if(dontTauntCountdown > 0 && dontTauntCountedAt != Time.time)
		{
			dontTauntCountdown -= Time.fixedDeltaTime;
			dontTauntCountedAt = Time.time;
		}
		
		if(!_tauntedYet) // haven't seen casey yet
		{
			// The ghost is marked as having seen Casey even when the shared cooldown blocks the
			// sound, so each ghost tries to taunt only once.
			if((caseyPosition-transform.position).sqrMagnitude < 8*8) // can see casey
			{
				_tauntedYet = true;
				if(dontTauntCountdown <= 0)
				{
					Singleton<SoundSystem>.GetInstance.Play(SoundBindings.Taunt);
					// dontTauntCountdown is static, so this cooldown is shared by every ghost.
					dontTauntCountdown = 15; // only taunt one every 15 seconds, so we don't cacophonize
				}
			}
		}
		
		switch(ghostState)
		{
			case GhostState.Ambivalent:
				break;
			
			case GhostState.Frozen:
				break;
			
			case GhostState.CaseyAggressive:
				if((ghostPosition - caseyPosition).sqrMagnitude < caseyKillRadius*caseyKillRadius)
				{
					ActorCasey.currInstance.OnAttack(new Attackable.AttackInfo{
						Damage = 1,
						VectorFromEnemy = caseyPosition - ghostPosition,
						DeathTypeFromAttack = DeathType.Haunted
					});
					
					committedAggro = false;
					// Range with ints excludes the maximum, so this gives 1 to 4 paces before the
					// next charge.
					paces = UnityEngine.Random.Range(1, 5);
				}
				// Being within one step of the target means the charge has finished.
				if((ghostPosition - travelToward).sqrMagnitude < travelPerFixedUpdate * travelPerFixedUpdate)
				{
					committedAggro = false;
					paces = UnityEngine.Random.Range(1, 5);
				}
				move(aggroSpeedMultiplier);
				break;
			
			case GhostState.CorpseFocused:
				// caseyKillRadius also serves as the reach for eating.
				if((ghostPosition - travelToward).sqrMagnitude < caseyKillRadius*caseyKillRadius)
				{
					if(null != corpse && null != corpse.gameObject)
					{
						if (corpse.DamageAndCheckDead(Time.fixedDeltaTime / 20f))
						{
							// Once the corpse is used up, the ghost flees from where it was.
							FleeFrom(corpse.transform.position);
							corpse = null;
						}
						else
						{
							eating = true;
						}
					}
				}
				else
					move();
				
				break;
			
			case GhostState.SphynxFocused:
				move();
				break;
				
			case GhostState.CaseyFocused:
				move();
				break;
				
			case GhostState.Fleeing:
				move();
				break;
				
			case GhostState.Homesick:
				move();
				break;
		}
		
	}
	
	private void CalculateState()
	{
		// Losing the anchor doll kills the ghost.
		if(null == hexDoll)
		{
			Die();
			return;
		}
		
		// In light, the ghost heads back to its doll and looks again every
		// secondsBeforeRecalculate.
		if(!isDark)
		{
			travelToward = hexDoll.transform.position;
			SetStateFor(GhostState.Homesick, secondsBeforeRecalculate, false);
			return;
		}
		
		Vector3 sphynxPosition = ActorSphynx.currInstance.transform.position;
		
		// Repulse preferentially
		float repulsorRadius2 = repulsorRadius * repulsorRadius;

		// The same detector list supplies both repellents and corpses. Repellents are checked
		// first so they take priority over everything else.
		List<Target> repellers = corpseDetector.DetectTargets (transform);
		foreach(Target t in repellers)
		{
			if(null == t)
				continue;
			foreach(TargetType tp in t.targetTypes)
			{
				if(tp == TargetType.GhostRepellant)
				{
					if(t.currDistance2 < repulsorRadius2)
					{
						FleeFrom(t.transform.position);
						return;
					}
				}
			}
		}
		
		// If casey's aggressive, charge in one go
		if(committedAggro)
		{
			if(ghostState != GhostState.CaseyAggressive)
				Singleton<SoundSystem>.GetInstance.Play(SoundBindings.Attack);
			
			SetStateFor(GhostState.CaseyAggressive, secondsBeforeRecalculate, false);
			return;
		}
		
		// Then consider corpses
		foreach(Target t in repellers)
		{
			if(null == t)
				continue;
			corpse = t.GetComponent<CaseyCorpse>();
			if(null != corpse)
			{
				travelToward = corpse.transform.position;
				
				SetStateFor(GhostState.CorpseFocused, secondsBeforeRecalculate, false);
				return;
			}
		}
		
		// Then note Casey
		float caseyAggroRadius2 = caseyAggroRadius * caseyAggroRadius;
		float distToCasey = (caseyPosition - ghostPosition).sqrMagnitude;
		// The ghost charges only after its paces are used up. Until then, being this close makes
		// it circle away.
		if(distToCasey < caseyAggroRadius2 && paces <= 0)
		{
			travelToward = AttackRunPosition();
			SetStateFor(GhostState.CaseyAggressive, secondsBeforeRecalculate, false);
			return;
		}
		if(distToCasey < repulsorRadius2)
		{
			FleeFrom(caseyPosition, true);
			return;
		}
		
		float intrestRadius2 = intrestRadius * intrestRadius;
		if(distToCasey < intrestRadius2)
		{
			travelToward = caseyPosition;
			
			SetStateFor(GhostState.CaseyFocused, secondsBeforeRecalculate, false);
			return;
		}
		
		// Then note sphynx
		float distToSphynx = (sphynxPosition - ghostPosition).sqrMagnitude;
		if(distToSphynx < intrestRadius2)
		{
			travelToward = sphynxPosition;
			
			SetStateFor(GhostState.SphynxFocused, secondsBeforeRecalculate, false);
			return;
		}		
		
		// Lastly, bored
		SetStateFor(GhostState.Ambivalent, secondsBeforeRecalculate*2, false);
	}
	
	// If ghost not in same y as Casey, circle around to his height first
	private Vector3 AttackRunPosition()
	{
		float yDelta = Mathf.Abs(caseyPosition.y - ghostPosition.y);
		if(yDelta < aggroHeight)
		{
			committedAggro = true;
			return caseyPosition;
		}
		
		// The target keeps the ghost's x but takes Casey's height. The ghost first lines up
		// vertically and only commits to a charge once it is within aggroHeight.
		float yd = caseyPosition.y < ghostPosition.y ? yDelta : -yDelta;
		Vector3 destination = ghostPosition - new Vector3(0, yd, 0);
		return destination;
	}
	
	public void FleeFrom(Vector3 source, bool caseyPacing = false)
	{
		committedAggro = false;
		Vector3 vecFromSource = source - ghostPosition;
		
		// The circling direction flips only when the source is above and ahead in the current
		// direction. Each flip caused by Casey uses up one pace toward a charge.
		if((!ccw) && vecFromSource.y > 0 && vecFromSource.x > 0)
		{
			ccw = true;
			if(caseyPacing) paces--;
		}
		else if(ccw && vecFromSource.y > 0 && vecFromSource.x < 0)
		{
			ccw = false;
			if(caseyPacing) paces--;
		}
		
		float directionSign = ccw ? 1.0f : -1.0f;
		
		vecFromSource *= directionSign;
		// Crossing with Vector3.back gives a vector in the XY plane at right angles to the source
		// direction. The ghost therefore circles the source instead of backing straight off, and
		// directionSign picks which way it goes round.
		Vector3 chosenDirection = Vector3.Cross(vecFromSource, Vector3.back);
		
		// The flee point lies secondsToFlee * travelVelocity away, which is 4.4 units with the
		// defaults.
		travelToward = ghostPosition + secondsToFlee * travelVelocity * (chosenDirection / chosenDirection.magnitude);
		
		SetStateFor(GhostState.Fleeing, secondsToFlee, false);
	}
	
	public void SetStateFor(GhostState newState, float period, bool mayBeRedundant = true)
	{
		// Internal callers pass false so that the same state still restarts its timer. Illuminate
		// relies on the default true, but it has already returned if the ghost is Frozen.
		if(newState == ghostState && mayBeRedundant) return;
		
		ghostState = newState;
		CancelInvoke("CalculateState");
		// Rescheduling here is the only thing that keeps the AI running. Each CalculateState pass
		// ends in SetStateFor, FleeFrom or Die, so the loop stops only when the ghost dies.
		Invoke("CalculateState", period);
	}
	
	public void Die()
	{
		CancelInvoke("CalculateState");
		Singleton<ProgressManager>.GetInstance.AddProgressValue(ProgressCode.IlluminatedGhosts, 1);
		for(int i = 0; null != GemPrefab && i < GemCount; i++)
			ItemGem.SpawnGem(GemPrefab, transform.position + Vector3.up * 2.0f);
		Destroy(gameObject);
	}

}
