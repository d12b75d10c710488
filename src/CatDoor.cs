/*
 * Builds cat-door behaviour and a fire system for level objects. At Start, CatDoor adds a top,
 * bottom and animator component to its child objects and gives each the object it acts on. The top
 * and bottom then move the door collider between the "Level" and "LevelMinusSphynx" layers when an
 * ActorSphynx uses or passes through them. Combustable ignites, spreads fire to nearby targets on
 * a timer, and ends by extinguishing or incinerating, with delegates for each stage.
 * ElevatorCallButton points an elevator at a new destination before toggling it.
 */
using UnityEngine;

using System.Collections.Generic;

// this is the script for the center of a cat door!
public class CatDoor : VALVAVELBehaviour
{
	public GameObject TopCollider;
	public GameObject DoorCollider;
	public GameObject BottomCollider;
	public GameObject AnimationTrigger;
	public GameObject ProgArtBlockToFlip;

	void Start()
	{
		CatDoorTop top = TopCollider.AddComponent<CatDoorTop>();
        top.init(DoorCollider);

		CatDoorBottom bottom = BottomCollider.AddComponent<CatDoorBottom>();
        bottom.init(DoorCollider);

		CatDoorAnimator animator = AnimationTrigger.AddComponent<CatDoorAnimator>();
        animator.init(ProgArtBlockToFlip);
    }
}

public class CatDoorTop : UseButtonTarget
{
	GameObject _target;
	public void init(GameObject target) { _target = target; }
	
	public override void NotifyInteract(Actor sourceActor) {
		if(!( sourceActor is ActorSphynx))
			return;

        // Only a sphynx's interaction changes the layer here. Within these components, only
        // CatDoorBottom's trigger exit puts the door back on "Level".
        _target.layer = LayerMask.NameToLayer("LevelMinusSphynx");
	}
}

public class CatDoorBottom : VALVAVELBehaviour
{
	GameObject _target;
	public void init(GameObject target) { _target = target; }


	void OnTriggerEnter(Collider col)
    {
		if(null == col.GetComponent<ActorSphynx>())
			return;
		
		_target.layer = LayerMask.NameToLayer("LevelMinusSphynx");
	}
	void OnTriggerExit(Collider col)
	{
		if(null == col.GetComponent<ActorSphynx>())
			return;
		
		_target.layer = LayerMask.NameToLayer("Level");
	}
}

[RequireComponent(typeof(Target))]
public class Combustable : TargetDetector
{
	public Transform burnCenter;
	public TargetTrigger targetsToBurnDetector;
	public bool isBurning;
	public bool isPlayer;
	public float secondsToSpread = 0.75f;
	public float secondsToExtinguish = 0.0f;  // 0 means it will forever burn unless put out by water
	public float secondsToIncinerate = 6.0f;
	
	public GameObject flames;
	
	public delegate void OnIgnite();
	public delegate void OnExtinguish();
	public delegate void OnSpread();
	public delegate void OnIncinerate();
	
	public OnIgnite onIgnite;
	public OnExtinguish onExtinguish;
	public OnIncinerate onIncinerate;
	public OnSpread onSpread;

	public GameObject IncinerateObject;

	private int originalLayer;
	
	void setFlameState(bool on)
	{
		if(flames == null)
			return;
		foreach(ParticleEmitter fe in flames.GetComponentsInChildren<ParticleEmitter>())
		{
			if(fe == null)
				continue;
			fe.emit = on;
		}
	}
	
	void Start()
	{
		if(null == burnCenter)
			burnCenter = transform;

		setFlameState(false);
		if(isBurning)
			Ignite(isPlayer);
	}
	
	/// <summary>
	/// Returns false and changes nothing when this is the player's combustable and either the fire
	/// comes from a player source or the parent's ActorCasey is invulnerable. With the defaults,
	/// Spread then runs every 0.75 s until Incinerate at 6 s cancels all pending invokes.
	/// </summary>
	public bool Ignite(bool setByPlayer, bool spread = true)
	{
		if(isPlayer)
		{
			bool isInvulnerable = false;
			gameObject.transform.parent.gameObject.IfComponent<ActorCasey>((x) => { isInvulnerable = x.IsInvulnerable; });
			if(setByPlayer || isInvulnerable)
				return false;
		}
		
		isBurning = true;
		// The layer is saved so that Extinguish and Incinerate can restore it after burning moves
		// the object onto the detector layer.
		originalLayer = gameObject.layer;
		gameObject.layer = gameObject.layer = LayerMask.NameToLayer(TARGET_DETECTOR_LAYER);
		setFlameState(true);
		if(secondsToSpread != 0.0f && spread)
			InvokeRepeating("Spread", secondsToSpread, secondsToSpread);
		
		if(secondsToExtinguish != 0.0f)
			Invoke("Extinguish", secondsToExtinguish);
		
		if(secondsToIncinerate != 0.0f)
			Invoke("Incinerate", secondsToIncinerate);
		if(onIgnite != null)
			onIgnite();
		return true;
	}
	
	/// <summary>
	/// Uses the assigned trigger's targets when there is one, otherwise detects targets around
	/// burnCenter. Each non-burning combustable is ignited with this object's isPlayer as its
	/// source flag, so fire from the player's combustable cannot ignite another player combustable.
	/// Every Water target found then calls Extinguish on this object.
	/// </summary>
	public void Spread()
	{
		List<Target> targets;

		if (targetsToBurnDetector == null)
		{
			targets = DetectTargets(burnCenter);
		}
		else
		{
			targets = targetsToBurnDetector.TargetsInContextArea;
		}

		foreach(Target t in targets)
		{
			if(null == t)
				continue;
			
			Combustable com = t.GetComponent<Combustable>();
			if(null != com && !com.isBurning)
			{
				com.Ignite(isPlayer);
				continue;
			}
			if(com == this)
				continue;
		}
		
		foreach(Target t in targets)
		{
			if(null == t)
				continue;
			
			Water w = t.GetComponent<Water>();
			if(null == w)
				continue;
			Extinguish();
		}
		if(onSpread != null)
			onSpread();
	}
	
	public void Extinguish()
	{
		gameObject.layer = originalLayer;
		isBurning = false;
		setFlameState(false);
		CancelInvoke();
		if(null != onExtinguish)
			onExtinguish();
	}
	
	/// <summary>
	/// The player's combustable only loses its flames. Any other object is destroyed, or only
	/// IncinerateObject when that is set.
	/// </summary>
	private void Incinerate()
	{
		gameObject.layer = originalLayer;
		isBurning = false;
		CancelInvoke();
		if(onIncinerate != null)
			onIncinerate();
		if(isPlayer)
		{
			setFlameState(false);
		} else {
			if(IncinerateObject == null)
				Destroy(gameObject);
			else
				Destroy(IncinerateObject);
		}
	}
}

public class ElevatorCallButton : SwitchToggle
{
	SwitchableMover elevator;
	public Transform elevatorNextTarget;

	public override void NotifyInteract(Actor byActor) {
		// The destination is set on the first target before the base toggle handling runs.
		elevator = Targets[0] as SwitchableMover;
		elevator.NextTarget = elevatorNextTarget;
		base.NotifyInteract(byActor);
	}
}
