// Not engine API: the headless player loop that drives the stand-in engine. It steps frames
// (Start, FixedUpdate with physics, Update, invokes, coroutines, LateUpdate, end of frame,
// deferred destroys), presses keys, loads levels and resets the engine. The start and the tests
// use it; the game's code does not.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        class Routine
        {
            public MonoBehaviour owner;
            public string methodName;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public object waitingFor;
            public float resumeAt;
            public int waitFrame;
            public Coroutine handle;
            public bool done;
        }

        class Invocation
        {
            public MonoBehaviour owner;
            public string methodName;
            public float time, repeatRate;
        }

        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<(Object target, float time)> pendingDestroys = new List<(Object, float)>();
        static readonly Dictionary<string, Action> levelBuilders = new Dictionary<string, Action>();
        internal static readonly List<string> levelNames = new List<string>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        internal static string pendingLevel;
        static readonly List<string> pendingAdditiveLevels = new List<string>();
        static float fixedAccumulator;

        /// <summary>Set by Application.Quit; the start stops when it is set.</summary>
        public static bool quitRequested { get; internal set; }
        /// <summary>Exceptions thrown by the game's messages, logged as the engine does.</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();
        public static int frameCount { get; private set; }

        /// <summary>Registers code that builds what a level holds, run when that level loads.</summary>
        public static void RegisterLevel(string levelName, Action build)
        {
            levelBuilders[levelName] = build;
            if (!levelNames.Contains(levelName)) levelNames.Add(levelName);
        }

        /// <summary>Hands an asset to Resources.Load under a path, as a project's Resources folder would hold it.</summary>
        public static void AddResource(string path, Object asset) { resources[path] = asset; }

        /// <summary>Presses a key: it is down in the next frame and held until released.</summary>
        public static void PressKey(KeyCode key) { Input.Press(key.ToString()); }
        public static void ReleaseKey(KeyCode key) { Input.Release(key.ToString()); }
        public static void PressButton(string button) { Input.Press("button:" + button); }
        public static void SetAxis(string axis, float value) { Input.axes[axis] = value; }
        public static void SetTouches(params Touch[] touches) { Input.touchList = touches; }
        /// <summary>Plugs in engine joysticks by name (what Input.GetJoystickNames reports).</summary>
        public static void SetJoysticks(params string[] names) { Input.joystickNames = names; }

        /// <summary>Presses a key for one frame and releases it.</summary>
        public static void TapKey(KeyCode key)
        {
            PressKey(key);
            Step();
            ReleaseKey(key);
            Step();
        }

        /// <summary>Runs frames of the given length for the given span of real time.</summary>
        public static void Run(float seconds, float frameTime = 1f / 60f)
        {
            for (float t = 0f; t < seconds - 1e-5f && !quitRequested; t += frameTime) Step(frameTime);
        }

        /// <summary>One frame of the engine.</summary>
        public static void Step(float frameTime = 1f / 60f)
        {
            frameCount++;
            // Real time here grows by the frame length passed in, not by the wall clock Unity
            // reads, so it advances the same way on every run whatever the machine does.
            Time.realtimeSinceStartup += frameTime;
            Time.deltaTime = frameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Input.BeginFrame();

            if (pendingLevel != null) FinishLevelLoad();
            FinishAdditiveLoads();
            CallStart();
            fixedAccumulator += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                ResumeRoutines(w => w is WaitForFixedUpdate);
            }
            Time.deltaTime = frameDelta;
            Broadcast("Update");
            RunInvokes();
            // Any other value (null, a number, a WaitForSeconds, a coroutine, a WWW) resumes after Update, as in the engine.
            ResumeRoutines(w => !(w is WaitForFixedUpdate) && !(w is WaitForEndOfFrame));
            Broadcast("LateUpdate");
            ResumeRoutines(w => w is WaitForEndOfFrame);
            RunDestroys();
        }

        static IEnumerable<MonoBehaviour> Live()
        {
            // Behaviours are reached in object creation order and then component order, so message
            // order is fixed and Script Execution Order settings play no part; Unity leaves the
            // order across scripts undefined unless that setting orders them.
            foreach (GameObject go in GameObject.all.ToArray())
                foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
                    if (!mb.destroyed && mb.enabled && mb.owner.activeInHierarchy) yield return mb;
        }

        static void CallStart()
        {
            foreach (MonoBehaviour mb in Live())
                if (!mb.started && mb.awoken) { mb.started = true; Messages.Invoke(mb, "Start"); }
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in Live())
                if (mb.started) Messages.Invoke(mb, message);
        }

        /// <summary>Sends a message to every live behaviour, as the engine does with OnApplicationPause.</summary>
        public static void SendToAll(string message, object value = null)
        {
            foreach (MonoBehaviour mb in Live()) Messages.Invoke(mb, message, value);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var r = new Routine { owner = owner, methodName = methodName, handle = new Coroutine() };
            r.stack.Push(routine);
            routines.Add(r);
            Advance(r);
            return r.handle;
        }

        // Runs a routine until it waits; returns when it waits or ends.
        static void Advance(Routine r)
        {
            while (r.stack.Count > 0 && !r.done)
            {
                IEnumerator top = r.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; r.stack.Clear(); }
                if (r.done) return;
                if (!more) { if (r.stack.Count > 0) r.stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator nested) { r.stack.Push(nested); continue; }
                r.waitingFor = current;
                r.waitFrame = frameCount;
                if (current is WaitForSeconds wait) r.resumeAt = Time.time + wait.seconds;
                return;
            }
            Finish(r);
        }

        static void Finish(Routine r)
        {
            r.done = true;
            r.handle.done = true;
            routines.Remove(r);
        }

        static void ResumeRoutines(Func<object, bool> phase)
        {
            foreach (Routine r in routines.ToArray())
            {
                if (r.done || !phase(r.waitingFor)) continue;
                if (r.owner.destroyed || !r.owner.owner.activeInHierarchy) { Finish(r); continue; }
                if (r.waitingFor is WaitForSeconds && Time.time < r.resumeAt) continue;
                if (r.waitFrame == frameCount && !(r.waitingFor is WaitForEndOfFrame)) continue;
                if (r.waitingFor is Coroutine c && !c.done) continue;
                r.waitingFor = null;
                Advance(r);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (Routine r in routines.ToArray())
                if (r.owner == (object)owner && (methodName == null || r.methodName == methodName))
                    Finish(r);
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float delay, float repeatRate)
        {
            invokes.Add(new Invocation { owner = owner, methodName = methodName, time = Time.time + delay, repeatRate = repeatRate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string methodName)
        {
            invokes.RemoveAll(i => i.owner == (object)owner && (methodName == null || i.methodName == methodName));
        }

        static void RunInvokes()
        {
            foreach (Invocation i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || Time.time < i.time) continue;
                if (i.owner.destroyed) { invokes.Remove(i); continue; }
                if (i.repeatRate >= 0f) i.time += Math.Max(i.repeatRate, 1e-4f);
                else invokes.Remove(i);
                if (!Messages.Invoke(i.owner, i.methodName))
                    Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.methodName + " couldn't be called.");
            }
        }

        internal static void ScheduleDestroy(Object target, float delay) { pendingDestroys.Add((target, Time.time + delay)); }

        static void RunDestroys()
        {
            foreach (var pending in pendingDestroys.ToArray())
            {
                if (Time.time < pending.time) continue;
                pendingDestroys.Remove(pending);
                Object.DestroyImmediate(pending.target);
            }
        }

        internal static void LoadLevel(string name) { pendingLevel = name; }

        static void FinishLevelLoad()
        {
            string name = pendingLevel;
            pendingLevel = null;
            foreach (GameObject go in GameObject.all.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad) go.DestroyTree();
            // A name that was never registered still clears the scene and counts as loaded, taking
            // the next index; Unity logs an error for a level missing from the build and loads
            // nothing.
            if (!levelNames.Contains(name)) levelNames.Add(name);
            Application.loadedLevelName = name;
            Application.loadedLevel = levelNames.IndexOf(name);
            if (levelBuilders.TryGetValue(name, out Action build)) build();
            SendToAll("OnLevelWasLoaded", Application.loadedLevel);
        }

        internal static void LoadLevelAdditive(string name) { pendingAdditiveLevels.Add(name); }

        // A level loaded additively adds its objects beside the loaded level, which stays the loaded one.
        static void FinishAdditiveLoads()
        {
            foreach (string name in pendingAdditiveLevels.ToArray())
            {
                pendingAdditiveLevels.Remove(name);
                // A name with no registered builder adds nothing and reports nothing, while Unity
                // logs an error for a level that is not in the build.
                if (levelBuilders.TryGetValue(name, out Action build)) build();
            }
        }

        /// <summary>A clean engine: no objects, time at zero, PlayerPrefs read again from their file.</summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.all.ToArray()) { go.destroyed = true; foreach (Component c in go.components) c.destroyed = true; }
            GameObject.all.Clear();
            routines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            levelBuilders.Clear();
            levelNames.Clear();
            resources.Clear();
            exceptions.Clear();
            pendingLevel = null;
            pendingAdditiveLevels.Clear();
            quitRequested = false;
            frameCount = 0;
            fixedAccumulator = 0f;
            Time.Reset();
            Physics.Reset();
            Screen.Reset();
            RenderSettings.Reset();
            GUI.Reset();
            Input.Reset();
            PlayerPrefs.Reload();
            Application.loadedLevelName = "";
            Application.loadedLevel = 0;
        }
    }
}
