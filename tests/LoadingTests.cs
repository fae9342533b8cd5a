using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // Scene 0's LoadingSence (and the AR scene's Control for escape).
    public class LoadingTests : SceneTest
    {
        // The job's own entry, LoadSec (the licence check itself can't pass here).
        [Fact]
        public void LoadSecFillsTheBar_CoversAndLoadsTheARScene()
        {
            StartLoading();
            Image bar = Get<Image>("LoadPanel");
            Text percent = Get<Text>("Percent");
            CanvasGroup cover = Get<CanvasGroup>("BlackCover");
            // LoadSec is called directly because the licence check can never approve here.
            Get<LoadingSence>("Loading").LoadSec();
            Assert.True(Find("LoadingObject").activeSelf);
            float last = 0;
            bool rising = true;
            // The loop is capped at 1000 frames, so a stuck load fails the asserts instead of
            // hanging.
            for (int n = 0; n < 1000 && Find("Main") == null; n++)
            {
                Host.Frame();
                // The bar must never go backwards on any frame.
                rising &= bar.fillAmount >= last;
                last = bar.fillAmount;
            }
            Assert.True(rising);
            Assert.Equal(1f, last);
            Assert.Equal("100", percent.text);
            Assert.Equal(1f, cover.alpha);
            Assert.NotNull(Find("Main"));
            // The AR scene replaces scene 0, so the licence object is gone.
            Assert.Null(Find("Licence"));
        }

        // The background keeps covering the screen: scaled from the aspect, held to 1..3 times.
        [Theory]
        [InlineData(1280, 720, 30)]
        [InlineData(1024, 768, 40)]
        [InlineData(2560, 1080, 30)]
        [InlineData(720, 1280, 90)]
        public void Background_FitsTheScreenInAwake(int width, int height, float scale)
        {
            // The cases fit a scale of 30 at 16:9. 4:3 gives 30 × (16/9)/(4/3) = 40. 21:9 would
            // give 0.75 and is held at 1, so 30. 9:16 would give about 3.16 and is held at 3, so
            // 90.
            Player.ScreenWidth = width;
            Player.ScreenHeight = height;
            StartLoading();
            Vector3 s = Find("BG").transform.localScale;
            Assert.Equal(scale, s.x, 3);
            Assert.Equal(scale, s.y, 3);
        }

        [Fact]
        public void Point_FollowsTheScanner()
        {
            StartLoading();
            Run("wait 0.1", "click QR", "wait 0.1");
            Assert.True(Find("Point").activeSelf);
            Run("scan ABC", "wait 0.1");
            Assert.False(Find("Point").activeSelf);
        }

        // Once: the hint fades in and out, no quit; again while it shows: quit. In both scenes.
        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void EscapeShowsTheHint_TwiceQuits(int scene)
        {
            Host.Start(scene);
            CanvasGroup hint = Get<CanvasGroup>("QuitHint");
            // After 0.5 s the hint is fully in, and 1.5 s later it has faded out.
            Run("key Escape", "wait 0.5");
            Assert.Equal(1f, hint.alpha);
            Run("wait 1.5");
            Assert.Equal(0f, hint.alpha);
            Assert.False(Player.HasQuit);
            // The second Escape comes 0.3 s after the first, while the hint still shows, so it
            // quits.
            Run("key Escape", "wait 0.3", "key Escape");
            Assert.True(Player.HasQuit);
        }
    }
}
