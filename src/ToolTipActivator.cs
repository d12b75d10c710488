/*
 * Each frame, finds the targets near useCenter and, for each one with a ToolTipMount, picks an
 * icon from the controller type, the owning character and the target's types, then passes it to
 * the mount. Because MarkAsActive is called again every frame, the mount's short hide timer keeps
 * restarting. A tooltip therefore stays up while its target is detected and disappears shortly
 * after detection stops.
 */
using UnityEngine;
using System;

public class ToolTipActivator : TargetDetector
{
	/// <summary>
	/// Point the detection is centred on; Start uses this object's own transform when it is unset.
	/// </summary>
	public Transform useCenter;

	public const string GT_USE_ICON = "icon_useItemGT";
	public const string GT_ATTACK_ICON = "icon_attackGT";
	public const string TOUCH_USE_ICON = "hud_use";
	public const string TOUCH_ATTACK_ICON = "hud_attack";

	public const string CASEY_ATTACK_ICON = "icon_attackable";
	public const string SPHYNX_ATTACK_ICON = "icon_sharpClaws";
	public const string RED_X_ICON = "icon_x";
	public const string LOCKED_ICON = "icon_lock";
	public const string BURNABLE_ICON = "icon_flare";
	public const string JAMMED_ICON = "icon_crowbar";
	public const string DIGGABLE_ICON = "icon_dig";

	void Start()
	{
		if (null == useCenter)
		{
			useCenter = transform;
		}
	}
	
	void Update()
	{
		var targets = DetectTargets(useCenter);
		foreach (Target target in targets)
		{
			var ttTarget = target.GetComponent<ToolTipMount>();
			if (null == ttTarget)
			{
				Debug.LogWarning("TargetType ToolTip was detected with no ToolTipMount present", target.gameObject);
				continue;
			}

			// Looks for the owning character two levels up the hierarchy, and its GamepadMonitor
			// sits on that same object.
			var actor = transform.parent.parent.gameObject.GetComponent<ActorPlayerChar>();
			var gpm = actor.GetComponent<GamepadMonitor>();
			
			var useIcon = string.Empty;
			var attackIcon = string.Empty;
			
	        // Green Throttle pads get their own icon pair, while touch screens and every other
	        // monitor share the touch pair.
	        if (gpm is Gamepad_GreenThrottle)
			{
				useIcon = GT_USE_ICON;
				attackIcon = GT_ATTACK_ICON;
			}
			else if (gpm is Gamepad_TouchScreen)
			{
				useIcon = TOUCH_USE_ICON;
				attackIcon = TOUCH_ATTACK_ICON;
			}
			else
			{
			    useIcon = TOUCH_USE_ICON;
			    attackIcon = TOUCH_ATTACK_ICON;
			}

            
			// Stays null when no listed target type matches. The branches are checked in order, so
			// a target that is both CaseyHandles and Door shows Casey the use icon.
			string showIcon = null;
			
			if (actor is ActorCasey)
			{
				PlayerInputManager playInputMan = actor.transform.parent.GetComponent<PlayerInputManager>();
				// In single-player, while Sphynx is the active character, Casey's detector returns
				// from Update at once, so none of the remaining targets gets a tooltip from it
				// this frame.
				if (playInputMan.NumberOfPlayers == 1 && playInputMan.ActiveChar.name == "Sphynx") {
					return;
				}
				
				if (Array.Exists(target.targetTypes, (TargetType x) => x == TargetType.CaseyHandles))
				{
					showIcon = useIcon;
				}
				else if (Array.Exists(target.targetTypes, (TargetType x) => x == TargetType.SphynxHandles))
				{
					showIcon = RED_X_ICON;
				}
				else if (Array.Exists(target.targetTypes, (TargetType x) => x == TargetType.CaseyMonster))
				{
					showIcon = attackIcon;
				}
				else if (Array.Exists(target.targetTypes, (TargetType x) => x == TargetType.Door))
				{
					// A door shows the use icon only when the held item's type is exactly KeyItem,
					// not a subclass; otherwise it shows the lock icon.
					showIcon = (actor.currentlyUsing.GetType() == typeof(KeyItem)) ? useIcon : LOCKED_ICON;
				}
				else if (Array.Exists(target.targetTypes, (TargetType x) => x == TargetType.Combustable))
				{
					showIcon = BURNABLE_ICON;
				}
				else if (Array.Exists(target.targetTypes, (TargetType x) => x == TargetType.JammedDoor))
				{
					showIcon = JAMMED_ICON;
				}
				else if (Array.Exists(target.targetTypes, (TargetType x) => x == TargetType.Sandy))
				{
					showIcon = RED_X_ICON;
				}

			}
			else if (actor is ActorSphynx)
			{
				
				PlayerInputManager playInputMan = actor.transform.parent.GetComponent<PlayerInputManager>();
				// Mirror of Casey's check: when one player is controlling Casey, Sphynx's detector
				// shows nothing.
				if (playInputMan.NumberOfPlayers == 1 && playInputMan.ActiveChar.name == "Casey") {
					return;
				}
				
				// Sphynx's table swaps the handle roles, marks burnable and jammed targets with
				// the red X, and offers digging on sandy ones.
				if (Array.Exists(target.targetTypes, (TargetType x) => x == TargetType.SphynxHandles))
				{
					showIcon = useIcon;
				}
				else if (Array.Exists(target.targetTypes, (TargetType x) => x == TargetType.CaseyHandles))
				{
					showIcon = RED_X_ICON;
				}
				else if (Array.Exists(target.targetTypes, (TargetType x) => x == TargetType.SphynxMonster))
				{
					showIcon = attackIcon;
				}
				else if (Array.Exists(target.targetTypes, (TargetType x) => x == TargetType.Door))
				{
					showIcon = (actor.currentlyUsing.GetType() == typeof(KeyItem)) ? useIcon : LOCKED_ICON;
				}
				else if (Array.Exists(target.targetTypes, (TargetType x) => x == TargetType.Combustable))
				{
					showIcon = RED_X_ICON;
				}
				else if (Array.Exists(target.targetTypes, (TargetType x) => x == TargetType.JammedDoor))
				{
					showIcon = RED_X_ICON;
				}
				else if (Array.Exists(target.targetTypes, (TargetType x) => x == TargetType.Sandy))
				{
					showIcon = DIGGABLE_ICON;
				}
			}
			ttTarget.MarkAsActive(showIcon, actor);
		}
	}
}
