// Stand-in for the Unity player loop (the engine is not rebuilt): the host side, through which the host
// program registers and loads scenes, runs frames, feeds input and reads what the app did.
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Player
    {
        public static float Step = 0.02f;
        public static int ScreenWidth = 1280, ScreenHeight = 720;
        public static string DataPath;
        public static RuntimePlatform Platform = RuntimePlatform.LinuxPlayer;
        public static bool HasQuit;
        public static Touch[] Touches;

        public static void AddScene(int buildIndex, Action build)
        {
            SceneManager.builders[buildIndex] = build;
        }

        // Drops the loaded scene, runs the builder, then Awake, as a scene load does.
        public static void LoadScene(int buildIndex)
        {
            SceneManager.Load(buildIndex);
        }

        // One frame: advance Time; activate a scene that may be; coroutines on WaitForFixedUpdate; Start then
        // Update; coroutines on null, WaitForSeconds, custom yields and nested ones; then WaitForEndOfFrame.
        public static void Frame()
        {
            Time.Advance();
            Scheduler.phase = Scheduler.Host;
            SceneManager.Tick();
            Scheduler.Resume(Scheduler.Fixed);
            Scheduler.phase = Scheduler.Update;
            MonoBehaviour.StartAndUpdate();
            Scheduler.Resume(Scheduler.Normal);
            Scheduler.Resume(Scheduler.EndOfFrame);
            Scheduler.phase = Scheduler.Host;
            Input.EndFrame();
        }

        // Any live object by name, active or not.
        public static GameObject Find(string name)
        {
            foreach (GameObject go in GameObject.all)
            {
                if (go.name == name)
                {
                    return go;
                }
            }
            return null;
        }

        public static void SetKey(KeyCode key, bool down)
        {
            Input.SetKey(key, down);
        }

        public static void SetMouse(Vector3 position, bool down)
        {
            Input.SetMouse(position, down);
        }
    }
}
