/*
 * Empty component; adding it in the editor also adds a Rigidbody.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Debris : VALVAVELBehaviour
{
}
