// Stand-in for NGUI's widgets (UIWidget, UILabel, UISprite, UIFilledSprite, UITexture) and its
// localisation (UILocalize, Localization): they keep their state; nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    [SerializeField] Color mColor = Color.white;
    [SerializeField] int mDepth;

    public Color color { get { return mColor; } set { mColor = value; } }
    public float alpha { get { return mColor.a; } set { mColor.a = Mathf.Clamp01(value); } }
    public int depth { get { return mDepth; } set { mDepth = value; } }

    // No pixel data exists here: the widget is only snapped to whole pixels.
    public virtual void MakePixelPerfect()
    {
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), p.z);
    }
}

public class UILabel : UIWidget
{
    [SerializeField] string mText = "";
    public string text { get { return mText; } set { mText = value ?? ""; } }
}

public class UISprite : UIWidget
{
    [SerializeField] string mSpriteName;
    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

public class UIFilledSprite : UISprite
{
    [SerializeField] float mFillAmount = 1f;
    public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UITexture : UIWidget
{
    public Material material;
    [SerializeField] Texture mTexture;
    // The texture set here, else the material's.
    public Texture mainTexture
    {
        get { return mTexture != null ? mTexture : material != null ? material.mainTexture : null; }
        set { mTexture = value; }
    }
}

// Sets the UILabel (or UISprite) on its object from the text for `key` when it starts and each
// time it is enabled again. With an empty key the label's own text is the key.
public class UILocalize : MonoBehaviour
{
    public string key;
    public Localization useLocalization; // modified NGUI: the Localization to read; null: Localization.instance
    bool mStarted;

    void OnEnable() { if (mStarted) Localize(); }
    void Start() { mStarted = true; Localize(); }

    public void Localize()
    {
        UILabel label = GetComponent<UILabel>();
        UISprite sprite = GetComponent<UISprite>();
        string k = !string.IsNullOrEmpty(key) ? key : label != null ? label.text : null;
        if (string.IsNullOrEmpty(k)) return;
        Localization loc = useLocalization != null ? useLocalization : Localization.instance;
        string value = loc != null ? loc.Get(k) : k;
        if (label != null) label.text = value;
        else if (sprite != null) sprite.spriteName = value;
    }
}

// No language data is loaded here, so a key reads as itself.
public class Localization : MonoBehaviour
{
    static Localization mInstance;

    public static Localization instance
    {
        get
        {
            if (mInstance == null) mInstance = FindObjectOfType(typeof(Localization)) as Localization;
            return mInstance;
        }
    }

    void Awake() { if (mInstance == null) mInstance = this; }

    public string Get(string key) { return key; }
}
