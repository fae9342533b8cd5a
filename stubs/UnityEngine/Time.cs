// Stand-in for Unity's UnityEngine.Time (the engine is not rebuilt): game time advances by Player.Step per
// frame; realtimeSinceStartup is the real clock.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        internal static int frame;
        internal static double now;
        static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float time
        {
            get { return (float)now; }
        }

        public static float deltaTime
        {
            get { return Player.Step; }
        }

        public static float fixedDeltaTime
        {
            get { return Player.Step; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)clock.Elapsed.TotalSeconds; }
        }

        internal static void Advance()
        {
            frame++;
            now += Player.Step;
        }
    }
}
