/*
 * Extension methods that create a TweenParameter owned by a MonoBehaviour. CreateTween fills in
 * defaults of a linear curve, no delay, no looping and a 0 to 1 range, and starts the tween only
 * when startNow is set; StartTween is CreateTween with startNow true. The returned object is the
 * handle for StopTween.
 */
using System;
using UnityEngine;

namespace BelteMex.Tween
{
    public static class TweenParameterExtension
    {
        public static TweenParameter CreateTween(this MonoBehaviour owner, float duration,
            Action<object, float, TweenParameter> action, TweenFunctionType curve = TweenFunctionType.linear,
            object obj = null, float delay = 0f, LoopType loop = LoopType.None, float from = 0f, float to = 1f,
            bool startNow = false)
        {
            TweenParameter tp = new TweenParameter(owner, duration, action, curve, obj, delay, loop, from, to);
            if (startNow)
            {
                tp.StartTween();
            }
            return tp;
        }

        public static TweenParameter StartTween(this MonoBehaviour owner, float duration,
            Action<object, float, TweenParameter> action, TweenFunctionType curve = TweenFunctionType.linear,
            object obj = null, float delay = 0f, LoopType loop = LoopType.None, float from = 0f, float to = 1f)
        {
            return CreateTween(owner, duration, action, curve, obj, delay, loop, from, to, true);
        }
    }
}
