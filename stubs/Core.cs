// Stand-in for the Unity engine core (UnityEngine): objects, components, transforms, messages, Invoke,
// coroutines, Time, Input, PlayerPrefs, scenes, Debug and attributes. Written from what src/ calls; the
// frame loop that drives it lives in Host.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objectName = "";
        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object obj, float t = 0f) => Host.ScheduleDestroy(obj, t);
        public static void DestroyImmediate(Object obj) => Host.DestroyNow(obj);

        public static T Instantiate<T>(T original) where T : Object => (T)Host.Instantiate(original, null, null, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Host.Instantiate(original, null, null, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Host.Instantiate(original, null, null, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Host.Instantiate(original, position, rotation, null, true);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Host.Instantiate(original, position, rotation, parent, true);

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var o in Host.FindAll(typeof(T))) return (T)o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in Host.FindAll(typeof(T))) list.Add((T)o);
            return list.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        internal bool activeFlag = true;
        internal bool prefab;
        private int layerIndex;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transformComponent = new Transform();
            transformComponent.Attach(this);
            components.Add(transformComponent);
            Host.Register(this);
        }

        public Transform transform => transformComponent;
        public GameObject gameObject => this;
        public int layer
        {
            get => layerIndex;
            set
            {
                if (value < 0 || value > 31) throw new ArgumentException("A game object can only be in one layer. The layer needs to be in the range [0...31]");
                layerIndex = value;
            }
        }
        public bool activeSelf => activeFlag;
        public bool activeInHierarchy => !destroyed && activeFlag && (transformComponent.parentTransform == null || transformComponent.parentTransform.gameObject.activeInHierarchy);
        internal bool IsPrefab => prefab || (transformComponent.parentTransform != null && transformComponent.parentTransform.gameObject.IsPrefab);

        public void SetActive(bool value)
        {
            // Deactivating here only clears the flag; Unity also sends OnDisable to the enabled
            // behaviours of the object and its children.
            if (activeFlag == value) return;
            activeFlag = value;
            if (value) Host.AwakeTree(this);
        }

        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transformComponent;
            if (typeof(Transform).IsAssignableFrom(type))
            {
                var replacement = (Transform)Activator.CreateInstance(type, true);
                transformComponent.MoveTo(replacement);
                components[components.IndexOf(transformComponent)] = replacement;
                transformComponent.destroyed = true;
                transformComponent = replacement;
                replacement.Attach(this);
                return replacement;
            }
            var c = Host.CreateComponent(type);
            c.Attach(this);
            components.Add(c);
            Host.AwakeIfReady(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, typeof(T), includeInactive, list);
            return list.ToArray();
        }
        private static void Collect<T>(GameObject go, Type type, bool includeInactive, List<T> list)
        {
            if (go.destroyed || (!includeInactive && !go.activeFlag)) return;
            foreach (var c in go.components) if (!c.destroyed && type.IsInstanceOfType(c)) list.Add((T)(object)c);
            foreach (var child in go.transformComponent.children) Collect(child.gameObject, type, includeInactive, list);
        }

        public static GameObject Find(string name)
        {
            // Names are matched whole here; Unity also reads a name that contains a slash as a
            // path through the hierarchy.
            foreach (var go in Host.SceneObjects()) if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }

    public class Component : Object
    {
        private GameObject owner;
        internal bool awoken, started;
        internal void Attach(GameObject go) => owner = go;
        public GameObject gameObject => owner;
        public Transform transform => owner?.transformComponent;
        public override string name { get => owner?.name; set => owner.name = value; }
        public string tag { get => owner.tag; set => owner.tag = value; }
        public bool CompareTag(string t) => owner.tag == t;
        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        /// <summary>
        /// Setting enabled here only stores the flag; Unity also calls OnEnable or OnDisable when
        /// the value changes on an active object.
        /// </summary>
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    }

    public class MonoBehaviour : Behaviour
    {
        public void Invoke(string methodName, float time) => Host.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 0f) throw new UnityException("InvokeRepeating: repeat rate must be greater than 0");
            Host.AddInvoke(this, methodName, time, repeatRate);
        }
        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Host.FillSerializedDefaults(so);
            // Unity leaves a new instance's name empty; this stub names it after the type.
            so.name = type.Name;
            return so;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        internal Quaternion localRot = Quaternion.identity;
        internal Vector3 localScl = Vector3.one;

        internal void MoveTo(Transform other)
        {
            other.localPos = localPos; other.localRot = localRot; other.localScl = localScl;
            other.parentTransform = parentTransform;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(this)] = other;
            other.children.AddRange(children);
            foreach (var c in children) c.parentTransform = other;
            children.Clear();
        }

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 p = position; Quaternion r = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            // Only world position and rotation are kept here; Unity also adjusts the local scale
            // so the world scale stays the same.
            if (worldPositionStays) { position = p; rotation = r; }
        }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();

        public Vector3 lossyScale => parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl);
        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 position
        {
            get => parentTransform == null ? localPos : parentTransform.TransformPoint(localPos);
            set => localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTransform == null ? localRot : parentTransform.rotation * localRot;
            set => localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x != 0 ? v.x / s.x : 0, s.y != 0 ? v.y / s.y : 0, s.z != 0 ? v.z / s.z : 0);
        }
    }

    public sealed class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_SizeDelta;
        [SerializeField] private Vector2 m_AnchoredPosition;
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
    }

    /// The screen of this stand-in is one pixel per world unit, centred on the camera: a pointer at
    /// screen (x, y) is at world (camera.x + x, camera.y + y).
    public sealed class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (var go in Host.SceneObjects())
                    if (go.tag == "MainCamera" && go.activeInHierarchy && go.GetComponent<Camera>() is Camera c && c.enabled) return c;
                return null;
            }
        }
        public Vector3 ScreenToWorldPoint(Vector3 screen) => new Vector3(transform.position.x + screen.x, transform.position.y + screen.y, transform.position.z + screen.z);
        public Vector3 WorldToScreenPoint(Vector3 world) => new Vector3(world.x - transform.position.x, world.y - transform.position.y, world.z - transform.position.z);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
        private static float scale = 1f;
        public static float timeScale { get => scale; set => scale = Mathf.Clamp(value, 0f, 100f); }
        internal static void Reset() { deltaTime = time = 0; frameCount = 0; scale = 1; fixedDeltaTime = 0.02f; }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift,
        Mouse0, Mouse1, Mouse2
    }

    /// Keys are held and released by the host (Host.Press / Host.Release); names are Unity's key names.
    public static class Input
    {
        internal static readonly HashSet<string> held = new HashSet<string>();
        internal static readonly HashSet<string> pressedSinceFrame = new HashSet<string>();
        internal static HashSet<string> downThisFrame = new HashSet<string>();
        /// <summary>
        /// The host sets the pointer here; in Unity mousePosition is read-only.
        /// </summary>
        public static Vector3 mousePosition { get; set; }

        internal static string KeyName(KeyCode key)
        {
            string s = key.ToString();
            if (s.StartsWith("Mouse")) return "mouse " + s.Substring(5);
            if (s.StartsWith("Alpha")) return s.Substring(5);
            if (s.EndsWith("Arrow")) return s.Substring(0, s.Length - 5).ToLowerInvariant();
            if (s == "LeftShift") return "left shift";
            if (s == "RightShift") return "right shift";
            return s.ToLowerInvariant();
        }
        internal static string Normalize(string name)
        {
            name = name.Trim().ToLowerInvariant();
            if (name.StartsWith("mouse") && name.Length == 6) return "mouse " + name[5];
            return name;
        }

        public static bool GetKey(string name) => held.Contains(Normalize(name));
        public static bool GetKey(KeyCode key) => held.Contains(KeyName(key));
        /// <summary>
        /// An unknown key name gives false here; Unity throws an ArgumentException for a key name
        /// it does not know.
        /// </summary>
        public static bool GetKeyDown(string name) => downThisFrame.Contains(Normalize(name));
        public static bool GetKeyDown(KeyCode key) => downThisFrame.Contains(KeyName(key));
        public static bool GetMouseButton(int button) => held.Contains("mouse " + button);
        /// <summary>
        /// Only the keyboard keys of Unity's default axes count here, with no smoothing, so the
        /// result is -1, 0 or 1; Unity's default axes also read joysticks.
        /// </summary>
        public static float GetAxisRaw(string axis)
        {
            float v = 0;
            if (axis == "Horizontal") { if (held.Contains("d") || held.Contains("right")) v += 1; if (held.Contains("a") || held.Contains("left")) v -= 1; }
            else if (axis == "Vertical") { if (held.Contains("w") || held.Contains("up")) v += 1; if (held.Contains("s") || held.Contains("down")) v -= 1; }
            else throw new ArgumentException("Input Axis " + axis + " is not setup.");
            return v;
        }
        internal static void Reset() { held.Clear(); pressedSinceFrame.Clear(); downThisFrame.Clear(); mousePosition = Vector3.zero; }
    }

    /// Kept in memory for the run.
    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static void SetInt(string key, int value) => values[key] = value;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static void SetString(string key, string value) => values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteAll() => values.Clear();
        public static void Save() { }
    }

    public static class Application
    {
        /// <summary>
        /// Always true here; in Unity it is false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isEditor => Host.InEditor;
        public static void Quit() => Host.QuitRequested = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Host.Log("Log", message);
        /// <summary>
        /// The context object is ignored here; Unity uses it to point at that object in the
        /// Console.
        /// </summary>
        public static void Log(object message, Object context) => Host.Log("Log", message);
        public static void LogWarning(object message) => Host.Log("Warning", message);
        public static void LogWarning(object message, Object context) => Host.Log("Warning", message);
        public static void LogError(object message) => Host.Log("Error", message);
        public static void LogError(object message, Object context) => Host.Log("Error", message);
        public static void LogException(Exception e) => Host.Log("Exception", e);
    }

    public class UnityException : Exception { public UnityException(string message) : base(message) { } }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitingFor;
        internal int yieldFrame;
        internal float resumeTime;
        internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => predicate();
    }

    /// Only the type is needed (src has `using static UnityEngine.GraphicsBuffer;`).
    public sealed class GraphicsBuffer { }

    /// OnGUI immediate-mode layout: labels are kept for the frame (Host.GuiLabels); Button is true once
    /// when the host clicked that label (Host.Click).
    public static class GUILayout
    {
        /// <summary>
        /// BeginArea, EndArea and Space do nothing here, so labels and buttons have no position or
        /// size.
        /// </summary>
        public static void BeginArea(Rect area) { }
        public static void EndArea() { }
        public static void Space(float pixels) { }
        public static void Label(string text) => Host.GuiLabels.Add(text);
        public static bool Button(string text)
        {
            Host.GuiLabels.Add(text);
            return Host.PendingClicks.Remove(text);
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } public string fileName { get; set; } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public readonly string menuItem; public ContextMenu(string itemName) => menuItem = itemName; }
}

namespace UnityEngine.SceneManagement
{
    public class AsyncOperation : YieldInstruction { }

    /// A load runs after the frame: the scene's objects are destroyed and the host's builder for that name runs.
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            Host.PendingScene = sceneName;
            // The operation returned here carries no progress, isDone or allowSceneActivation,
            // unlike Unity's AsyncOperation.
            return new AsyncOperation();
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase Copy();
    }
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }
        internal override UnityEventBase Copy() { var e = (UnityEvent)MemberwiseClone(); e.calls = new List<UnityAction>(calls); return e; }
    }
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 arg0) { foreach (var c in calls.ToArray()) c(arg0); }
        internal override UnityEventBase Copy() { var e = (UnityEvent<T0>)MemberwiseClone(); e.calls = new List<UnityAction<T0>>(calls); return e; }
    }
}
