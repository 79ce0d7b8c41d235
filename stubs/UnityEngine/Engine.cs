// Stand-in for the Unity engine (UnityEngine): the player loop, messages, coroutines, Instantiate and Destroy, and the host's controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitingFor;
        internal double resumeAt;
        internal int lastStepFrame;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    /// <summary>
    /// The engine's player loop, run by the host (the example program or a test): each frame moves
    /// the physics, sends the trigger messages, Start and Update, resumes coroutines, draws, then
    /// resumes the coroutines that wait for the end of the frame.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// Every frame lasts exactly this long, so Time.deltaTime never varies from frame to frame,
        /// unlike Unity's measured frame times.
        /// </summary>
        public static float FrameStep = 1f / 60f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static event Action Frame;
        internal static int frameCount;
        internal static bool screenDrawn;
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) RunFrame();
        }

        public static void RunSeconds(float seconds) => RunFrames((int)Math.Round(seconds / FrameStep));

        public static void RunFrame()
        {
            frameCount++;
            Time.deltaTime = FrameStep;
            Time.clock += FrameStep;
            // Physics advances once per frame by the frame step. Unity instead runs FixedUpdate
            // and the physics in steps of Time.fixedDeltaTime, zero or more times per frame.
            Physics2D.Step(FrameStep);
            MonoBehaviour[] scripts = Live<MonoBehaviour>();
            foreach (MonoBehaviour b in scripts)
            {
                if (!b.started && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            // This loop sends no LateUpdate, which Unity sends to active scripts after Update and
            // after the coroutines that yield null.
            foreach (MonoBehaviour b in scripts)
            {
                if (b.started && b.isActiveAndEnabled) Send(b, "Update");
            }
            ResumeCoroutines(false);
            Frame?.Invoke();
            RenderTexture.active = null;
            screenDrawn = true;
            ResumeCoroutines(true);
        }

        public static void SendApplicationPause(bool paused) => Broadcast("OnApplicationPause", paused);

        public static void Quit() => Broadcast("OnApplicationQuit");

        /// <summary>Destroys every object and starts the clock again.</summary>
        public static void Teardown()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parent is null) Destroy(go);
            }
            objects.Clear();
            coroutines.Clear();
            contacts.Clear();
            Time.clock = 0;
            Time.deltaTime = FrameStep;
            frameCount = 0;
            screenDrawn = false;
            RenderTexture.active = null;
        }

        internal static T[] Live<T>() where T : Component =>
            objects.SelectMany(go => go.components).OfType<T>().Where(c => !c.destroyed).ToArray();

        private static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour b in Live<MonoBehaviour>())
            {
                if (b.isActiveAndEnabled) Send(b, message, args);
            }
        }

        /// <summary>Calls a message by name, private ones too; an exception is logged and the frame goes on.</summary>
        internal static void Send(MonoBehaviour target, string message, params object[] args)
        {
            Type type = target.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                }
                messages[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static T CreateComponent<T>(GameObject owner) where T : Component => (T)CreateComponent(owner, typeof(T));

        private static Component CreateComponent(GameObject owner, Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.owner = owner;
            owner.components.Add(c);
            return c;
        }

        internal static T AddComponent<T>(GameObject owner) where T : Component
        {
            T c = CreateComponent<T>(owner);
            // As in a scene, serialized lists and arrays start empty rather than null.
            foreach (FieldInfo f in Fields(typeof(T)))
            {
                if (f.GetValue(c) == null && (f.FieldType.IsArray || (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))))
                {
                    f.SetValue(c, f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType));
                }
            }
            if (c is MonoBehaviour b && owner.activeInHierarchy) Activate(b);
            return c;
        }

        private static void Activate(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute))) yield return f;
                }
            }
        }

        private static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.children.ToArray())
            {
                foreach (GameObject go in Hierarchy(child.gameObject)) yield return go;
            }
        }

        /// <summary>Applies a change to activity or parenting, then sends OnEnable/OnDisable where activeInHierarchy changed.</summary>
        internal static void ChangeHierarchy(GameObject root, Action change)
        {
            var before = Hierarchy(root).Select(go => (go, go.activeInHierarchy)).ToList();
            change();
            foreach ((GameObject go, bool was) in before)
            {
                if (go.destroyed || was == go.activeInHierarchy) continue;
                if (was)
                {
                    Deactivate(go);
                    continue;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour b && !b.destroyed && go.activeInHierarchy) Activate(b);
                }
            }
        }

        private static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour b && b.awoken && b.enabled) Send(b, "OnDisable");
                if (c is Collider2D col) EndContacts(col);
            }
            StopCoroutines(c => c.owner.gameObject == go);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b is Collider2D col && !col.enabled) EndContacts(col);
            if (b is MonoBehaviour m && m.awoken && m.gameObject.activeInHierarchy) Send(m, m.enabled ? "OnEnable" : "OnDisable");
        }

        /// <summary>
        /// Destruction takes effect at once, where Unity's Object.Destroy waits until after the
        /// current Update loop. This method also sends no OnDestroy message.
        /// </summary>
        internal static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) ChangeHierarchy(go, () => go.active = false);
                go.transform.parent?.children.Remove(go.transform);
                foreach (GameObject part in Hierarchy(go).ToList())
                {
                    foreach (Component c in part.components) c.destroyed = true;
                    part.destroyed = true;
                    objects.Remove(part);
                }
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b && b.isActiveAndEnabled && b.awoken) Send(b, "OnDisable");
                if (c is Collider2D col) EndContacts(col);
                StopCoroutines(r => r.owner == c);
                c.owner.components.Remove(c);
                c.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
        }

        /// <summary>Copies a hierarchy and its components' fields; references inside it point at the copies.</summary>
        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original is Component oc ? oc.gameObject : original as GameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<GameObject> sources = Hierarchy(source).ToList();
            foreach (GameObject s in sources)
            {
                var copy = new GameObject(ReferenceEquals(s, source) ? s.name + "(Clone)" : s.name) { tag = s.tag, active = s.active };
                map[s] = copy;
                map[s.transform] = copy.transform;
                foreach (Component c in s.components)
                {
                    if (!(c is Transform)) map[c] = CreateComponent(copy, c.GetType());
                }
            }
            foreach (GameObject s in sources)
            {
                foreach (Component c in s.components)
                {
                    // Every instance field that is neither readonly nor NonSerialized is copied,
                    // private ones included, and values other than arrays and List<> are shared by
                    // reference. Unity copies only serialized fields and gives the clone its own
                    // copies of serializable class instances.
                    foreach (FieldInfo f in Fields(c.GetType())) f.SetValue(map[c], CopyValue(f.GetValue(c), map));
                }
                foreach (Transform child in s.transform.children)
                {
                    ((Transform)map[s.transform]).children.Add((Transform)map[child]);
                    ((Transform)map[child]).m_Parent = (Transform)map[s.transform];
                }
            }
            GameObject clone = (GameObject)map[source];
            clone.active = false;
            clone.transform.SetParent(parent, false);
            clone.SetActive(source.active);
            return (T)map[original];
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object copy) ? copy : o;
                case Array array:
                    Array newArray = (Array)array.Clone();
                    for (int i = 0; i < newArray.Length; i++) newArray.SetValue(CopyValue(array.GetValue(i), map), i);
                    return newArray;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    IList newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) newList.Add(CopyValue(item, map));
                    return newList;
                default:
                    return value;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                // This is logged as a plain message, where Unity reports a coroutine started on an
                // inactive object as an error.
                Debug.Log("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutine(Coroutine c)
        {
            if (c == null) return;
            c.done = true;
            coroutines.Remove(c);
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines.Where(which).ToList()) StopCoroutine(c);
        }

        private static void Step(Coroutine c)
        {
            c.lastStepFrame = frameCount;
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (c.done) return;
            if (!more)
            {
                StopCoroutine(c);
                return;
            }
            c.waitingFor = c.routine.Current;
            if (c.waitingFor is WaitForSeconds w) c.resumeAt = Time.clock + w.seconds;
            if (c.waitingFor is WaitForSecondsRealtime r) c.resumeAt = Time.clock + r.seconds;
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && IsReady(c, endOfFrame)) Step(c);
            }
        }

        private static bool IsReady(Coroutine c, bool endOfFrame)
        {
            if (c.waitingFor is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || c.lastStepFrame >= frameCount) return false;
            switch (c.waitingFor)
            {
                case WaitForSeconds _:
                case WaitForSecondsRealtime _:
                    // Scaled and real-time waits read the same clock, because Time has no
                    // timeScale here, whereas Unity's WaitForSeconds follows Time.timeScale.
                    return Time.clock >= c.resumeAt - 1E-6;
                case WaitUntil u:
                    return u.predicate();
                case Coroutine child:
                    return child.done;
                case WWW www:
                    return www.isDone;
                default:
                    return true;
            }
        }

        internal static void SetContacts(HashSet<(Collider2D, Collider2D)> current) => contacts = current;

        internal static bool InContact((Collider2D, Collider2D) pair) => contacts.Contains(pair);

        /// <summary>
        /// Pairs are dropped without any exit message. Unity's Physics2D, with callbacksOnDisable
        /// on by default, sends the exit callbacks when a collider is disabled or destroyed.
        /// </summary>
        private static void EndContacts(Collider2D col) => contacts.RemoveWhere(p => p.Item1 == col || p.Item2 == col);
    }
}
