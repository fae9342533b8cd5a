/*
 * Static helpers, some tagged for Lua export through the SLua attributes. They launch another
 * Android app through the Unity player's current activity, show the engine version while a key
 * chord is held, and build delegates from a component plus a method name. They also do small
 * vector and HSV colour math, copy a component by reflection, and parse strings for trailing
 * digits and parent folders. DelegateInformation stores a serialized target component and method
 * name and turns them into a delegate through MakeDelegate.
 */
using SLua;
using UnityEngine;
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

namespace BelteMex
{
    [CustomLuaClass(Inclusive = true)]
    public static class AppUtility
    {
        /// <summary>
        /// Reaches the Android PackageManager through UnityPlayer.currentActivity over Unity's Java
        /// bridge and asks it for the package's launch intent. Returns true only after
        /// startActivity has been called with that intent.
        /// </summary>
        [DoToLua]
        public static bool InvokeApp(string otherapp_name)
        {
            AndroidJavaClass currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject objActivity = currentActivity.GetStatic<AndroidJavaObject>("currentActivity");
            String packageName = otherapp_name;
            AndroidJavaObject packageManager = objActivity.Call<AndroidJavaObject>("getPackageManager");
            // Get Launch Intent For Package

            bool exceptionFlag = false;
            AndroidJavaObject intent = null;
            try
            {
                // getLaunchIntentForPackage returns null when the package is not installed or has
                // no launcher entry, so both the exception path and the null path must be checked
                // below.
                intent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", packageName);
            }
            catch (Exception exception)
            {
                exceptionFlag = true;
            }
            // A throwing lookup and a missing intent both give the same false, so the caller
            // cannot tell them apart.
            if (exceptionFlag || intent == null)
            {
                return false;   // Can't Find Application
            }
            else
            {
                // startActivity sits outside the try block, so an exception from it reaches the
                // caller instead of turning into false.
                objActivity.Call("startActivity", intent);    // Start Activity
                return true;
            }
        }

        /// <summary>
        /// Draws only while LeftControl, W and LeftArrow are all held. GUI.TextArea is an
        /// immediate-mode call, so this must run from an OnGUI callback every frame for the text to
        /// stay visible.
        /// </summary>
        public static void ShowVersion()
        {
            if (UnityEngine.Input.GetKey(KeyCode.LeftControl)
            && UnityEngine.Input.GetKey(KeyCode.W)
            && UnityEngine.Input.GetKey(KeyCode.LeftArrow))
            {
                // Enables the first GUILayer found in the scene, if there is one, before drawing.
                GUILayer next = UnityEngine.Object.FindObjectOfType<GUILayer>();
                if (next != null)
                {
                    next.enabled = true;
                }
                GUI.TextArea(new Rect(0, 0, 100, 20), Application.unityVersion);
            }
        }

        /// <summary>
        /// Binds the instance method named method on script to a delegate of type T with
        /// Delegate.CreateDelegate. Returns null when script is null (Unity's overloaded check also
        /// counts destroyed objects as null) or when method is null or empty. CreateDelegate throws
        /// when no method with that name and a matching signature exists. The cast goes through
        /// object because T is only constrained to class.
        /// </summary>
        public static T MakeDelegate<T>(UnityEngine.Object script, string method) where T : class
        {
            if (script != null && method != null && method != string.Empty)
                return (T)(object)Delegate.CreateDelegate(typeof(T), script, method);
            else
                return null;
        }
        /// <summary>
        /// Non-generic form of the method above, for callers that know the delegate type only at
        /// run time.
        /// </summary>
        public static Delegate MakeDelegate(Type delegateType, UnityEngine.Object script, string method)
        {
            if (script != null && method != null && method != string.Empty)
                return Delegate.CreateDelegate(delegateType, script, method);
            else
                return null;
        }

        public static Vector2 ChangeX(Vector2 p, float x)
        {
            return new Vector2(x, p.y);
        }

        public static Vector2 ChangeY(Vector2 p, float y)
        {
            return new Vector2(p.x, y);
        }

        /// <summary>
        /// Replaces x and y from val and keeps z from p.
        /// </summary>
        public static Vector3 ChangeXY(Vector3 p, Vector2 val)
        {
            return new Vector3(val.x, val.y, p.z);
        }

        /// <summary>
        /// Hexcone HSV to RGB with all three inputs on a 0..1 scale. Example: H=0.5, S=1, V=1 gives
        /// sectPos=3, sect=3, remainder=0, so p=0, q=1, t=0, and case 3 yields r=0, g=1, b=1
        /// (cyan).
        /// </summary>
        public static Color HSVToRGB(float H, float S, float V)
        {
            // sat zero
            if (S == 0)
            {
                // With no saturation every channel equals the value, giving a grey.
                return new Color(V, V, V);
            }
            if (V == 0)
            {
                return Color.black;
            }

            Color c = Color.black;
            // Splits the hue circle into six 60-degree sectors; sect picks the sector and
            // remainder is the position inside it, from 0 to below 1.
            float sectPos = H * 6;
            int sect = Mathf.FloorToInt(sectPos);
            float remainder = sectPos - sect;

            // p is the lowest channel, q falls from V to p across the sector, and t rises from p
            // to V.
            float p = V * (1 - S);
            float q = V * (1 - S * remainder);
            float t = V * (1 - S * (1 - remainder));

            switch (sect)
            {
                // Case -1 handles H in [-1/6, 0) the same way as sector 5, and case 6 handles H in
                // [1, 7/6) the same way as sector 0. A hue outside [-1/6, 7/6) matches no case,
                // and c stays black.
                case -1:
                    c.r = V;
                    c.g = p;
                    c.b = q;
                    break;
                case 0:
                    c.r = V;
                    c.g = t;
                    c.b = p;
                    break;
                case 1:
                    c.r = q;
                    c.g = V;
                    c.b = p;
                    break;
                case 2:
                    c.r = p;
                    c.g = V;
                    c.b = t;
                    break;
                case 3:
                    c.r = p;
                    c.g = q;
                    c.b = V;
                    break;
                case 4:
                    c.r = t;
                    c.g = p;
                    c.b = V;
                    break;
                case 5:
                    c.r = V;
                    c.g = p;
                    c.b = q;
                    break;
                case 6:
                    c.r = V;
                    c.g = t;
                    c.b = p;
                    break;
            }

            // Keeps each channel within 0..1, since S or V above 1 can push p, q or t outside that
            // range.
            c.r = Mathf.Clamp(c.r, 0.0f, 1.0f);
            c.g = Mathf.Clamp(c.g, 0.0f, 1.0f);
            c.b = Mathf.Clamp(c.b, 0.0f, 1.0f);

            return c;
        }

        /// <summary>
        /// Turns t about z so that its local x axis points from its localPosition toward target, so
        /// target must be given in the parent's space. rotate is an extra offset in degrees.
        /// Example: t at (0,0) and target (0,1) give atan2 = 90, so z becomes 90 + rotate.
        /// </summary>
        public static void LookAt2D(Transform t, Vector2 target, float rotate)
        {
            Vector2 pos = new Vector2(t.localPosition.x, t.localPosition.y);
            Vector2 v = target - pos;
            float angle = Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;
            Vector3 rot = t.localEulerAngles;
            rot.z = angle + rotate;
            t.localEulerAngles = rot;
        }

        /// <summary>
        /// Copies fields, and optionally properties, from original onto a component of the same
        /// runtime type on destination, and returns that component.
        /// </summary>
        public static T CopyComponent<T>(T original, GameObject destination, bool copyProperties = false, bool copyPrivateField = false) where T : Component
        {
            Type type = original.GetType();
            Component copy;
            // On the same GameObject a second component is always added, because GetComponent
            // would hand back original itself.
            if (original.gameObject == destination)
            {
                copy = destination.AddComponent(type) as T;
            }
            else
            {
                copy = destination.GetComponent(type) as T;
                // Unity's bool conversion is false for both null and destroyed components, so a
                // missing component is added here.
                if (!copy)
                {
                    copy = destination.AddComponent(type) as T;
                }
            }
            // Without copyPrivateField only public instance fields are copied, so private
            // serialized state stays at the new component's defaults.
            BindingFlags fieldFlag = copyPrivateField ? BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance : BindingFlags.Public | BindingFlags.Instance;
            FieldInfo[] fields = type.GetFields(fieldFlag);
            foreach (FieldInfo field in fields)
            {
                Type fieldType = field.FieldType;
                // Value types are copied by assignment, while strings and Unity object references
                // are shared with the original rather than duplicated.
                if (fieldType == typeof(UnityEngine.Object) || fieldType.IsSubclassOf(typeof(UnityEngine.Object)) || fieldType.IsValueType || fieldType == typeof(string))
                {
                    field.SetValue(copy, field.GetValue(original));
                }
                else if (fieldType.IsArray || fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    object list = field.GetValue(original);
                    // Arrays are shallow-cloned, and a List<T> is rebuilt through its
                    // IEnumerable<T> constructor, so the container is new but its elements are
                    // shared. Reference fields of any other type are not copied.
                    field.SetValue(copy, list == null ? null : fieldType.IsArray ? ((Array)list).Clone() : Activator.CreateInstance(fieldType, list));
                }
            }
            if (copyProperties)
            {
                PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
                foreach (PropertyInfo prop in properties)
                {
                    // Only properties that can be both read and written are copied, and name is
                    // skipped so the copy keeps its own object name.
                    if (!prop.CanWrite || !prop.CanRead || prop.Name == "name")
                    {
                        continue;
                    }
                    prop.SetValue(copy, prop.GetValue(original, null), null);
                }
            }
            return copy as T;
        }

        /// <summary>
        /// Returns the integer formed by the run of ASCII digits at the end of input, or 0 when
        /// input does not end in a digit. Example: "Item_042" pushes '2','4','0'; the stack's
        /// ToArray lists them in pop order, '0','4','2', so "042" parses to 42. int.Parse throws
        /// OverflowException when the digits exceed int.MaxValue.
        /// </summary>
        public static int GetEndOfNumber(string input)
        {
            Stack<char> temp = new Stack<char>();
            for (int i = input.Length - 1; i >= 0; --i)
            {
                // Any non-digit, a minus sign included, stops the scan, so the result is never
                // negative.
                if (input[i] < '0' || input[i] > '9')
                    break;
                temp.Push(input[i]);
            }
            string output = new string(temp.ToArray());
            if (output.Length > 0)
                return int.Parse(output);
            return 0;
        }

        /// <summary>
        /// Returns the text before the last '/' or '\' separator. Examples: "a/b/c.txt" gives
        /// "a/b", "a/b/" strips the trailing separator and recurses to give "a", and "file.txt"
        /// gives an empty string.
        /// </summary>
        [DoToLua]
        public static string GetParentFolder(string path)
        {
            int pos = path.LastIndexOfAny(new char[] { '/', '\\' });
            if (pos < 0)
                return string.Empty;
            // A trailing separator is dropped before searching again, unless it directly follows
            // '/', ':' or '\', or is the only character; in those cases the path is returned as it
            // stands (for example "C:/").
            if (pos == path.Length - 1)
            {
                if (pos > 0)
                {
                    char c = path[pos - 1];
                    if (c == '/' || c == ':' || c == '\\')
                    {
                        return path;
                    }
                    return AppUtility.GetParentFolder(path.Substring(0, path.Length - 1));
                }
                else
                {
                    return path;
                }
            }
            else if (pos > 0)
            {
                // A separator right after '/', ':' or '\' returns the whole path unchanged, so
                // "C:/dir" comes back as "C:/dir".
                char c = path[pos - 1];
                if (c == '/' || c == ':' || c == '\\')
                {
                    return path;
                }
                return path.Substring(0, pos);
            }
            // Reached only when the sole separator is the first character, so "/abc" gives an
            // empty string.
            return string.Empty;
        }
    }

    /// <summary>
    /// Unity-serializable record of a component and a method name. DelegateMethod builds the
    /// delegate through AppUtility.MakeDelegate, so it returns null while TargetBehaviour or
    /// TargetMethod is unset.
    /// </summary>
    [System.Serializable]
    public class DelegateInformation
    {
        public Component Notify;
        public Component TargetBehaviour;
        public string TargetMethod;

        public DelegateInformation()
        { }

        public TDelegate DelegateMethod<TDelegate>() where TDelegate : class
        {
            return AppUtility.MakeDelegate<TDelegate>(TargetBehaviour, TargetMethod);
        }

    }
}
