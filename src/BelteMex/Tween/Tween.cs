/*
 * Animates a list of components between two four-value vectors. StartTween stops any earlier run
 * and starts a TweenParameter going from 0 to 1 over Duration with no delay. Each frame, Apply
 * receives the eased value and writes it to every target.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BelteMex.Tween
{
    [Serializable]
    public class TweenTarget
    {
        // A RectTransform moves its anchoredPosition (x, y), an Image its color (r, g, b, a),
        // any other Transform its localScale (x, y, z).
        public Component Target;
        public Vector4 From, To;
    }

    public class Tween : MonoBehaviour
    {
        public float Duration = 1f;
        public TweenFunctionType CurveType;
        public LoopType Loop;
        public TweenTarget[] Targets;

        private TweenParameter tp;

        public bool IsPlaying
        {
            get { return tp != null && tp.IsPlaying; }
        }

        public void StartTween()
        {
            StopTween();
            tp = new TweenParameter(this, Duration, Apply, CurveType, null, 0f, Loop, 0f, 1f);
            tp.StartTween();
        }

        public void StopTween()
        {
            if (tp != null)
            {
                tp.StopTween();
            }
        }

        private void Apply(object obj, float t, TweenParameter state)
        {
            foreach (TweenTarget target in Targets)
            {
                Vector4 a = target.From, b = target.To;
                // Unclamped, so back-easing curves can overshoot past From and To; t = 0.5 with
                // From (0, 0) and To (100, 50) gives (50, 25).
                Vector4 v = new Vector4(Mathf.LerpUnclamped(a.x, b.x, t), Mathf.LerpUnclamped(a.y, b.y, t),
                    Mathf.LerpUnclamped(a.z, b.z, t), Mathf.LerpUnclamped(a.w, b.w, t));
                // Tested first because a RectTransform is also a Transform and would otherwise get
                // scaled.
                if (target.Target is RectTransform)
                {
                    ((RectTransform)target.Target).anchoredPosition = new Vector2(v.x, v.y);
                }
                else if (target.Target is Image)
                {
                    ((Image)target.Target).color = new Color(v.x, v.y, v.z, v.w);
                }
                else
                {
                    ((Transform)target.Target).localScale = new Vector3(v.x, v.y, v.z);
                }
            }
        }
    }
}
