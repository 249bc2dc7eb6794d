// Stand-in for the Unity engine, which no registry serves: not the engine, only the members that src/
// calls, written from its callers. Engine and the stand-in-only calls of Input let example/ play the
// engine's part: the scene, the frame loop, the mouse and the keys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public void Normalize() => this = normalized;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        // A critically damped spring that closes on target in about smoothTime seconds.
        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 velocity, float smoothTime)
        {
            // Unlike Unity's SmoothDamp, this has no maxSpeed and no check that stops the result
            // from passing target.
            float omega = 2f / smoothTime, step = omega * Time.deltaTime;
            float decay = 1f / (1f + step + 0.48f * step * step + 0.235f * step * step * step);
            Vector3 change = current - target, pull = (velocity + change * omega) * Time.deltaTime;
            velocity = (velocity - pull * omega) * decay;
            return target + (change + pull) * decay;
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity => new Quaternion { w = 1 };

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float half = angle * Mathf.Deg2Rad / 2, sin = MathF.Sin(half);
            axis = axis.normalized;
            return new Quaternion { x = axis.x * sin, y = axis.y * sin, z = axis.z * sin, w = MathF.Cos(half) };
        }

        // The turn about z, in degrees: all that 2D physics reads of a rotation.
        internal float zAngle => 2 * MathF.Atan2(z, w) * Mathf.Rad2Deg;
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f, Rad2Deg = 180f / MathF.PI;
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static int RoundToInt(float f) => (int)MathF.Round(f);
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02 seconds per frame here, while Unity measures each frame's real duration.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class SerializeField : Attribute { }
    public class WaitForSeconds { internal readonly float seconds; public WaitForSeconds(float seconds) => this.seconds = seconds; }
    public enum KeyCode { E, F, L, W }

    public static class Input
    {
        static readonly HashSet<int> held = new(), down = new(), up = new();
        static readonly HashSet<KeyCode> keys = new();
        static float wheel;

        public static Vector3 mousePosition { get; private set; }
        public static bool GetMouseButtonDown(int button) => down.Contains(button);
        public static bool GetMouseButton(int button) => held.Contains(button);
        internal static bool GetMouseButtonUp(int button) => up.Contains(button);
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? wheel : 0;

        // Stand-in only: what the user does before the next frame.
        public static void Move(float x, float y) => mousePosition = new Vector3(x, y, 0);
        public static void Press(int button) { held.Add(button); down.Add(button); }
        public static void Release(int button) { held.Remove(button); up.Add(button); }
        public static void Key(KeyCode key) => keys.Add(key);
        public static void Scroll(float delta) => wheel += delta;

        internal static void EndFrame() { down.Clear(); up.Clear(); keys.Clear(); wheel = 0; }
        internal static void Reset() { EndFrame(); held.Clear(); mousePosition = Vector3.zero; }
    }

    public class Object
    {
        public virtual string name { get; set; }

        public static GameObject Instantiate(GameObject original) =>
            Instantiate(original, original.transform.position, original.transform.rotation, null);
        public static GameObject Instantiate(GameObject original, Transform parent) =>
            Instantiate(original, original.transform.position, original.transform.rotation, parent);
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) =>
            Instantiate(original, position, rotation, null);
        /// <summary>
        /// Engine.Clone copies only value-type, string and Object-typed fields. Unity also copies
        /// serialized lists, arrays and serializable classes, and it points references into the
        /// cloned hierarchy at the clone; here they keep pointing at the original.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent) =>
            Engine.Clone(original, position, rotation, parent);

        public static void Destroy(Object obj)
        {
            // Removal happens at once here, while Unity destroys at the end of the frame.
            // Destroying a component does nothing here, whereas Unity removes it.
            if (obj is GameObject gameObject) Engine.Remove(gameObject);
        }

        public static T FindAnyObjectByType<T>() where T : Object => Engine.Components<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field: setting it sends no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    // Positions are world positions: a parent does not carry its children.
    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Transform parent { get; private set; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool inScene;
        /// <summary>
        /// Any string is accepted as a tag here. Unity throws when a tag not defined in the project
        /// is set.
        /// </summary>
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            Add(typeof(Transform));
            if (inScene) Engine.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => activeSelf && (transform.parent?.gameObject.activeInHierarchy ?? true);
        /// <summary>
        /// Sends no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component
        {
            var component = Add(typeof(T));
            // Awake is sent even to an inactive object here. Unity waits until the object becomes
            // active.
            if (inScene) Engine.Send(component, "Awake");
            return (T)component;
        }

        internal Component Add(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            foreach (var child in transform.children)
            {
                if (found != null) break;
                if (child.gameObject.activeSelf) found = child.gameObject.GetComponentInChildren<T>();
            }
            return found;
        }

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Active.Where(o => o.CompareTag(tag)).ToArray();
    }

    // A perspective camera looking along +z onto a 1920 x 1080 screen; fieldOfView is its vertical angle.
    public class Camera : Behaviour
    {
        const float width = 1920, height = 1080;
        public float fieldOfView = 60;

        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();

        float HalfHeight(float depth) => depth * MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float half = HalfHeight(position.z);
            return transform.position + new Vector3((position.x / width * 2 - 1) * half * width / height,
                (position.y / height * 2 - 1) * half, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 offset = position - transform.position;
            float half = HalfHeight(offset.z);
            return new Vector3((offset.x / (half * width / height) + 1) * width / 2, (offset.y / half + 1) * height / 2, offset.z);
        }
    }

    /// <summary>
    /// Here only velocity moves the body, once per frame. Unity also applies gravity and
    /// collisions.
    /// </summary>
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public abstract class Collider2D : Behaviour
    {
        // The fraction of the segment from..to at which it enters this collider, or NaN if it misses.
        internal abstract float Enter(Vector2 from, Vector2 to);
    }

    // Placed by its transform's position, rotation about z and scale.
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        public Vector2 offset;

        // A world point in the box's own units, where the box spans -size / 2 .. size / 2.
        Vector2 Local(Vector2 point)
        {
            float angle = -transform.rotation.zAngle * Mathf.Deg2Rad, cos = MathF.Cos(angle), sin = MathF.Sin(angle);
            float dx = point.x - transform.position.x, dy = point.y - transform.position.y;
            return new Vector2((dx * cos - dy * sin) / transform.localScale.x - offset.x,
                (dx * sin + dy * cos) / transform.localScale.y - offset.y);
        }

        internal override float Enter(Vector2 from, Vector2 to)
        {
            Vector2 a = Local(from), b = Local(to);
            float enter = 0, exit = 1;
            foreach (var (start, end, half) in new[] { (a.x, b.x, size.x / 2), (a.y, b.y, size.y / 2) })
            {
                if (start == end)
                {
                    if (MathF.Abs(start) > half) return float.NaN;
                    continue;
                }
                float t1 = (-half - start) / (end - start), t2 = (half - start) / (end - start);
                enter = MathF.Max(enter, MathF.Min(t1, t2));
                exit = MathF.Min(exit, MathF.Max(t1, t2));
            }
            return enter <= exit ? enter : float.NaN;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public static class Physics2D
    {
        // The nearest collider that the segment crosses, on an object whose layer is in layerMask.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 end = (Vector3)origin + direction * distance;
            var hit = new RaycastHit2D();
            float nearest = float.MaxValue;
            foreach (var collider in Engine.Components<Collider2D>().Where(c => (layerMask & 1 << c.gameObject.layer) != 0))
            {
                float enter = collider.Enter(origin, end);
                if (enter < nearest)
                {
                    nearest = enter;
                    hit.collider = collider;
                }
            }
            return hit;
        }
    }

    // Stand-in only: the scene, the prefabs and the frame loop that a Unity scene and player give.
    public static class Engine
    {
        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int frame;
            public float resumeAt;
        }

        static readonly List<GameObject> scene = new();
        static readonly HashSet<Component> started = new();
        static readonly List<Routine> routines = new();
        static GameObject pressed;
        static int frame;

        // Every object in the scene, active or not, in the order they were made.
        public static IReadOnlyList<GameObject> Objects => scene;
        internal static List<GameObject> Active => scene.Where(o => o.activeInHierarchy).ToList();
        internal static IEnumerable<T> Components<T>() =>
            Active.SelectMany(o => o.components).OfType<T>().Where(c => c is not Behaviour b || b.enabled);

        // A prefab is kept out of the scene: it is never found, woken or updated.
        public static GameObject Prefab(string name) => new GameObject(name, false);

        public static void Reset()
        {
            scene.Clear();
            started.Clear();
            routines.Clear();
            pressed = null;
            Time.time = 0;
            Input.Reset();
        }

        internal static void Add(GameObject gameObject)
        {
            gameObject.inScene = true;
            scene.Add(gameObject);
        }

        internal static void Remove(GameObject gameObject)
        {
            gameObject.transform.SetParent(null);
            foreach (var o in Tree(gameObject))
            {
                o.inScene = false;
                scene.Remove(o);
            }
        }

        static IEnumerable<GameObject> Tree(GameObject root) =>
            new[] { root }.Concat(root.transform.children.ToList().SelectMany(c => Tree(c.gameObject)));

        // Clones the object with its children and components, each component a new instance with its public and
        // [SerializeField] fields copied, as Unity serialises them; then wakes the clone.
        internal static GameObject Clone(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var clone = Copy(original, parent);
            clone.name = original.name + "(Clone)";
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            foreach (var component in Tree(clone).SelectMany(o => o.components).ToList()) Send(component, "Awake");
            return clone;
        }

        static GameObject Copy(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
            copy.SetActive(original.activeSelf);
            copy.transform.SetParent(parent);
            foreach (var component in original.components)
            {
                var made = component is Transform ? copy.transform : copy.Add(component.GetType());
                for (var type = component.GetType(); type != typeof(Object); type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsInitOnly &&
                            (field.FieldType.IsValueType || field.FieldType == typeof(string) || typeof(Object).IsAssignableFrom(field.FieldType)))
                            field.SetValue(made, field.GetValue(component));
            }
            foreach (var child in original.transform.children) Copy(child.gameObject, copy.transform);
            return copy;
        }

        // Messages are found by name, private ones included. An exception is logged and the frame goes on.
        internal static void Send(Component component, string message)
        {
            for (var type = component.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method != null)
                {
                    Guard(() => method.Invoke(component, null));
                    return;
                }
            }
        }

        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogError((e is TargetInvocationException ? e.InnerException : e).ToString());
            }
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            var routine = new Routine { owner = owner, body = body };
            if (Step(routine)) routines.Add(routine);
        }

        // Runs the routine to its next yield; false when it has ended.
        static bool Step(Routine routine)
        {
            bool more = false;
            Guard(() => more = routine.body.MoveNext());
            routine.frame = frame;
            routine.resumeAt = more && routine.body.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
            return more;
        }

        static void Send(GameObject target, string message)
        {
            if (target != null && target.inScene)
                foreach (var component in target.components.ToList()) Send(component, message);
        }

        // The nearest collider under the mouse as the active cameras see it.
        static GameObject UnderMouse()
        {
            GameObject nearest = null;
            float nearestDepth = float.MaxValue;
            foreach (var camera in Components<Camera>())
                foreach (var collider in Components<Collider2D>())
                {
                    float depth = collider.transform.position.z - camera.transform.position.z;
                    Vector3 point = camera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, depth));
                    if (depth > 0 && depth < nearestDepth && !float.IsNaN(collider.Enter(point, point)))
                    {
                        nearestDepth = depth;
                        nearest = collider.gameObject;
                    }
                }
            return nearest;
        }

        // One frame: Start, physics, mouse events, Update, coroutines; then time moves on.
        public static void Frame()
        {
            bool Live(MonoBehaviour b) => b.enabled && b.gameObject.inScene && b.gameObject.activeInHierarchy;

            foreach (var behaviour in Components<MonoBehaviour>().ToList())
                if (Live(behaviour) && started.Add(behaviour)) Send(behaviour, "Start");

            foreach (var body in Components<Rigidbody2D>())
                body.transform.position += (Vector3)(body.velocity * Time.deltaTime);

            if (Input.GetMouseButtonDown(0)) Send(pressed = UnderMouse(), "OnMouseDown");
            if (Input.GetMouseButtonUp(0)) Send(pressed, "OnMouseUp");

            foreach (var behaviour in Components<MonoBehaviour>().ToList())
                if (Live(behaviour) && started.Contains(behaviour)) Send(behaviour, "Update");

            foreach (var routine in routines.ToList())
            {
                if (!routine.owner.gameObject.inScene) routines.Remove(routine);
                else if (routine.frame < frame && Time.time >= routine.resumeAt && !Step(routine)) routines.Remove(routine);
            }

            frame++;
            Time.time += Time.deltaTime;
            Input.EndFrame();
        }
    }
}

namespace UnityEngine.Serialization
{
    public class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
