// Stand-in for the engine's object model: Object (with the engine's null rule), GameObject,
// Component, Behaviour and MonoBehaviour, messages sent by reflection, Instantiate copying a tree.
// Headless: the frame loop that calls the messages is PlayerLoop (PlayerLoop.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        static int nextId;
        int instanceId = ++nextId;
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public int GetInstanceID() { return instanceId; }
        /// <summary>
        /// Gives the short type name, as "Cube (GameObject)", where Unity puts the
        /// namespace-qualified name in the parentheses, as "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return instanceId; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (!IsNull(obj)) PlayerLoop.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            // A Transform here takes down its whole GameObject tree, while Unity refuses to
            // destroy a Transform and logs an error instead.
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Transform tr) tr.gameObject.DestroyTree();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.destroyed = true;
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static Object Instantiate(Object original) { return Clone(original, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, position, rotation); }

        static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)original.MemberwiseClone();
                copy.AssignNewId();
                return copy;
            }
            GameObject clone = ObjectCopier.CopyTree(source, position, rotation);
            if (original is GameObject) return clone;
            int index = source.components.IndexOf((Component)original);
            return clone.components[index];
        }
        internal void AssignNewId() { instanceId = ++nextId; destroyed = false; }

        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
            }
            Array result = Array.CreateInstance(type.IsAssignableTo(typeof(Object)) ? type : typeof(Object), found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner?.transform; } }
        public override string name { get { return owner?.name; } set { owner.name = value; } }
        public string tag { get { return owner.tag; } set { owner.tag = value; } }
        public bool CompareTag(string tag) { return owner.CompareTag(tag); }

        public T GetComponent<T>() where T : Component { return owner?.GetComponent<T>(); }
        public Component GetComponent(Type type) { return owner?.GetComponent(type); }
        public T[] GetComponents<T>() where T : Component { return owner.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return owner.GetComponents(type); }
        public T GetComponentInChildren<T>() where T : Component { return owner.GetComponentInChildren<T>(); }
        public Component GetComponentInChildren(Type type) { return owner.GetComponentInChildren(type); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component { return owner.GetComponentsInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return owner.GetComponentsInChildren(type, includeInactive); }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { owner.SendMessage(methodName, value, options); }
        public void SendMessage(string methodName, SendMessageOptions options) { owner.SendMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { owner.BroadcastMessage(methodName, parameter, options); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { owner.BroadcastMessage(methodName, null, options); }

        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public Light light { get { return GetComponent<Light>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour mb && owner != null && owner.activeInHierarchy && mb.awoken)
                    Messages.Invoke(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) { return PlayerLoop.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo m = Messages.Find(GetType(), methodName);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
            return PlayerLoop.StartCoroutine(this, routine, methodName);
        }
        public void StopCoroutine(string methodName) { PlayerLoop.StopCoroutines(this, methodName); }
        public void StopAllCoroutines() { PlayerLoop.StopCoroutines(this, null); }

        public void Invoke(string methodName, float time) { PlayerLoop.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { PlayerLoop.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { PlayerLoop.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { PlayerLoop.CancelInvoke(this, methodName); }

        public static void print(object message) { Debug.Log(message); }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake or OnEnable runs on the new instance in this stub, unlike Unity, which calls
        /// both when it creates a ScriptableObject.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)Activator.CreateInstance(typeof(T), true); }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    // Finds and calls message methods by name: the most derived declaration, public or not.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1).OrderBy(m => m.GetParameters().Length).FirstOrDefault();
                if (found != null) break;
            }
            cache[(type, name)] = found;
            return found;
        }

        // Calls the message if the behaviour has it; returns whether it had it.
        public static bool Invoke(Component target, string name, object arg = null)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) return false;
            ParameterInfo[] ps = m.GetParameters();
            object[] args = null;
            if (ps.Length == 1) args = new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
            try
            {
                object result = m.Invoke(target, args);
                if (result is IEnumerator routine && target is MonoBehaviour mb) PlayerLoop.StartCoroutine(mb, routine, name);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }
    }
}
