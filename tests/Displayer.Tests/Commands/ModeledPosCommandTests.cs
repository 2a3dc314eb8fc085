/*
 * Drives floor plan editing. CreateFloorPlan triggers the UI action and waits until an item is
 * being modified, then returns that item's first modifier. The tests add an outline manipulator
 * from template 0 and change it through commands, by simulated mouse clicks and drags, and by
 * keys, checking undo and redo each time. One test also checks that leaving the edit leaves no
 * library binding behind for the floor plan.
 */
using System.Reflection;
using Displayer.Tests.Display;
using Displayer.Tests.UI;
using LORREDOR.Displayer.Commands;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Modifier;
using LORREDOR.Manipulation;
using LORREDOR.Manipulation.Controller;
using LORREDOR.UI.Interface;
using UnityEngine;
using Xunit;
using static Displayer.Tests.Commands.SceneItems;

namespace Displayer.Tests.Commands
{
    [Collection("Engine")]
    public class ModeledPosCommandTests
    {
        /// <summary>
        /// The floor plan enters modify mode over later frames, hence the RunUntil. The cast
        /// assumes modifier 0 is a ModeledPointOfSaleModifier and throws InvalidCastException
        /// otherwise.
        /// </summary>
        private static ModeledPointOfSaleModifier CreateFloorPlan()
        {
            Assert.True(UIMainController.Instance.TriggerAction(ActionName.CreateFloorPlan));
            DisplaySession.RunUntil(() => Manipulations.CurrentModifiedItem != null);
            return (ModeledPointOfSaleModifier)((ModifiableItemModel)Manipulations.CurrentModifiedItem.Model).Modifiers[0];
        }

        /// <summary>
        /// Reads the position of the transform driven by the controller at index. The cast throws
        /// if that controller is not a BaseTranslateController.
        /// </summary>
        private static Vector3 Position(Manipulator manipulator, int index) => ((BaseTranslateController)manipulator.Controllers[index]).ControlledTransformPosition;

        [Fact]
        public void ManipulatorsControllersAndTranslateControllersAreUndoneAndRedone()
        {
            using var session = OpenEditable();
            ModeledPointOfSaleModifier modifier = CreateFloorPlan();
            ModeledPointOfSaleItem item = Manipulations.CurrentModifiedItem;

            Assert.True(UIMainController.Instance.TriggerAction(ActionName.AddOutlineTemplate0));
            // The outline made from template 0 is expected to have exactly four controllers.
            Manipulator outline = Assert.Single(modifier.ControlOutlines);
            Assert.Equal(4, outline.Controllers.Count);
            History.Undo();
            Assert.Empty(modifier.ControlOutlines);
            History.Redo();
            Assert.Single(modifier.ControlOutlines);

            Vector3 first = Position(outline, 0), last = Position(outline, 3);
            DoUndoRedo<SetTranslateControllerPositionCommand>(() => Assert.Equal(Vector3.one, Position(outline, 0)), () => Assert.Equal(first, Position(outline, 0)),
                                                              outline, 0, Vector3.one);
            // This Undo puts controller 0 back at first, so the offset below is measured from the
            // original positions saved on the line above.
            History.Undo();
            // The done check looks only at controllers 3 and 0, both expected one unit further
            // along x than before. The undone check expects both back at last and first.
            DoUndoRedo<SetTranslateControllersOffsetCommand>(() => Assert.True(Position(outline, 3) == last + Vector3.right && Position(outline, 0) == first + Vector3.right),
                                                             () => Assert.True(Position(outline, 3) == last && Position(outline, 0) == first),
                                                             outline, Vector3.right, 3, 2);
            ManipulatorController second = outline.Controllers[1];
            // The undone check needs the very same controller instance back at index 1, not an
            // equal copy.
            DoUndoRedo<RemoveManipulatorControllerCommand>(() => Assert.DoesNotContain(second, outline.Controllers), () => Assert.Same(second, outline.Controllers[1]),
                                                           outline, 1);
            // The manipulator is removed by passing the item, index 0 and the outline. Undo must
            // put it back as the only outline.
            DoUndoRedo<RemoveManipulatorCommand>(() => Assert.Empty(modifier.ControlOutlines), () => Assert.Single(modifier.ControlOutlines), item, 0, outline);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void DrawnOutlineClosesOnAClickOnItsFirstPoint()
        {
            using var session = OpenEditable();
            ModeledPointOfSaleModifier modifier = CreateFloorPlan();
            Transform floor = Manipulations.CurrentModifiedItem.AssetTransform;
            // SetValueAndForceEvents switches to DrawOutline and raises its events even if that
            // mode is already set.
            UIMainController.Instance.editMode.SetValueAndForceEvents(EditMode.DrawOutline);
            // Each local floor point is turned into a screen point and clicked. The fourth click
            // repeats the first point and closes the outline, so it adds no point: 4 clicks give 3
            // controllers.
            foreach (Vector3 local in new[] { Vector3.zero, Vector3.right, new Vector3(1, 0, 1), Vector3.zero })
            {
                Vector3 p = CameraController.Main.Camera.WorldToScreenPoint(floor.TransformPoint(local));
                session.Host.Do($"mouse {p.x} {p.y} click");
            }
            Assert.Equal(3, Assert.Single(modifier.ControlOutlines).Controllers.Count);
        }

        [Fact]
        public void FloorPlanLeftAfterItsEditGivesTheSceneBackItsDeleteAndContextualBar()
        {
            using var session = OpenEditable();
            CreateFloorPlan();
            ModeledPointOfSaleItem floorPlan = Manipulations.CurrentModifiedItem;
            var library = (LibraryController)UIMainController.Instance.LibraryController;
            Assert.True(UIMainController.Instance.TriggerAction(ActionName.AddOutlineTemplate0));
            // Confirming the inspectable ends the outline edit before another item is selected and
            // deleted.
            library.Inspectable.Confirm();
            Item other = UIActionsTests.ItemWithId(8);
            Manipulations.Select(other);
            Assert.True(UIMainController.Instance.TriggerAction(ActionName.Delete));
            Assert.True(other.IsDeleted);

            Manipulations.Select(floorPlan);
            // The floor plan is edited a second time, confirmed, and then the selection is
            // cleared.
            floorPlan.EnterModifyMode();
            library.Inspectable.Confirm();
            Manipulations.Select(null);
            // m_bindings is private and read through reflection. If it is renamed, GetField
            // returns null and this line throws instead of asserting.
            var bindings = (System.Collections.IDictionary)typeof(LibraryController).GetField("m_bindings", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(library);
            Assert.False(bindings.Contains(floorPlan));
        }

        [Fact]
        public void OutlinePointIsDraggedWithTheMouseAndDeletedWithItsKey()
        {
            using var session = OpenEditable();
            ModeledPointOfSaleModifier modifier = CreateFloorPlan();
            Assert.True(UIMainController.Instance.TriggerAction(ActionName.AddOutlineTemplate0));
            Manipulator outline = modifier.ControlOutlines[0];
            Camera camera = CameraController.Main.Camera;
            Vector3 first = Position(outline, 0);
            // The screen points are the first controller and a point one unit further along world
            // x.
            Vector3 from = camera.WorldToScreenPoint(first), to = camera.WorldToScreenPoint(first + new Vector3(1, 0, 0));

            session.Host.Do($"mouse {from.x} {from.y} down");
            session.Host.Do($"mouse {to.x} {to.y}");
            session.Host.Do($"mouse {to.x} {to.y} up");
            // The x check uses 2 decimal places because the drag goes through screen projection
            // and back.
            Assert.Equal(first.x + 1, Position(outline, 0).x, 2);
            History.Undo();
            Assert.Equal(first, Position(outline, 0));
            History.Redo();
            Assert.Equal(first.x + 1, Position(outline, 0).x, 2);

            // The Delete key removes the point that was dragged, taking the outline from 4
            // controllers to 3. Undo brings it back to 4.
            session.Host.Do("key Delete");
            Assert.Equal(3, outline.Controllers.Count);
            History.Undo();
            Assert.Equal(4, outline.Controllers.Count);
            // With the point edit done, the P key must enable camera panning on the guideline
            // camera controller.
            session.Host.Do("key P");
            Assert.True(((GuidelineCameraController)CameraController.Main).PanCameraEnabled);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
