/*
 * Prepares each scene test with its own data folder and web server, points the example's scenes at
 * that server, and undoes all of it in Dispose. StartLoading loads scene 0 through Host and
 * subscribes to the ValidateController on "Licence". Tests must call it before reading Check, or
 * before expecting anything in Dialogs. FramesUntil and DialogsUntil advance frames until a
 * condition holds, the player quits, or about ten real seconds pass. Dispose puts back the
 * platform, screen size, touches and ValidateController's static flags, loads an empty scene so
 * nothing from this test survives, and deletes the data folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DELTA;
using Example;
using Stubs;
using UnityEngine;

namespace Tests
{
    // Base of the scene tests: a fresh data folder and licence server, the example's scenes, the dialogs shown.
    public abstract class SceneTest : IDisposable
    {
        /// <summary>
        /// Made per test with Scenes.AesKey; tests may dispose it early, and Dispose here disposes
        /// it again.
        /// </summary>
        protected readonly WebServer Server = new WebServer(Scenes.AesKey);
        protected readonly List<string> Dialogs = new List<string>();
        protected ValidateController Check;

        protected SceneTest()
        {
            // A new folder per test, so one test's record files never reach the next.
            Player.DataPath = Path.Combine(Path.GetTempPath(), "scene-test-" + Guid.NewGuid().ToString("N"));
            Player.HasQuit = false;
            Scenes.ServerUrl = Server.Url;
        }

        // Scene 0 loaded (Awake done, Start not yet), its licence dialogs recorded as "Action Code Box".
        protected void StartLoading()
        {
            Host.Start(0);
            Check = Get<ValidateController>("Licence");
            Check.OnEvent.AddListener((action, code, box) => Dialogs.Add(action + " " + code + " " + box));
        }

        protected static T Get<T>(string name) where T : Component
        {
            return Player.Find(name).GetComponent<T>();
        }

        protected static GameObject Find(string name)
        {
            return Player.Find(name);
        }

        protected static void Run(params string[] lines)
        {
            foreach (string line in lines)
            {
                Host.Run(line);
            }
        }

        // Frames until done (web replies come from other threads), for at most a few real seconds.
        protected static bool FramesUntil(Func<bool> done)
        {
            Stopwatch clock = Stopwatch.StartNew();
            // Quitting also ends the wait, because after a quit no further dialog can come.
            while (!done() && !Player.HasQuit && clock.Elapsed.TotalSeconds < 10)
            {
                Host.Frame();
                Thread.Sleep(1);
            }
            // Checked once more since the loop may have ended on a quit or the timeout.
            return done();
        }

        protected bool DialogsUntil(int count)
        {
            return FramesUntil(() => Dialogs.Count >= count);
        }

        public void Dispose()
        {
            Server.Dispose();
            Player.Platform = RuntimePlatform.LinuxPlayer;
            Player.ScreenWidth = 1280;
            Player.ScreenHeight = 720;
            Player.Touches = new Touch[0];
            ValidateController.Expiration_iOS = false;
            ValidateController.ValiateIsIncorrect = false;
            // Loading an empty scene removes this test's objects before the next test builds its
            // own.
            Player.AddScene(91, () => { });
            Player.LoadScene(91);
            Player.HasQuit = false;
            if (Directory.Exists(Player.DataPath))
            {
                Directory.Delete(Player.DataPath, true);
            }
        }
    }
}
