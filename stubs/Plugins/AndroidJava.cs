// Stand-in for Unity's AndroidJavaClass / AndroidJavaObject bridge and the Android device behind it (not rebuilt):
// only the UnityPlayer activity, its package manager, launch intents and startActivity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Host side: which packages are installed, and which were launched.
    public static class AndroidDevice
    {
        public static HashSet<string> Installed = new HashSet<string>();
        public static List<string> Launched = new List<string>();
    }

    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message)
        {
        }
    }

    public class AndroidJavaObject
    {
        protected readonly string className;
        private readonly string package;

        /// <summary>
        /// Internal here, so only the stub's own methods create these; Unity's AndroidJavaObject
        /// has a public constructor that creates a new Java object from a class name and arguments.
        /// </summary>
        internal AndroidJavaObject(string className, string package)
        {
            this.className = className;
            this.package = package;
        }

        public T Call<T>(string methodName, params object[] args)
        {
            if (className == "android.app.Activity" && methodName == "getPackageManager")
            {
                return (T)(object)new AndroidJavaObject("android.content.pm.PackageManager", null);
            }
            if (className == "android.content.pm.PackageManager" && methodName == "getLaunchIntentForPackage")
            {
                string name = (string)args[0];
                return (T)(object)(AndroidDevice.Installed.Contains(name) ? new AndroidJavaObject("android.content.Intent", name) : null);
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
        }

        public void Call(string methodName, params object[] args)
        {
            if (className != "android.app.Activity" || methodName != "startActivity")
            {
                throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
            }
            AndroidJavaObject intent = args[0] as AndroidJavaObject;
            if (intent == null)
            {
                throw new AndroidJavaException("java.lang.NullPointerException: startActivity with a null intent");
            }
            // Only records the intent's package in AndroidDevice.Launched, where startActivity on
            // Android would launch that app.
            AndroidDevice.Launched.Add(intent.package);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, null)
        {
        }

        public T GetStatic<T>(string fieldName)
        {
            if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
            {
                return (T)(object)new AndroidJavaObject("android.app.Activity", null);
            }
            throw new AndroidJavaException("java.lang.NoSuchFieldError: " + fieldName);
        }
    }
}
