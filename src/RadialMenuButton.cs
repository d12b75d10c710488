/*
 * Declares an index, a tween target and expand and contract methods, all with empty bodies.
 */
using UnityEngine;

public class RadialMenuButton : VALVAVELBehaviour
{
    public int Index;
    public Transform TweenTarget;

    void Start() { }

    void Update() { }

    public void SetEndPos(Vector3 pos) { }

    public void Expand()
    {
    }

    public void Contract()
    {
    }
}
