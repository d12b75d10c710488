// Stand-in for NGUI's controls (UIButton, UIButtonMessage, UICheckbox, UISlider) and the modified
// NGUI's UIDraggingKeys: they keep their state and send their messages; nothing is drawn.
using UnityEngine;

// A disabled button turns its collider off, and UICamera sends no press or click to it.
public class UIButton : MonoBehaviour
{
    [SerializeField] bool mEnabled = true;

    public bool isEnabled
    {
        get { Collider c = collider; return enabled && (c != null ? c.enabled : mEnabled); }
        set { mEnabled = value; Collider c = collider; if (c != null) c.enabled = value; }
    }

    // Hover tinting is not modelled; subclasses show their own state.
    public virtual void OnHover(bool isOver) { }
}

// Sends `functionName` (no argument) to `target` (else its own object) on its trigger.
public class UIButtonMessage : MonoBehaviour
{
    public enum Trigger { OnClick, OnPress, OnRelease }
    public GameObject target;
    public string functionName;
    public Trigger trigger = Trigger.OnClick;

    void OnClick() { if (trigger == Trigger.OnClick) Send(); }
    void OnPress(bool down) { if (trigger == (down ? Trigger.OnPress : Trigger.OnRelease)) Send(); }

    void Send()
    {
        GameObject go = target != null ? target : gameObject;
        if (enabled && !string.IsNullOrEmpty(functionName) && NGUITools.GetActive(go))
            go.SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
    }
}

// isChecked: a change shows or hides checkSprite and sends functionName(bool) to eventReceiver.
// A click toggles it. startsChecked applies when it wakes, unless isChecked was set before.
public class UICheckbox : MonoBehaviour
{
    public UISprite checkSprite;
    public bool startsChecked = true;
    public GameObject eventReceiver;
    public string functionName = "OnActivate";
    bool mChecked = true, mSet;

    public bool isChecked { get { return mChecked; } set { Set(value); } }

    void Awake() { if (!mSet) { mChecked = startsChecked; Show(); } }
    void OnClick() { if (enabled) Set(!mChecked); }

    void Set(bool state)
    {
        mSet = true;
        if (mChecked == state) return;
        mChecked = state;
        Show();
        if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
            eventReceiver.SendMessage(functionName, state, SendMessageOptions.DontRequireReceiver);
    }

    void Show() { if (checkSprite != null) checkSprite.alpha = mChecked ? 1f : 0f; }
}

// sliderValue in 0..1: a change sends functionName(float) to eventReceiver.
public class UISlider : MonoBehaviour
{
    public GameObject eventReceiver;
    public string functionName = "OnSliderChange";
    [SerializeField] float rawValue = 1f;

    public float sliderValue
    {
        get { return rawValue; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (v == rawValue) return;
            rawValue = v;
            if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
                eventReceiver.SendMessage(functionName, v, SendMessageOptions.DontRequireReceiver);
        }
    }
}

// Modified NGUI: OnKey with an arrow selects that neighbour (UICamera.selectedObject); when both
// sit under the same UIDragProxy it first scrolls by their distance (SimulateDrag), so the
// selection keeps its place in the view. Return clicks its own object.
public class UIDraggingKeys : MonoBehaviour
{
    public UIDraggingKeys selectOnLeft, selectOnRight, selectOnUp, selectOnDown;

    void OnKey(KeyCode key)
    {
        if (!enabled || !NGUITools.GetActive(gameObject)) return;
        UIDraggingKeys next;
        switch (key)
        {
            case KeyCode.LeftArrow: next = selectOnLeft; break;
            case KeyCode.RightArrow: next = selectOnRight; break;
            case KeyCode.UpArrow: next = selectOnUp; break;
            case KeyCode.DownArrow: next = selectOnDown; break;
            case KeyCode.Return:
                if (UICamera.IsClickable(gameObject)) UICamera.Notify(gameObject, "OnClick", null);
                return;
            default: return;
        }
        if (next == null || !NGUITools.GetActive(next.gameObject)) return;
        UIDragProxy proxy = NGUITools.FindInParents<UIDragProxy>(gameObject);
        if (proxy != null && proxy == NGUITools.FindInParents<UIDragProxy>(next.gameObject))
        {
            Vector3 d = next.transform.position - transform.position;
            float px = key == KeyCode.LeftArrow || key == KeyCode.RightArrow ? Mathf.Abs(d.x) : Mathf.Abs(d.y);
            if (px > 0f) proxy.SimulateDrag(key, px);
        }
        UICamera.selectedObject = next.gameObject;
    }
}
