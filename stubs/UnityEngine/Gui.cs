// Stands in for the engine's immediate-mode GUI (Unity 4): GUI, GUIUtility, GUIStyle, GUISkin, GUIContent.
// Headless: nothing is drawn and no button is ever pressed; GUI keeps its state (colours, matrix, skin)
// and a style measures text with a plain estimate from its font size.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
    }

    public class GUIContent
    {
        public string text = "", tooltip = "";
        public Texture image;
        public static readonly GUIContent none = new GUIContent("");
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
    }

    public class GUIStyle
    {
        public string name = "";
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;
        public bool wordWrap;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            name = other.name; fontSize = other.fontSize; wordWrap = other.wordWrap;
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
        }

        // The estimate: a character is half the font size wide, a line 1.2 font sizes high (font size 0: 13).
        float Size { get { return fontSize > 0 ? fontSize : 13f; } }
        public float lineHeight { get { return (float)Math.Round(Size * 1.2f); } }
        /// <summary>
        /// Unity measures the content with the style's font, but this stub only estimates from
        /// fontSize. For example, at font size 13 and width 65, a line holds int(65 / 6.5) = 10
        /// characters, so a wrapped 25-character line takes 3 lines of 16 = 48.
        /// </summary>
        public float CalcHeight(GUIContent content, float width)
        {
            string text = content != null ? content.text ?? "" : "";
            int perLine = Math.Max(1, (int)(width / (Size * 0.5f)));
            return text.Split('\n').Sum(l => wordWrap ? Math.Max(1, (l.Length + perLine - 1) / perLine) : 1) * lineHeight;
        }
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle box = new GUIStyle { name = "box" }, label = new GUIStyle { name = "label", wordWrap = true }, button = new GUIStyle { name = "button" };
        public GUIStyle[] customStyles = new GUIStyle[0];

        // Built-in styles, then custom ones, by name regardless of case; null (with a warning) if none.
        public GUIStyle FindStyle(string styleName)
        {
            GUIStyle s = new[] { box, label, button }.Concat(customStyles ?? new GUIStyle[0])
                .FirstOrDefault(x => x != null && string.Equals(x.name, styleName, StringComparison.OrdinalIgnoreCase));
            if (s == null) Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
            return s;
        }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        internal static void Reset() { color = contentColor = Color.white; matrix = Matrix4x4.identity; skinSet = null; }

        static GUISkin skinSet, builtIn;
        // Null brings back the built-in skin.
        public static GUISkin skin
        {
            get
            {
                if (skinSet != null) return skinSet;
                if (builtIn == null) { builtIn = ScriptableObject.CreateInstance<GUISkin>(); builtIn.name = "GameSkin"; }
                return builtIn;
            }
            set { skinSet = value; }
        }

        /// <summary>
        /// Label, Box and DrawTexture have empty bodies here and draw nothing, unlike Unity, which
        /// renders them during OnGUI.
        /// </summary>
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, Texture image) { }
        public static void Box(Rect position, GUIContent content) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, GUIContent content, GUIStyle style) { }
        /// <summary>
        /// Always false in this stub, because nothing is drawn or clicked; Unity returns true on
        /// the frame the button is clicked.
        /// </summary>
        public static bool Button(Rect position, string text) { return false; }
        public static bool Button(Rect position, GUIContent content) { return false; }
        public static bool Button(Rect position, string text, GUIStyle style) { return false; }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode = ScaleMode.StretchToFill, bool alphaBlend = true, float imageAspect = 0f) { }
    }

    public static class GUIUtility
    {
        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint) { AroundPivot(pivotPoint, Quaternion.identity, new Vector3(scale.x, scale.y, 1f)); }
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { AroundPivot(pivotPoint, Quaternion.Euler(0f, 0f, angle), Vector3.one); }
        static void AroundPivot(Vector2 pivot, Quaternion q, Vector3 s)
        {
            Vector3 p = new Vector3(pivot.x, pivot.y, 0f);
            GUI.matrix = Matrix4x4.TRS(p, q, s) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
    }
}
