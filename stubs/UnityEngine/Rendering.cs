// Stands in for the engine's rendering API (Unity 4): renderers, materials, shaders, textures, cameras, lights,
// RenderSettings, Screen, Gizmos, Handheld movies. Headless: state only, nothing is drawn. Camera conversions
// use a plain perspective (or orthographic) projection from the camera's transform.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        Shader() { }
        // No shader data exists here, so every name is found.
        public static Shader Find(string name)
        {
            Shader s;
            // Unity's Shader.Find gives null for a name it has no shader for; here any non-null
            // name gets a cached Shader, and only a null name gives null.
            if (name != null && (!found.TryGetValue(name, out s) || s == null)) found[name] = new Shader { name = name };
            return name != null ? found[name] : null;
        }
    }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public TextureFormat format { get; private set; }
        Texture2D() : this(1, 1) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
        /// <summary>
        /// The mipmap argument is ignored and no mip levels are kept here, whereas Unity builds a
        /// mip chain for the texture when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.format = format; Resize(width, height); }
        public bool Resize(int width, int height)
        {
            this.width = Math.Max(width, 1); this.height = Math.Max(height, 1);
            pixels = new Color[this.width * this.height];
            return true;
        }
        int Index(int x, int y) { return Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1); }
        public void SetPixel(int x, int y, Color color) { pixels[Index(x, y)] = color; }
        /// <summary>
        /// Empty here, so nothing is uploaded; in Unity, Apply copies the pixels set by SetPixel to
        /// the texture on the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public class Material : Object
    {
        // Properties by name ("_Color", "_MainTex", "_MainTex@scale"...), copied before a write when shared with a clone.
        Dictionary<string, object> props = new Dictionary<string, object>();
        object propsOwner;
        internal Renderer instanceOwner;   // the renderer Renderer.material made this copy for

        Material() { }
        public Material(Shader shader) { this.shader = shader; propsOwner = this; }
        public Material(Material source) { name = source.name; shader = source.shader; props = new Dictionary<string, object>(source.props); propsOwner = this; }
        public Shader shader { get; set; }

        T Get<T>(string key, T dflt) { object v; return props.TryGetValue(key, out v) && v is T ? (T)v : dflt; }
        void Set(string key, object value)
        {
            if (!ReferenceEquals(propsOwner, this)) { props = new Dictionary<string, object>(props); propsOwner = this; }
            props[key] = value;
        }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
        public void SetColor(string propertyName, Color color) { Set(propertyName, color); }
        public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
        public void SetTexture(string propertyName, Texture texture) { Set(propertyName, texture); }
        public void SetTextureScale(string propertyName, Vector2 scale) { Set(propertyName + "@scale", scale); }
        public Vector2 GetTextureOffset(string propertyName) { return Get(propertyName + "@offset", Vector2.zero); }
        public void SetTextureOffset(string propertyName, Vector2 offset) { Set(propertyName + "@offset", offset); }
    }

    public class Renderer : Component
    {
        Material shared;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get { return shared; } set { shared = value; } }
        // The engine's rule: reading 'material' gives this renderer its own copy, "name (Instance)";
        // with no art here, a renderer without a material gets a blank one.
        public Material material
        {
            get
            {
                if (shared != null && shared.instanceOwner == this) return shared;
                shared = shared != null ? new Material(shared) { name = shared.name + " (Instance)" } : new Material(Shader.Find("Diffuse")) { name = "Default-Diffuse (Instance)" };
                shared.instanceOwner = this;
                return shared;
            }
            set { shared = value; }
        }
        // A unit mesh: centred on the transform, sized by its scale.
        public Bounds bounds
        {
            get { Vector3 s = transform.lossyScale; return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z))); }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }


    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Rect pixelRect { get { Rect r = rect; return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height); } }
        float setAspect;   // 0: from pixelRect
        public float aspect
        {
            get { Rect p = pixelRect; return setAspect > 0f ? setAspect : p.height > 0f ? p.width / p.height : 1f; }
            set { setAspect = value; }
        }

        static IEnumerable<Camera> Enabled() { return ((Camera[])FindObjectsOfType(typeof(Camera))).Where(c => c.enabled); }
        // The first enabled camera tagged MainCamera on an active object.
        public static Camera main { get { return Enabled().FirstOrDefault(c => c.CompareTag("MainCamera")); } }
        [Obsolete("use Camera.main")]
        public static Camera mainCamera { get { return main; } }

        // Half the view's width and height at a depth along the camera's forward axis.
        void Half(float z, out float hw, out float hh)
        {
            hh = orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            hw = hh * aspect;
        }
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float hw, hh;
            Half(l.z, out hw, out hh);
            return new Vector3(hw != 0f ? 0.5f + l.x / (2f * hw) : 0.5f, hh != 0f ? 0.5f + l.y / (2f * hh) : 0.5f, l.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float hw, hh;
            Half(position.z, out hw, out hh);
            return transform.position + transform.rotation * new Vector3((position.x - 0.5f) * 2f * hw, (position.y - 0.5f) * 2f * hh, position.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.width != 0f ? (position.x - p.x) / p.width : 0f, p.height != 0f ? (position.y - p.y) / p.height : 0f, position.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
        // From the near plane, away from the eye (along forward when orthographic).
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 p = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(p, orthographic ? transform.forward : p - transform.position);
        }
        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        internal static void Reset() { ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f); }
    }

    // Settable here, for tests (the engine's are read-only).
    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        internal static void Reset() { width = 1280; height = 720; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// These draw calls have empty bodies and draw nothing, where Unity draws the gizmo in the
        /// Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public enum FullScreenMovieControlMode { Full = 0, Minimal = 1, CancelOnInput = 2, Hidden = 3 }
    public enum FullScreenMovieScalingMode { None = 0, AspectFit = 1, AspectFill = 2, Fill = 3 }

    public static class Handheld
    {
        // Prints what was asked; the movie is over at once.
        public static bool PlayFullScreenMovie(string path) { return PlayFullScreenMovie(path, Color.black); }
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode = FullScreenMovieControlMode.Full,
            FullScreenMovieScalingMode scalingMode = FullScreenMovieScalingMode.AspectFit)
        {
            Debug.Log("Handheld.PlayFullScreenMovie(\"" + path + "\", " + bgColor + ", " + controlMode + ", " + scalingMode + ")");
            return true;
        }
    }
}
