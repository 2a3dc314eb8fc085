/*
 * Checks item creation through CreateItemCommand in a display session. A library placeholder
 * becomes the item type of its entry, a multi-shape item switches shape when dropped, and a
 * composite loads its children and recentres them. An empty composite is removed with a
 * notification, and a modular item gets its modifier. Every test goes through Create, which waits
 * for the scene to be free, runs the command through the command manager, and pumps frames until
 * the command is done. It returns the item reported by the command's OnDone.
 */
using System.Linq;
using Displayer.Tests.Display;
using LORREDOR.Displayer.Commands;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Modifier;
using LORREDOR.Displayer.Resources;
using LORREDOR.UI.Interface;
using UnityEngine;
using Xunit;

namespace Displayer.Tests.Assets
{
    [Collection("Engine")]
    public class ItemLoadingTests
    {
        /// <summary>
        /// Root node of the scene: the created item's parent.
        /// </summary>
        private static Item Create(string libEntryId, Vector3 position, DropSnapType dropType)
        {
            var root = SceneManager.GetInstance().GetRootNode();
            // Loading scenes or blocked scene-altering commands are waited out first, because the
            // test requires Do to accept the command.
            DisplaySession.RunUntil(() => !SceneManager.GetInstance().IsLoadingAnyScene && !CommandManager.GetInstance().BlockCommandsAlteringScene);
            Item loaded = null;
            var command = new CreateItemCommand(libEntryId, false, null, position, Quaternion.identity, root, dropType, false);
            // loaded stays null unless OnDone fires with an item.
            command.OnDone += info => loaded = info.loadedItem;
            Assert.True(CommandManager.GetInstance().Do(command));
            DisplaySession.RunUntil(() => command.IsDone());
            return loaded;
        }

        [Fact]
        public void ResolvesALibraryPlaceholderIntoItsItemTypeAndPlacesIt()
        {
            using var session = DisplaySession.Open();

            var item = Create("item-2", new Vector3(1, 0, 2), DropSnapType.Default);

            Assert.IsType<GenericItem>(item);
            Assert.Null(item.GetComponent<DummyLibItem>());
            Assert.Equal("item-2", item.Model.LibEntry.CatalogItem.Id);
            Assert.Same(SceneManager.GetInstance().GetRootNode(), item.Parent);
            Assert.Same(item, SceneManager.GetInstance().GetNode(item.m_id));
            Assert.Equal(new Vector3(1, 0, 2), item.Transform.position);
            Assert.True(item.IsLoaded);
        }

        [Fact]
        public void MultiShapeItemChangesShapeWhenDropped()
        {
            using var session = DisplaySession.Open();

            // With a HangerPivot drop, the item must start hanging, on its hanging variant.
            var item = Assert.IsType<MultiShapeItem>(Create("item-1", Vector3.zero, DropSnapType.HangerPivot));
            Assert.Equal(ShapeType.HANGING, item.CurrentShape);
            Assert.Equal("variant-1-hanging", item.VisualRepresentation.CurrentVariant.Id);

            // Dropping again with the Default type must switch it to the laid shape and variant.
            item.OnDrop(DropSnapType.Default, item.Parent);

            Assert.Equal(ShapeType.LAID, item.CurrentShape);
            Assert.Equal("variant-1-laid", item.VisualRepresentation.CurrentVariant.Id);
        }

        [Fact]
        public void LoadsACompositesChildrenAndRecentresThem()
        {
            using var session = DisplaySession.Open();

            var composite = Assert.IsType<Composite3dItem>(Create("composite-2", new Vector3(1, 0, 2), DropSnapType.Default));

            // The children's local x values are rounded to 3 places and sorted, and must be -0.1
            // and 0.1: centred on the composite, which itself stays at the requested position.
            Assert.Equal(new[] { -.1f, .1f }, composite.AllChildren.Select(c => (float)System.Math.Round(c.Transform.localPosition.x, 3)).OrderBy(x => x));
            Assert.All(composite.AllChildren, c => Assert.True(((Item)c).IsLoaded && ((Item)c).Model.IsAssembledItemPart));
            Assert.Equal(new Vector3(1, 0, 2), composite.Transform.position);
        }

        [Fact]
        public void EmptyCompositeIsRemovedWithItsNotification()
        {
            using var session = DisplaySession.Open();

            var composite = Create("composite-3", Vector3.zero, DropSnapType.Default);
            session.Host.Do("frames 2");

            // This uses Unity's == on the object, which is true once the object is destroyed,
            // unlike Assert.Null, which checks only the reference.
            Assert.True(composite == null);
            Assert.Contains("notification.emptyComposite", ((NotificationController)NotificationFactory.NotificationController).Notifications.Select(n => n.Text));
        }

        [Fact]
        public void ModularItemGetsItsModifierOnLoad()
        {
            using var session = DisplaySession.Open();
            LibEntry entry = null;
            AssetManager.GetInstance().RequestLibEntry("visual-1", new ItemProvenance("gl-3d-1", ItemProvenanceType.Project), e => entry = e);
            DisplaySession.RunUntil(() => entry != null);
            // A child named "tag_ModularObject" is added under the entry's laid variant before
            // creation. With it, the created item is expected to be a ModularItem, with a single
            // ModularItemModifier bound to its model and measurement-drawing control.
            new GameObject("tag_ModularObject").transform.SetParent(entry.VisualRepresentationSource.DefaultLaid.Transform, false);

            var item = Assert.IsType<ModularItem>(Create("visual-1", Vector3.zero, DropSnapType.Default));

            var modifier = Assert.IsType<ModularItemModifier>(Assert.Single(((ModifiableItemModel)item.Model).Modifiers));
            Assert.Same(item.Model, modifier.Model);
            Assert.Equal(ControlMode.MeasurementDrawing, item.ControlMode);
        }
    }
}
