// Stand-in for NGUI's widgets (UIWidget, UILabel, UISprite, UIFilledSprite, UITexture) and its
// localisation (UILocalize, Localization): they keep their state; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    [SerializeField] Color mColor = Color.white;
    [SerializeField] int mDepth;
    [SerializeField] Pivot mPivot = Pivot.Center;

    public Color color { get { return mColor; } set { mColor = value; } }
    public float alpha { get { return mColor.a; } set { mColor.a = Mathf.Clamp01(value); } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public Pivot pivot { get { return mPivot; } set { mPivot = value; } }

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

// Language data is a TextAsset of "KEY = value" lines ("\n" in a value is a line break), taken
// from `languages` by name, else Resources.Load(name). Without data a key reads as itself.
public class Localization : MonoBehaviour
{
    static Localization mInstance;
    public string startingLanguage;
    public TextAsset[] languages;
    string mLanguage;
    bool mTried;
    Dictionary<string, string> mTable = new Dictionary<string, string>();

    public static Localization instance
    {
        get
        {
            if (mInstance == null) mInstance = FindObjectOfType(typeof(Localization)) as Localization;
            return mInstance;
        }
    }

    void Awake() { if (mInstance == null) mInstance = this; }

    public string currentLanguage
    {
        get { if (!mTried) currentLanguage = startingLanguage; return mLanguage; }
        set
        {
            mTried = true;
            if (string.IsNullOrEmpty(value) || value == mLanguage) return;
            TextAsset asset = null;
            if (languages != null)
                foreach (TextAsset a in languages) if (a != null && a.name == value) asset = a;
            if (asset == null) asset = Resources.Load(value, typeof(TextAsset)) as TextAsset;
            if (asset == null) { Debug.LogWarning("Localization: no language data named " + value); return; }
            mLanguage = value;
            mTable = new Dictionary<string, string>();
            foreach (string raw in asset.text.Split('\n'))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (eq <= 0 || line.StartsWith("//")) continue;
                mTable[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
            }
        }
    }

    public string Get(string key)
    {
        string value;
        if (currentLanguage != null && key != null && mTable.TryGetValue(key, out value)) return value;
        return key;
    }
}
