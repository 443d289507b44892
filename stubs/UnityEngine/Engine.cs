// Stand-in for the engine host: the frame loop in the engine's order (Start, fixed steps with
// physics, Update, coroutines, LateUpdate, tweens, deferred Destroy), lifecycle messages found
// by name, Instantiate, and what loading a scene does, for a host program (example, tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Engine
    {
        private const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<Behaviour> _behaviours = new List<Behaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<Object> _destroyQueue = new List<Object>();
        private static readonly Dictionary<(Type, string, bool), MethodInfo> _messages = new Dictionary<(Type, string, bool), MethodInfo>();
        private static long _sequence;
        private static int _building;
        private static float _fixedAccumulator;

        /// <summary>Seconds of unscaled time each frame advances.</summary>
        public static float FrameTime = 1f / 60f;

        /// <summary>Every line written through Debug, in order.</summary>
        public static readonly List<string> Log = new List<string>();

        public static bool EchoLog = true;

        /// <summary>While loading, Awake and OnEnable wait until EndLoad, as in a scene load.</summary>
        public static bool Loading { get; private set; }

        public static void BeginLoad() => Loading = true;

        public static void EndLoad()
        {
            Loading = false;
            Activate(_objects.Where(g => !g._destroyed).SelectMany(g => g._components).ToList());
        }

        /// <summary>Keeps a GameObject and its children out of the scene, as a prefab asset.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            go._assetRoot = true;
            return go;
        }

        /// <summary>Sets a serialized field or an auto-property's backing field.</summary>
        public static T Set<T>(T target, string member, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(member, InstanceMembers) ?? t.GetField($"<{member}>k__BackingField", InstanceMembers);
                if (f != null)
                {
                    f.SetValue(target, Convert(value, f.FieldType));
                    return target;
                }
            }
            throw new MissingMemberException(target.GetType().Name, member);
        }

        public static object Get(object target, string member)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(member, InstanceMembers) ?? t.GetField($"<{member}>k__BackingField", InstanceMembers);
                if (f != null) return f.GetValue(target);
                var p = t.GetProperty(member, InstanceMembers);
                if (p != null) return p.GetValue(target);
            }
            throw new MissingMemberException(target.GetType().Name, member);
        }

        private static object Convert(object value, Type type)
        {
            if (value is int i && type == typeof(LayerMask)) return (LayerMask)i;
            if (value is int e && type.IsEnum) return Enum.ToObject(type, e);
            return value;
        }

        /// <summary>Runs frames of FrameTime each.</summary>
        public static void Frame(int count = 1)
        {
            for (int i = 0; i < count; i++) Step();
        }

        /// <summary>Destroys every object and restores time, random seed, tweens and audio.</summary>
        public static void Reset()
        {
            Loading = false;
            foreach (var go in _objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            _objects.Clear();
            _behaviours.Clear();
            _coroutines.Clear();
            _destroyQueue.Clear();
            Physics2D.Clear();
            Time.Reset();
            _fixedAccumulator = 0f;
            Random.InitState(0);
            DG.Tweening.DOTween.KillAll();
            FMODUnity.RuntimeManager.Reset();
            Log.Clear();
        }

        private static void Step()
        {
            // Input callbacks run inside the engine's frame, so what they destroy is gone before the
            // next physics step; the host types input between frames, so finish those destroys first.
            ProcessDestroyQueue();
            Time.frameCount++;
            float unscaled = FrameTime;
            float scaled = unscaled * Time.timeScale;
            Time.unscaledDeltaTime = unscaled;
            Time.unscaledTime += unscaled;
            Time.deltaTime = scaled;
            Time.time += scaled;

            RunStarts();
            _fixedAccumulator += scaled;
            // Fixed steps are not capped per frame here, while Unity limits how much time it
            // catches up in one frame by Time.maximumDeltaTime. For example, with timeScale 10
            // each 1/60 s frame adds about 0.1667 s and runs eight 0.02 s steps, carrying the
            // 0.0067 s left over to the next frame.
            while (_fixedAccumulator >= Time.fixedDeltaTime - 1e-5f)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                // Only deltaTime switches to the fixed step, and Time.time keeps the frame's value
                // during FixedUpdate. In Unity, Time.time read inside FixedUpdate gives the
                // fixed-step clock, Time.fixedTime.
                Time.deltaTime = Time.fixedDeltaTime;
                CallAll("FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
                Time.deltaTime = scaled;
                RunStarts();
            }

            CallAll("Update");
            StepCoroutines();
            CallAll("LateUpdate");
            DG.Tweening.DOTween.ManualUpdate(scaled, unscaled);
            ProcessDestroyQueue();
        }

        internal static void Write(string line)
        {
            Log.Add(line);
            if (EchoLog) Console.WriteLine(line);
        }

        // ---- registry ----

        internal static void Register(GameObject go) => _objects.Add(go);

        internal static IEnumerable<GameObject> SceneObjects() => _objects.Where(g => !g._destroyed && !g.IsAsset);

        internal static IEnumerable<Component> AllComponents() => SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g._components).Where(c => !c._destroyed);

        internal static Component AttachComponent(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = go;
            var attr = type.GetCustomAttribute<DefaultExecutionOrder>(true);
            c._order = ((long)(attr?.order ?? 0) << 32) + ++_sequence;
            InitSerialized(c, 0);
            go._components.Add(c);
            if (c is Behaviour b)
            {
                int index = _behaviours.FindIndex(x => x._order > b._order);
                if (index < 0) _behaviours.Add(b);
                else _behaviours.Insert(index, b);
            }
            Physics2D.Attach(c);
            return c;
        }

        /// <summary>
        /// Serialized lists, arrays, strings and serializable classes are never null, as after the
        /// engine's deserialization.
        /// </summary>
        internal static void InitSerialized(object target, int depth)
        {
            if (depth > 6) return;
            for (Type t = target.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(InstanceMembers))
                {
                    if (!IsSerialized(f) || f.GetValue(target) != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(target, "");
                    else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
                    else if (IsSerializableClass(ft))
                    {
                        var value = Activator.CreateInstance(ft, true);
                        InitSerialized(value, depth + 1);
                        f.SetValue(target, value);
                    }
                }
            }
        }

        private static bool IsSerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
            && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null;

        private static bool IsSerialized(FieldInfo f) =>
            !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false) || f.DeclaringType.Assembly == typeof(Engine).Assembly);

        // ---- lifecycle ----

        internal static void ActivateNew(List<Component> components)
        {
            if (Loading || _building > 0) return;
            Activate(components);
        }

        private static void Activate(List<Component> components)
        {
            foreach (var c in components.OrderBy(c => c._order).ToList())
            {
                if (c._destroyed || c._gameObject.IsAsset || !c._gameObject.activeInHierarchy) continue;
                if (!c._awoken)
                {
                    c._awoken = true;
                    SendMessage(c, "Awake");
                }
                if (c.IsLive && !c._enabledCalled && !c._destroyed)
                {
                    c._enabledCalled = true;
                    SendMessage(c, "OnEnable");
                }
            }
        }

        internal static void RefreshHierarchy(GameObject go)
        {
            if (Loading || _building > 0 || go.IsAsset) return;
            var all = go.GetComponentsInChildren<Component>(true).ToList();
            foreach (var c in all.OrderBy(c => c._order))
            {
                if (!c.IsLive && c._enabledCalled) Disable(c);
            }
            Activate(all);
        }

        internal static void RefreshComponent(Behaviour b)
        {
            if (Loading || _building > 0 || b._gameObject.IsAsset || !b._gameObject.activeInHierarchy) return;
            if (!b.IsLive && b._enabledCalled) Disable(b);
            else Activate(new List<Component> { b });
        }

        private static void Disable(Component c)
        {
            c._enabledCalled = false;
            SendMessage(c, "OnDisable");
            if (c is MonoBehaviour mb && !c._gameObject.activeInHierarchy) StopCoroutines(mb);
        }

        private static void RunStarts()
        {
            foreach (var b in _behaviours.ToArray())
            {
                if (b._started || !b._awoken || b._destroyed || !b.IsLive || b._gameObject.IsAsset) continue;
                b._started = true;
                if (SendMessage(b, "Start") is IEnumerator routine && b is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
        }

        private static void CallAll(string message)
        {
            foreach (var b in _behaviours.ToArray())
            {
                if (!b._started || b._destroyed || !b.IsLive || b._gameObject.IsAsset) continue;
                SendMessage(b, message);
            }
        }

        /// <summary>Calls a message method by name, private, protected or inherited.</summary>
        internal static object SendMessage(object target, string message, object arg = null, bool hasArg = false)
        {
            var method = FindMessage(target.GetType(), message, hasArg);
            if (method == null) return null;
            try
            {
                return method.Invoke(target, hasArg ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        /// <summary>Sends a message with one argument to every MonoBehaviour on the object.</summary>
        internal static void SendToObject(GameObject go, string message, object arg)
        {
            if (go._destroyed || !go.activeInHierarchy) return;
            foreach (var c in go._components.OfType<MonoBehaviour>().ToArray())
            {
                if (!c._destroyed) SendMessage(c, message, arg, true);
            }
        }

        private static MethodInfo FindMessage(Type type, string name, bool hasArg)
        {
            var key = (type, name, hasArg);
            if (_messages.TryGetValue(key, out var cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(InstanceMembers).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == (hasArg ? 1 : 0));
            }
            _messages[key] = found;
            return found;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { Owner = owner };
            co.Routines.Push(routine);
            _coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co != null) co.Done = true;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in _coroutines.Where(c => c.Owner == (object)owner)) co.Done = true;
        }

        private static void Advance(Coroutine co)
        {
            co.SteppedFrame = Time.frameCount;
            while (true)
            {
                var top = co.Routines.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.Done = true;
                    return;
                }
                if (co.Done) return;
                if (!moved)
                {
                    co.Routines.Pop();
                    if (co.Routines.Count == 0)
                    {
                        co.Done = true;
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.Routines.Push(nested);
                    continue;
                }
                co.Waiting = y;
                if (y is WaitForSeconds w) co.ResumeAt = Time.time + w.Seconds;
                return;
            }
        }

        private static void StepCoroutines()
        {
            foreach (var co in _coroutines.ToArray())
            {
                if (!co.Done && (co.Owner._destroyed || !co.Owner.gameObject.activeInHierarchy)) co.Done = true;
                if (co.Done)
                {
                    _coroutines.Remove(co);
                    continue;
                }
                if (co.SteppedFrame == Time.frameCount) continue;
                if (IsReady(co)) Advance(co);
            }
        }

        private static bool IsReady(Coroutine co)
        {
            switch (co.Waiting)
            {
                case WaitForSeconds _: return Time.time >= co.ResumeAt;
                case Coroutine inner: return inner.Done;
                // Any yielded value not matched above, null included, is ready at the next frame's
                // coroutine pass after Update. Unity resumes WaitForFixedUpdate after FixedUpdate
                // and WaitForEndOfFrame at the end of the frame, and this switch does not tell
                // those apart.
                default: return true;
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj)
        {
            if (!Object.IsNull(obj) && !_destroyQueue.Contains(obj)) _destroyQueue.Add(obj);
        }

        private static void ProcessDestroyQueue()
        {
            while (_destroyQueue.Count > 0)
            {
                var obj = _destroyQueue[0];
                _destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    var components = go.GetComponentsInChildren<Component>(true);
                    Physics2D.SendExits(components);
                    foreach (var c in components) if (c._enabledCalled) Disable(c);
                    foreach (var c in components) if (c._awoken) SendMessage(c, "OnDestroy");
                    foreach (var c in components) Forget(c);
                    foreach (var t in go.GetComponentsInChildren<Transform>(true))
                    {
                        t.gameObject._destroyed = true;
                        _objects.Remove(t.gameObject);
                    }
                    go.transform.DetachFromParent();
                    break;
                // Destroying a Transform is silently ignored here. Unity refuses it too, but logs
                // an error telling the caller to destroy the GameObject instead.
                case Transform _:
                    break;
                case Component c:
                    Physics2D.SendExits(new[] { c });
                    if (c._enabledCalled) Disable(c);
                    if (c._awoken) SendMessage(c, "OnDestroy");
                    c._gameObject._components.Remove(c);
                    Forget(c);
                    break;
                default:
                    obj._destroyed = true;
                    break;
            }
        }

        private static void Forget(Component c)
        {
            c._destroyed = true;
            if (c is Behaviour b) _behaviours.Remove(b);
            if (c is MonoBehaviour mb) StopCoroutines(mb);
            Physics2D.Detach(c);
        }

        // ---- instantiate ----

        internal static T Clone<T>(T original, Transform parent, bool setPose, Vector3 position, Quaternion rotation) where T : Object
        {
            var root = original as GameObject ?? (original as Component)?.gameObject;
            // Only GameObjects and components can be copied here, while Unity's Instantiate also
            // copies other objects such as ScriptableObject assets.
            if (root == null) throw new NotSupportedException("Only GameObjects and components can be instantiated.");
            var map = new Dictionary<Object, Object>();
            _building++;
            GameObject copy;
            try
            {
                copy = CloneObject(root, map);
                copy.name = root.name + "(Clone)";
                if (parent != null) copy.transform.SetParent(parent, false);
                if (setPose)
                {
                    copy.transform.position = position;
                    copy.transform.rotation = rotation;
                }
                foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            finally
            {
                _building--;
            }
            if (!Loading) Activate(copy.GetComponentsInChildren<Component>(true).ToList());
            return (T)map[original];
        }

        private static GameObject CloneObject(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { layer = source.layer };
            go.tag = source.tag;
            map[source] = go;
            if (source.transform is RectTransform) go.AddComponent<RectTransform>();
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var c in source._components)
            {
                if (c is Transform) continue;
                var added = AttachComponent(go, c.GetType());
                map[c] = added;
            }
            foreach (Transform child in source.transform)
            {
                var childCopy = CloneObject(child.gameObject, map);
                childCopy.transform.SetParent(go.transform, false);
            }
            if (!source.activeSelf) go.SetActive(false);
            return go;
        }

        private static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour fb) ((Behaviour)to).enabled = fb.enabled;
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(InstanceMembers))
                {
                    if (IsSerialized(f)) f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Delegate _: return value;
                case Array arr:
                    var copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                    for (int i = 0; i < arr.Length; i++) copy.SetValue(Remap(arr.GetValue(i), map), i);
                    return copy;
            }
            Type t = value.GetType();
            if (t.IsValueType) return value;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value) list.Add(Remap(item, map));
                return list;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false))
            {
                var clone = RuntimeHelpers.GetUninitializedObject(t);
                for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                {
                    foreach (var f in bt.GetFields(InstanceMembers)) f.SetValue(clone, Remap(f.GetValue(value), map));
                }
                return clone;
            }
            return value;
        }
    }

    public static class Time
    {
        private static float _timeScale = 1f;

        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }

        public static float timeScale
        {
            get => _timeScale;
            set => _timeScale = Math.Max(0f, value);
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
            _timeScale = 1f;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Each Debug call writes a plain line to Engine.Log, echoed to the console while EchoLog
        /// is set, and keeps no log type. The context argument is ignored, where Unity uses it to
        /// select the object in the editor.
        /// </summary>
        public static void Log(object message, Object context = null) => Engine.Write(message?.ToString() ?? "Null");
        /// <summary>
        /// Warnings and errors are told apart only by the text prefix. A null message leaves
        /// nothing after the prefix, while Unity prints Null for it as Log does.
        /// </summary>
        public static void LogWarning(object message, Object context = null) => Engine.Write("Warning: " + message);
        public static void LogError(object message, Object context = null) => Engine.Write("Error: " + message);
        public static void LogException(Exception exception, Object context = null) => Engine.Write($"Exception: {exception.GetType().Name}: {exception.Message}\n{exception.StackTrace}");
        /// <summary>
        /// Does nothing here, whereas Unity draws the line in the editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }
    }

    public static class Application
    {
        /// <summary>
        /// Always true here, whereas Unity's isPlaying is false in edit mode.
        /// </summary>
        public static bool isPlaying => true;
    }
}
