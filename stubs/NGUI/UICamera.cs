// Stand-in for NGUI's UICamera (with the modified NGUI's invertJoystick1/2): keeps the selected
// object and sends it NGUI's events by SendMessage. No raycasts: input is the keyboard only.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 delta;
    }

    static readonly List<UICamera> list = new List<UICamera>();
    static readonly MouseOrTouch controller = new MouseOrTouch();
    static readonly KeyCode[] keys = { KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.Tab, KeyCode.Escape };
    static GameObject mSel;

    public static MouseOrTouch currentTouch;

    public bool useKeyboard = true;
    // Modified NGUI: a joystick whose vertical axis is inverted. Kept only; no axes are read here.
    public bool invertJoystick1, invertJoystick2;

    // The camera of the first enabled UICamera.
    public static Camera mainCamera
    {
        get
        {
            list.RemoveAll(c => c == null);
            return list.Count > 0 ? list[0].GetComponent<Camera>() : null;
        }
    }

    // Setting it sends OnSelect(false) and OnHover(false) to the old object, then OnHover(true)
    // and OnSelect(true) to the new one (the keyboard highlight).
    public static GameObject selectedObject
    {
        get { return mSel; }
        set
        {
            if (mSel == value) { mSel = value; return; }
            GameObject old = mSel;
            mSel = value;
            Notify(old, "OnSelect", false);
            Notify(old, "OnHover", false);
            Notify(value, "OnHover", true);
            Notify(value, "OnSelect", true);
        }
    }

    void OnEnable() { if (!list.Contains(this)) list.Add(this); }
    void OnDisable() { list.Remove(this); }

    // The first UICamera reads the keys: Return clicks the selected object (Click);
    // arrows, Tab and Escape go to it as OnKey(KeyCode).
    void Update()
    {
        list.RemoveAll(c => c == null);
        if (!useKeyboard || list.Count == 0 || list[0] != this) return;
        if (Input.GetKeyDown(KeyCode.Return)) Click(mSel);
        foreach (KeyCode k in keys)
            if (Input.GetKeyDown(k)) Notify(mSel, "OnKey", k);
    }

    // Sends an NGUI event to an active object; a null argument calls the parameterless form.
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null || !go.activeInHierarchy) return;
        if (obj == null) go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
        else go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    // Active, with its collider (if any) enabled and its UIButton (if any) enabled.
    public static bool IsClickable(GameObject go)
    {
        if (go == null || !go.activeInHierarchy) return false;
        Collider c = go.GetComponent<Collider>();
        UIButton b = go.GetComponent<UIButton>();
        return (c == null || c.enabled) && (b == null || b.isEnabled);
    }

    // A press and release on the object, as a touch would give: OnPress(true), OnPress(false),
    // OnClick, with currentTouch set to the keyboard's controller. Nothing if not clickable.
    public static void Click(GameObject go)
    {
        if (!IsClickable(go)) return;
        MouseOrTouch previous = currentTouch;
        currentTouch = controller;
        Notify(go, "OnPress", true);
        Notify(go, "OnPress", false);
        Notify(go, "OnClick", null);
        currentTouch = previous;
    }
}
