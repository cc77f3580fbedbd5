// Stand-in for Unity: the object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject), written plainly so the game's scripts run outside the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal readonly int id = ++nextId;
        internal bool destroyed;
        string objectName = "";

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) => objectName = value;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        /// <summary>A destroyed object compares equal to null, as in Unity.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;
        public override string ToString() => $"{name} ({GetType().Name})";

        public static T Instantiate<T>(T original) where T : Object => Cloner.Instantiate(original, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Instantiate(original, parent, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Cloner.Instantiate(original, parent, (position, rotation));

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) Engine.destroyQueue.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad ignored: the object has a parent, and only a root object can outlive its scene.");
                return;
            }
            Engine.MoveRoot(go, Engine.DontDestroyScene);
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (var go in Engine.LiveGameObjects())
                foreach (var c in go.components)
                    if (c is T t && !c.destroyed) return t;
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        internal SceneData sceneData;
        internal bool isPrefabAsset;
        bool activeSelfValue = true;

        /// <summary>
        /// This stub accepts any string as a tag. In Unity, setting a tag that is not defined in
        /// the tag list throws an exception.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// This stub takes any int as a layer. Unity accepts only layers 0 to 31 and reports an
        /// error for other values.
        /// </summary>
        public int layer { get; set; }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            transformComponent = rect ? new RectTransform() : new Transform();
            transformComponent.go = this;
            this.components.Add(transformComponent);
            Engine.PlaceNewRoot(this);
            foreach (var type in components)
                if (type != typeof(Transform) && type != typeof(RectTransform)) AddComponent(type);
        }

        public Transform transform => transformComponent;
        public Scene scene => new Scene(transform.root.gameObject.sceneData);
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>True while the object runs: active, in a loaded scene and not a prefab asset.</summary>
        internal bool IsLive
        {
            get
            {
                if (destroyed || !activeInHierarchy) return false;
                var root = transform.root.gameObject;
                return !root.isPrefabAsset && root.sceneData != null && root.sceneData.loaded;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            activeSelfValue = value;
            Engine.Reconcile(this);
        }

        internal void SetActiveWithoutNotify(bool value) => activeSelfValue = value;

        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.requiredComponent) == null) AddComponent(req.requiredComponent);
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform) && !(transformComponent is RectTransform)) transformComponent.BecomeRect();
                return transformComponent;
            }
            // No check for DisallowMultipleComponent is made here, so a second copy of such a
            // component is always added. Unity refuses the second copy and reports an error.
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Engine.Reconcile(this);
            return c;
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            Engine.Register(c);
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T t && !c.destroyed) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>() => components.FindAll(c => c is T && !c.destroyed).ConvertAll(c => (T)(object)c).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in transform.children)
            {
                var found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in components)
                if (c is T t && !c.destroyed) list.Add(t);
            foreach (var child in transform.children) child.gameObject.Collect(list, includeInactive);
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub. Unity throws an exception for an
        /// undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in Engine.LiveGameObjects())
                if (go.tag == tag) return go;
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // Every PrimitiveType gets the cube mesh and a BoxCollider here. Unity gives each type
            // its own mesh, with a sphere, capsule or mesh collider for the shapes that are not
            // cubes.
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Cube();
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            go.AddComponent<BoxCollider>();
            return go;
        }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go.transformComponent;
        public string tag { get => go.tag; set => go.tag = value; }
        internal override string GetName() => go != null ? go.name : base.GetName();
        internal override void SetName(string value) { if (go != null) go.name = value; else base.SetName(value); }

        public bool CompareTag(string tag) => go.CompareTag(tag);
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        internal bool awoken, enableCalled, started;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                Engine.ReconcileBehaviour(this);
            }
        }

        public bool isActiveAndEnabled => enabledValue && go.IsLive;

        internal virtual void DoAwake() { }
        internal virtual void DoOnEnable() { }
        internal virtual void DoStart() { }
        internal virtual void DoUpdate() { }
        internal virtual void DoFixedUpdate() { }
        internal virtual void DoLateUpdate() { }
        internal virtual void DoOnDisable() { }
        internal virtual void DoOnDestroy() { }
    }

    public class MonoBehaviour : Behaviour
    {
        Messages messages;
        Messages Msg => messages ??= Messages.For(GetType());

        internal override void DoAwake() => Call(Msg.Awake);
        internal override void DoOnEnable() => Call(Msg.OnEnable);
        internal override void DoStart()
        {
            if (Msg.Start == null) return;
            if (Call(Msg.Start) is IEnumerator routine) StartCoroutine(routine);
        }
        internal override void DoUpdate() => Call(Msg.Update);
        internal override void DoFixedUpdate() => Call(Msg.FixedUpdate);
        internal override void DoLateUpdate() => Call(Msg.LateUpdate);
        internal override void DoOnDisable() => Call(Msg.OnDisable);
        internal override void DoOnDestroy() => Call(Msg.OnDestroy);

        object Call(System.Reflection.MethodInfo method)
        {
            if (method == null) return null;
            try { return method.Invoke(this, null); }
            catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!go.IsLive)
            {
                Debug.LogError($"StartCoroutine ignored: '{name}' is not active.");
                return null;
            }
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(routine);

        public void Invoke(string methodName, float time) => Engine.invokes.Add(new Engine.PendingInvoke(this, methodName, Time.time + time));

        sealed class Messages
        {
            static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();
            public System.Reflection.MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy;

            public static Messages For(Type type)
            {
                if (cache.TryGetValue(type, out var m)) return m;
                m = new Messages
                {
                    Awake = Find(type, "Awake"), OnEnable = Find(type, "OnEnable"), Start = Find(type, "Start"),
                    Update = Find(type, "Update"), FixedUpdate = Find(type, "FixedUpdate"), LateUpdate = Find(type, "LateUpdate"),
                    OnDisable = Find(type, "OnDisable"), OnDestroy = Find(type, "OnDestroy")
                };
                cache[type] = m;
                return m;
            }

            static System.Reflection.MethodInfo Find(Type type, string name)
            {
                const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var m = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                    if (m != null) return m;
                }
                return null;
            }
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// This stub only constructs the object. Unity's CreateInstance also calls the new
        /// ScriptableObject's Awake and OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }
}
