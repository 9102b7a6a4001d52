// Engine stand-in: the frame loop, scene loading and what a host program needs to drive them (scene builders,
// keys, contacts, frames). Script messages are called by name, as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace EngineStandIn
{
    public static class Host
    {
        public const float FrameTime = 1f / 60f;

        /// <summary>Print log lines on standard output as they come.</summary>
        public static bool Echo = true;
        public static readonly List<string> Logs = new List<string>();
        public static int Exceptions { get; private set; }
        public static bool QuitRequested { get; internal set; }
        public static string ActiveScene { get; private set; }

        internal static bool CreatingAsset => assetDepth > 0;
        internal static HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> KeysHeld = new HashSet<KeyCode>();

        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Component> pendingAwake = new List<Component>();
        private static readonly List<(MonoBehaviour owner, IEnumerator routine, int frame)> coroutines = new List<(MonoBehaviour, IEnumerator, int)>();
        private static readonly List<(UnityEngine.Object target, float time)> destroyQueue = new List<(UnityEngine.Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static HashSet<KeyCode> nextDown = new HashSet<KeyCode>();
        private static int assetDepth, holdAwake, frame;
        private static float fixedTime;
        private static string pendingScene, prefsPath;

        // ---- host side ----

        public static void RegisterScene(string name, Action build) => builders[name] = build;

        /// <summary>Runs every [RuntimeInitializeOnLoadMethod(BeforeSceneLoad)] method of the assembly.</summary>
        public static void RunBeforeSceneLoad(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
                foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == RuntimeInitializeLoadType.BeforeSceneLoad)
                        m.Invoke(null, null);
        }

        /// <summary>Replaces the scene now: the old objects (but those kept on load) go, the builder makes the new ones.</summary>
        public static void LoadScene(string name)
        {
            if (!builders.TryGetValue(name, out Action build)) { Debug.LogError($"Scene '{name}' is not in the build"); return; }
            foreach (GameObject go in objects.Where(o => o.transform.parent == null && !o.keptOnLoad).ToList()) DestroyNow(go);
            ActiveScene = name;
            holdAwake++;
            try { build(); }
            finally { holdAwake--; FlushAwake(); }
        }

        /// <summary>Everything back to a fresh start: no objects, no prefs, time 0, no keys.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.Where(o => o.transform.parent == null).ToList()) DestroyNow(go);
            PlayerPrefs.values.Clear();
            Logs.Clear();
            destroyQueue.Clear();
            coroutines.Clear();
            pendingAwake.Clear();
            KeysHeld.Clear(); KeysDown.Clear(); nextDown.Clear();
            prefsPath = pendingScene = ActiveScene = null;
            QuitRequested = false;
            Exceptions = frame = 0;
            fixedTime = 0;
            Time.time = Time.unscaledTime = Time.deltaTime = Time.unscaledDeltaTime = 0;
            Time.timeScale = 1;
        }

        /// <summary>Makes an asset: an object (and what build adds under it) outside every scene, for Instantiate.</summary>
        public static GameObject Prefab(string name, Action<GameObject> build, params Type[] components)
        {
            assetDepth++;
            try { var go = new GameObject(name, components); build?.Invoke(go); return go; }
            finally { assetDepth--; }
        }

        public static void Press(KeyCode key) => nextDown.Add(key);
        public static void Hold(KeyCode key, bool held) { if (held) KeysHeld.Add(key); else KeysHeld.Remove(key); }

        /// <summary>Runs whole frames for the given seconds, stopping early on quit.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        /// <summary>Presses a button as a pointer would: only an active, enabled, interactable one reacts.</summary>
        public static string Click(Button button)
        {
            if (!button.gameObject.activeInHierarchy) return $"{button.name} is not shown";
            if (!button.enabled || !button.interactable) return $"{button.name} is not interactable";
            Guard(() => button.onClick.Invoke());
            return null;
        }

        /// <summary>The target's scripts get OnTriggerEnter with the other's collider.</summary>
        public static void TriggerEnter(GameObject target, GameObject other) =>
            Send(target, "OnTriggerEnter", other.GetComponent<Collider>());

        /// <summary>The target's scripts get OnCollisionEnter with a collision against the other.</summary>
        public static void CollisionEnter(GameObject target, GameObject other) =>
            Send(target, "OnCollisionEnter", new Collision(other));

        /// <summary>The first active scene object with that name.</summary>
        public static GameObject Find(string name) =>
            objects.FirstOrDefault(o => !o.destroyed && o.activeInHierarchy && o.name == name);

        public static IEnumerable<GameObject> SceneObjects => objects.Where(o => !o.destroyed && o.activeInHierarchy).ToList();

        public static void UsePrefsFile(string path)
        {
            prefsPath = path;
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] p = line.Split('\t');
                if (p.Length != 3) continue;
                if (p[0] == "int") PlayerPrefs.SetInt(p[1], int.Parse(p[2], CultureInfo.InvariantCulture));
                else PlayerPrefs.SetFloat(p[1], float.Parse(p[2], CultureInfo.InvariantCulture));
            }
        }

        internal static void SavePrefs()
        {
            if (prefsPath == null) return;
            File.WriteAllLines(prefsPath, PlayerPrefs.values.Select(kv =>
                string.Format(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}", kv.Value is int ? "int" : "float", kv.Key, kv.Value)));
        }

        /// <summary>One line on an object: where it is and the state of its components.</summary>
        public static string Describe(GameObject go)
        {
            var parts = new List<string> { $"{go.name}: position {go.transform.position} rotation {go.transform.eulerAngles}" };
            foreach (Component c in go.components)
            {
                switch (c)
                {
                    case Light l: parts.Add($"Light intensity {l.intensity:F2}"); break;
                    case Animator a: parts.Add($"Animator state {a.state} speed {a.speed:F1}"); break;
                    case Rigidbody r: parts.Add($"Rigidbody velocity {r.linearVelocity} kinematic {r.isKinematic}"); break;
                    case Camera cam: parts.Add($"Camera depthTextureMode {cam.depthTextureMode}"); break;
                    case AudioSource s: parts.Add($"AudioSource playing {s.isPlaying}"); break;
                    case Behaviour b: parts.Add($"{c.GetType().Name}{(b.enabled ? "" : " (disabled)")}"); break;
                }
            }
            return string.Join("; ", parts);
        }

        // ---- the frame ----

        /// <summary>One frame of 1/60 s: Start, FixedUpdate steps, Update, coroutines, LateUpdate, destroys, scene load.</summary>
        public static void Frame()
        {
            frame++;
            Time.unscaledDeltaTime = FrameTime;
            Time.unscaledTime += FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            KeysDown = nextDown;
            nextDown = new HashSet<KeyCode>();
            // What was destroyed between frames, as by the host's own calls, goes before any Start.
            DestroyDue();

            foreach (MonoBehaviour b in Scripts())
                if (!b.started && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) { b.started = true; Call(b, "Start"); }

            fixedTime += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            while (fixedTime >= Time.fixedDeltaTime - 1e-5f)
            {
                fixedTime -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                // Non-kinematic bodies move only by their own velocity here, with no gravity, drag
                // or collisions; Unity's physics also pulls a body that uses gravity down and
                // stops it at colliders.
                foreach (Rigidbody rb in LiveComponents().OfType<Rigidbody>())
                    if (!rb.isKinematic) rb.transform.position += rb.linearVelocity * Time.fixedDeltaTime;
            }
            Time.deltaTime = frameDelta;

            Broadcast("Update");
            StepCoroutines();
            Broadcast("LateUpdate");

            DestroyDue();
            KeysDown = new HashSet<KeyCode>();

            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                LoadScene(scene);
            }
        }

        // ---- engine side ----

        internal static void Write(string level, object message)
        {
            string line = $"[{level}] {message}";
            Logs.Add(line);
            if (Echo) Console.WriteLine(line);
        }

        internal static void RequestScene(string name) => pendingScene = name;

        internal static void Register(GameObject go) { if (!go.isAsset) objects.Add(go); }

        internal static IEnumerable<Component> LiveComponents()
        {
            foreach (GameObject go in objects.ToList())
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (Component c in go.components.ToList()) yield return c;
        }

        private static IEnumerable<MonoBehaviour> Scripts() => LiveComponents().OfType<MonoBehaviour>().Where(b => b.awoken);

        private static bool IsAsset(GameObject go) => go.transform.Root().gameObject.isAsset;

        internal static void Created(Component c)
        {
            if (IsAsset(c.gameObject)) return;
            if (holdAwake > 0) pendingAwake.Add(c);
            else if (c.gameObject.activeInHierarchy) Awake(c);
        }

        internal static void Activated(GameObject go)
        {
            if (IsAsset(go) || holdAwake > 0) return;
            // Only components never awoken react, so a component already awoken gets no OnEnable
            // when its object is shown again, whereas Unity sends OnEnable to enabled behaviours
            // on every activation.
            foreach (Component c in go.transform.GetComponentsInChildren<Component>(false)) if (!c.awoken) Awake(c);
        }

        private static void FlushAwake()
        {
            if (holdAwake > 0) return;
            List<Component> list = pendingAwake.ToList();
            pendingAwake.Clear();
            foreach (Component c in list)
                if (!c.awoken && !c.destroyed && c.gameObject.activeInHierarchy) Awake(c);
        }

        private static void Awake(Component c)
        {
            c.awoken = true;
            Call(c, "Awake");
            if (c is Behaviour b && b.enabled && !c.destroyed) Call(c, "OnEnable");
        }

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour b in Scripts())
                if (b.started && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Call(b, message);
        }

        private static void Send(GameObject target, string message, object argument)
        {
            if (target == null || !target.activeInHierarchy) return;
            foreach (MonoBehaviour b in target.components.OfType<MonoBehaviour>().ToList())
                if (b.awoken && !b.destroyed) Call(b, message, argument);
        }

        private static void Call(Component c, string message, params object[] args)
        {
            Type type = c.GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo m))
            {
                for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(mi => mi.Name == message && mi.GetParameters().Length == args.Length);
                methods[(type, message)] = m;
            }
            if (m != null) Guard(() => m.Invoke(c, args));
        }

        /// <summary>An exception in a script is logged and the frame goes on, as in the engine.</summary>
        private static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Exceptions++;
                string where = inner.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
                Write("Exception", $"{inner.GetType().Name}: {inner.Message} {where}");
            }
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            bool more = false;
            Guard(() => more = routine.MoveNext());
            if (more) coroutines.Add((owner, routine, frame));
        }

        internal static void StopCoroutines(MonoBehaviour owner) => coroutines.RemoveAll(entry => ReferenceEquals(entry.owner, owner));

        private static void StepCoroutines()
        {
            foreach (var entry in coroutines.ToList())
            {
                // A routine stopped earlier in this step does not resume.
                if (entry.frame == frame || !coroutines.Contains(entry)) continue;
                bool more = false;
                // The routine's Current is never read, so whatever it yields, it resumes the next
                // frame; Unity would instead wait out a WaitForSeconds or the end of a yielded
                // Coroutine.
                if (entry.owner != null && entry.owner.gameObject.activeInHierarchy) Guard(() => more = entry.routine.MoveNext());
                if (!more) coroutines.Remove(entry);
            }
        }

        private static void DestroyDue()
        {
            foreach (var (target, time) in destroyQueue.ToList())
                if (time <= Time.time) { destroyQueue.Remove((target, time)); DestroyNow(target); }
        }

        internal static void ScheduleDestroy(UnityEngine.Object target, float delay)
        {
            if (target is null) return;
            destroyQueue.Add((target, Time.time + Math.Max(0, delay)));
        }

        private static void DestroyNow(UnityEngine.Object target)
        {
            if (target is null || target.destroyed) return;
            if (target is Transform t) { DestroyNow(t.gameObject); return; }
            if (target is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.Where(c => c is not Transform).ToList()) DestroyNow(c);
                go.transform.parentTransform?.children.Remove(go.transform);
                go.transform.destroyed = go.destroyed = true;
                objects.Remove(go);
                return;
            }
            var component = (Component)target;
            // Only OnDestroy is sent; Unity first sends OnDisable to an enabled behaviour on an
            // active object that it destroys.
            if (component.awoken) Call(component, "OnDestroy");
            component.destroyed = true;
            component.gameObject.components.Remove(component);
        }

        /// <summary>A copy of the object with its components and children; references inside the copied
        /// tree point into the copy, and a button's listeners are not copied.</summary>
        internal static T Clone<T>(T original, Transform parent) where T : UnityEngine.Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<UnityEngine.Object, UnityEngine.Object>();
            holdAwake++;
            GameObject copy;
            try
            {
                copy = CopyTree(source, parent, map, source.name + "(Clone)");
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from && from is not Transform) CopyFields(from, (Component)pair.Value, map);
            }
            finally { holdAwake--; }
            FlushAwake();
            return original is GameObject ? copy as T : (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<UnityEngine.Object, UnityEngine.Object> map, string name)
        {
            var go = source.transform is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.tag = source.tag;
            go.layer = source.layer;
            if (!source.activeSelf) go.SetActive(false);
            map[source] = go;
            map[source.transform] = go.transform;
            if (parent != null) { go.transform.parentTransform = parent; parent.children.Add(go.transform); }
            go.transform.localPos = source.transform.localPos;
            go.transform.localRot = source.transform.localRot;
            if (source.transform is RectTransform rect) ((RectTransform)go.transform).anchoredPosition3D = rect.anchoredPosition3D;
            foreach (Component c in source.components.Where(c => c is not Transform))
                map[c] = go.AddComponent(c.GetType());
            foreach (Transform child in source.transform.children) CopyTree(child.gameObject, go.transform, map, child.name);
            return go;
        }

        private static void CopyFields(Component from, Component to, Dictionary<UnityEngine.Object, UnityEngine.Object> map)
        {
            object Remap(object v) => v is UnityEngine.Object o && map.TryGetValue(o, out var m) ? m : v;
            // Every instance field is copied, private ones included; Unity's Instantiate copies
            // only serialized fields, so there the other fields of the copy start at their
            // defaults.
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(from);
                    // Every listener is dropped here; Unity keeps the listeners set up in the
                    // inspector and drops only those added from code.
                    if (value is Button.ButtonClickedEvent) value = new Button.ButtonClickedEvent();
                    else if (value is Array array && typeof(UnityEngine.Object).IsAssignableFrom(array.GetType().GetElementType()))
                    {
                        var copy = (Array)array.Clone();
                        for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i)), i);
                        value = copy;
                    }
                    else value = Remap(value);
                    f.SetValue(to, value);
                }
        }
    }
}
