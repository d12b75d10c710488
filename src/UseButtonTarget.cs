using UnityEngine;

/// <summary>
/// Something the use button acts on. The player's item finds it through the Target beside it
/// (UsableItem.TryInteractUseButtonTarget), so a Target is added with it; the default Target
/// type is SphynxHandles.
/// </summary>
[RequireComponent(typeof(Target))]
public class UseButtonTarget : VALVAVELBehaviour {
	public virtual void NotifyInteract(Actor sourceActor) {
	}
}
