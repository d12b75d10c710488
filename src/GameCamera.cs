using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// Scripts that wish to manipulate the camera position add themselves as targets.
/// The camera moves to a point between the highest-priority targets, 
/// and zooms in/out based on their distance.
/// The games camera controls are stored here, and this is the only
/// camera script in the system.

/// This script is started once as a singleton in the bootstrap scene
/// All of the targets in the camera's path are cached in a list
/// When a target is created, it notifies this camera
/// after we move to a new level. 

/// The controller then checks all of its targets periodically, removing the invalid ones.

/// Then it performs its evaluations, setting the transform.position and quaternion.rotation 
/// towards the targets. If a custom controller was registered, the camera's controller 
/// relinquishes control to it.
[RequireComponent(typeof(Camera))]
public class GameCamera : Singleton<GameCamera>
{
	#region Settings
	
	public float FollowDrag = 10f;
	public Vector3 StaticOffset;
	public Vector3 LookOffset;
	
	/// <summary>
	/// Positive means no zoom override; getCameraLookTarget sets it negative when two targets are
	/// framed together.
	/// </summary>
	private float tempZ = 1.0f;
	
	#endregion Settings
	
	#region Cached State

	private List<GameCameraTarget> _targetCache;
	
	private ICameraController _customController;
	private ICameraController _customControllerStackedItem;
	
	private void Awake()
	{
		if(SingletonFailure())
			return;
		
		_targetCache = new List<GameCameraTarget>();
	}
	
	private void Start()
	{
		Vector3? target = getCameraLookTarget();
		
		if (target != null)
		{
			transform.position = target.Value;
		}
	}
	
	#endregion Cached State
	
	
	#region Public Control Methods
	
	/// Transient controllers are intended for use cases like full-screen pans,
	/// i.e. not for use cases where the caller intends to push/pop and expect the
	/// result to return to the zero state in between.
	public void PushTransientController(ICameraController ctrl)
	{
		_customControllerStackedItem = ctrl;
		// Any non-null transient controller freezes all actors until it finishes or is replaced by
		// null.
		Actor.FreezeAll = !(ctrl == null);
	}
	
	/// The base controller is intended as a two-state toggle between the last
	/// state and no controller.
	public void SetBaseController(ICameraController ctrl)
	{
		_customController = ctrl;
	}
	
	public void ClearCustomControllers()
	{
		// Does not reset Actor.FreezeAll; the next FixedUpdate clears it when it finds no stacked
		// controller.
		_customController = _customControllerStackedItem = null;
	}
	
	#endregion Public Control Methods
	
	// METHODS
	#region Callbacks
	
	private bool customCameraFixedUpdate()
	{
		Func<ICameraController,ICameraController> getControllerIfOk = cc => {
			if (cc == null)
			{
				return null;
			}
			
			// Run an update with this camera and see what it wants to do
			if (!cc.FixedUpdateWithCamera(camera))
			{
				// If the method returns false, it's done, and accepts the controller should be removed
				return null;
			}
			
			// This still has stuff to do.
			return cc;
		};

		// Try a stacked controller.
		if ((_customControllerStackedItem = getControllerIfOk(_customControllerStackedItem)) != null)
		{
			return true;
		}
		
		// Tried the stacked version and it's done, so unfreeze all game activity
		Actor.FreezeAll = false;
		
		// See if there's a non-stacked, base version running.
		if ((_customController = getControllerIfOk(_customController)) != null)
		{
			return true;
		}

		return false;
	}
	
	private void FixedUpdate()
	{
		if (customCameraFixedUpdate())
		{
			// A custom controller is in action, no more camera scripts
			return;
		}
		
		Vector3 currentPos = transform.position;
		Vector3? target = getCameraLookTarget();
		Vector3 targetPos = target != null ? target.Value : currentPos;
		Vector3 tempStaticOffset = StaticOffset;
		
		// With two framed targets, z becomes -15 minus their distance and pulls the camera back.
		if(tempZ < 0)
			tempStaticOffset.z = tempZ;
		
		// Moves 1/FollowDrag of the gap each fixed step; with 10, a gap of 20 shrinks by 2.
		// FollowDrag must not be 0.
		currentPos += (targetPos + tempStaticOffset - currentPos) / FollowDrag;		
		
		// Eases the field of view toward 40 by a tenth of the gap each step.
		camera.fieldOfView += (40 - camera.fieldOfView) / 10;
		
		
		// Move Camera
		transform.position = currentPos;
		
		// Look at the center between the things we care about
		// Don't care about Z at all
		targetPos.z = 0;

		// calculate rotation unless the camera will pass the character
		// we're looking at
		Vector3 lookDir = targetPos + LookOffset - transform.position;
		// Skips rotation when the look point is within 0.1 units, where LookRotation would flip or
		// fail.
		if(lookDir.sqrMagnitude > 0.01)
		{
			Quaternion lookRot  = Quaternion.LookRotation(lookDir);
			transform.rotation  = Quaternion.Lerp(transform.rotation, lookRot, 0.1f);
		}
	}
	
	#endregion Callbacks
	
	#region Methods

	/// By checking for destroyed targets before finding the look/center point,
	/// we're automatically worked in for level changes
	public static void NotifyNewTarget(GameCameraTarget targ)
	{
		// Throws if called before GameCamera's Awake has made the cache.
		Singleton<GameCamera>.GetInstance._targetCache.Add(targ);
	}
	
	private Vector3? getCameraLookTarget()
	{
		// If we found any null references, stop caching these
		_targetCache.RemoveAll(x=> x == null || x.gameObject == null);
		
		GameCameraTarget[] enabledTargets = _targetCache
            .Where (x => x.Enabled)
			.OrderByDescending(x=>x.Priority)
			.ToArray();
		
		if (enabledTargets.Length < 1)
		{
			return null;
		}
		
		Vector3 center;
		// Frames two targets only when the top two share a priority and the first is not
		// Exclusive; any third target is ignored.
		if (enabledTargets.Length == 1
		||  enabledTargets[0].Exclusive 
		||  enabledTargets[1].Priority != enabledTargets[0].Priority)
		{
			center = enabledTargets[0].gameObject.transform.position;
			tempZ = 1.0f;
		}
		else
		{
			center = (enabledTargets[0].transform.position + enabledTargets[1].transform.position) / 2f;
			float distance = (enabledTargets[0].transform.position - enabledTargets[1].transform.position).magnitude;
			// E.g. targets 10 apart give z = -25.
			tempZ = -15.0f - distance;
		}

		center.z = 0;
		return center;
	}
	
	#endregion Methods
}
