// Stands in for Unity: objects, components and behaviours, with only the members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        internal static bool IsNull(Object o)
        {
            return (object)o == null || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            // The rotation argument is ignored, and Transform here holds no rotation, unlike
            // Unity.
            GameObject clone = original.Clone(null, new Dictionary<Object, Object>());
            clone.name = original.name + "(Clone)";
            clone.transform.position = position;
            clone.Awaken();
            return clone;
        }

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) EngineLoop.pendingDestroy.Add(obj);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in EngineLoop.scene)
            {
                T found = go.GetComponent<T>();
                if (found != null && go.activeInHierarchy) return found;
            }
            return null;
        }
    }

    public class GameObject : Object
    {
        public Transform transform;
        public bool activeSelf = true;
        internal bool isPrefab;
        internal List<Component> components = new List<Component>();

        public GameObject(string name, params Type[] componentTypes)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            EngineLoop.scene.Add(this);
            foreach (Type t in componentTypes) AddComponent(t);
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Only the flag changes; Unity would also send OnEnable or OnDisable and stop coroutines
        /// on deactivation.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            Attach(c);
            // Awake runs even when the object is inactive, where Unity delays it until the object
            // is first active.
            if (!isPrefab) c.Awaken();
            return c;
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            if (c is Transform t)
            {
                // A RectTransform takes the plain Transform's place, as on a UI object.
                components.Remove(transform);
                transform = t;
            }
            components.Add(c);
            if (c is MonoBehaviour mb && !isPrefab) EngineLoop.behaviours.Add(mb);
        }

        public T GetComponent<T>()
        {
            return components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Inactive objects, this one included, are searched too, where Unity's default returns
        /// only components on active objects.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform.children)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        internal GameObject Clone(Transform parent, Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(name);
            clone.activeSelf = activeSelf;
            map[this] = clone;
            map[transform] = clone.transform;
            clone.transform.parent = parent;
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localScale = transform.localScale;
            foreach (Component c in components)
            {
                if (c is Transform) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType());
                map[c] = copy;
                clone.Attach(copy);
            }
            foreach (Transform child in transform.children.ToList()) child.gameObject.Clone(clone.transform, map);
            foreach (Component c in components)
            {
                if (!(c is Transform)) CopyFields(c, (Component)map[c], map);
            }
            return clone;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            // Field values are copied as they are; references inside the cloned hierarchy point at the clone.
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                // Private fields without SerializeField are copied as well, and arrays and lists
                // are shared by reference, where Unity copies only serialized fields and
                // duplicates their collections; for a script, fields declared on MonoBehaviour and
                // its bases, such as enabled, keep their defaults, where Unity copies the enabled
                // state.
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(from);
                    if (value is Object o && map.ContainsKey(o)) value = map[o];
                    f.SetValue(to, value);
                }
            }
        }

        internal void Awaken()
        {
            foreach (Component c in components.ToList()) c.Awaken();
            foreach (Transform child in transform.children.ToList()) child.gameObject.Awaken();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        internal virtual void Awaken()
        {
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = this, routine = routine };
            EngineLoop.coroutines.Add(c);
            EngineLoop.Advance(c);
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.stopped = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineLoop.coroutines)
            {
                if (c.owner == this) c.stopped = true;
            }
        }

        internal override void Awaken()
        {
            Call("Awake");
        }

        internal void Call(string message)
        {
            MethodInfo m = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (m != null) m.Invoke(this, null);
        }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Vector3 position
        {
            // World position is the parent's position plus the local offset, ignoring parent
            // rotation and scale, which Unity applies.
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 world = position;
                if (parentTransform != null) parentTransform.children.Remove(this);
                parentTransform = value;
                if (value != null) value.children.Add(this);
                position = world;
            }
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// A plain field that never moves the transform, unlike Unity's, which is tied to its
        /// position.
        /// </summary>
        public Vector2 anchoredPosition;
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal int resumeFrame;
        internal float resumeTime;
        internal Coroutine waiter;
        internal bool done;
        internal bool stopped;
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForEndOfFrame
    {
    }

    public struct Quaternion
    {
        public static Quaternion identity
        {
            get { return new Quaternion(); }
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }
}
