/*
 * Tests BelteMex's MouseEventSystem and MouseEventObject by moving the player's cursor frame by
 * frame over a small scene. Build makes the camera with the system, the ball, a pivot and a ground
 * sphere, and wires every event of the ball and the system into log, so tests can check which
 * events fired and in what order. Mouse sets the cursor and runs one frame, so each call is one
 * frame of input. DragRight presses at the screen centre, moves right and releases over three
 * frames. Tests then check where the ball ended up, what the system holds, and how its frame lock
 * and deactivation count behave.
 */
using System.Collections.Generic;
using BelteMex.Operation;
using UnityEngine;
using Xunit;
using EventType = BelteMex.Operation.MouseEventObject.MouseEventType;

namespace Tests
{
    // A camera at the origin looking along +z; a ball of radius 1 at (0, 0, 10) under the screen's centre;
    // a pivot for the turning types; a ground sphere (radius 10 round (0, 0, 30)) for DragOnCollider.
    public class MouseEventTests : LibraryTest
    {
        /// <summary>
        /// Assigned inside the LoadScene builder in Build, so they are valid only after Build
        /// returns.
        /// </summary>
        MouseEventSystem system;
        MouseEventObject ball;
        Transform pivot;
        readonly List<string> log = new List<string>();

        /// <summary>
        /// Screen centre in pixels, the point under which the ball at (0, 0, 10) lies.
        /// </summary>
        static Vector3 Centre
        {
            get { return new Vector3(Player.ScreenWidth / 2f, Player.ScreenHeight / 2f, 0); }
        }

        void Build(EventType type, Vector3 pivotAt)
        {
            LoadScene(() =>
            {
                system = new GameObject("Camera", typeof(Camera), typeof(MouseEventSystem)).GetComponent<MouseEventSystem>();
                ball = new GameObject("Ball", typeof(SphereCollider), typeof(MouseEventObject)).GetComponent<MouseEventObject>();
                ball.transform.position = new Vector3(0, 0, 10);
                ball.GetComponent<SphereCollider>().radius = 1;
                ball.EventType = type;
                pivot = new GameObject("Pivot").transform;
                pivot.position = pivotAt;
                // A Drag moves the ball itself, while the turning types move it around pivot.
                ball.OperationTarget = type == EventType.Drag ? null : pivot;
                SphereCollider ground = new GameObject("Ground", typeof(SphereCollider)).GetComponent<SphereCollider>();
                ground.transform.position = new Vector3(0, 0, 30);
                ground.radius = 10;
                ball.DragSurface = ground;
                // Lets BeforeDrag fire, which shows up as "before" in the log.
                ball.EnableBeforeDrag = true;
                ball.OnMouseDown.AddListener(() => log.Add("down"));
                ball.BeforeDrag.AddListener(() => log.Add("before"));
                ball.OnDrag.AddListener(() => log.Add("drag"));
                ball.OnMouseUp.AddListener(() => log.Add("up"));
                system.OnMouseDown.AddListener(() => log.Add("system down"));
                system.OnMouseUp.AddListener(() => log.Add("system up"));
            });
        }

        static void Mouse(Vector3 at, bool down)
        {
            Player.SetMouse(at, down);
            Player.Frame();
        }

        static void DragRight(float pixels)
        {
            // Three frames: press at the centre, move right by the given pixels while held,
            // release there.
            Vector3 to = Centre + new Vector3(pixels, 0, 0);
            Mouse(Centre, true);
            Mouse(to, true);
            Mouse(to, false);
        }

        // Press, drag and release move the ball in the plane facing the camera, under the cursor.
        [Fact]
        public void Drag_MovesTheObjectUnderTheCursor()
        {
            Build(EventType.Drag, Vector3.zero);

            DragRight(100);

            // the hit point at depth 9 follows the cursor: x = 9 * tan(30°) * 200 / screen height
            float x = 9 * Mathf.Tan(30 * Mathf.Deg2Rad) * 200 / Player.ScreenHeight;
            Assert.True((new Vector3(x, 0, 10) - ball.transform.position).magnitude < 1e-3f, ball.transform.position.ToString());
            // The ball's events come before the system's on press and on release, and BeforeDrag
            // fires once before the first drag event.
            Assert.Equal(new[] { "down", "system down", "before", "drag", "up", "system up" }, log);
            Assert.Null(system.ObjectOnHandle);
        }

        /// <summary>
        /// Rows: RotateAxis around (0, -2, 10), which is 2 below the ball, so it stays at z 10;
        /// RotateShpere around (0, 0, 12), 2 behind the ball, so it turns toward the camera;
        /// DragOnCollider onto the ground sphere of radius 10 round (0, 0, 30), so it sits on that
        /// surface in front of its centre.
        /// </summary>
        [Theory]
        [InlineData(EventType.RotateAxis, 0, -2, 10, 2)]
        [InlineData(EventType.RotateShpere, 0, 0, 12, 2)]
        [InlineData(EventType.DragOnCollider, 0, 0, 30, 10)]
        public void TurningTypes_KeepTheirDistance(EventType type, float x, float y, float z, float distance)
        {
            Vector3 centre = new Vector3(x, y, z);
            Build(type, centre);

            DragRight(100);

            Vector3 at = ball.transform.position;
            Assert.Equal(distance, (at - centre).magnitude, 3);
            // Checks that the ball actually moved with the rightward drag, not just kept its
            // distance.
            Assert.True(at.x > 0.5f, at.ToString());
            if (type == EventType.RotateAxis)
            {
                Assert.Equal(10, at.z, 3);
            }
            else
            {
                Assert.True(at.z < z, at.ToString());
            }
        }

        [Fact]
        public void LockFrame_SkipsFrames_AndIsNotShortened()
        {
            // Of the two locks the longer one stands: frames 1 (release) and 2 (press) are
            // skipped, so the press in frame 4 is the first one taken.
            Build(EventType.Drag, Vector3.zero);
            Player.Frame();
            system.LockFrame(2);
            system.LockFrame(1);

            Mouse(Centre, false);
            Mouse(Centre, true);
            Assert.Null(system.ObjectOnHandle);
            Mouse(Centre, false);
            Mouse(Centre, true);
            Assert.Same(ball, system.ObjectOnHandle);
        }

        [Fact]
        public void Deactive_DropsTheObject_UntilAsManyActives()
        {
            Build(EventType.Drag, Vector3.zero);
            Mouse(Centre, true);
            Assert.Same(ball, system.ObjectOnHandle);

            // Two Deactive calls drop the held ball and the mouse-down state, and presses are
            // ignored while deactivated.
            system.Deactive();
            system.Deactive();
            Assert.Null(system.ObjectOnHandle);
            Assert.False(system.IsMouseDown);
            Mouse(Centre, false);
            Mouse(Centre, true);
            Assert.Null(system.ObjectOnHandle);
            system.Active();
            // One Active does not undo two Deactives, and the third Active leaves the depth at 0
            // rather than below it.
            Assert.False(system.enabled);
            system.Active();
            system.Active();
            Assert.Equal(0, system.DeactiveDepth);
            Mouse(Centre, false);
            Mouse(Centre, true);
            Assert.Same(ball, system.ObjectOnHandle);
        }

        [Fact]
        public void SetHitObject_TakesTheObjectOnlyUnderTheCursor()
        {
            Build(EventType.Drag, Vector3.zero);
            Player.Frame();

            // The cursor 300 px above the centre is off the ball, so SetHitObject does not take
            // it.
            Player.SetMouse(Centre + new Vector3(0, 300, 0), false);
            system.SetHitObject(ball);
            Assert.Null(system.ObjectOnHandle);
            Player.SetMouse(Centre, false);
            // With false the ball is taken without firing OnMouseDown; the offset (0, 0, -1) is
            // the hit point (0, 0, 9) on the ball's front minus its centre (0, 0, 10).
            system.SetHitObject(ball, false);
            Assert.Same(ball, system.ObjectOnHandle);
            Assert.Equal(new Vector3(0, 0, -1), ball.HitOffset);
            Assert.Empty(log);
            system.SetHitObject(ball);
            Assert.Equal(new[] { "down" }, log);
        }

        /// <summary>
        /// Hands back a prepared copy whatever object it is given, so the test knows which object
        /// the drag should switch to.
        /// </summary>
        public class Cloner : MonoBehaviour
        {
            public MouseEventObject Copy;

            public MouseEventObject Clone(MouseEventObject original)
            {
                return Copy;
            }
        }

        [Fact]
        public void OnClone_HandsTheCloneToTheDrag()
        {
            Build(EventType.Drag, Vector3.zero);
            Cloner cloner = new GameObject("Cloner", typeof(Cloner)).GetComponent<Cloner>();
            cloner.Copy = new GameObject("Copy", typeof(MouseEventObject)).GetComponent<MouseEventObject>();
            cloner.Copy.transform.position = new Vector3(5, 0, 10);
            cloner.Copy.EventType = EventType.Drag;
            // OnClone is a method entry pointed at Cloner.Clone by component and method name.
            ball.OnClone.CurrentComponent = cloner;
            ball.OnClone.TargetMethod = "Clone";

            // The press hits the ball, but the copy at (5, 0, 10) is held, with offset (-5, 0, -1)
            // = hit point (0, 0, 9) minus the copy's position.
            Mouse(Centre, true);
            Assert.Same(cloner.Copy, system.ObjectOnHandle);
            Assert.Equal(new Vector3(-5, 0, -1), cloner.Copy.HitOffset);
            Mouse(Centre + new Vector3(100, 0, 0), true);
            Mouse(Centre, false);

            // The drag moves the copy further right while the ball stays put, and the log holds
            // only the system's events because the copy has no listeners.
            Assert.True(cloner.Copy.transform.position.x > 6, cloner.Copy.transform.position.ToString());
            Assert.Equal(new Vector3(0, 0, 10), ball.transform.position);
            Assert.Equal(new[] { "system down", "system up" }, log);
        }
    }
}
