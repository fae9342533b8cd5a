// Stand-in for Unity's UnityEngine.Object (the engine is not rebuilt): name, Unity's null semantics
// (a destroyed object equals null), Destroy and FindObjectOfType.
using System;

namespace UnityEngine
{
    public class Object
    {
        string objectName = "";
        // Engine state as properties, not fields: no reflection over a script's fields sees it (as AppUtility.CopyComponent's).
        internal bool destroyed { get; set; }

        /// <summary>
        /// Reading or setting the name after Destroy still works in this stub, while Unity throws a
        /// MissingReferenceException.
        /// </summary>
        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return objectName;
        }

        internal virtual void SetName(string value)
        {
            objectName = value;
        }

        internal virtual void DestroyObject()
        {
            // Marks the object destroyed at once, so `== null` holds as soon as Destroy returns;
            // Unity waits until after the current Update loop to destroy it.
            destroyed = true;
        }

        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                obj.DestroyObject();
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in GameObject.all)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.components)
                {
                    T found = c as T;
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        static bool IsNull(Object obj)
        {
            return (object)obj == null || obj.destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNull(exists);
        }

        public override bool Equals(object other)
        {
            Object obj = other as Object;
            if ((object)obj == null && other != null)
            {
                return false;
            }
            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return destroyed ? "null" : name + " (" + GetType().FullName + ")";
        }
    }
}
