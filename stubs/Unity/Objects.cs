// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject. Not Unity's code; written from the scripts' calls. The player loop is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Base of everything the engine owns; a destroyed object equals null.</summary>
    public class Object
    {
        private string _name = "";
        internal bool _destroyed;
        internal bool _destroyPending;

        /// <summary>As Unity numbers objects: positive in load order while a scene is built, negative and falling for run-time ones.</summary>
        internal readonly int _instanceId = Engine.NextInstanceId();

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        #region Null semantics

        private static bool Alive(Object o) => !ReferenceEquals(o, null) && !o._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, null)) return !Alive(b);
            if (ReferenceEquals(b, null)) return !Alive(a);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => Alive(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public override string ToString() => $"{name} ({GetType().Name})";

        #endregion

        #region Instantiate, Destroy, Find

        /// <summary>Deep copy of a GameObject tree (or of the tree holding a component), live in the scene.</summary>
        public static T Instantiate<T>(T original) where T : Object => Copier.Instantiate(original, null, null, null);

        /// <summary>Copy placed under parent, keeping the original's local position.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            Copier.Instantiate(original, parent, null, null);

        /// <summary>Copy at a world position and rotation, without parent.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Copier.Instantiate(original, null, position, rotation);

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj) => Engine.Destroy(obj, false);

        /// <summary>Destroys the object now.</summary>
        public static void DestroyImmediate(Object obj) => Engine.Destroy(obj, true);

        /// <summary>Keeps the object's root GameObject through scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target is Component c ? c.gameObject : target as GameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go._keep = true;
        }

        /// <summary>First component of type T on a live, active scene object (lowest instance id).</summary>
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>Components of type T on live, active scene objects, sorted by instance id: run-time ones newest first, then the scene's in load order.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in Engine.Live.ToArray())
            {
                if (go._destroyed || !go.activeInHierarchy || go.IsPrefab) continue;
                if (go is T g) found.Add(g);
                found.AddRange(go._components.OfType<T>().Where(c => c));
            }
            return found.OrderBy(o => o._instanceId).ToArray();
        }

        #endregion
    }

    /// <summary>A node of the scene: a Transform and components.</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _isPrefab;
        internal bool _keep;
        internal bool _activeSelf = true;
        private string _tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        internal GameObject(string name, bool prefab)
        {
            this.name = name;
            _isPrefab = prefab;
            _components.Add(new Transform { _gameObject = this });
            if (prefab) Engine.Prefabs.Add(this);
            else Engine.Live.Add(this);
        }

        #region Properties

        public GameObject gameObject => this;
        public Transform transform => (Transform) _components[0];
        public int layer { get; set; }

        public string tag
        {
            get => _tag;
            set => _tag = value;
        }

        public bool CompareTag(string tag) => _tag == tag;
        public bool activeSelf => _activeSelf;

        /// <summary>Active itself and all its parents (prefabs included; they are never live).</summary>
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal bool IsPrefab => transform.root.gameObject._isPrefab;

        /// <summary>Takes part in the player loop: not a prefab, not destroyed, not being built, active.</summary>
        internal bool Running => !_destroyed && !Engine.Building && activeInHierarchy && !IsPrefab;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            var before = Running;
            _activeSelf = value;
            var after = Running;
            if (before != after) Engine.Propagate(this, after);
        }

        #endregion

        #region Components

        public T AddComponent<T>() where T : Component => (T) AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component) Activator.CreateInstance(type, true);
            component._gameObject = this;
            if (component is Transform t) Engine.ReplaceTransform(this, t);
            else _components.Add(component);
            if (!Engine.Building && Running) Engine.Activate(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components)
            {
                if (c is T t) return t;
            }
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>Components of T on this object and its active descendants, depth first.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            void Walk(GameObject go)
            {
                if (!go.activeInHierarchy) return;
                found.AddRange(go._components.OfType<T>());
                foreach (var child in go.transform._children.ToArray()) Walk(child.gameObject);
            }
            Walk(this);
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        #endregion

        #region Find

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        /// <summary>First live, active scene object with the tag (creation order).</summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            Engine.Live.FirstOrDefault(g => g.activeInHierarchy && !g.IsPrefab && g.CompareTag(tag));

        #endregion
    }

    /// <summary>A part of a GameObject.</summary>
    public class Component : Object
    {
        internal GameObject _gameObject;
        internal bool _awoken;
        internal bool _onEnabled;
        internal bool _started;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;

        public override string name
        {
            get => _gameObject.name;
            set => _gameObject.name = value;
        }

        public string tag
        {
            get => _gameObject.tag;
            set => _gameObject.tag = value;
        }

        public bool CompareTag(string tag) => _gameObject.CompareTag(tag);
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
    }

    /// <summary>A component that can be enabled and disabled.</summary>
    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (!_destroyed && _awoken && gameObject.Running) Engine.Enable(this, value);
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;
    }

    /// <summary>A script: lifecycle methods found by name, coroutines.</summary>
    public class MonoBehaviour : Behaviour
    {
        #region Coroutines

        /// <summary>Runs the routine to its first yield now, then resumes it every frame after Update.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.Running)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            Engine.Coroutines.Add(coroutine);
            Engine.Advance(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.Owner == this) routine.Done = true;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in Engine.Coroutines.Where(c => c.Owner == this && c.Routine == routine)) c.Done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var c in Engine.Coroutines.Where(c => c.Owner == this)) c.Done = true;
        }

        #endregion
    }

    /// <summary>A data asset; lives outside the scene.</summary>
    public class ScriptableObject : Object
    {
        /// <summary>Makes the asset and runs its Awake (and OnEnable).</summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var asset = (T) Activator.CreateInstance(typeof(T), true);
            asset.name = typeof(T).Name;
            Engine.Call(asset, "Awake");
            Engine.Call(asset, "OnEnable");
            return asset;
        }
    }

    #region Coroutines

    /// <summary>Something a coroutine yields to wait.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>A running coroutine.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        internal bool Done;
        internal object Waiting;
        internal double ResumeAt;
        internal long WaitFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
        }
    }

    /// <summary>Waits simulated seconds.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    /// <summary>Waits until the predicate holds; checked once a frame.</summary>
    public sealed class WaitUntil : YieldInstruction
    {
        internal readonly Func<bool> Predicate;

        public WaitUntil(Func<bool> predicate)
        {
            Predicate = predicate;
        }
    }

    #endregion
}
