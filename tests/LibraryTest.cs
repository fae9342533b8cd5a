using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace Tests
{
    // Base of the library tests: an ad-hoc scene, frames, and the host state put back after each test.
    public abstract class LibraryTest : IDisposable
    {
        const int AdHocScene = 90;
        /// <summary>
        /// Floats count as equal when they differ by less than 1e-4.
        /// </summary>
        protected static readonly IEqualityComparer<float> Near = new FloatNear();

        // Loads a scene made by build, as a scene load does (Awake after the builder).
        protected static void LoadScene(Action build)
        {
            Player.AddScene(AdHocScene, build);
            Player.LoadScene(AdHocScene);
        }

        protected static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Player.Frame();
            }
        }

        // Runs frames until done (web replies come from other threads), for at most the given real seconds.
        protected static bool FramesUntil(Func<bool> done, double seconds = 10)
        {
            Stopwatch clock = Stopwatch.StartNew();
            // Bounded by wall time, not frame count. The sleep gives reply threads time to run.
            while (!done() && clock.Elapsed.TotalSeconds < seconds)
            {
                Player.Frame();
                Thread.Sleep(2);
            }
            // Checked once more, so a reply that lands on the deadline still counts. Gives false
            // on timeout.
            return done();
        }

        public void Dispose()
        {
            Player.Step = 0.02f;
            Player.SetMouse(Vector3.zero, false);
            // These are the keys the version test holds. Any other key a test sets must be
            // released here too.
            foreach (KeyCode key in new[] { KeyCode.LeftControl, KeyCode.W, KeyCode.LeftArrow })
            {
                Player.SetKey(key, false);
            }
            // An empty scene and a frame clear the objects the test built.
            LoadScene(() => { });
            Player.Frame();
        }

        class FloatNear : IEqualityComparer<float>
        {
            public bool Equals(float a, float b)
            {
                return Math.Abs(a - b) < 1e-4f;
            }

            public int GetHashCode(float f)
            {
                // Constant, so values within the tolerance never hash apart.
                return 0;
            }
        }
    }
}
