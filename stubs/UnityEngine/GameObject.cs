// Stand-in for Unity's UnityEngine.GameObject (the engine is not rebuilt): the live objects of the loaded
// scene, components, activation (Awake on first activation, coroutines stopped on deactivation) and the
// filling of serialized fields that Unity's scene deserialization does.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.go = this;
            this.components.Add(transform);
            all.Add(this);
            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform { get; }

        public int layer { get; set; }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value == active)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            active = value;
            // Only Awake and the stopping of coroutines follow an activation change here; Unity
            // also sends OnEnable or OnDisable to the behaviours involved.
            HierarchyChanged(wasActive);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
            {
                if (c is T)
                {
                    found.Add((T)(object)c);
                }
            }
            return found.ToArray();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            components.Add(c);
            SerializedFields.Fill(c, 0);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && !SceneManager.building && activeInHierarchy)
            {
                mb.SendAwake();
            }
            return c;
        }

        // Called after activeSelf or the parent changed: Awake what became active, stop coroutines of what became inactive.
        internal void HierarchyChanged(bool wasActive)
        {
            bool now = activeInHierarchy;
            if (now == wasActive)
            {
                return;
            }
            if (!now)
            {
                StopCoroutines();
            }
            else if (!SceneManager.building)
            {
                AwakeTree();
            }
        }

        internal void AwakeComponents()
        {
            foreach (Component c in components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.awoken && !mb.destroyed && activeInHierarchy)
                {
                    mb.SendAwake();
                }
            }
        }

        void AwakeTree()
        {
            AwakeComponents();
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.activeInHierarchy)
                {
                    child.gameObject.AwakeTree();
                }
            }
        }

        void StopCoroutines()
        {
            foreach (Component c in components)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    Scheduler.StopAll(mb);
                }
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.StopCoroutines();
            }
        }

        internal override void DestroyObject()
        {
            if (destroyed)
            {
                return;
            }
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.DestroyObject();
            }
            foreach (Component c in components.ToArray())
            {
                c.DestroyObject();
            }
            destroyed = true;
            all.Remove(this);
            if (transform.parent != null)
            {
                transform.parent.children.Remove(transform);
            }
        }
    }

    // What a Unity scene load gives a component: serialized fields (public or [SerializeField], not
    // [NonSerialized]) that are null become "", an empty array, a new List or a new [Serializable] instance.
    internal static class SerializedFields
    {
        /// <summary>
        /// Nested [Serializable] objects are created and filled only while depth is below 7, so
        /// deeper fields stay null, whereas Unity's serializer goes down 10 levels.
        /// </summary>
        const int MaxDepth = 7;

        internal static void Fill(object target, int depth)
        {
            for (Type t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)))
                    {
                        continue;
                    }
                    object value = f.GetValue(target);
                    object filled = Value(f.FieldType, value, depth);
                    if (filled != value)
                    {
                        f.SetValue(target, filled);
                    }
                }
            }
        }

        static object Value(Type type, object value, int depth)
        {
            if (type == typeof(string))
            {
                return value ?? "";
            }
            if (type.IsArray)
            {
                return value ?? Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return value ?? Activator.CreateInstance(type);
            }
            if (depth < MaxDepth && IsSerializableClass(type))
            {
                if (value == null)
                {
                    value = Activator.CreateInstance(type, true);
                }
                Fill(value, depth + 1);
            }
            return value;
        }

        static bool IsSerializableClass(Type type)
        {
            return type.IsClass && !type.IsAbstract && type.IsSerializable
                && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
                && type.Assembly != typeof(object).Assembly
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }
    }
}
