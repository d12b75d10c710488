/*
 * A marker component: Water does not float or push a rigidbody that carries it.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class WaterSinker : VALVAVELBehaviour
{
}
