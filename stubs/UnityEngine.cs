// Stand-in for the Unity engine (UnityEngine): objects, the hierarchy, transforms, the
// MonoBehaviour lifecycle, input and a frame runner. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int _ids;
        int _id = ++_ids;
        string _name;
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value; }
        public int GetInstanceID() => _id;

        // Destroyed objects compare equal to null, as in the engine.
        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object o) => o is Object u && this == u;
        public override int GetHashCode() => _id;

        internal Object Copy() { var o = (Object)MemberwiseClone(); o._id = ++_ids; return o; }

        // Deep-copies a hierarchy; references inside it point at the copy.
        public static T Instantiate<T>(T original, Transform parent = null, bool worldPositionStays = false) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            var go = ((GameObject)(Object)original).Clone(map);
            go.name = original.name + "(Clone)";
            // Public fields are copied, as the engine copies serialized ones; the rest start new.
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
                foreach (var f in pair.Key.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    var v = f.GetValue(pair.Key);
                    // Only the reference is copied, so a list in a public field is shared by
                    // original and copy here, unlike Unity, which gives the copy its own list.
                    f.SetValue(pair.Value, v is Object o && map.TryGetValue(o, out var n) ? n : v);
                }
            go.transform.SetParent(parent, worldPositionStays);
            return (T)(Object)go;
        }

        /// <summary>
        /// Destroys at once in this stub; Unity's Destroy waits until the end of the current frame.
        /// </summary>
        public static void Destroy(Object o) => DestroyImmediate(o);

        public static void DestroyImmediate(Object o)
        {
            if (o == null) return;
            if (o is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyImmediate(child.gameObject);
                foreach (var c in go.components.Skip(1).ToArray()) c.Kill();
                go.transform.Attach(null);
                go.transform.destroyed = true;
            }
            else if (o is Component c) c.Kill();
            o.destroyed = true;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
        }

        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only Awake is ever called here; Unity also calls OnEnable and OnDisable when activation
        /// changes.
        /// </summary>
        public void SetActive(bool value) { _active = value; Wake(); }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            Wake();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return new T[0];
            return components.OfType<T>().Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T c) return c;
            return default;
        }

        // A MonoBehaviour wakes when it first becomes active in the hierarchy, never while inactive.
        internal void Wake()
        {
            if (!activeInHierarchy) return;
            foreach (var b in components.OfType<MonoBehaviour>().ToArray())
                if (!b.woke && !b.destroyed) { b.woke = true; MonoBehaviour.Live.Add(b); b.Call("Awake"); }
            foreach (var child in transform.children.ToArray()) child.gameObject.Wake();
        }

        internal GameObject Clone(Dictionary<Object, Object> map)
        {
            var go = new GameObject(name) { _active = _active };
            map[this] = go;
            map[transform] = go.transform;
            go.transform.localPosition = transform.localPosition;
            go.transform.localRotation = transform.localRotation;
            go.transform.localScale = transform.localScale;
            foreach (var c in components.Skip(1))
            {
                var k = (Component)Activator.CreateInstance(c.GetType());
                k.gameObject = go;
                go.components.Add(k);
                map[c] = k;
            }
            foreach (var child in transform.children) child.gameObject.Clone(map).transform.Attach(go.transform);
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal void Kill()
        {
            if (this is MonoBehaviour b && b.woke) { MonoBehaviour.Live.Remove(b); b.Call("OnDestroy"); }
            gameObject.components.Remove(this);
            destroyed = true;
        }
    }

    /// <summary>
    /// A plain field here, so changing it calls no OnEnable or OnDisable, unlike Unity.
    /// </summary>
    public class Behaviour : Component { public bool enabled = true; }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();
        internal bool woke, started;

        internal void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : Vector3.Scale(Vector3.Inverse(parent.lossyScale), Quaternion.Inverse(parent.rotation) * (value - parent.position));
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        internal Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position; Quaternion rot = rotation;
            Attach(p);
            if (worldPositionStays) { position = pos; rotation = rot; }
            gameObject.Wake();
        }

        internal void Attach(Transform p)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.name == part)) == null) return null;
            return t;
        }
    }

    public struct Vector2 { public float x, y; }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float k) => new Vector3(a.x * k, a.y * k, a.z * k);
        public static float Distance(Vector3 a, Vector3 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        internal static Vector3 Inverse(Vector3 a) => new Vector3(1f / a.x, 1f / a.y, 1f / a.z);
        internal static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        internal static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        static Quaternion Axis(double deg, float ax, float ay, float az)
        {
            float s = (float)Math.Sin(deg * Math.PI / 360.0);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(deg * Math.PI / 360.0));
        }

        // Z first, then X, then Y, as the engine does.
        public static Quaternion Euler(float x, float y, float z) => Axis(y, 0f, 1f, 0f) * Axis(x, 1f, 0f, 0f) * Axis(z, 0f, 0f, 1f);
        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var r = q * new Quaternion(v.x, v.y, v.z, 0f) * Inverse(q);
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color clear => default;
    }

    public static class ColorUtility
    {
        // "#RRGGBB" or "#RRGGBBAA".
        public static bool TryParseHtmlString(string s, out Color c)
        {
            c = default;
            s = s.TrimStart('#');
            // Only six or eight hex digits are accepted here, with the "#" optional; Unity also
            // takes the three- and four-digit forms and colour names such as red.
            if ((s.Length != 6 && s.Length != 8) || !uint.TryParse(s.Length == 6 ? s + "FF" : s, System.Globalization.NumberStyles.HexNumber, null, out uint v)) return false;
            c = new Color((v >> 24) / 255f, (v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f);
            return true;
        }
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 min => center - size * 0.5f;
        public Vector3 max => center + size * 0.5f;

        public void Encapsulate(Bounds b)
        {
            Vector3 lo = Vector3.Min(min, b.min), hi = Vector3.Max(max, b.max);
            center = (lo + hi) * 0.5f;
            size = hi - lo;
        }
    }

    public static class Mathf
    {
        public static int Clamp(int v, int min, int max) => Math.Max(min, Math.Min(max, v));
        public static float Repeat(float t, float length) => t - (float)Math.Floor(t / length) * length;
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Sin(float f) => (float)Math.Sin(f);
    }

    public static class Random
    {
        static readonly System.Random Rng = new System.Random();
        public static float Range(float min, float max) => min + (float)Rng.NextDouble() * (max - min);
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }

        // The frame runner: advances the clock, then Start (once) and Update on every live, active behaviour.
        public static void Frame(float dt = 1f / 30f)
        {
            time += dt;
            deltaTime = dt;
            var live = MonoBehaviour.Live.Where(b => b.enabled && b.gameObject.activeInHierarchy).ToArray();
            foreach (var b in live) if (!b.started && !b.destroyed) { b.started = true; b.Call("Start"); }
            foreach (var b in live) if (!b.destroyed) b.Call("Update");
            Input.Held.Clear();
        }

        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds * 30f); i > 0; i--) Frame();
        }
    }

    public enum KeyCode
    {
        Minus, Equals, RightBracket, Backslash, LeftShift, RightShift,
    }

    public static class Input
    {
        // Keys pressed for the next frame, held through it.
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        public static void Press(params KeyCode[] keys) => Held.UnionWith(keys);
        public static bool GetKey(KeyCode k) => Held.Contains(k);
        /// <summary>
        /// The same as GetKey in this stub, since a press lasts one frame; in Unity GetKeyDown is
        /// true only on the frame a key goes down, while GetKey stays true as long as it is held.
        /// </summary>
        public static bool GetKeyDown(KeyCode k) => Held.Contains(k);
    }

    public static class SystemInfo
    {
        public static Rendering.GraphicsDeviceType graphicsDeviceType =>
            Environment.GetCommandLineArgs().Contains("-nographics") ? Rendering.GraphicsDeviceType.Null : Rendering.GraphicsDeviceType.Vulkan;
    }

    public class Texture : Object { }
    public class Sprite : Object { }
    /// <summary>
    /// Always gives a new shader, whatever the name; Unity returns null for a shader it cannot
    /// find.
    /// </summary>
    public class Shader : Object { public static Shader Find(string name) => new Shader { name = name }; }

    public class Material : Object
    {
        /// <summary>
        /// The shader argument is ignored in this stub.
        /// </summary>
        public Material(Shader shader) { }
        public Color color = new Color(1f, 1f, 1f);
        public int renderQueue = 2000;
        public Texture mainTexture;
        public Vector2 mainTextureScale = new Vector2 { x = 1f, y = 1f }, mainTextureOffset;
        // Every stand-in shader has a main texture and a colour.
        public bool HasProperty(string property) => property == "_MainTex" || property == "_Color";
    }

    public class Renderer : Component
    {
        public bool enabled = true, receiveShadows = true;
        public Material[] sharedMaterials = new Material[0];
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public Bounds localBounds;

        // The world box around the eight corners of localBounds.
        public Bounds bounds
        {
            get
            {
                Vector3 lo = localBounds.min, hi = localBounds.max, p = transform.TransformPoint(lo);
                var b = new Bounds(p, Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(new Bounds(transform.TransformPoint(new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z)), Vector3.zero));
                return b;
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer { public bool updateWhenOffscreen; }
    public class ParticleSystemRenderer : Renderer { }
    public class TrailRenderer : Renderer { }
    public class LineRenderer : Renderer { }

    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms }

    public class Animator : Behaviour
    {
        public bool applyRootMotion = true, fireEvents = true;
        public float speed = 1f;
        public AnimatorCullingMode cullingMode = AnimatorCullingMode.CullUpdateTransforms;
    }

    public enum LightType { Spot, Point }
    public enum LightShadows { None, Soft }

    public class Light : Behaviour
    {
        public LightType type;
        public Color color = new Color(1f, 1f, 1f);
        public float intensity = 1f, range = 10f;
        public LightShadows shadows;
    }

    public class Collider : Component { }
    public class Rigidbody : Component { }
    public class Joint : Component { }
    public class AudioSource : Behaviour { }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum GraphicsDeviceType { Null, Vulkan }
}
