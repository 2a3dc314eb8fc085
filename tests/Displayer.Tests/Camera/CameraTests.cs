/*
 * Checks the guideline camera controller in an editable display session. It covers focus fitting
 * for each view and fit scheme in both projections, the field of view in flat and standard views,
 * and mouse and key navigation. It also covers the camera's stillness after shortcuts and tool
 * choice, view transitions, waypoint commands and playback, and the grid and background keys.
 * Input is driven through session.Host.Do command strings: "mouse x y" with an optional down, up
 * or click and button, "key ..." and "frames n". Positions and angles are compared with the Near
 * helpers within tolerances. Most tests end by asserting that the engine loop recorded no
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Displayer.Tests.Commands;
using Displayer.Tests.Display;
using LORREDOR.Displayer.Commands;
using LORREDOR.UI.Interface;
using UnityEngine;
using Xunit;
using Fit = CameraController.FocusFitScheme;
using View = CameraController.ViewOrientation;

namespace Displayer.Tests.Cameras
{
    /// <summary>
    /// The editor's camera on a guideline opened in the display: views, field of view, navigation, waypoints, grid and background.
    /// </summary>
    [Collection("Engine")]
    public class CameraTests
    {
        /// <summary>
        /// This cast throws if the main camera controller is not a guideline controller.
        /// </summary>
        private static GuidelineCameraController Main => (GuidelineCameraController)CameraController.Main;

        private static Transform CameraTransform => Main.transform;

        /// <summary>The editable display on the guideline, once the camera has come to its first view.</summary>
        private static DisplaySession Open()
        {
            // The test waits for the opening transition to end, so the positions read afterwards
            // are settled.
            DisplaySession session = SceneItems.OpenEditable();
            DisplaySession.RunUntil(() => !Main.IsInTransition());
            return session;
        }

        /// <summary>The viewport box (min, max) of the scene's visible nodes.</summary>
        private static (Vector3 min, Vector3 max) SceneInViewport()
        {
            // The bounds start at the extremes, so the first corner replaces them.
            var min = Vector3.one * float.MaxValue;
            var max = Vector3.one * float.MinValue;
            foreach (Node node in SceneManager.GetInstance().GetRootNode().Children)
            {
                Vector3 c = node.HierarchyAABB.Center, e = node.HierarchyAABB.Extents;
                // The bits of i pick the corner: bit 0 for x, bit 1 for y, bit 2 for z. Each bit
                // becomes -1 or +1 through ×2−1; for example, i = 5 gives (1,0,1), then (1,−1,1),
                // so the corner is c + (ex, −ey, ez). Viewport z is the distance in front of the
                // camera.
                for (int i = 0; i < 8; i++)
                {
                    Vector3 p = Main.Camera.WorldToViewportPoint(c + Vector3.Scale(e, new Vector3(i & 1, (i >> 1) & 1, i >> 2) * 2 - Vector3.one));
                    min = Vector3.Min(min, p);
                    max = Vector3.Max(max, p);
                }
            }
            return (min, max);
        }

        private static void Near(Vector3 expected, Vector3 actual, string what = "", float tolerance = 1e-3f)
        {
            // Vectors are equal when their Euclidean distance is under the tolerance, 1e-3 by
            // default.
            Assert.True(Vector3.Distance(expected, actual) < tolerance, what + ": expected " + expected + ", got " + actual);
        }

        private static void Near(float expected, float actual, string what, float tolerance = 1e-3f)
        {
            // Scalars are equal when their absolute difference is under the tolerance.
            Assert.True(Mathf.Abs(expected - actual) < tolerance, what + ": expected " + expected + ", got " + actual);
        }

        [Fact]
        public void FocusFitsTheSceneFromEachViewWithEachFitScheme()
        {
            using var session = Open();
            // The forward vector each view must give: Left looks along +x, Right along −x, Top
            // straight down, and Custom is pitch 45° with yaw 45°.
            var views = new (View view, Vector3 forward)[]
            {
                (View.Front, Vector3.forward), (View.Back, Vector3.back), (View.Left, Vector3.right),
                (View.Right, Vector3.left), (View.Top, Vector3.down), (View.Custom, Quaternion.Euler(45, 45, 0) * Vector3.forward)
            };
            foreach (bool orthographic in new[] { false, true })
            {
                Main.Camera.orthographic = orthographic;
                foreach ((View view, Vector3 forward) in views)
                {
                    // The AutoFitInsideUI scheme is left out for the orthographic camera.
                    foreach (Fit fit in Enum.GetValues<Fit>().Where(f => !orthographic || f != Fit.AutoFitInsideUI))
                    {
                        string what = (orthographic ? "orthographic " : "perspective ") + view + " " + fit;
                        Main.FocusOnScene(view, false, fit);

                        Near(forward, CameraTransform.forward, what);
                        (Vector3 min, Vector3 max) = SceneInViewport();
                        // A side fits when the box's viewport span is 0 to 1 within 1e-3. Inside
                        // allows 1e-3 of slack on each edge and needs the whole box in front of
                        // the camera (z > 0).
                        bool fitsWidth = Mathf.Abs(min.x) < 1e-3f && Mathf.Abs(max.x - 1) < 1e-3f;
                        bool fitsHeight = Mathf.Abs(min.y) < 1e-3f && Mathf.Abs(max.y - 1) < 1e-3f;
                        bool inside = min.x > -1e-3f && min.y > -1e-3f && max.x < 1.001f && max.y < 1.001f && min.z > 0;
                        if (!orthographic)
                        {
                            // In perspective, the only demand is that the scene is inside and
                            // fills more than 0.85 of the viewport along its larger side.
                            Assert.True(inside && Mathf.Max(max.x - min.x, max.y - min.y) > 0.85f, what + ": " + min + " " + max);
                        }
                        else if (fit == Fit.AutoFit)
                        {
                            // An orthographic AutoFit must stay inside and touch both edges along
                            // at least one axis.
                            Assert.True(inside && (fitsWidth || fitsHeight), what + ": " + min + " " + max);
                        }
                        else
                        {
                            // The horizontal schemes must fill the width, and the vertical ones
                            // the height. The bottom schemes put the box's bottom at viewport y 0,
                            // and the others centre it at 0.5.
                            bool horizontally = fit == Fit.FitHorizontally || fit == Fit.FitHorizontallyBottom;
                            bool bottom = fit == Fit.FitHorizontallyBottom || fit == Fit.FitVerticallyBottom;
                            Assert.True(horizontally ? fitsWidth : fitsHeight, what + ": " + min + " " + max);
                            Near(bottom ? 0 : 0.5f, bottom ? min.y : (min.y + max.y) / 2, what);
                        }
                    }
                }
            }
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void FlatAndStandardViewsKeepTheSceneSizeAndSetTheFieldOfView()
        {
            using var session = Open();
            // The mouse rests at the viewport centre, so the hover pick point lies on the view
            // axis.
            session.Host.Do("mouse 960 540");
            // from the viewport centre on the near plane to the scene, along the view
            Func<float> distance = () =>
            {
                session.Host.Do("frames 1");
                return Vector3.Distance(SceneItems.Manipulations.GetMouseHoverPickInfo().pickPoint, CameraTransform.position) - Main.Camera.nearClipPlane;
            };
            // The tangent of half an angle. Keeping the same visible width needs a distance
            // proportional to 1/tan(fov/2). For example, going from 10° to 2° multiplies the
            // distance by tan 5°/tan 1°, about 0.0875/0.0175 ≈ 5.01.
            Func<float, float> tan = degrees => Mathf.Tan(degrees * 0.5f * Mathf.Deg2Rad);
            Main.FocusOnScene(View.Front, false);
            Main.HorizontalFov = 10;
            float start = distance();

            Main.SetFlatView(true);
            Assert.True(Main.IsInFlatView());
            // The expected distances imply a horizontal field of view of 2° in flat view and 60°
            // in standard view.
            Near(start * tan(10) / tan(2), distance(), "flat", 1e-2f);

            Main.SetStandardView(true);
            Assert.True(Main.IsInStandardView());
            Near(start * tan(10) / tan(60), distance(), "standard", 1e-2f);
            Main.FocusOnScene(View.Front, false);
            Main.SetFlatView(true);
            // After a fresh front focus, flat view must stop at 0.95 of the far clip plane instead
            // of backing further away.
            Near(0.95f * Main.Camera.farClipPlane, distance(), "far limit", 1e-2f);

            // A percentage of 2 must give 135° horizontally. The vertical angle is
            // 2·atan(tan(h/2)/aspect); with a 16/9 aspect, tan 67.5° = 2.414, and 2.414/1.778 =
            // 1.358, so the result is about 107.3°.
            Main.HorizontalFovPercentage = 2;
            Near(135, Main.HorizontalFov, "widest");
            Near(2 * Mathf.Atan(tan(135) / Main.Camera.aspect) * Mathf.Rad2Deg, Main.Camera.fieldOfView, "vertical");
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void OrbitPanZoomAndWalkFollowTheMouseAndTheKeys()
        {
            using var session = Open();
            Player.Host host = session.Host;
            Main.FocusOnScene(View.Front, false);
            Vector3 start = CameraTransform.position;
            host.Do("mouse 960 540");
            // The point under the centre is the pivot for orbit and zoom, and the anchor for pan.
            Vector3 target = SceneItems.Manipulations.GetMouseHoverPickInfo().pickPoint;

            // O is orbit: a 100-px drag to the right must turn the view by 10° and keep its
            // distance to the target.
            host.Do("key O");
            host.Do("mouse 960 540 down");
            host.Do("mouse 1060 540");
            host.Do("mouse 1060 540 up");
            Near(10, Vector3.Angle(Vector3.forward, CameraTransform.forward), "orbit yaw");
            Near(Vector3.Distance(start, target), Vector3.Distance(CameraTransform.position, target), "orbit radius");

            Main.FocusOnScene(View.Front, false);
            // P is pan: the target must follow the mouse to (1060, 600) within half a pixel.
            host.Do("key P");
            host.Do("mouse 960 540 down");
            host.Do("mouse 1060 600");
            host.Do("mouse 1060 600 up");
            Near(new Vector3(1060, 600, 0), Vector3.Scale(Main.Camera.WorldToScreenPoint(target), new Vector3(1, 1, 0)), "pan", 0.5f);
            Vector3 panned = CameraTransform.position;
            // A pan drag that starts over empty screen must leave the camera where it is.
            host.Do("mouse 5 5 down");
            host.Do("mouse 105 5");
            host.Do("mouse 105 5 up");
            Near(panned, CameraTransform.position, "pan started over nothing");

            Main.FocusOnScene(View.Front, false);
            // Z is zoom: a 20-px drag down must move the camera 20% of the way to the target.
            host.Do("key Z");
            host.Do("mouse 960 540 down");
            host.Do("mouse 960 560");
            host.Do("mouse 960 560 up");
            Near(Vector3.Lerp(start, target, 0.2f), CameraTransform.position, "zoom");

            Main.FocusOnScene(View.Front, false);
            Main.FocusOnScene(View.Front, false);
            host.Do("key V");
            host.Do("mouse 960 540");
            // Right button (button 1) held for 3 frames, then two 100-px moves must orbit by 20°.
            // After the release, moving the mouse must not turn the camera any further.
            host.Do("mouse 960 540 down 1");
            host.Do("frames 3");
            host.Do("mouse 1060 540");
            host.Do("mouse 1160 540");
            host.Do("mouse 1160 540 up 1");
            Near(20, Vector3.Angle(Vector3.forward, CameraTransform.forward), "right-button orbit", 0.5f);
            Quaternion turned = CameraTransform.rotation;
            host.Do("mouse 1260 540");
            Assert.True(Quaternion.Angle(turned, CameraTransform.rotation) < 1e-3f, "still after the release");

            Main.FocusOnScene(View.Front, false);
            // Shift+W enters walk mode. One UpArrow press must move the camera forward by one
            // frame's step: walk speed × deltaTime.
            host.Do("key LeftShift+W");
            Vector3 walkStart = CameraTransform.position;
            host.Do("key UpArrow");
            Near(walkStart + Vector3.forward * Main.GetComponent<WalkCameraMode>().m_walkSpeed * Time.deltaTime, CameraTransform.position, "walk");
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void CameraStaysStillOnceItsShortcutIsReleasedOrAToolIsChosen()
        {
            using var session = Open();
            Player.Host host = session.Host;
            Item item = UI.UIActionsTests.ItemWithId(8);
            Vector3 p = Main.Camera.WorldToScreenPoint(item.HierarchyAABB.Center);
            Vector3 start = CameraTransform.position;

            // Space and a right click each act as camera shortcuts. Once released, a later mouse
            // move must leave the camera in place.
            foreach (string shortcut in new[] { "key Space", "mouse 960 540 click 1" })
            {
                host.Do("mouse 960 540");
                host.Do(shortcut);
                host.Do("mouse 1060 540");
                Near(start, CameraTransform.position, shortcut);
            }
            // After the keys Z then V, a 20-px drag on item 8 must leave the camera at its start
            // and select the item.
            host.Do("key Z");
            host.Do("key V");
            host.Do($"mouse {p.x} {p.y} down");
            host.Do($"mouse {p.x} {p.y + 20}");
            host.Do($"mouse {p.x} {p.y + 20} up");
            Near(start, CameraTransform.position, "select tool");
            Assert.Contains(item, SceneItems.Manipulations.SelectedNodes);

            // the move tool drags the item; the camera tools leave the mouse to the camera: a drag over it pans, a click selects nothing
            Vector3 itemAt = item.transform.position;
            host.Do("key M");
            host.Do($"mouse {p.x} {p.y} down");
            host.Do($"mouse {p.x + 60} {p.y}");
            host.Do($"mouse {p.x + 60} {p.y} up");
            Assert.NotEqual(itemAt, item.transform.position);
            itemAt = item.transform.position;
            // The item has just moved, so its screen point is taken again before the pan.
            p = Main.Camera.WorldToScreenPoint(item.HierarchyAABB.Center);
            host.Do("key P");
            host.Do($"mouse {p.x} {p.y} down");
            host.Do($"mouse {p.x + 60} {p.y}");
            host.Do($"mouse {p.x + 60} {p.y} up");
            // Panning over the item must carry its screen position with the mouse and leave its
            // world position as it was.
            Near(new Vector3(p.x + 60, p.y, 0), Vector3.Scale(Main.Camera.WorldToScreenPoint(item.HierarchyAABB.Center), new Vector3(1, 1, 0)), "pan over an item", 0.5f);
            Near(itemAt, item.transform.position, "item under the pan");
            Vector3 q = Main.Camera.WorldToScreenPoint(UI.UIActionsTests.ItemWithId(7).HierarchyAABB.Center);
            host.Do("key O");
            // With the orbit tool, a click on item 7 must not change the selection, so item 8
            // stays the only selected node.
            host.Do($"mouse {q.x} {q.y} click");
            Assert.Equal(new List<Node> { item }, SceneItems.Manipulations.SelectedNodes);
        }

        [Fact]
        public void ViewButtonsAndTransitionsMoveTheCameraOverFrames()
        {
            using var session = Open();
            Main.FocusOnScene(View.Top, false);
            Vector3 top = CameraTransform.position;
            Main.FocusOnScene(View.Front, false);
            Vector3 front = CameraTransform.position;

            // The view button starts a transition that is still running after 5 frames.
            UIMainController.Instance.TriggerAction(ActionName.ViewTop);
            session.Host.Do("frames 5");
            Assert.True(Main.IsInTransition());
            Main.FocusOnScene(View.Back, false);
            // The instant Back focus must not disturb the running transition. After 5 frames the
            // camera is expected at 5·deltaTime/duration of the way from the front position to the
            // top one.
            Near(Vector3.Lerp(front, top, 5 * Time.deltaTime / Main.m_viewsTransitionDuration), CameraTransform.position, "after 5 frames");
            DisplaySession.RunUntil(() => !Main.IsInTransition(), 100);
            Near(top, CameraTransform.position, "top");

            // The assertions that follow read these arguments as position, rotation, field of
            // view, near plane and duration. A duration of 0 must apply the values at once,
            // without pumping frames.
            Main.TransitionTo(Vector3.one, Quaternion.Euler(0, 45, 0), 30, 0.5f, 0.2f);
            DisplaySession.RunUntil(() => !Main.IsInTransition(), 100);
            Near(Vector3.one, CameraTransform.position, "end");
            Near(30, Main.HorizontalFov, "fov");
            Near(0.5f, Main.Camera.nearClipPlane, "near");
            Main.TransitionTo(Vector3.zero, Quaternion.identity, 45, 0.3f, 0);
            Near(45, Main.HorizontalFov, "fov at once");
            Near(0.3f, Main.Camera.nearClipPlane, "near at once");
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void WaypointsAreAddedMovedRenamedRemovedAndPlayedFrameByFrame()
        {
            using var session = Open();
            CommandManager history = CommandManager.GetInstance();
            Func<string> names = () => string.Join(",", Main.GetAnimWaypoints().Select(w => w.name));
            // The arguments are index, name, position, Euler angles, field of view and near plane.
            // With three waypoints, index 4 is rejected and Do returns false.
            history.Do(new AddCameraWayPointCommand(0, "a", Vector3.zero, Vector3.zero, 60, 0.1f));
            history.Do(new AddCameraWayPointCommand(1, "b", new Vector3(0, 0, 2), new Vector3(0, 90, 0), 40, 0.2f));
            history.Do(new AddCameraWayPointCommand(2, "c", new Vector3(2, 0, 2), new Vector3(0, 90, 0), 40, 0.2f));
            Assert.False(history.Do(new AddCameraWayPointCommand(4, "d", Vector3.zero, Vector3.zero, 60, 0.1f)));
            Assert.Equal("a,b,c", names());

            // Moving index 2 to 0 gives c,a,b, and undo brings back a,b,c. Renaming index 1 and
            // removing index 0 gives B,c, and undoing the removal gives a,B,c.
            history.Do(new MoveCameraWayPointCommand(2, 0));
            Assert.Equal("c,a,b", names());
            history.Undo();
            history.Do(new SetCameraWayPointNameCommand(Main.GetAnimWayPoint(1), "B"));
            history.Do(new RemoveCameraWayPointCommand(Main.GetAnimWayPoint(0)));
            Assert.Equal("B,c", names());
            history.Undo();
            Assert.Equal("a,B,c", names());

            var path = new List<Vector3>();
            bool played = false;
            // One position is recorded per animation frame. The flag is true on the last frame,
            // which ends the wait.
            Main.GetComponent<AnimCameraMode>().AddOnFrameCompletedCallback(last => { played |= last; path.Add(CameraTransform.position); });
            Main.AnimCameraEnabled = true;
            DisplaySession.RunUntil(() => played, 2000);
            // The path must pass near the midpoints of a→b and b→c, and end on c's position, field
            // of view and near plane.
            Assert.Contains(path, p => Vector3.Distance(p, new Vector3(0, 0, 1)) < 0.1f);
            Assert.Contains(path, p => Vector3.Distance(p, new Vector3(1, 0, 2)) < 0.1f);
            Near(new Vector3(2, 0, 2), CameraTransform.position, "end");
            Near(40, Main.HorizontalFov, "fov");
            Near(0.2f, Main.Camera.nearClipPlane, "near");

            // a waypoint turned in pitch only: the camera turns towards it over frames
            history.Do(new AddCameraWayPointCommand(3, "d", new Vector3(2, 0, 2), new Vector3(30, 90, 0), 40, 0.2f));
            // Waypoint d sits at c's position, pitched 30°. Playback is restarted with d selected.
            // After 60 frames the camera must have turned part of the way: more than 0° and less
            // than 30° away from yaw 90°.
            Main.AnimCameraEnabled = false;
            Main.Selected = Main.GetAnimWayPoint(3);
            Main.AnimCameraEnabled = true;
            session.Host.Do("frames 60");
            float turned = Quaternion.Angle(Quaternion.Euler(0, 90, 0), CameraTransform.rotation);
            Assert.True(turned > 0 && turned < 30, "pitch turned " + turned);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void GridAndBackgroundAreShownAndHiddenByTheirKeys()
        {
            using var session = Open();
            GraphicsManager graphics = GraphicsManager.GetInstance();
            Assert.True(graphics.ShowGrid && graphics.ShowBackground);

            // G and B each toggle one display: the grid and the background. The grid's toolbar
            // toggle must follow the grid.
            session.Host.Do("key G");
            session.Host.Do("key B");
            Assert.False(graphics.ShowGrid || graphics.ShowBackground);
            Assert.False(UIMainController.Instance.GetToggleState(ToggleName.ShowGrid));

            session.Host.Do("key G");
            session.Host.Do("key B");
            Assert.True(graphics.ShowGrid && graphics.ShowBackground);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
