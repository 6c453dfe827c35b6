// Stand-in for Unity's player loop. Not a Unity API: the start (host/) and the tests drive frames with it.
// Each frame: pending scene load, web requests of the last frame finish, Time advances by a fixed step,
// Start, FixedUpdate, Update, Invoke, coroutines, LateUpdate, end-of-frame coroutines, then the
// destroys of the frame happen, as in Unity. Prefab makes a built object a prefab asset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>Seconds of game time per frame (and per FixedUpdate).</summary>
        public const float FrameStep = 0.02f;

        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<Component> components = new List<Component>();
        private static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        private static readonly List<Invocation> invokes = new List<Invocation>();
        private static readonly List<Task> pendingTasks = new List<Task>();
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        private class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public float time;
            public float repeat;
        }

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            SceneManager.ProcessPendingLoads();
            WaitForPendingTasks();
            Time.Advance(FrameStep);

            foreach (MonoBehaviour mb in pendingStart.ToArray())
            {
                if (mb.m_Destroyed) { pendingStart.Remove(mb); continue; }
                if (!mb.isActiveAndEnabled) continue;
                pendingStart.Remove(mb);
                mb.m_Started = true;
                object result = Call(mb, "Start");
                if (result is IEnumerator routine) StartCoroutine(mb, routine, null);
            }

            while (Time.timeScale > 0f && Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1E-05f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                CallOnAll("FixedUpdate");
                ResumeCoroutines(Coroutine.WaitKind.FixedUpdate);
            }
            CallOnAll("Update");
            RunInvokes();
            ResumeCoroutines(Coroutine.WaitKind.Frame);
            CallOnAll("LateUpdate");
            ResumeCoroutines(Coroutine.WaitKind.EndOfFrame);
            RunDestroys();
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Runs frames for the given seconds of game time.</summary>
        public static void RunFor(float seconds)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end) Frame();
        }

        /// <summary>Runs frames until the condition holds or maxFrames have run; returns the condition.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 50000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }

        /// <summary>Presses the key for the next frame: Input.GetKeyDown reports it during that frame.</summary>
        public static void PressKey(KeyCode key) { Input.Press(key, Time.frameCount + 1); }

        /// <summary>Forgets every object, coroutine and timer and starts time again (between tests).</summary>
        public static void Reset()
        {
            Input.Press(KeyCode.None, -1);
            foreach (Component c in components) c.m_Destroyed = true;
            foreach (GameObject go in gameObjects) { go.m_Destroyed = true; go.transform.m_Destroyed = true; }
            gameObjects.Clear();
            components.Clear();
            pendingStart.Clear();
            coroutines.Clear();
            destroys.Clear();
            invokes.Clear();
            WaitForPendingTasks();
            Time.Reset();
            SceneManager.Reset();
            Resources.prefabs.Clear();
        }

        /// <summary>
        /// Makes a built object a prefab asset, as the project's prefab file is (prefabs are not shipped): it
        /// leaves the scene (not found, updated or unloaded; built inactive, it was never woken), its root
        /// counts as active so that Instantiate gives active copies, and with a path Resources.Load returns it.
        /// </summary>
        public static T Prefab<T>(T prefab, string resourcesPath = null) where T : Component
        {
            List<GameObject> subtree = new List<GameObject>();
            Subtree(prefab.gameObject, subtree);
            foreach (GameObject go in subtree)
            {
                gameObjects.Remove(go);
                foreach (Component c in go.m_Components)
                {
                    components.Remove(c);
                    if (c is MonoBehaviour mb) pendingStart.Remove(mb);
                }
            }
            prefab.gameObject.m_ActiveSelf = true;
            if (resourcesPath != null) Resources.prefabs[resourcesPath] = prefab.gameObject;
            return prefab;
        }

        internal static void Register(GameObject go) { gameObjects.Add(go); }

        internal static void Register(Component c)
        {
            components.Add(c);
            if (c is MonoBehaviour mb) pendingStart.Add(mb);
        }

        internal static void TrackTask(Task task)
        {
            lock (pendingTasks) pendingTasks.Add(task);
        }

        private static void WaitForPendingTasks()
        {
            Task[] tasks;
            lock (pendingTasks)
            {
                tasks = pendingTasks.ToArray();
                pendingTasks.Clear();
            }
            // A frame blocks here until the tracked tasks end or sixty seconds pass, and faults
            // are swallowed, whereas Unity's web requests progress across frames without stalling
            // the loop.
            try { Task.WaitAll(tasks, TimeSpan.FromSeconds(60)); }
            catch (AggregateException) { }
        }

        internal static IEnumerable<GameObject> AllGameObjects() { return gameObjects.ToArray(); }

        internal static IEnumerable<GameObject> Roots()
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (go.transform.parent == null) yield return go;
            }
        }

        internal static IEnumerable<Object> LiveObjects(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                foreach (GameObject go in gameObjects.ToArray())
                {
                    if (includeInactive || go.activeInHierarchy) yield return go;
                }
            }
            foreach (Component c in components.ToArray())
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c) && (includeInactive || c.gameObject.activeInHierarchy)) yield return c;
            }
        }

        /// <summary>Finds a method by name on the object's class or its bases (any visibility).</summary>
        private static MethodInfo FindMethod(Type type, string name, int maxParams)
        {
            string key = type.FullName + ":" + name + ":" + maxParams;
            MethodInfo found;
            if (methods.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length <= maxParams && !m.IsGenericMethodDefinition) { found = m; break; }
                }
            }
            methods[key] = found;
            return found;
        }

        private static object Invoke(MonoBehaviour target, MethodInfo m, object arg)
        {
            try
            {
                int count = m.GetParameters().Length;
                return m.Invoke(target, count == 0 ? null : new[] { arg ?? DefaultOf(m.GetParameters()[0].ParameterType) });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        private static object DefaultOf(Type t) { return t.IsValueType ? Activator.CreateInstance(t) : null; }

        /// <summary>Calls a parameterless message method (Awake, Update...) if the class has one.</summary>
        internal static object Call(MonoBehaviour target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name, 0);
            return m == null ? null : Invoke(target, m, null);
        }

        /// <summary>Calls a method by name with at most one argument (SendMessage, Invoke, StartCoroutine(string)).</summary>
        internal static object CallMessage(MonoBehaviour target, string name, object arg)
        {
            MethodInfo m = FindMethod(target.GetType(), name, 1);
            return m == null ? null : Invoke(target, m, arg);
        }

        private static void CallOnAll(string name)
        {
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.m_Started && mb.isActiveAndEnabled) Call(mb, name);
            }
        }

        /// <summary>Called by Application.Quit: OnApplicationQuit on every behaviour.</summary>
        internal static void SendQuit()
        {
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed) Call(mb, "OnApplicationQuit");
            }
        }

        internal static void Awaken(Component c)
        {
            if (c.m_Awoken || c.m_Destroyed) return;
            c.m_Awoken = true;
            if (c is MonoBehaviour mb) Call(mb, "Awake");
            RefreshEnabled(c as Behaviour);
        }

        internal static void RefreshEnabled(Behaviour b)
        {
            if (b == null || !b.m_Awoken || b.m_Destroyed) return;
            bool on = b.enabled && b.gameObject.activeInHierarchy;
            if (on == b.m_EnableCalled) return;
            b.m_EnableCalled = on;
            if (b is MonoBehaviour mb) Call(mb, on ? "OnEnable" : "OnDisable");
        }

        private static void Subtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.m_Children.ToArray()) Subtree(child.gameObject, list);
        }

        /// <summary>Applies a change (SetActive, SetParent) and runs Awake/OnEnable/OnDisable where activeInHierarchy changed.</summary>
        internal static void ChangeActivation(GameObject go, Action change)
        {
            List<GameObject> subtree = new List<GameObject>();
            Subtree(go, subtree);
            bool[] before = new bool[subtree.Count];
            for (int i = 0; i < subtree.Count; i++) before[i] = subtree[i].activeInHierarchy;
            change();
            for (int i = 0; i < subtree.Count; i++)
            {
                GameObject g = subtree[i];
                bool now = g.activeInHierarchy;
                if (before[i] == now) continue;
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c.m_Destroyed) continue;
                    if (now)
                    {
                        if (!g.activeInHierarchy) break;
                        if (!c.m_Awoken) Awaken(c);
                        else RefreshEnabled(c as Behaviour);
                    }
                    else
                    {
                        RefreshEnabled(c as Behaviour);
                        if (c is MonoBehaviour mb) StopCoroutines(mb);
                    }
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void RunDestroys()
        {
            foreach (KeyValuePair<Object, float> d in destroys.ToArray())
            {
                if (d.Value > Time.time + 1E-05f) continue;
                destroys.Remove(d);
                DestroyNow(d.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (obj is Transform t)
            {
                Debug.LogError("Can't destroy Transform component of '" + t.name + "'.");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.m_Components.Remove(c);
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            foreach (Transform child in go.transform.m_Children.ToArray()) DestroyGameObject(child.gameObject);
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is Transform)) DestroyComponent(c);
            }
            Transform parent = go.transform.m_Parent;
            if (parent != null) parent.m_Children.Remove(go.transform);
            go.transform.m_Parent = null;
            go.transform.m_Destroyed = true;
            go.m_Destroyed = true;
            gameObjects.Remove(go);
            components.Remove(go.transform);
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is Behaviour b && b.m_EnableCalled)
            {
                b.m_EnableCalled = false;
                if (b is MonoBehaviour m) Call(m, "OnDisable");
            }
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                CancelInvoke(mb, null);
                if (mb.m_Awoken) Call(mb, "OnDestroy");
            }
            c.m_Destroyed = true;
            components.Remove(c);
        }

        /// <summary>Destroys every root object not kept by DontDestroyOnLoad (a single-mode scene load).</summary>
        internal static void UnloadScene()
        {
            foreach (GameObject root in Roots())
            {
                if (!root.m_DontDestroyOnLoad) DestroyGameObject(root);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine, methodName);
            owner.m_Coroutines.Add(co);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        private static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine co in mb.m_Coroutines.ToArray()) co.Stop();
        }

        /// <summary>Runs a coroutine until it yields something to wait for, or ends.</summary>
        private static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.Stop();
                    return;
                }
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) co.Stop();
                    continue;
                }
                object current = top.Current;
                co.m_Waiting = current;
                if (current is IEnumerator nested)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                if (current is UnityEngine.WaitForSeconds ws)
                {
                    co.m_Kind = Coroutine.WaitKind.Time;
                    co.m_ResumeTime = Time.time + ws.m_Seconds;
                }
                else if (current is WaitForEndOfFrame) co.m_Kind = Coroutine.WaitKind.EndOfFrame;
                else if (current is WaitForFixedUpdate) co.m_Kind = Coroutine.WaitKind.FixedUpdate;
                else if (current is AsyncOperation || current is Coroutine) co.m_Kind = Coroutine.WaitKind.Until;
                else
                {
                    co.m_Kind = Coroutine.WaitKind.Frame;
                    co.m_ResumeFrame = Time.frameCount + 1;
                }
                return;
            }
        }

        private static void ResumeCoroutines(Coroutine.WaitKind stage)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.m_Done) { coroutines.Remove(co); continue; }
                bool ready;
                switch (co.m_Kind)
                {
                    case Coroutine.WaitKind.Frame: ready = stage == Coroutine.WaitKind.Frame && Time.frameCount >= co.m_ResumeFrame; break;
                    case Coroutine.WaitKind.Time: ready = stage == Coroutine.WaitKind.Frame && Time.time >= co.m_ResumeTime - 1E-05f; break;
                    case Coroutine.WaitKind.Until:
                        ready = stage == Coroutine.WaitKind.Frame &&
                            (co.m_Waiting is AsyncOperation op ? op.isDone : ((Coroutine)co.m_Waiting).m_Done);
                        break;
                    default: ready = stage == co.m_Kind; break;
                }
                if (ready) Advance(co);
            }
        }

        internal static void ScheduleInvoke(MonoBehaviour target, string method, float delay, float repeat)
        {
            invokes.Add(new Invocation { target = target, method = method, time = Time.time + delay, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            invokes.RemoveAll(i => i.target == (object)target && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return invokes.Exists(i => i.target == (object)target && (method == null || i.method == method));
        }

        private static void RunInvokes()
        {
            foreach (Invocation inv in invokes.ToArray())
            {
                if (inv.target.m_Destroyed) { invokes.Remove(inv); continue; }
                if (inv.time > Time.time + 1E-05f || !inv.target.gameObject.activeInHierarchy) continue;
                if (inv.repeat > 0f) inv.time += inv.repeat;
                else invokes.Remove(inv);
                CallMessage(inv.target, inv.method, null);
            }
        }
    }
}
