using UnityEngine;

/// <summary>
/// Adds only the opener reference to the base panel controller.
/// </summary>
public class ActorLockedPanelController : PanelController {
	public ActorPlayerChar openedBy;	// The player who opened this menu. Used to keep track of that player when they have control of the menu
}
