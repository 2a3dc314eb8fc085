using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Displayer.Tests.Display;
using LORREDOR.Command;
using LORREDOR.Displayer.Commands;
using LORREDOR.Displayer.Items;
using LORREDOR.UI.Interface;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Displayer.Tests.Documents
{
    [Collection("Engine")]
    public class DocumentImportExportTests
    {
        /// <summary>
        /// Product items are the ones whose external id starts with "item-".
        /// </summary>
        private static int Products() => DocumentSession.Items().Count(i => i.Model.GetExternalId().StartsWith("item-"));

        private static void Run(Func<bool> done) => DisplaySession.RunUntil(done);

        [Fact]
        public void Guideline2dIsImportedOntoTheFloorAndUndone()
        {
            using var session = DisplaySession.Open();
            var scene = DocumentSession.Loaded(session);

            // The command is the last one on the undo stack, and the test waits for it to finish
            // there.
            CommandManager.GetInstance().SetCommand<Import2dGuidelineCommand>("gl-2d-1", new Vector3(20, 0, 0), Quaternion.identity, scene.GetRootNode());
            var command = (Import2dGuidelineCommand)CommandManager.GetInstance().GetUndoStack().Last();
            Run(command.IsDone);
            session.Host.Do("frames 10");
            // The import adds one bay to the one already loaded, and the products total 4. Undo
            // leaves the first bay alone.
            Assert.Equal(2, DocumentSession.Items().OfType<BayItem>().Count());
            Assert.Equal(4, Products());

            CommandManager.GetInstance().Undo();
            Assert.Single(DocumentSession.Items().OfType<BayItem>());
        }

        [Theory]
        [InlineData("shelf_0-0", typeof(G2dMappingItem))]
        [InlineData("Shelf_0", typeof(Fixture3DItem))]
        public void Guideline2dIsImportedOntoAMappedItemAndUndone(string shelfName, Type itemType)
        {
            using var session = DisplaySession.Open();
            DocumentSession.Loaded(session);
            var fixture = MappedItem(session, shelfName);
            // The item type depends on the mapped shelf's name: "shelf_0-0" gives G2dMappingItem
            // and "Shelf_0" gives Fixture3DItem.
            Assert.IsType(itemType, fixture);
            Func<Item[]> onShelf = () => fixture.GetComponentsInChildren<Item>().Where(i => !i.IsDeleted && i.Model.GetExternalId().StartsWith("item-")).ToArray();

            CommandManager.GetInstance().SetCommand<Import2dGuidelineCommand>("gl-2d-1", Vector3.zero, Quaternion.identity, fixture);
            Run(((Import2dGuidelineCommand)CommandManager.GetInstance().GetUndoStack().Last()).IsDone);
            Assert.Equal(2, onShelf().Length);
            Assert.All(onShelf(), i => Assert.Equal(.42f, i.Transform.position.y, 3)); // on the mapped shelf's top
            // An import onto a mapped item adds products to it but no bay.
            Assert.Single(DocumentSession.Items().OfType<BayItem>());

            CommandManager.GetInstance().Undo();
            Assert.Empty(onShelf());
            CommandManager.GetInstance().Redo();
            Assert.Equal(2, onShelf().Length);
        }

        /// <summary>A 2D guideline whose second bay has no shelves: the first bay's items are imported onto the mapped item, and undone.</summary>
        [Fact]
        public void Guideline2dWithABayWithoutShelvesIsImportedOntoAMappedItemAndUndone()
        {
            using var session = DisplaySession.Open();
            DocumentSession.Loaded(session);
            var fixture = ImportWithASecondBay(session, "", true);

            // Only the first bay's two items are imported, because the second bay has no shelves.
            Assert.Equal(2, OnMappedShelves(fixture).Length);
            CommandManager.GetInstance().Undo();
            Assert.Empty(OnMappedShelves(fixture));
        }

        /// <summary>An import onto a mapped item that fails after a shelf was filled (the second bay's mapped shelf has no mesh) takes back the items it made.</summary>
        [Fact]
        public void Guideline2dImportFailingAfterAFilledShelfTakesBackItsItems()
        {
            using var session = DisplaySession.Open();
            DocumentSession.Loaded(session);
            var fixture = ImportWithASecondBay(session, ",\"shelves\":[{\"x\":0,\"y\":40,\"z\":0,\"width\":100,\"height\":2,\"depth\":40,\"products\":[{\"id\":\"item-1\",\"x\":10,\"y\":0,\"z\":0}]}]", false);

            // The second bay's mapped shelf has a null mesh, so the import fails after the first
            // shelf is filled. None of the items it made remain.
            Assert.Empty(OnMappedShelves(fixture));
        }

        private static Item[] OnMappedShelves(Item fixture) => fixture.GetComponentsInChildren<Item>().Where(i => !i.IsDeleted && i.Model.GetExternalId().StartsWith("item-")).ToArray();

        /// <summary>Imports gl-2d-1 with a second bay (its other fields given) onto a mapped item whose mapping has a second bay, its shelf with or without a mesh.</summary>
        private static Item ImportWithASecondBay(DisplaySession session, string secondBayFields, bool withMesh)
        {
            string source = DocumentSession.Stored(session, "privates/guidelines/gl-2d-1/files/source");
            // The second bay goes in right after the first bay, which ends with "hooks":[]}. If
            // that text is not in the stored source, the replace changes nothing.
            DocumentSession.Store(session, "privates/guidelines/gl-2d-1/files/source", source.Replace("\"hooks\":[]}", "\"hooks\":[]},{\"x\":200,\"y\":0,\"z\":0,\"width\":100,\"height\":180,\"depth\":40" + secondBayFields + "}"));
            var fixture = MappedItem(session, "shelf_0-0", mapping =>
            {
                var shelf = new GameObject("shelf_0-0", typeof(MeshFilter), typeof(MeshRenderer)).transform;
                // With no mesh, the second bay's mapped shelf has nothing to place items on.
                shelf.GetComponent<MeshFilter>().sharedMesh = withMesh ? new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one) } : null;
                shelf.SetParent(new GameObject("bay_1").transform, false);
                shelf.parent.SetParent(mapping, false);
            });
            CommandManager.GetInstance().SetCommand<Import2dGuidelineCommand>("gl-2d-1", Vector3.zero, Quaternion.identity, fixture);
            Run(((Import2dGuidelineCommand)CommandManager.GetInstance().GetUndoStack().Last()).IsDone);
            return fixture;
        }

        /// <summary>A catalog item whose model carries the fixture software's mapping tree tag_g2dmapping/bay_0/shelf, dropped into the scene.</summary>
        private static Item MappedItem(DisplaySession session, string shelfName, Action<Transform> addToMapping = null)
        {
            // The fixture entry is a copy of item-2's catalog file with its id changed.
            DocumentSession.Store(session, "privates/catalog/items/fixture-3d-1.json", DocumentSession.Stored(session, "privates/catalog/items/item-2.json").Replace("\"item-2\"", "\"fixture-3d-1\""));
            LORREDOR.Displayer.Resources.LibEntry entry = null;
            AssetManager.GetInstance().RequestLibEntry("fixture-3d-1", new ItemProvenance("gl-3d-1", ItemProvenanceType.Project), e => entry = e);
            // RequestLibEntry answers through its callback, so the test runs frames until the
            // entry arrives.
            Run(() => entry != null);
            var shelf = new GameObject(shelfName, typeof(MeshFilter), typeof(MeshRenderer)).transform;
            shelf.GetComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one) };
            // With unit mesh bounds, the shelf is 1 wide, 0.02 thick and 0.4 deep, and sits 0.4
            // up.
            shelf.localScale = new Vector3(1, .02f, .4f);
            shelf.localPosition = new Vector3(0, .4f, 0);
            shelf.SetParent(new GameObject("bay_0").transform, false);
            shelf.parent.SetParent(new GameObject("tag_g2dmapping").transform, false);
            // The mapping tree is hung under the entry's default laid representation before the
            // item is created from that entry.
            shelf.parent.parent.SetParent(entry.VisualRepresentationSource.DefaultLaid.Transform, false);
            addToMapping?.Invoke(shelf.parent.parent);

            Item created = null;
            var create = new CreateItemCommand("fixture-3d-1", false, null, new Vector3(20, 0, 0), Quaternion.identity, SceneManager.GetInstance().GetRootNode(), DropSnapType.Default, false);
            // The created item is only known once the command reports done.
            create.OnDone += info => created = info.loadedItem;
            Assert.True(CommandManager.GetInstance().Do(create));
            Run(create.IsDone);
            return created;
        }

        [Fact]
        public void Guideline3dIsImportedAndUndone()
        {
            using var session = DisplaySession.Open();
            var scene = DocumentSession.Loaded(session);

            CommandManager.GetInstance().SetCommand<Import3dGuidelineCommand>("gl-3d-1", new Vector3(20, 0, 0), scene.GetRootNode());
            var command = (Import3dGuidelineCommand)CommandManager.GetInstance().GetUndoStack().Last();
            Run(() => command.IsDone() && !scene.IsLoadingAnyScene);
            // Importing the loaded 3D guideline into itself doubles its 7 items to 14, along with
            // its one ruler and one note.
            Assert.Equal(14, DocumentSession.Items().Length);
            Assert.Equal(2, HUDRuler.GetAll().Count(r => !r.IsDeleted));
            Assert.Equal(2, HUDNoteV2Manager.Instance.GetAllNotes().Count(n => !n.IsDeleted));

            CommandManager.GetInstance().Undo();
            // Undo brings the count back to 7 and leaves one ruler.
            Assert.Equal(7, DocumentSession.Items().Length);
            Assert.Single(HUDRuler.GetAll().Where(r => !r.IsDeleted));
        }

        [Theory]
        [InlineData(0, "Slab")]
        [InlineData(1, "Wall")]
        public void ItemsAreImportedOntoASlabOrAWall(int option, string holder)
        {
            using var session = DisplaySession.Open();
            DocumentSession.Loaded(session);
            UIMainController.Instance.TriggerAction(ActionName.ImportItems);
            var popup = UnityEngine.Object.FindObjectOfType<PopupWindow>();
            var context = (ImportItemsPopupContext)popup.Context;
            // Item-1 twice plus item-2 once, with its default quantity, gives 3 placed items. The
            // unknown id is only logged.
            context.requestedItems.Add(new ItemImportUtil.RequestedItem { id = "item-1", quantity = 2 });
            context.requestedItems.Add(new ItemImportUtil.RequestedItem { id = "item-2" });
            context.requestedItems.Add(new ItemImportUtil.RequestedItem { id = "unknown-item" });
            // Option 0 places onto a slab and option 1 onto a wall, matching the holder name
            // checked below.
            context.importOption = (ItemImportUtil.ImportOption)option;

            var log = new List<string>();
            Application.logMessageReceived += (message, stack, type) => log.Add(message);
            popup.Ok();
            Run(() => ((ISynchronizedCommand)CommandManager.GetInstance().GetUndoStack().Last()).IsDone());

            var placed = DocumentSession.Items().OfType<InternalItem>().Single(i => i.name.Contains(holder));
            Assert.Equal(3, placed.GetComponentsInChildren<Item>().Count(i => i.Model.GetExternalId().StartsWith("item-")));
            Assert.Contains(log, message => message.Contains("Lib entry : unknown-item unavailable!"));
        }

        [Fact]
        public void SaveExportsTheJsonDataAndTheTextureLinks()
        {
            using var session = DisplaySession.Open();
            DocumentSession.Loaded(session);

            DocumentSession.Save(session);

            var data = JObject.Parse(DocumentSession.Stored(session, "privates/guidelines/gl-3d-1/files/source.guidelineData"));
            var bay = data["children"].Single(c => (string)c["type"] == "bay");
            var shelf = bay["children"].Single(c => (string)c["type"] == "shelf");
            // The saved data keeps the bay → shelf → items nesting and the item order.
            Assert.Equal(new[] { "item-1", "item-2" }, shelf["children"].Select(i => (string)i["id"]));
            Assert.Equal("Keep two facings", (string)shelf["children"][0]["note"]);
            Assert.Equal("[{\"id\":\"texture-1\"}]", DocumentSession.Stored(session, "privates/guidelines/gl-3d-1/planogram/textures.json"));
        }

        [Fact]
        public void SelectionIsSavedAsACompositeAndItsSheetOpened()
        {
            using var session = DisplaySession.Open();
            var scene = DocumentSession.Loaded(session);
            ManipulationsManager.GetInstance().Select(scene.GetNode(7));
            // The list is emptied first, so Single sees only the composite sheet's URL.
            Application.OpenedUrls.Clear();

            scene.SaveSelectionAsComposite();
            Run(() => Application.OpenedUrls.Count > 0);

            Assert.Contains("composite-", Application.OpenedUrls.Single());
        }

        [Fact]
        public void BackupIsKeptAndOfferedAfterACrash()
        {
            string dataPath = Application.persistentDataPath;
            // A temporary data folder keeps the backup apart from the shared persistent data. The
            // old path comes back in the finally block.
            Application.persistentDataPath = System.IO.Directory.CreateTempSubdirectory("documents-backup").FullName;
            try
            {
                OfferBackupAfterACrash();
            }
            finally
            {
                Application.persistentDataPath = dataPath;
            }
        }

        private static void OfferBackupAfterACrash()
        {
            using var session = DisplaySession.Open();
            var scene = DocumentSession.Loaded(session);
            CommandManager.GetInstance().Do(new AddNoteV2Command(scene.GetNode(8), Vector3.one));
            session.Host.Do("frames 2");
            Thread.Sleep(1100);
            // The backup is saved directly instead of waiting for the auto backup.
            Assert.True(session.Resolve<IGuidelineBackup>().Save()); // what the auto backup does after 5 minutes

            // The restart uses the same data folder, so the popup offers the backup, and Ok
            // accepts it.
            DocumentSession.Restart(session);
            Run(() => UnityEngine.Object.FindObjectOfType<PopupWindow>() != null);
            UnityEngine.Object.FindObjectOfType<PopupWindow>().Ok();
            DocumentSession.Loaded(session);

            // The guideline's own note plus the note added before the restart make 2.
            Assert.Equal(2, HUDNoteV2Manager.Instance.GetAllNotes().Count);
        }
    }
}
