// Engine stand-in: time, input, logging, saved preferences, attributes and the plain components (physics,
// animation, sound, lights, camera), written from the project's callers. Nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.Linq;
using EngineStandIn;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
    }

    /// <summary>
    /// Only these keys exist, and their numbers differ from Unity's KeyCode values, where for
    /// example Space is 32.
    /// </summary>
    public enum KeyCode { None, Space, Escape, A, D, F, N, R, U, LeftArrow, RightArrow }

    public static class Input
    {
        /// <summary>True in the frame the key went down.</summary>
        public static bool GetKeyDown(KeyCode key) => Host.KeysDown.Contains(key);
        /// <summary>True while the key is held, and in the frame it went down.</summary>
        public static bool GetKey(KeyCode key) => Host.KeysHeld.Contains(key) || Host.KeysDown.Contains(key);
    }

    public static class Debug
    {
        public static void Log(object message) => Host.Write("Log", message);
        public static void LogWarning(object message) => Host.Write("Warning", message);
        public static void LogError(object message) => Host.Write("Error", message);
    }

    /// <summary>Saved key-value pairs; Save writes them to the host's file.</summary>
    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static void Save() => Host.SavePrefs();
    }

    public static class Application
    {
        /// <summary>
        /// Only raises a flag for the host; Unity would close a built player.
        /// </summary>
        public static void Quit() => Host.QuitRequested = true;
    }

    public class SerializeField : Attribute { }
    public class ExecuteInEditMode : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        public static implicit operator int(LayerMask m) => m.value;
        /// <summary>
        /// Knows only Unity's built-in layer names, so a layer named in project settings gives an
        /// empty string here where Unity would return its name.
        /// </summary>
        public static string LayerToName(int layer) =>
            layer switch { 0 => "Default", 1 => "TransparentFX", 2 => "Ignore Raycast", 4 => "Water", 5 => "UI", _ => "" };
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;
    }

    public class Collider : Component
    {
        public bool isTrigger;
        /// <summary>Distance along a unit ray to this collider, or null; a ray that starts inside never hits it.</summary>
        internal virtual float? Cast(Vector3 origin, Vector3 direction, float maxDistance) => null;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override float? Cast(Vector3 origin, Vector3 direction, float maxDistance)
        {
            Quaternion inverse = Quaternion.Inverse(transform.rotation);
            Vector3 o = inverse * (origin - transform.position) - center, d = inverse * direction;
            float[] po = { o.x, o.y, o.z }, pd = { d.x, d.y, d.z }, half = { size.x / 2, size.y / 2, size.z / 2 };
            if (Math.Abs(o.x) <= half[0] && Math.Abs(o.y) <= half[1] && Math.Abs(o.z) <= half[2]) return null;
            float near = 0, far = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(pd[i]) < 1e-8f)
                {
                    if (Math.Abs(po[i]) > half[i]) return null;
                    continue;
                }
                float t1 = (-half[i] - po[i]) / pd[i], t2 = (half[i] - po[i]) / pd[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far) return null;
            }
            return near;
        }
    }

    /// <summary>Collides with the heights of the Terrain on its object.</summary>
    public class TerrainCollider : Collider
    {
        internal override float? Cast(Vector3 origin, Vector3 direction, float maxDistance)
        {
            Terrain terrain = GetComponent<Terrain>();
            if (terrain == null) return null;
            float Above(float t) { Vector3 p = origin + direction * t; return p.y - terrain.SampleHeight(p) - terrain.transform.position.y; }
            if (Above(0) < 0) return null;
            const float step = 0.25f;
            // Steps 0.25 units along the ray and bisects 30 times, so a rise narrower than a step
            // can be missed and nothing beyond 10000 units is found, unlike Unity's exact terrain
            // collider.
            for (float t = step; t - step < maxDistance && t < 10000f; t += step)
            {
                if (Above(t) > 0) continue;
                float lo = t - step, hi = t;
                for (int i = 0; i < 30; i++) { float mid = (lo + hi) / 2; if (Above(mid) > 0) lo = mid; else hi = mid; }
                return hi <= maxDistance ? hi : (float?)null;
            }
            return null;
        }
    }

    public static class Physics
    {
        /// <summary>The nearest collider on the layers of the mask that the ray meets within maxDistance.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = ~0)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float best = float.PositiveInfinity;
            foreach (Collider c in Host.LiveComponents().OfType<Collider>())
            {
                // Unity's default mask leaves out the Ignore Raycast layer; the ~0 default here
                // includes it.
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float? t = c.Cast(origin, dir, maxDistance);
                if (t.HasValue && t.Value < best)
                {
                    best = t.Value;
                    hitInfo = new RaycastHit { point = origin + dir * best, collider = c };
                }
            }
            return hitInfo.collider != null;
        }
    }

    public class Collision
    {
        public GameObject gameObject { get; }
        public Collision(GameObject other) { gameObject = other; }
    }

    public enum ForceMode { Force, Impulse }
    public enum CollisionDetectionMode { Discrete, Continuous }
    public enum RigidbodyConstraints { None = 0 }

    /// <summary>No gravity and no contacts: each fixed step moves a non-kinematic body by its velocity.</summary>
    public class Rigidbody : Component
    {
        public float mass = 1f;
        public bool isKinematic;
        public Vector3 linearVelocity;
        public CollisionDetectionMode collisionDetectionMode;
        public RigidbodyConstraints constraints;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void MovePosition(Vector3 p) => transform.position = p;
        public void MoveRotation(Quaternion r) => transform.rotation = r;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
            linearVelocity += mode == ForceMode.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
    }

    public class Terrain : Behaviour
    {
        /// <summary>Height above the terrain's own position at a local x, z.</summary>
        public Func<float, float, float> heightAt = (x, z) => 0f;
        public float SampleHeight(Vector3 worldPosition) =>
            heightAt(worldPosition.x - transform.position.x, worldPosition.z - transform.position.z);
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public bool IsName(string name) => name == state || name == "Base Layer." + state;
        public int fullPathHash => Animator.StringToHash("Base Layer." + state);
    }

    public class Animator : Behaviour
    {
        internal string state = "";
        public float speed = 1f;
        public void Play(string stateName) => state = stateName;
        /// <summary>
        /// The transition duration is ignored and the state switches at once, where Unity blends
        /// over that duration.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) => state = stateName;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { state = state };

        internal static int StringToHash(string s)
        {
            uint h = 2166136261;
            foreach (char c in s) h = (h ^ c) * 16777619;
            return (int)h;
        }
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    /// <summary>Plays nothing: each sound is one printed line.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; Host.Write("Sound", $"{name} plays {clip?.name}"); }
        public void Stop() { isPlaying = false; Host.Write("Sound", $"{name} stops {clip?.name}"); }
        public void PlayOneShot(AudioClip oneShot) => Host.Write("Sound", $"{name} plays {oneShot?.name} once");
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public enum RenderingPath { Forward, DeferredShading }
    [Flags] public enum DepthTextureMode { None = 0, Depth = 1 }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Field of view and screen size are fixed here; in Unity fieldOfView is settable and the
        /// pixel size follows the target display.
        /// </summary>
        private const float fieldOfView = 60f;
        private const int pixelWidth = 1920, pixelHeight = 1080;
        public DepthTextureMode depthTextureMode;
        /// <summary>
        /// Always Forward here, whatever rendering path is set, unlike Unity.
        /// </summary>
        public RenderingPath actualRenderingPath => RenderingPath.Forward;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main =>
            Host.LiveComponents().OfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        /// <summary>Pixels from the bottom left, z the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float f = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2) * local.z;
            if (Math.Abs(f) < 1e-6f) f = 1e-6f;
            float aspect = (float)pixelWidth / pixelHeight;
            return new Vector3((local.x / (f * aspect) + 1) / 2 * pixelWidth, (local.y / f + 1) / 2 * pixelHeight, local.z);
        }
    }

    public class Canvas : Behaviour { }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public bool interactable = true;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            private readonly List<Action> listeners = new List<Action>();
            public void AddListener(Action call) => listeners.Add(call);
            public void RemoveAllListeners() => listeners.Clear();
            public void Invoke() { foreach (Action a in listeners.ToList()) a(); }
        }
    }

    public class Image : Behaviour
    {
        public Color color = Color.white;
    }
}

namespace TMPro
{
    using UnityEngine;

    public abstract class TMP_Text : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
        public float fontSize = 36f;
        public float alpha { get => color.a; set => color.a = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class TextMeshPro : TMP_Text { }
    public class TextMeshProUGUI : TMP_Text { }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(string sceneName) => Host.RequestScene(sceneName);
        /// <summary>
        /// The mode is ignored, so Additive replaces the scene as Single does, while Unity would
        /// keep the current scene loaded.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Host.RequestScene(sceneName);
    }
}

namespace UnityEngine.Rendering
{
    public abstract class RenderPipeline { }

    public static class RenderPipelineManager
    {
        /// <summary>Nothing renders here, so no pipeline is ever active.</summary>
        public static RenderPipeline currentPipeline => null;
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public class HDRenderPipeline : UnityEngine.Rendering.RenderPipeline { }
}
