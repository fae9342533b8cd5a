// Stand-in for Unity's UnityEngine.Application, Debug and RuntimePlatform (the engine is not rebuilt):
// Quit and the paths come from the host (Player); log lines go to the console.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public static class Application
    {
        public static event Action quitting;

        public static string persistentDataPath
        {
            get { return Player.DataPath; }
        }

        public static string unityVersion
        {
            get { return "2017.4.40f1"; }
        }

        public static RuntimePlatform platform
        {
            get { return Player.Platform; }
        }

        public static void Quit()
        {
            if (Player.HasQuit)
            {
                return;
            }
            Player.HasQuit = true;
            Action handler = quitting;
            if (handler != null)
            {
                handler();
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message == null ? "Null" : message.ToString());
        }

        public static void LogError(object message)
        {
            Log(message);
        }

        // What Unity logs for an exception thrown by a message or a coroutine (which then goes no further).
        internal static void LogException(Exception exception)
        {
            Log(exception);
        }
    }
}
