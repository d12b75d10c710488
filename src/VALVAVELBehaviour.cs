using UnityEngine;

/// <summary>
/// The project's base component. It declares no Awake, Start, Update or FixedUpdate, because
/// subclasses declare their own privately.
/// </summary>
public class VALVAVELBehaviour : MonoBehaviour
{
    protected virtual void OnDrawGizmos()
    {
    }
}
