// Engine stand-in: the object model (objects, game objects, components, transforms), written from the
// project's callers. The frame loop that calls the script messages is in Host.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EngineStandIn;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }
    public enum Space { World, Self }

    public class Object
    {
        private string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        /// <summary>A destroyed object compares equal to null.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        /// <summary>Deferred to the end of the frame, or to t seconds of scaled time from now.</summary>
        public static void Destroy(Object obj) => Host.ScheduleDestroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Host.ScheduleDestroy(obj, t);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.Root().gameObject.keptOnLoad = true;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T copy = Host.Clone(original, parent);
            Transform t = (copy as GameObject)?.transform ?? (copy as Component).transform;
            t.position = position;
            t.rotation = rotation;
            return copy;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Host.Clone(original, parent);

        public static T FindFirstObjectByType<T>() where T : Object => Host.LiveComponents().OfType<T>().FirstOrDefault();

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            Host.LiveComponents().OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly bool isAsset;
        internal bool keptOnLoad;
        private bool active = true;

        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; }

        public GameObject(string name, params Type[] componentTypes)
        {
            this.name = name;
            isAsset = Host.CreatingAsset;
            transform = componentTypes.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            Host.Register(this);
            foreach (Type type in componentTypes)
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        internal void Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Only activation is reported to Host. Deactivating sends no OnDisable from here,
            // unlike Unity, which sends it to each enabled behaviour.
            if (active == value) return;
            active = value;
            if (value) Host.Activated(this);
        }

        public bool CompareTag(string other) => tag == other;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            Host.Created(component);
            return component;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        internal bool awoken, started;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }
        public string tag { get => owner.tag; set => owner.tag = value; }
        public bool CompareTag(string other) => owner.tag == other;
        public T GetComponent<T>() => owner.GetComponent<T>();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            found.AddRange(t.gameObject.components.OfType<T>());
            foreach (Transform child in t.children) Collect(child, includeInactive, found);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain auto-property in this stub, so setting it sends no OnEnable or OnDisable
        /// message, unlike Unity, which sends one on each change.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine to its first yield now; `yield return null` resumes it a frame later.</summary>
        public void StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);

        /// <summary>Ends every routine this behaviour started; none of them resumes.</summary>
        public void StopAllCoroutines() => Host.StopCoroutines(this);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        internal Quaternion localRot = Quaternion.identity;

        public Transform parent => parentTransform;

        /// <summary>Moves this transform under a new parent, keeping its world position and rotation.</summary>
        public void SetParent(Transform newParent)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            position = p;
            rotation = r;
        }

        internal Transform Root() => parentTransform == null ? this : parentTransform.Root();

        public Vector3 position
        {
            // Parent rotation and offset are applied but no scale, because this Transform has
            // none; Unity's world position also includes the parents' scale.
            get => parentTransform == null ? localPos : parentTransform.position + parentTransform.rotation * localPos;
            set => localPos = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRot : parentTransform.rotation * localRot;
            set => localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public void Translate(float x, float y, float z) => position += rotation * new Vector3(x, y, z);
        public void Rotate(float x, float y, float z) => Rotate(x, y, z, Space.Self);

        public void Rotate(float x, float y, float z, Space relativeTo) =>
            rotation = relativeTo == Space.Self ? rotation * Quaternion.Euler(x, y, z) : Quaternion.Euler(x, y, z) * rotation;

        /// <summary>The first direct child with that name.</summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// A plain field here, not tied to localPosition as Unity's anchoredPosition3D property is.
        /// </summary>
        public Vector3 anchoredPosition3D;
    }
}
