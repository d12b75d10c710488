// Stand-in for the engine's GameObject: components, active state with OnEnable/OnDisable,
// tags and layers, lookups by name and tag, and messages sent to its behaviours.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        internal bool activeFlag = true;

        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, while Unity throws when set to a tag that is not
        /// defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            all.Add(this);
            AddComponent(typeof(Transform));
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform { get { return components.Count > 0 ? components[0] as Transform : null; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeFlag; } }
        public bool activeInHierarchy
        {
            get { return !destroyed && activeFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }
        public bool CompareTag(string tag) { return this.tag == tag; }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public Light light { get { return GetComponent<Light>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

        public void SetActive(bool value) { ChangeActivation(() => activeFlag = value); }

        internal List<GameObject> Subtree()
        {
            var list = new List<GameObject> { this };
            for (int i = 0; i < list.Count; i++)
                foreach (Transform child in list[i].transform.children) list.Add(child.gameObject);
            return list;
        }

        // Applies a change that may turn objects of this tree on or off, sending the messages that follow.
        internal void ChangeActivation(Action change)
        {
            List<GameObject> tree = Subtree();
            bool[] before = tree.Select(g => g.activeInHierarchy).ToArray();
            change();
            for (int i = 0; i < tree.Count; i++)
            {
                bool after = tree[i].activeInHierarchy;
                if (after && !before[i]) tree[i].Activated();
                else if (!after && before[i]) tree[i].Deactivated();
            }
        }

        void Activated()
        {
            foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToArray())
            {
                if (mb.destroyed || !activeInHierarchy) continue;
                if (!mb.awoken) { mb.awoken = true; Messages.Invoke(mb, "Awake"); }
                if (mb.enabled && !mb.destroyed && activeInHierarchy) Messages.Invoke(mb, "OnEnable");
            }
        }

        void Deactivated()
        {
            foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToArray())
            {
                if (mb.destroyed || !mb.awoken) continue;
                PlayerLoop.StopCoroutines(mb, null);
                if (mb.enabled) Messages.Invoke(mb, "OnDisable");
            }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (needed != null && !needed.IsAbstract && GetComponent(needed) == null) AddComponent(needed);
            var c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy)
            {
                mb.awoken = true;
                Messages.Invoke(mb, "Awake");
                if (mb.enabled && !mb.destroyed && activeInHierarchy) Messages.Invoke(mb, "OnEnable");
            }
            return c;
        }

        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
        public T[] GetComponents<T>() where T : Component { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }
        public T GetComponentInChildren<T>() where T : Component { return (T)GetComponentInChildren(typeof(T)); }
        public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type, false).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return Subtree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents(type)).ToArray();
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (GameObject go in Subtree()) received |= go.Deliver(methodName, parameter);
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

        bool Deliver(string methodName, object value)
        {
            if (destroyed || !activeInHierarchy) return false;
            bool received = false;
            foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToArray())
                if (!mb.destroyed) received |= Messages.Invoke(mb, methodName, value);
            return received;
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string[] parts = name.Trim('/').Split(new[] { '/' }, 2);
                GameObject root = all.FirstOrDefault(g => !g.destroyed && g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy);
                Transform found = root == null || parts.Length == 1 ? root?.transform : root.transform.Find(parts[1]);
                return found != null && found.gameObject.activeInHierarchy ? found.gameObject : null;
            }
            return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        /// <summary>
        /// An undefined tag gives an empty array here, while Unity throws for a tag that is not
        /// defined in the project.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) { return all.Where(g => g.tag == tag && g.activeInHierarchy).ToArray(); }

        // Removes this object and its children: OnDisable where active, then OnDestroy.
        internal void DestroyTree()
        {
            if (destroyed) return;
            List<GameObject> tree = Subtree();
            ChangeActivation(() => { foreach (GameObject g in tree) g.activeFlag = false; });
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.awoken) Messages.Invoke(mb, "OnDestroy");
                    c.destroyed = true;
                }
                g.destroyed = true;
                all.Remove(g);
            }
            transform.DetachFromParent();
        }

        internal void RemoveComponent(Component c)
        {
            // Removing the Transform destroys the whole tree here, while Unity refuses to destroy
            // a Transform and logs an error.
            if (c is Transform) { DestroyTree(); return; }
            if (c is MonoBehaviour mb && mb.awoken)
            {
                PlayerLoop.StopCoroutines(mb, null);
                if (mb.enabled && activeInHierarchy) Messages.Invoke(mb, "OnDisable");
                Messages.Invoke(mb, "OnDestroy");
            }
            c.destroyed = true;
            components.Remove(c);
        }
    }
}
