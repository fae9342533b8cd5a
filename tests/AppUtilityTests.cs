using System.Collections.Generic;
using BelteMex;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class AppUtilityTests : LibraryTest
    {
        // An installed app is launched; a missing one gives false and launches nothing.
        [Fact]
        public void InvokeApp_LaunchesOnlyInstalledApps()
        {
            AndroidDevice.Installed.Add("tw.lesson.quiz");
            // Launched may already hold entries, so its count is kept both to find this test's
            // launch and to cut the list back afterwards.
            int launched = AndroidDevice.Launched.Count;
            try
            {
                Assert.False(AppUtility.InvokeApp("tw.lesson.missing"));
                Assert.Equal(launched, AndroidDevice.Launched.Count);
                Assert.True(AppUtility.InvokeApp("tw.lesson.quiz"));
                Assert.Equal("tw.lesson.quiz", AndroidDevice.Launched[launched]);
            }
            finally
            {
                AndroidDevice.Installed.Remove("tw.lesson.quiz");
                AndroidDevice.Launched.RemoveRange(launched, AndroidDevice.Launched.Count - launched);
            }
        }

        // The version shows (and the GUILayer turns on) only while Ctrl, W and Left are all held.
        [Fact]
        public void ShowVersion_OnlyWithCtrlWLeftHeld()
        {
            GUILayer layer = null;
            LoadScene(() => layer = new GameObject("Camera", typeof(GUILayer)).GetComponent<GUILayer>());
            // The layer is disabled and the last text area cleared first, so the assertions show
            // what ShowVersion itself did.
            layer.enabled = false;
            GUI.LastTextArea = null;
            Player.SetKey(KeyCode.LeftControl, true);
            Player.SetKey(KeyCode.W, true);
            // Each key change is followed by Player.Frame before ShowVersion runs. With Ctrl and W
            // but no Left, nothing shows and the layer stays off.
            Player.Frame();

            AppUtility.ShowVersion();
            Assert.Null(GUI.LastTextArea);
            Assert.False(layer.enabled);
            Player.SetKey(KeyCode.LeftArrow, true);
            Player.Frame();
            AppUtility.ShowVersion();

            Assert.Equal(Application.unityVersion, GUI.LastTextArea);
            Assert.True(layer.enabled);
        }

        // Hue sectors -1..6 (mid-sector, S = V = 1), then grey for S = 0 and black for V = 0.
        [Theory]
        [InlineData(-1f / 12, 1, 1, 1, 0, 0.5f)]
        [InlineData(1f / 12, 1, 1, 1, 0.5f, 0)]
        [InlineData(3f / 12, 1, 1, 0.5f, 1, 0)]
        [InlineData(5f / 12, 1, 1, 0, 1, 0.5f)]
        [InlineData(7f / 12, 1, 1, 0, 0.5f, 1)]
        [InlineData(9f / 12, 1, 1, 0.5f, 0, 1)]
        [InlineData(11f / 12, 1, 1, 1, 0, 0.5f)]
        [InlineData(13f / 12, 1, 1, 1, 0.5f, 0)]
        [InlineData(0.3f, 0, 0.4f, 0.4f, 0.4f, 0.4f)]
        [InlineData(0.3f, 1, 0, 0, 0, 0)]
        public void HSVToRGB_EachSector(float h, float s, float v, float r, float g, float b)
        {
            // A hue of 1/12 lies midway in the first sixth, giving red 1, green 0.5 and blue 0.
            // Since -1/12 gives what 11/12 does and 13/12 what 1/12 does, the hue wraps around 1.
            // Alpha is 1 in every case.
            Color c = AppUtility.HSVToRGB(h, s, v);
            Assert.Equal(new[] { r, g, b, 1f }, new[] { c.r, c.g, c.b, c.a }, Near);
        }

        [Theory]
        [InlineData("a/b/c.txt", "a/b")]
        [InlineData("a\\b", "a")]
        [InlineData("a/b/", "a")]
        [InlineData("file", "")]
        [InlineData("/", "/")]
        [InlineData("C:/", "C:/")]
        [InlineData("http://host/page", "http://host")]
        [InlineData("http://host", "http://host")]
        public void GetParentFolder_Cases(string path, string parent)
        {
            // The cases show a trailing separator dropped before the last part ("a/b/" gives "a"),
            // both slash kinds, "" for a bare name, the roots "/" and "C:/" kept whole, and a URL
            // stopping at its host.
            Assert.Equal(parent, AppUtility.GetParentFolder(path));
        }

        [Theory]
        [InlineData("Lab12", 12)]
        [InlineData("Page007", 7)]
        [InlineData("12a", 0)]
        [InlineData("", 0)]
        public void GetEndOfNumber_Cases(string input, int number)
        {
            // Only digits at the end count: "Page007" gives 7, "12a" gives 0 because it ends in a
            // letter, and an empty string gives 0.
            Assert.Equal(number, AppUtility.GetEndOfNumber(input));
        }

        [Fact]
        public void Change_And_LookAt2D()
        {
            Assert.Equal(new Vector2(5, 2), AppUtility.ChangeX(new Vector2(1, 2), 5));
            Assert.Equal(new Vector2(1, 5), AppUtility.ChangeY(new Vector2(1, 2), 5));
            Assert.Equal(new Vector3(7, 8, 3), AppUtility.ChangeXY(new Vector3(1, 2, 3), new Vector2(7, 8)));
            Transform arrow = new GameObject("Arrow").transform;
            arrow.localPosition = new Vector3(1, 1, 5);

            // From (1, 1) to (2, 2) the direction is (1, 1), which is 45 degrees, plus an offset
            // of 0. To (0, 1) it is (-1, 0), which is 180 degrees, and the offset -90 makes 90.
            AppUtility.LookAt2D(arrow, new Vector2(2, 2), 0);
            Assert.Equal(45, arrow.localEulerAngles.z, 3);
            AppUtility.LookAt2D(arrow, new Vector2(0, 1), -90);
            Assert.Equal(90, arrow.localEulerAngles.z, 3);
        }

        /// <summary>
        /// Test component with public fields of several kinds and a private field set only through
        /// Hide, so a copy shows whether private fields were taken.
        /// </summary>
        public class Settings : MonoBehaviour
        {
            public float Speed;
            public Transform Target;
            public string Title;
            public int[] Steps;
            public List<string> Names;
            private int hidden;

            public int Hidden
            {
                get { return hidden; }
            }

            public void Hide(int value)
            {
                hidden = value;
            }
        }

        [Fact]
        public void CopyComponent_CopiesObjectAndValueFields_OptionallyPrivateAndProperties()
        {
            Settings source = null;
            GameObject other = null;
            LoadScene(() =>
            {
                source = new GameObject("Source", typeof(Settings)).GetComponent<Settings>();
                other = new GameObject("Other");
            });
            source.Speed = 2;
            source.Target = source.transform;
            source.Hide(7);
            source.Title = "Wukong";
            source.Steps = new[] { 1, 2 };
            source.Names = new List<string> { "Solar" };
            // The source is disabled so that the copy's enabled shows whether properties were
            // copied.
            source.enabled = false;

            // A plain copy takes the public fields but not hidden or enabled: the Target reference
            // is shared, and the array and the list come as new ones with equal contents. Asked
            // again with two true flags, it returns the Settings already on other, now with hidden
            // 7 and enabled false. Copying onto the source's own object adds a second Settings.
            Settings copy = AppUtility.CopyComponent(source, other);
            Assert.Equal(new object[] { 2f, source.transform, 0, true }, new object[] { copy.Speed, copy.Target, copy.Hidden, copy.enabled });
            Assert.Equal("Wukong", copy.Title);
            Assert.Equal(source.Steps, copy.Steps);
            Assert.NotSame(source.Steps, copy.Steps);
            Assert.Equal(source.Names, copy.Names);
            Assert.NotSame(source.Names, copy.Names);
            Assert.Same(copy, AppUtility.CopyComponent(source, other, true, true));
            Assert.Equal(new object[] { 7, false, other }, new object[] { copy.Hidden, copy.enabled, copy.gameObject });
            Assert.NotSame(source, AppUtility.CopyComponent(source, source.gameObject));
            Assert.Equal(2, source.GetComponents<Settings>().Length);
        }
    }
}
