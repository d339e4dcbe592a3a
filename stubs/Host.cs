// Stand-in for the Unity player (the host part of the engine stand-in): it keeps the scene's objects, runs
// frames (Awake, Start, FixedUpdate and physics steps, Update, Invoke, coroutines, OnGUI, Destroy, scene
// loads), clones objects for Instantiate and lets a console program or a test build scenes, mark prefabs,
// set serialized fields, name layers, press keys, aim the pointer and click OnGUI buttons.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static partial class Host
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<(Object target, float time)> destroyQueue = new List<(Object, float)>();
        private static readonly List<(MonoBehaviour target, string method, float time, float repeat)> invokes = new List<(MonoBehaviour, string, float, float)>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static int building;
        private static float fixedTimeLeft;

        public static readonly List<string> Logs = new List<string>();
        /// Receives each Debug line as it is logged (the example prints them).
        public static Action<string> LogWriter;
        public static readonly List<string> GuiLabels = new List<string>();
        internal static readonly HashSet<string> PendingClicks = new HashSet<string>();
        public static bool QuitRequested { get; internal set; }
        public static string PendingScene { get; internal set; }
        public static string ActiveScene { get; private set; }
        /// True when scenes are played in the editor (Application.isEditor), false in a player build.
        public static bool InEditor;

        static partial void ResetPackages();

        /// Clears everything for a new run; seed makes Random repeatable.
        public static void Reset(int seed = 1)
        {
            foreach (var go in objects.ToArray()) DestroyObject(go);
            objects.Clear(); destroyQueue.Clear(); invokes.Clear(); coroutines.Clear(); scenes.Clear();
            Logs.Clear(); GuiLabels.Clear(); PendingClicks.Clear();
            building = 0; fixedTimeLeft = 0; QuitRequested = false; InEditor = false; PendingScene = null; ActiveScene = null;
            Time.Reset(); Input.Reset(); PlayerPrefs.DeleteAll(); LayerMask.Reset(); Physics2D.Reset();
            UnityEngine.Random.InitState(seed);
            ResetPackages();
        }

        /// Names a user layer, as the editor's layer settings would.
        public static void DefineLayer(int index, string name) => LayerMask.names[index] = name;

        public static void RegisterScene(string name, Action builder) => scenes[name] = builder;

        /// Destroys the scene's objects and runs the builder registered for the name.
        public static void LoadScene(string name)
        {
            foreach (var go in objects.ToArray()) DestroyObject(go);
            destroyQueue.Clear(); invokes.Clear(); coroutines.Clear();
            if (!scenes.TryGetValue(name, out var builder)) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"); return; }
            ActiveScene = name;
            Build(builder);
        }

        /// Runs code that creates objects as a scene file would: their Awake waits until all of it has run.
        public static void Build(Action build)
        {
            building++;
            try { build(); }
            finally { building--; }
            if (building == 0) foreach (var go in objects.ToArray()) if (go.transform.parent == null) AwakeTree(go);
        }

        /// Marks an object (and everything under it) as a prefab: outside the scene, never updated or found.
        public static GameObject MarkPrefab(GameObject go) { go.prefab = true; return go; }

        /// Sets a field, private [SerializeField] ones included, as a scene file would.
        public static void SetField(object target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, Members);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new ArgumentException("No field " + field + " on " + target.GetType().Name);
        }
        public static T GetField<T>(object target, string field)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, Members);
                if (f != null) return (T)f.GetValue(target);
            }
            throw new ArgumentException("No field " + field + " on " + target.GetType().Name);
        }

        public static void Press(string key) { key = Input.Normalize(key); Input.held.Add(key); Input.pressedSinceFrame.Add(key); }
        public static void Press(KeyCode key) => Press(Input.KeyName(key));
        public static void Release(string key) => Input.held.Remove(Input.Normalize(key));
        public static void Release(KeyCode key) => Release(Input.KeyName(key));
        public static void ReleaseAll() => Input.held.Clear();
        /// Puts the pointer over a world point, through Camera.main.
        public static void Aim(float x, float y)
        {
            var cam = Camera.main;
            Input.mousePosition = cam == null ? new Vector3(x, y, 0) : cam.WorldToScreenPoint(new Vector3(x, y, cam.transform.position.z));
        }
        /// Clicks the OnGUI button with this label on the next frame.
        public static void Click(string label) => PendingClicks.Add(label);

        public static IEnumerable<GameObject> SceneObjects()
        {
            foreach (var go in objects.ToArray()) if (!go.destroyed && !go.IsPrefab) yield return go;
        }

        /// Runs frames of dt seconds of real time until the given real time has passed.
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / dt));
            for (int i = 0; i < frames && !QuitRequested; i++) Frame(dt);
        }

        /// One frame, as the Unity player runs it.
        public static void Frame(float dt = 1f / 60f)
        {
            Time.frameCount++;
            Input.downThisFrame = new HashSet<string>(Input.pressedSinceFrame);
            Input.pressedSinceFrame.Clear();
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;

            RunStarts();
            fixedTimeLeft += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            // Unlike Unity, which caps the time a frame adds with Time.maximumDeltaTime, this loop
            // has no cap: a long dt runs every fixed step it covers, so a dt of 1 with a 0.02
            // fixed step runs about 50 FixedUpdate and physics steps in one frame.
            while (fixedTimeLeft >= Time.fixedDeltaTime)
            {
                fixedTimeLeft -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (var b in LiveBehaviours()) Call(b, "FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
            }
            Time.deltaTime = frameDelta;
            foreach (var b in LiveBehaviours()) Call(b, "Update");
            RunInvokes();
            RunCoroutines();
            GuiLabels.Clear();
            // This stub calls OnGUI once per frame. Unity calls it several times a frame, once for
            // each GUI event such as layout and repaint. Here labels and clicks come from this
            // single pass.
            foreach (var b in LiveBehaviours()) Call(b, "OnGUI");
            PendingClicks.Clear();
            RunDestroys();
            if (PendingScene != null) { var s = PendingScene; PendingScene = null; LoadScene(s); }
        }

        internal static void Log(string kind, object message)
        {
            string line = kind == "Log" ? message?.ToString() : kind + ": " + message;
            Logs.Add(line);
            LogWriter?.Invoke(line);
        }

        internal static void Register(GameObject go) => objects.Add(go);

        private static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in SceneObjects())
                if (go.activeInHierarchy)
                    foreach (var c in go.components)
                        if (c is MonoBehaviour m && m.awoken && m.started && m.enabled) list.Add(m);
            return list;
        }

        private static void RunStarts()
        {
            for (bool again = true; again;)
            {
                again = false;
                foreach (var go in SceneObjects())
                {
                    if (!go.activeInHierarchy) continue;
                    foreach (var c in go.components.ToArray())
                        if (c is MonoBehaviour m && m.awoken && !m.started && m.enabled && !m.destroyed)
                        {
                            m.started = true; again = true;
                            Call(m, "Start");
                        }
                }
            }
        }

        // ---- messages ----
        private static MethodInfo FindMethod(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(name, Members);
                if (m != null) return m;
            }
            return null;
        }

        internal static void Call(MonoBehaviour b, string name, object arg = null)
        {
            if (b.destroyed) return;
            var m = FindMethod(b.GetType(), name);
            if (m == null) return;
            try
            {
                var ret = m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg });
                // Only an IEnumerator returned by Start is run as a coroutine here. Unity also
                // runs messages such as OnCollisionEnter as coroutines when they return one, but
                // in this stub their result is dropped.
                if (ret is IEnumerator e && (name == "Start")) StartCoroutine(b, e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void SendMessage(GameObject go, string name, object arg)
        {
            if (!go.activeInHierarchy) return;
            // A message that no component answers passes silently here. Unity's SendMessage, with
            // its default RequireReceiver option, logs an error in that case.
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour m && m.awoken) Call(m, name, arg);
        }

        // ---- creation, Awake ----
        internal static Component CreateComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            FillSerializedDefaults(c);
            return c;
        }

        /// As Unity's serializer does, serialized fields left null get an empty value.
        internal static void FillSerializedDefaults(object o)
        {
            for (var t = o.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(Members))
                {
                    if (!IsSerialized(f) || f.GetValue(o) != null) continue;
                    var ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(o, "");
                    else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(ft));
                    else if (typeof(UnityEventBase).IsAssignableFrom(ft) && !ft.IsAbstract) f.SetValue(o, Activator.CreateInstance(ft));
                }
        }

        private static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)));

        internal static void AwakeIfReady(Component c)
        {
            if (building == 0 && c is MonoBehaviour m && c.gameObject.activeInHierarchy && !c.gameObject.IsPrefab && !m.awoken)
            {
                m.awoken = true;
                Call(m, "Awake");
            }
        }

        internal static void AwakeTree(GameObject go)
        {
            if (building > 0 || !go.activeInHierarchy || go.IsPrefab) return;
            foreach (var c in go.components.ToArray()) AwakeIfReady(c);
            foreach (var child in go.transform.children.ToArray()) AwakeTree(child.gameObject);
        }

        // ---- Instantiate ----
        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation, Transform parent, bool worldPositionStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                return copy;
            }
            GameObject source = original is Component comp ? comp.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            building++;
            GameObject clone;
            try
            {
                clone = CloneTree(source, map);
                foreach (var pair in map) if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
                foreach (var pair in map) if (pair.Key is RectTransform rt) CopyFields(rt, (Component)pair.Value, map);
                clone.name = source.name + "(Clone)";
                if (parent != null) clone.transform.SetParent(parent, false);
                if (position.HasValue) { clone.transform.position = position.Value; clone.transform.rotation = rotation.Value; }
                else if (parent == null) { clone.transform.position = source.transform.position; clone.transform.rotation = source.transform.rotation; }
            }
            finally { building--; }
            AwakeTree(clone);
            return original is Component ? map[original] : clone;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag };
            go.layer = source.layer;
            go.activeFlag = source.activeFlag;
            if (source.transform is RectTransform) go.AddComponent<RectTransform>();
            var st = source.transform; var t = go.transform;
            t.localPos = st.localPos; t.localRot = st.localRot; t.localScl = st.localScl;
            map[source] = go; map[st] = t;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.Attach(go);
                go.components.Add(nc);
                map[c] = nc;
            }
            foreach (var child in st.children)
            {
                if (child.gameObject.destroyed) continue;
                var cc = CloneTree(child.gameObject, map);
                cc.transform.parentTransform = t;
                t.children.Add(cc.transform);
            }
            return go;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(Members))
                    if (IsSerialized(f)) f.SetValue(to, CloneValue(f.GetValue(from), map));
        }

        private static object CloneValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                case UnityEventBase e: return e.Copy();
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), map), i);
                    return na;
                case IList l when v.GetType().IsGenericType:
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in l) nl.Add(CloneValue(item, map));
                    return nl;
                case IDictionary d:
                    var nd = (IDictionary)Activator.CreateInstance(v.GetType());
                    foreach (DictionaryEntry entry in d) nd[entry.Key] = CloneValue(entry.Value, map);
                    return nd;
                default: return v;
            }
        }

        // ---- Destroy ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj is null || obj.destroyed) return;
            destroyQueue.Add((obj, t <= 0 ? -1f : Time.time + t));
        }

        /// Carries out the Destroy calls that are due, as the end of an update does; for code run between
        /// frames, such as the editor's context menu.
        public static void RunDestroys()
        {
            var due = destroyQueue.FindAll(d => d.time < 0 || d.time <= Time.time);
            destroyQueue.RemoveAll(d => d.time < 0 || d.time <= Time.time);
            foreach (var d in due) DestroyNow(d.target);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go) DestroyObject(go);
            else if (obj is Transform tr) DestroyObject(tr.gameObject);
            else if (obj is Component c)
            {
                // A tilemap renderer needs its tilemap: the tilemap can't go while the renderer is there.
                if (c is UnityEngine.Tilemaps.Tilemap && c.GetComponent<UnityEngine.Tilemaps.TilemapRenderer>() != null)
                {
                    Debug.LogError("Can't remove the Tilemap: the TilemapRenderer on " + c.gameObject.name + " depends on it");
                    return;
                }
                if (c is MonoBehaviour m && m.awoken) Call(m, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                Forget(c);
            }
            else obj.destroyed = true;
        }

        private static void DestroyObject(GameObject go)
        {
            if (go.destroyed) return;
            foreach (var child in go.transform.children.ToArray()) DestroyObject(child.gameObject);
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour m && m.awoken && !m.destroyed) Call(m, "OnDestroy");
            go.destroyed = true;
            foreach (var c in go.components) { c.destroyed = true; Forget(c); }
            go.transform.parentTransform?.children.Remove(go.transform);
            objects.Remove(go);
        }

        private static void Forget(Component c)
        {
            invokes.RemoveAll(i => ReferenceEquals(i.target, c));
            coroutines.RemoveAll(co => ReferenceEquals(co.owner, c));
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
        {
            invokes.Add((target, method, Time.time + delay, repeat));
        }

        private static void RunInvokes()
        {
            while (true)
            {
                int best = -1;
                for (int i = 0; i < invokes.Count; i++)
                    if (invokes[i].time <= Time.time && (best < 0 || invokes[i].time < invokes[best].time)) best = i;
                if (best < 0) return;
                var inv = invokes[best];
                invokes.RemoveAt(best);
                if (inv.repeat > 0) invokes.Add((inv.target, inv.method, inv.time + inv.repeat, inv.repeat));
                if (!inv.target.destroyed && !inv.target.gameObject.IsPrefab)
                {
                    if (FindMethod(inv.target.GetType(), inv.method) == null) Debug.LogError("Trying to Invoke method: " + inv.target.GetType().Name + "." + inv.method + " couldn't be called.");
                    else Call(inv.target, inv.method);
                }
            }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(co);
            Step(co);
            return co;
        }

        private static void Step(Coroutine co)
        {
            try
            {
                if (!co.routine.MoveNext()) { co.done = true; coroutines.Remove(co); return; }
            }
            catch (Exception e) { co.done = true; coroutines.Remove(co); Debug.LogException(e); return; }
            var y = co.routine.Current;
            co.waitingFor = y;
            co.yieldFrame = Time.frameCount;
            if (y is WaitForSeconds w) co.resumeTime = Time.time + w.seconds;
            else if (y is IEnumerator nested && !(y is CustomYieldInstruction)) co.waitingFor = StartCoroutine(co.owner, nested);
        }

        private static bool Ready(Coroutine co)
        {
            switch (co.waitingFor)
            {
                case WaitForSeconds _: return Time.time >= co.resumeTime && Time.frameCount > co.yieldFrame;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine inner: return inner.done;
                // Any yield value not matched above resumes on the next frame, after Update,
                // unless it is one of the types above. In Unity, WaitForFixedUpdate resumes after
                // the fixed step and WaitForEndOfFrame at the end of the frame.
                default: return Time.frameCount > co.yieldFrame;
            }
        }

        private static void RunCoroutines()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || !coroutines.Contains(co)) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { coroutines.Remove(co); co.done = true; continue; }
                if (Ready(co)) Step(co);
            }
        }

        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (var go in SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type == typeof(GameObject)) { yield return go; continue; }
                foreach (var c in go.components) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }
    }
}
