// Stand-in for NGUI's layout types (UIPanel, UIGrid, UIDraggablePanel, UIAnchor, UITweener) and
// the modified NGUI's UIDragProxy: they keep and move transforms; nothing is drawn or clipped.
// UIAnchor and UITweener are bare component types, with no members of their own.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    [SerializeField] Vector4 mClipRange;
    [SerializeField] float mAlpha = 1f;

    // x, y: centre of the clip area in the panel's space; z, w: its width and height.
    public Vector4 clipRange { get { return mClipRange; } set { mClipRange = value; } }
    public float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
}

// Reposition lays the children out in cells from (0,0): right, then down (or down, then right),
// starting a new line after maxPerLine (0: one line). The layout is also done once the grid
// starts, and in the next update after repositionNow is set, and once more the frame after that,
// when children destroyed meanwhile are gone.
public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }
    public Arrangement arrangement = Arrangement.Horizontal;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool sorted;
    public bool hideInactive = true;
    public bool repositionNow;
    bool again;

    void Start() { Reposition(); }

    void Update()
    {
        bool now = repositionNow || again;
        again = repositionNow;
        repositionNow = false;
        if (now) Reposition();
    }

    public void Reposition()
    {
        List<Transform> kids = new List<Transform>();
        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform t = transform.GetChild(i);
            if (t != null && (!hideInactive || t.gameObject.activeSelf)) kids.Add(t);
        }
        if (sorted) kids.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        int x = 0, y = 0;
        foreach (Transform t in kids)
        {
            t.localPosition = new Vector3(cellWidth * x, 0f - cellHeight * y, t.localPosition.z);
            if (arrangement == Arrangement.Horizontal) { if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; } }
            else if (++y >= maxPerLine && maxPerLine > 0) { y = 0; ++x; }
        }
    }
}

// Moves its contents by moving its own transform, shifting the UIPanel's clip offset the other
// way. ResetPosition returns both to where they were when it woke.
public class UIDraggablePanel : MonoBehaviour
{
    public Vector3 scale = new Vector3(1f, 1f, 0f); // how much of a drag's x and y it follows
    bool mStored;
    Vector3 mStartPos;
    Vector2 mStartClip;

    public UIPanel panel { get { return GetComponent<UIPanel>(); } }

    void Awake() { Store(); }

    void Store()
    {
        if (mStored) return;
        mStored = true;
        mStartPos = transform.localPosition;
        UIPanel p = panel;
        if (p != null) mStartClip = new Vector2(p.clipRange.x, p.clipRange.y);
    }

    // Follows UICamera.currentTouch's delta.
    public void Drag()
    {
        Store();
        UICamera.MouseOrTouch touch = UICamera.currentTouch;
        if (touch != null && touch.delta != Vector2.zero)
            MoveRelative(new Vector3(touch.delta.x * scale.x, touch.delta.y * scale.y, 0f));
    }

    public void MoveRelative(Vector3 relative)
    {
        Store();
        transform.localPosition += relative;
        UIPanel p = panel;
        if (p == null) return;
        Vector4 clip = p.clipRange;
        clip.x -= relative.x;
        clip.y -= relative.y;
        p.clipRange = clip;
    }

    // A move given in world units.
    public void MoveAbsolute(Vector3 absolute)
    {
        MoveRelative(transform.InverseTransformPoint(absolute) - transform.InverseTransformPoint(Vector3.zero));
    }

    public void ResetPosition()
    {
        Store();
        transform.localPosition = mStartPos;
        UIPanel p = panel;
        if (p == null) return;
        Vector4 clip = p.clipRange;
        clip.x = mStartClip.x;
        clip.y = mStartClip.y;
        p.clipRange = clip;
    }
}

// Modified NGUI: a keyboard/gamepad drag target; UIDraggingKeys calls SimulateDrag with the arrow
// key and the distance (world units) to scroll. The base does nothing.
public class UIDragProxy : MonoBehaviour
{
    public virtual void SimulateDrag(KeyCode key, float px) { }
}

// A mount point only: nothing is anchored to the screen.
public class UIAnchor : MonoBehaviour { }

// A component type only: nothing is tweened.
public class UITweener : MonoBehaviour { }
