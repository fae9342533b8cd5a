// Stand-in for Unity's UnityEngine.Component, Behaviour and MonoBehaviour (the engine is not rebuilt):
// components of a GameObject, the Awake / Start / Update messages found by reflection, and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go { get; set; }

        public GameObject gameObject
        {
            get { return go; }
        }

        public Transform transform
        {
            get { return go.transform; }
        }

        internal override string GetName()
        {
            return go.name;
        }

        internal override void SetName(string value)
        {
            go.name = value;
        }

        public T GetComponent<T>()
        {
            return go.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return go.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return go.GetComponents<T>();
        }

        internal override void DestroyObject()
        {
            destroyed = true;
            go.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken { get; set; }

        internal bool started { get; set; }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Scheduler.Start(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Scheduler.Stop(this, routine);
        }

        internal override void DestroyObject()
        {
            base.DestroyObject();
            Scheduler.StopAll(this);
        }

        internal void SendAwake()
        {
            awoken = true;
            Send(this, 0);
        }

        // The Start and Update step of a frame: Start for the behaviours that have not started, then Update.
        internal static void StartAndUpdate()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in GameObject.all)
            {
                foreach (Component c in go.components)
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null)
                    {
                        list.Add(mb);
                    }
                }
            }
            foreach (MonoBehaviour mb in list)
            {
                if (mb.Runs() && !mb.started)
                {
                    mb.started = true;
                    Send(mb, 1);
                }
            }
            foreach (MonoBehaviour mb in list)
            {
                if (mb.Runs() && mb.started)
                {
                    Send(mb, 2);
                }
            }
        }

        bool Runs()
        {
            return !destroyed && awoken && enabled && gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Only these three messages are sent, while Unity also sends others such as OnEnable,
        /// OnDisable, LateUpdate and OnDestroy.
        /// </summary>
        static readonly string[] messageNames = { "Awake", "Start", "Update" };
        static readonly Dictionary<Type, MethodInfo[]> messages = new Dictionary<Type, MethodInfo[]>();

        static void Send(MonoBehaviour mb, int message)
        {
            MethodInfo[] methods;
            if (!messages.TryGetValue(mb.GetType(), out methods))
            {
                methods = new MethodInfo[messageNames.Length];
                for (int i = 0; i < methods.Length; i++)
                {
                    methods[i] = FindMessage(mb.GetType(), messageNames[i]);
                }
                messages[mb.GetType()] = methods;
            }
            if (methods[message] == null)
            {
                return;
            }
            try
            {
                // A Start declared to return IEnumerator is only called, which creates the
                // iterator without running its body, whereas Unity runs such a Start as a
                // coroutine.
                methods[message].Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static MethodInfo FindMessage(Type type, string name)
        {
            for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }
    }
}
