// Stand-in for the Unity engine (UnityEngine): the player loop that calls the scripts' messages once
// a frame, destroys objects, loads scenes and clones objects. The host (example/) drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// What the host uses to run the engine: it builds the scene through SceneBuilder and calls
    /// Frame once a frame until Quit is requested.
    /// </summary>
    public static class Engine
    {
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> _toDestroy = new List<Object>();
        private static readonly List<KeyValuePair<Object, float>> _delayed = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        private static int _sceneToLoad = -1;

        /// <summary>Builds scene number index; called at the start and on every scene load.</summary>
        public static Action<int> SceneBuilder;
        public static int ActiveScene { get; private set; }
        public static bool QuitRequested { get; internal set; }

        public static IEnumerable<GameObject> Objects { get { return _objects.ToArray(); } }

        /// <summary>
        /// Clears the world and the clocks, then builds scene number index.
        /// </summary>
        public static void Start(int scene, Action<int> sceneBuilder)
        {
            DestroyAll();
            Time.Reset();
            Input.Reset();
            Application.targetFrameRate = -1;
            QuitRequested = false;
            SceneBuilder = sceneBuilder;
            Load(scene);
        }

        /// <summary>
        /// One frame: Start, then FixedUpdate and a physics step per fixed step due, Update, then
        /// destroys and a pending scene load.
        /// </summary>
        public static void Frame()
        {
            Time.BeginFrame();
            // Frame and AwakeTree send Start, FixedUpdate, Update and Awake, and Send (via
            // DestroyNow) sends OnDestroy. No OnEnable, OnDisable or LateUpdate is ever sent,
            // while Unity calls OnEnable after Awake and LateUpdate after every Update. Any script
            // that relies on those three gets nothing from this loop.
            foreach (var b in Live())
            {
                if (!b._started)
                {
                    b._started = true;
                    Send(b, "Start", null);
                }
            }
            while (Time.NextFixedStep())
            {
                foreach (var b in Live())
                {
                    if (b._started) Send(b, "FixedUpdate", null);
                }
                Physics2D.Step(Time.fixedDeltaTime);
            }
            Time.EndFixedSteps();
            foreach (var b in Live())
            {
                if (b._started) Send(b, "Update", null);
            }
            ProcessDestroys();
            Input.EndFrame();
            if (_sceneToLoad >= 0)
            {
                int scene = _sceneToLoad;
                // Every root object is destroyed before the next scene is built. Unlike Unity,
                // there is no exception for objects kept across loads with DontDestroyOnLoad.
                DestroyAll();
                Load(scene);
            }
        }

        internal static void RequestScene(int index) { _sceneToLoad = index; }

        private static void Load(int scene)
        {
            _sceneToLoad = -1;
            ActiveScene = scene;
            Time.timeSinceLevelLoad = 0;
            Resources.Clear();
            SceneBuilder(scene);
        }

        private static List<MonoBehaviour> Live()
        {
            var list = new List<MonoBehaviour>();
            foreach (var b in _behaviours)
            {
                if (!b._destroyed && b.enabled && b.gameObject.activeInHierarchy) list.Add(b);
            }
            return list;
        }

        internal static void Register(GameObject go) { _objects.Add(go); }

        internal static void Attach(GameObject go, Component c)
        {
            c._gameObject = go;
            go._components.Add(c);
            if (c is MonoBehaviour b) _behaviours.Add(b);
            c.OnAttach();
        }

        internal static void ReplaceTransform(GameObject go, Transform t)
        {
            var old = go.transform;
            t._gameObject = go;
            t._parent = old._parent;
            t.localPosition = old.localPosition;
            t.localRotation = old.localRotation;
            t.localScale = old.localScale;
            if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = t;
            foreach (var child in old._children)
            {
                child._parent = t;
                t._children.Add(child);
            }
            go._components[0] = t;
        }

        internal static void Awake(Component c)
        {
            if (c is MonoBehaviour b && !b._awoken)
            {
                b._awoken = true;
                Send(b, "Awake", null);
            }
        }

        internal static void AwakeTree(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go._components.ToArray()) Awake(c);
            foreach (var child in go.transform._children.ToArray()) AwakeTree(child.gameObject);
        }

        /// <summary>
        /// Calls a message (private ones included) on a behaviour; an exception is printed with its
        /// stack to standard error and the caller goes on, as in the engine.
        /// </summary>
        internal static void Send(MonoBehaviour b, string message, object argument)
        {
            var method = Find(b.GetType(), message);
            if (method == null) return;
            try
            {
                method.Invoke(b, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }

        /// <summary>
        /// Sends a message to every enabled behaviour on an active object.
        /// </summary>
        internal static void SendToObject(GameObject go, string message, object argument)
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (var c in go._components.ToArray())
            {
                if (c is MonoBehaviour b && b.enabled && !b._destroyed) Send(b, message, argument);
            }
        }

        private static MethodInfo Find(Type type, string name)
        {
            if (!_methods.TryGetValue((type, name), out var found))
            {
                for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.GetParameters().Length <= 1) found = m;
                    }
                }
                _methods[(type, name)] = found;
            }
            return found;
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            if (t > 0) _delayed.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
            else _toDestroy.Add(obj);
        }

        private static void ProcessDestroys()
        {
            for (int i = _delayed.Count - 1; i >= 0; i--)
            {
                if (_delayed[i].Value <= Time.time)
                {
                    _toDestroy.Add(_delayed[i].Key);
                    _delayed.RemoveAt(i);
                }
            }
            for (int i = 0; i < _toDestroy.Count; i++)
            {
                DestroyNow(_toDestroy[i]);
            }
            _toDestroy.Clear();
        }

        private static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform._children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go._components.ToArray()) DestroyNow(c);
                var parent = go.transform._parent;
                if (parent != null && !parent._destroyed) parent._children.Remove(go.transform);
                _objects.Remove(go);
                go._destroyed = true;
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b && b._awoken) Send(b, "OnDestroy", null);
                c.OnDetach();
                if (c is MonoBehaviour mb) _behaviours.Remove(mb);
                if (!(c is Transform) || c.gameObject._destroyed) c.gameObject._components.Remove(c);
                c._destroyed = true;
            }
            else
            {
                obj._destroyed = true;
            }
        }

        private static void DestroyAll()
        {
            foreach (var go in _objects.ToArray())
            {
                if (go.transform._parent == null) DestroyNow(go);
            }
            _objects.Clear();
            _behaviours.Clear();
            _toDestroy.Clear();
            _delayed.Clear();
            Physics2D.Clear();
        }
    }

    /// <summary>
    /// Instantiate's copy rules: the object and all its children and components are cloned; public
    /// and [SerializeField] fields of serialisable types are copied, references into the cloned
    /// tree point at the clones; every other field keeps the new instance's initialiser.
    /// </summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool setPose, Vector3 position, Quaternion rotation)
        {
            var root = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(root, map);
            clone.name = root.name + "(Clone)";
            var t = clone.transform;
            if (parent != null)
            {
                t._parent = parent;
                parent._children.Add(t);
            }
            else
            {
                t.localPosition = root.transform.position;
                t.localRotation = root.transform.rotation;
            }
            if (setPose)
            {
                t.position = position;
                t.rotation = rotation;
            }
            foreach (var pair in map)
            {
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            }
            // A clone gets Awake here but no OnEnable, unlike a clone from Unity's Instantiate.
            Engine.AwakeTree(clone);
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            go.layer = source.layer;
            go._activeSelf = source._activeSelf;
            map[source] = go;
            var st = source.transform;
            if (st is RectTransform) go.AddComponent<RectTransform>();
            go.transform.localPosition = st.localPosition;
            go.transform.localRotation = st.localRotation;
            go.transform.localScale = st.localScale;
            map[st] = go.transform;
            foreach (var c in source._components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                Engine.Attach(go, copy);
                map[c] = copy;
            }
            foreach (var child in st._children)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform._parent = go.transform;
                go.transform._children.Add(childClone.transform);
            }
            return go;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (var type = source.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                bool engineType = type.Assembly == typeof(Object).Assembly;
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsInitOnly) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (Copy(f.GetValue(source), f.FieldType, map, out var value)) f.SetValue(target, value);
                }
            }
        }

        private static bool Copy(object value, Type type, Dictionary<Object, Object> map, out object result)
        {
            result = null;
            if (typeof(Delegate).IsAssignableFrom(type)) return false;
            // A null field of a class type is copied as null. Unity's serializer instead gives a
            // null field of a custom serializable class a new empty instance in the clone. Only
            // references to engine objects stay null there.
            if (value == null) return type.IsClass;
            if (value is Object o)
            {
                result = map.TryGetValue(o, out var mapped) ? mapped : o;
                return true;
            }
            if (type.IsValueType || type == typeof(string))
            {
                result = value;
                return true;
            }
            if (type.IsArray)
            {
                var array = (Array)value;
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    if (!Copy(array.GetValue(i), type.GetElementType(), map, out var element)) return false;
                    copy.SetValue(element, i);
                }
                result = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    if (!Copy(item, type.GetGenericArguments()[0], map, out var element)) return false;
                    list.Add(element);
                }
                result = list;
                return true;
            }
            if (type.GetCustomAttribute<SerializableAttribute>() != null)
            {
                result = Activator.CreateInstance(type, true);
                CopyFields(value, result, map);
                return true;
            }
            return false;
        }
    }
}
