/*
 * Runs each tween in a coroutine tagged with a generation number. StartTween stops any earlier
 * run, which bumps runs, and then starts Run with the new value; after each call out, Run compares
 * its tag with runs. A tween with LoopType.None ends by passing exactly `to`, clearing IsPlaying
 * and calling FinalAction, while a looping one runs until stopped.
 */
using System;
using System.Collections;
using UnityEngine;

namespace BelteMex.Tween
{
    // A value t running from `from` to `to` over the duration, handed to the action every frame
    // by a coroutine of its owner. CurveType, StartAction and FinalAction may be set after StartTween.
    public class TweenParameter
    {
        public TweenFunctionType CurveType;
        public Action<object> StartAction;
        public Action<object> FinalAction;

        private readonly MonoBehaviour owner;
        private readonly Action<object, float, TweenParameter> action;
        private readonly object obj;
        private readonly float duration, delay, from, to;
        private readonly LoopType loop;
        private IEnumerator routine;
        private int runs;

        public TweenParameter(MonoBehaviour owner, float duration, Action<object, float, TweenParameter> action,
            TweenFunctionType curve, object obj, float delay, LoopType loop, float from, float to)
        {
            this.owner = owner;
            this.duration = duration;
            this.action = action;
            CurveType = curve;
            this.obj = obj;
            this.delay = delay;
            this.loop = loop;
            this.from = from;
            this.to = to;
        }

        public bool IsPlaying { get; private set; }

        public void StartTween()
        {
            StopTween();
            IsPlaying = true;
            routine = Run(runs);
            // Unity runs the coroutine up to its first yield inside this call, so with no delay
            // the action already sees `from` before StartTween returns.
            owner.StartCoroutine(routine);
        }

        public void StopTween()
        {
            // A run that sees runs changed after calling out has been stopped or restarted and ends.
            runs++;
            IsPlaying = false;
            if (routine != null)
            {
                owner.StopCoroutine(routine);
                routine = null;
            }
        }

        private IEnumerator Run(int run)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }
            if (StartAction != null)
            {
                StartAction(obj);
                if (run != runs)
                {
                    yield break;
                }
            }
            float elapsed = 0f;
            // With None the loop ends once elapsed reaches duration, and a zero duration goes
            // straight to the final call; Loop and PingPong never leave the loop.
            while (loop != LoopType.None || elapsed < duration)
            {
                float p = elapsed / duration;
                if (loop == LoopType.Loop)
                {
                    // With duration 1 and 2.3 s elapsed, p is 0.3.
                    p %= 1f;
                }
                else if (loop == LoopType.PingPong)
                {
                    p %= 2f;
                    if (p > 1f)
                    {
                        // A two-duration cycle that runs up and then back down: at 1.25 durations
                        // p is 0.75.
                        p = 2f - p;
                    }
                }
                // CurveType is read every frame, so a change applies on the next frame; with from
                // 0, to 10 and linear p 0.5, the action gets 5.
                action(obj, from + (to - from) * Ease(CurveType, p), this);
                if (run != runs)
                {
                    yield break;
                }
                yield return null;
                // Time is added after the frame, so the first call has p 0 and the last may fall
                // short of 1 before the exact final call.
                elapsed += Time.deltaTime;
            }
            action(obj, to, this);
            if (run != runs)
            {
                yield break;
            }
            // Cleared before FinalAction, so a FinalAction that starts the tween again does not
            // stop the coroutine that is calling it.
            IsPlaying = false;
            routine = null;
            if (FinalAction != null)
            {
                FinalAction(obj);
            }
        }

        // Robert Penner's easing equations on t in [0, 1].
        private static float Ease(TweenFunctionType type, float t)
        {
            // Every curve gives 0 at t = 0 and 1 at t = 1; s makes the back curves overshoot, e.g.
            // easeInBack at 0.5 gives about -0.088, while easeOutCubic at 0.5 gives 0.875.
            const float s = 1.70158f;
            switch (type)
            {
                case TweenFunctionType.easeInBack:
                    return t * t * ((s + 1f) * t - s);
                case TweenFunctionType.easeOutBack:
                    t -= 1f;
                    return t * t * ((s + 1f) * t + s) + 1f;
                case TweenFunctionType.easeOutCubic:
                    t -= 1f;
                    return t * t * t + 1f;
                case TweenFunctionType.easeInOutQuad:
                    return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                default:
                    return t;
            }
        }
    }
}
