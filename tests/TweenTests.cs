/*
 * Tweens run in quarter-second frames and are checked at known points. The component test starts a
 * Tween over three targets and reads them halfway and at the end. The other tests drive tweens
 * through extension methods on a MonoBehaviour and compare the values that the action callback
 * records, either through the shared Run helper or through a log.
 */
using System.Collections.Generic;
using BelteMex.Tween;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class TweenTests : LibraryTest
    {
        // The Tween component moves a RectTransform, colours an Image and scales any other Transform.
        [Fact]
        public void TweenComponent_RunsItsThreeTargetKinds()
        {
            Tween tween = null;
            RectTransform panel = null;
            Image image = null;
            Transform icon = null;
            LoadScene(() =>
            {
                tween = new GameObject("Tween", typeof(Tween)).GetComponent<Tween>();
                panel = (RectTransform)new GameObject("Panel", typeof(RectTransform)).transform;
                image = new GameObject("Image", typeof(Image)).GetComponent<Image>();
                icon = new GameObject("Icon").transform;
                tween.Duration = 1f;
                // Both ends are Vector4: the panel uses x and y as its position, the image uses
                // all four as RGBA, and the icon uses x, y and z as its scale.
                tween.Targets = new[]
                {
                    new TweenTarget { Target = panel, From = new Vector4(-200, 10, 0, 0), To = new Vector4(0, 30, 0, 0) },
                    new TweenTarget { Target = image, From = new Vector4(1, 1, 1, 0), To = new Vector4(0, 1, 0.5f, 1) },
                    new TweenTarget { Target = icon, From = new Vector4(1, 1, 1, 0), To = new Vector4(2, 3, 4, 0) }
                };
            });
            Player.Step = 0.25f;

            tween.StartTween();
            // Two frames reach t = 0.5, so each value sits midway, e.g. panel x goes from -200 to
            // -100 and image alpha from 0 to 0.5.
            Frames(2);

            Assert.True(tween.IsPlaying);
            Assert.Equal(new Vector2(-100, 20), panel.anchoredPosition);
            Assert.Equal(new Color(0.5f, 1, 0.75f, 0.5f), image.color);
            Assert.Equal(new Vector3(1.5f, 2, 2.5f), icon.localScale);
            // Two more frames end the one-second tween, with every target exactly on its To value.
            Frames(2);
            Assert.False(tween.IsPlaying);
            Assert.Equal(new Vector2(0, 30), panel.anchoredPosition);
            Assert.Equal(new Color(0, 1, 0.5f, 1), image.color);
            Assert.Equal(new Vector3(2, 3, 4), icon.localScale);
        }

        // Values handed to the action: at the start, after each of three quarter-second frames, then the end.
        static List<float> Run(TweenFunctionType curve, LoopType loop, int frames)
        {
            Player.Step = 0.25f;
            MonoBehaviour owner = null;
            LoadScene(() => owner = new GameObject("Owner", typeof(Image)).GetComponent<Image>());
            List<float> values = new List<float>();
            // The action records only t, the eased fraction.
            TweenParameter tp = owner.StartTween(1f, (o, t, s) => values.Add(t), curve, null, 0f, loop);
            Frames(frames);
            tp.StopTween();
            return values;
        }

        /// <summary>
        /// easeOutBack mirrors easeInBack: at 0.25 it is 1 − 0.1825903 = 0.8174097. easeInOutQuad
        /// at 0.25 is 2·0.25² = 0.125.
        /// </summary>
        [Theory]
        [InlineData(TweenFunctionType.linear, 0.25f, 0.5f, 0.75f)]
        [InlineData(TweenFunctionType.easeInBack, -0.0641366f, -0.0876975f, 0.1825903f)]
        [InlineData(TweenFunctionType.easeOutBack, 0.8174097f, 1.0876975f, 1.0641366f)]
        [InlineData(TweenFunctionType.easeOutCubic, 0.578125f, 0.875f, 0.984375f)]
        [InlineData(TweenFunctionType.easeInOutQuad, 0.125f, 0.5f, 0.875f)]
        public void Curves_GivePennersValues(TweenFunctionType curve, float quarter, float half, float threeQuarters)
        {
            // Ten frames run well past the end, so a finished tween must stop adding values and
            // give exactly five.
            List<float> values = Run(curve, LoopType.None, 10);

            Assert.Equal(new[] { 0f, quarter, half, threeQuarters, 1f }, values, Near);
        }

        [Theory]
        [InlineData(LoopType.Loop, new[] { 0f, 0.25f, 0.5f, 0.75f, 0f, 0.25f, 0.5f })]
        [InlineData(LoopType.PingPong, new[] { 0f, 0.25f, 0.5f, 0.75f, 1f, 0.75f, 0.5f })]
        public void Loops_RunOnUntilStopped(LoopType loop, float[] expected)
        {
            // Loop wraps from 1 back to 0, while PingPong reaches 1 and then runs back down; with
            // the start value that makes seven entries.
            List<float> values = Run(TweenFunctionType.linear, loop, 6);
            int count = values.Count;
            // Run has already stopped the tween, so three more frames must add nothing.
            Frames(3);

            Assert.Equal(expected, values, Near);
            Assert.Equal(count, values.Count);
        }

        [Fact]
        public void Delay_PutsOffTheStart_AndTheFinalActionComesOnceAtTheEnd()
        {
            Player.Step = 0.25f;
            MonoBehaviour owner = null;
            LoadScene(() => owner = new GameObject("Owner", typeof(Image)).GetComponent<Image>());
            List<string> log = new List<string>();
            // CreateTween doesn't start the tween, so the start and final actions can be attached
            // first. It runs from 10 to 20 over half a second after a half-second delay, passing
            // "x" as the object.
            TweenParameter tp = owner.CreateTween(0.5f, (o, t, s) => log.Add(o + " " + t), TweenFunctionType.linear, "x", 0.5f, LoopType.None, 10f, 20f);
            tp.StartAction = o => log.Add("start " + o);
            tp.FinalAction = o => log.Add("final " + o);

            tp.StartTween();
            // Only half the delay has passed, so not even the start action has run.
            Frames(1);
            Assert.Empty(log);
            Frames(5);

            // The start action comes before the first value, the midpoint 15 falls one quarter
            // step into the run, and the final action appears once despite the spare frames.
            Assert.Equal(new[] { "start x", "x 10", "x 15", "x 20", "final x" }, log);
            Assert.False(tp.IsPlaying);
        }
    }
}
