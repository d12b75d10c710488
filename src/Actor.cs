using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Base of every creature. Subclasses declare Awake privately, so nothing here relies on Awake:
/// the components are looked up on first use, and Start wires the optional Attackable,
/// DarkSensitive and Combustable before calling actorStart.
/// </summary>
public class Actor : VALVAVELBehaviour
{
	public const float DEFAULT_ANIMATION_BLEND_TIME = 0.1f;

	/// <summary>
	/// Set while a scripted camera runs; every actor's updates are skipped meanwhile.
	/// </summary>
	public static bool FreezeAll;

	/// <summary>
	/// Hits taken before dying; the count starts over at each death.
	/// </summary>
	public int Health = 1;
	/// <summary>
	/// The damage this actor deals.
	/// </summary>
	public int Attack = 1;
	/// <summary>
	/// Instantiated where the actor dies; none when null.
	/// </summary>
	public GameObject CorpsePrefab;

	public event EventHandler OnDie;

	public bool WaterslideMode { get; set; }
	/// <summary>
	/// A platform carrying the actor, null when there is none.
	/// </summary>
	public Rigidbody Elevator { get; set; }

	private Vector3? _resetPosition;
	/// <summary>
	/// The respawn point; it is where the actor started until a checkpoint sets it.
	/// </summary>
	public Vector3 ResetPosition
	{
		get { return _resetPosition ?? transform.position; }
		set { _resetPosition = value; }
	}

	public Rigidbody RB
	{
		get { return rigidbody; }
	}

	private WalkingCollider _walker;
	public WalkingCollider Walker
	{
		get
		{
			if (_walker == null)
				_walker = GetComponent<WalkingCollider>();
			return _walker;
		}
	}

	private Animation _animation;
	public Animation AnimationComponent
	{
		get
		{
			if (_animation == null)
				_animation = GetComponentInChildren<Animation>();
			return _animation;
		}
	}

	private int _damageTaken;
	private float _zPlane;
	private bool _inGas;
	private bool _wasInGas;

	private void Start()
	{
		if (_resetPosition == null)
			_resetPosition = transform.position;
		_zPlane = transform.position.z;

		gameObject.IfComponent<Attackable>(x => x.OnAttack += OnAttack);
		gameObject.IfComponent<DarkSensitive>(x => x.OnApplyDarkness += ApplyDarkness);
		// The player's Combustable sits on a child object.
		var combustable = GetComponentInChildren<Combustable>();
		if (combustable != null)
			combustable.onIncinerate += OnIncinerate;

		actorStart();
	}

	private void Update()
	{
		if (FreezeAll)
			return;
		actorUpdate();
	}

	private void FixedUpdate()
	{
		// Gas reports arrive after this step's FixedUpdate, so this remembers whether the last
		// step had one.
		_wasInGas = _inGas;
		_inGas = false;
		if (FreezeAll)
			return;
		actorFixedUpdate();
	}

	protected virtual void actorStart() { }

	protected virtual void actorUpdate() { }

	protected virtual void actorFixedUpdate() { }

	/// <summary>
	/// Plays clip unless it is already playing. duration is the time the whole clip should take;
	/// 0 or less plays it at normal speed.
	/// </summary>
	public void SetAnimation(string clip, float blend = DEFAULT_ANIMATION_BLEND_TIME, float duration = 0f)
	{
		var anim = AnimationComponent;
		if (anim == null || anim.IsPlaying(clip))
			return;

		anim.CrossFade(clip, blend);
		AnimationState state = anim[clip];
		state.speed = duration > 0f && state.length > 0f ? state.length / duration : 1f;
	}

	protected void HACK_keepActorOnZplane()
	{
		Vector3 pos = transform.position;
		if (pos.z != _zPlane)
			transform.position = new Vector3(pos.x, pos.y, _zPlane);
		if (RB != null)
			RB.velocity = new Vector3(RB.velocity.x, RB.velocity.y, 0f);
	}

	public virtual GameObject DieAndGetCorpse(DeathType deathType)
	{
		Debug.Log(name + " died: " + deathType);
		_damageTaken = 0;

		GameObject corpse = null;
		if (CorpsePrefab != null)
		{
			corpse = UnityTool.InstantiateInLevel(CorpsePrefab, transform.position, transform.rotation);
		}

		if (OnDie != null)
			OnDie(this, EventArgs.Empty);
		return corpse;
	}

	/// <summary>
	/// Called directly by enemies, and by this object's Attackable for weapon hits.
	/// </summary>
	public virtual void OnAttack(Attackable.AttackInfo attackInfo)
	{
		_damageTaken += attackInfo.Damage;
		if (_damageTaken >= Health)
			DieAndGetCorpse(attackInfo.DeathTypeFromAttack);
	}

	public virtual void ApplyDarkness(bool isDark) { }

	protected virtual void OnIncinerate()
	{
		DieAndGetCorpse(DeathType.Incinerated);
	}

	protected virtual void EnterGas()
	{
		DieAndGetCorpse(DeathType.GasCloud);
	}

	/// <summary>
	/// Sent by a gas cloud on every physics step the actor is inside it; only the first step of a
	/// stay counts as entering.
	/// </summary>
	public void NotifyStillInGas()
	{
		bool entering = !_wasInGas && !_inGas;
		_inGas = true;
		if (entering)
			EnterGas();
	}

	protected IEnumerator flashWhenHit()
	{
		Renderer[] shown = Array.FindAll(GetComponentsInChildren<Renderer>(), r => r.enabled);
		for (int i = 0; i < 3 && null != this; i++)
		{
			Array.ForEach(shown, r => { if (r != null) r.enabled = false; });
			yield return new WaitForSeconds(0.1f);
			Array.ForEach(shown, r => { if (r != null) r.enabled = true; });
			yield return new WaitForSeconds(0.1f);
		}
	}
}
