// Stand-in for Unity's coroutines (the engine is not rebuilt): the yield instructions and the scheduler that
// resumes coroutines at their place in the frame (see Player.Frame).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    // As Unity's: an IEnumerator, run as a nested coroutine that waits a frame while keepWaiting.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !predicate(); }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
        internal Coroutine child;
        internal object wait;
        internal int waitFrame, waitPhase;
        internal double resumeAt;
        internal bool running, stopped, finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool Done
        {
            get { return stopped || finished; }
        }
    }

    internal static class Scheduler
    {
        internal const int Host = 0, Fixed = 1, Update = 2, Normal = 3, EndOfFrame = 4;
        internal static int phase;
        static readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine(owner, routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (ReferenceEquals(c.owner, owner) && c.routine == routine && routine != null)
                {
                    Stop(c);
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (ReferenceEquals(c.owner, owner))
                {
                    Stop(c);
                }
            }
        }

        static void Stop(Coroutine c)
        {
            if (c.Done)
            {
                return;
            }
            c.stopped = true;
            if (c.child != null)
            {
                Stop(c.child);
            }
        }

        // Resumes, in start order, the coroutines whose yield value is due at this phase of the frame.
        internal static void Resume(int framePhase)
        {
            phase = framePhase;
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.Done && !c.running && Due(c))
                {
                    Step(c);
                }
            }
            coroutines.RemoveAll(c => c.Done);
        }

        static bool Due(Coroutine c)
        {
            bool earlierFrame = c.waitFrame < Time.frame;
            if (c.wait is Coroutine)
            {
                return false;
            }
            if (c.wait is WaitForFixedUpdate)
            {
                // Here each frame has exactly one Fixed phase, and this resumes only there, in a
                // frame after the yield; Unity resumes it after the next fixed step, and a Unity
                // frame can hold no fixed step or several.
                return phase == Fixed && earlierFrame;
            }
            if (c.wait is WaitForEndOfFrame)
            {
                return phase == EndOfFrame && (earlierFrame || c.waitPhase < EndOfFrame);
            }
            if (phase != Normal || !earlierFrame)
            {
                return false;
            }
            if (c.wait is WaitForSeconds)
            {
                return Time.now + 1e-6 >= c.resumeAt;
            }
            if (c.wait is AsyncOperation)
            {
                return ((AsyncOperation)c.wait).isDone;
            }
            return true;
        }

        // Runs the coroutine to its next yield; a yielded IEnumerator runs as a child coroutine, and the
        // coroutine waiting on a child (or on a Coroutine) goes on at once when that one ends.
        static void Step(Coroutine c)
        {
            c.running = true;
            while (!c.Done)
            {
                bool more;
                try
                {
                    more = c.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.stopped = true;
                    break;
                }
                if (c.Done)
                {
                    break;
                }
                if (!more)
                {
                    c.finished = true;
                    break;
                }
                object value = c.routine.Current;
                c.waitFrame = Time.frame;
                c.waitPhase = phase;
                if (value is WaitForSeconds)
                {
                    c.resumeAt = Time.now + ((WaitForSeconds)value).seconds;
                }
                if (value is IEnumerator)
                {
                    c.child = Start(c.owner, (IEnumerator)value);
                    value = c.child;
                }
                c.wait = value;
                Coroutine other = value as Coroutine;
                if (other == null)
                {
                    break;
                }
                if (!other.finished)
                {
                    other.waiters.Add(c);
                    break;
                }
                c.child = null;
            }
            c.running = false;
            if (c.finished)
            {
                foreach (Coroutine waiter in c.waiters.ToArray())
                {
                    if (!waiter.Done && !waiter.running && waiter.wait == c)
                    {
                        waiter.child = null;
                        Step(waiter);
                    }
                }
            }
        }
    }
}
