using UnityEngine;

/// <summary>
/// Deprecated component; logs an error when found in a scene.
/// </summary>
[RequireComponent(typeof(Collider))]
public class SelectiveCollider : VALVAVELBehaviour
{
	private void Start()
	{
		// Passing gameObject lets the console message select the object it came from.
		Debug.LogError("SelectiveCollider found! Remove this component. It's deprecated.", gameObject);
	}
}
