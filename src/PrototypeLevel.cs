/*
 * Holds a source texture and ground and climbing materials, with no behaviour.
 */
using UnityEngine;

public sealed class PrototypeLevel : MonoBehaviour
{
	public Texture2D sourceTexture;
	
	public Material groundMaterial;
	public Material climbingMaterial;
}
