using System.Linq;
using Displayer.Tests.Display;
using LORREDOR.Displayer.Commands;
using LORREDOR.Displayer.Items;
using UnityEngine;
using Xunit;

namespace Displayer.Tests.Documents
{
    [Collection("Engine")]
    public class DocumentLoadSaveTests
    {
        [Fact]
        public void Guideline3dSourceIsLoadedWithItsNotesRulersAndCamera()
        {
            using var session = DisplaySession.Open();
            var scene = DocumentSession.Loaded(session);

            var shelf = DocumentSession.Items().OfType<BayShelfItem>().Single();
            Assert.IsType<BayItem>(shelf.Parent);
            Assert.Equal(new[] { "item-1", "item-2" }, shelf.GetComponentsInChildren<Item>().Where(i => i != shelf).Select(i => i.Model.GetExternalId()));
            Assert.Equal(7, scene.LoadedItemFullCount);
            Assert.Same(scene.GetNode(7), HUDNoteV2Manager.Instance.GetAllNotes().Single().Model.ParentNode);
            var ruler = HUDRuler.GetAll().Single();
            Assert.Equal(10f, Vector3.Distance(ruler.StartPoint.Position, ruler.EndPoint.Position), 3);
            Assert.Equal(new Vector3(0, 8, -25), CameraController.Main.transform.position);
            Assert.Equal("user-1", scene.DocumentCreatorId);
        }

        [Fact]
        public void Guideline2dDocumentIsLoadedAsBays()
        {
            using var session = DisplaySession.Open("GuidelineId=gl-2d-1");
            DocumentSession.Loaded(session);

            var bay = DocumentSession.Items().OfType<BayItem>().Single();
            Assert.Equal(2, bay.GetComponentsInChildren<Item>().Count(i => i.Model.GetExternalId().StartsWith("item-")));
            Assert.Single(bay.GetComponentsInChildren<BayShelfItem>());
        }

        /// <summary>A bay side whose texture the backend doesn't know is drawn without it, and the 2D guideline ends loading.</summary>
        [Fact]
        public void BaySideWithAnUnknownTextureIsLoadedWithoutIt()
        {
            using var session = DisplaySession.Open("GuidelineId=gl-2d-1");
            DocumentSession.Loaded(session);
            string source = DocumentSession.Stored(session, "privates/guidelines/gl-2d-1/files/source");
            DocumentSession.Store(session, "privates/guidelines/gl-2d-1/files/source", source.Replace("\"footerHeight\"", "\"leftSideWidth\":5,\"leftSideTextureId\":\"texture-gone\",\"footerHeight\""));

            DocumentSession.Reopen(session);

            var bay = DocumentSession.Items().OfType<BayItem>().Single();
            Assert.True(bay.GetComponentsInChildren<BayLeftSideItem>().Single().IsLoaded);
        }

        [Fact]
        public void CompositeIsLoaded()
        {
            using var session = DisplaySession.Open("ItemId=composite-1");
            DocumentSession.Loaded(session);

            Assert.Equal(new[] { "item-1", "item-2" }, DocumentSession.Items().Select(i => i.Model.GetExternalId()));
        }

        [Fact]
        public void SavedSceneLoadsBackTheSame()
        {
            using var session = DisplaySession.Open();
            string source = DocumentSession.Stored(session, "privates/guidelines/gl-3d-1/files/source");
            DocumentSession.Store(session, "privates/guidelines/gl-3d-1/files/source", source // with a 2D guideline item of the older format, its document kept in the scene
                .Replace("<globals>", "<globals><importedDocuments><list><document externalId=\"gl-2d-0\" index=\"0\" format=\"Guideline2D\"><Document><children><bay width=\"1000\" height=\"2000\" depth=\"400\"><parts><shelf width=\"1000\" height=\"20\" depth=\"400\" /></parts></bay></children></Document></document></list></importedDocuments>")
                .Replace("<children><Bay ", "<children><Guideline internalId=\"9\" externalId=\"gl-2d-0\" index=\"0\" translate=\"-20,0,0\" rotate=\"0,0,0\" scale=\"1,1,1\" /><Bay "));
            var scene = DocumentSession.Reopen(session);
            CommandManager.GetInstance().SetCommand<Import2dGuidelineCommand>("gl-2d-1", new Vector3(20, 0, 0), Quaternion.identity, scene.GetRootNode());
            DisplaySession.RunUntil(((Import2dGuidelineCommand)CommandManager.GetInstance().GetUndoStack().Last()).IsDone);
            GraphicsManager.GetInstance().ShowGrid = false;
            GraphicsManager.GetInstance().ShowBackground = false;
            string saved = DocumentSession.Save(session);

            DocumentSession.Reopen(session);

            Assert.Equal(new SceneManager.G2dExternalIdInfo("gl-2d-0", "0"), SceneManager.GetInstance().GetAllGuideline2dDocuments().Keys.Single());
            Assert.Single(DocumentSession.Items().OfType<G2dItem>());
            Assert.False(GraphicsManager.GetInstance().ShowGrid);
            Assert.False(GraphicsManager.GetInstance().ShowBackground);
            Assert.Equal(2, DocumentSession.Items().OfType<BayItem>().Count());
            Assert.Equal(saved, DocumentSession.Save(session));
        }

        /// <summary>A 2D guideline item of the older format whose document has a bay with no parts beside a full one: it is broken into its bays, the empty one is dropped, and the scene ends loading.</summary>
        [Fact]
        public void Guideline2dItemWithAnEmptyBayIsBrokenIntoItsOtherBay()
        {
            using var session = DisplaySession.Open();
            StoreWithGuideline2d(session, "gl-2d-0", FullBay + "<bay x=\"1000\" width=\"1000\" height=\"2000\" depth=\"400\" />");

            DocumentSession.Reopen(session);
            session.Host.Do("frames 5");

            Assert.Single(DocumentSession.Items().OfType<G2dItem>());
        }

        [Fact]
        public void GuidelineWithNoExternalIdIsLoadedFromItsKeptDocument()
        {
            using var session = DisplaySession.Open();
            StoreWithGuideline2d(session, "-1", FullBay);

            DocumentSession.Reopen(session);

            var guideline = Assert.Single(DocumentSession.Items().OfType<G2dItem>());
            Assert.Equal("-1", guideline.Model.GetExternalId());
            Assert.Equal(-20f, guideline.transform.position.x, 0);
        }

        private const string FullBay = "<bay width=\"1000\" height=\"2000\" depth=\"400\"><parts><shelf width=\"1000\" height=\"20\" depth=\"400\" /></parts></bay>";

        /// <summary>Stores gl-3d-1 with a 2D guideline item of the older format whose kept document holds the given bays.</summary>
        private static void StoreWithGuideline2d(DisplaySession session, string externalId, string bays)
        {
            string source = DocumentSession.Stored(session, "privates/guidelines/gl-3d-1/files/source");
            DocumentSession.Store(session, "privates/guidelines/gl-3d-1/files/source", source
                .Replace("<globals>", "<globals><importedDocuments><list><document externalId=\"" + externalId + "\" index=\"0\" format=\"Guideline2D\"><Document><children>" + bays + "</children></Document></document></list></importedDocuments>")
                .Replace("<children><Bay ", "<children><Guideline internalId=\"9\" externalId=\"" + externalId + "\" index=\"0\" translate=\"-20,0,0\" rotate=\"0,0,0\" scale=\"1,1,1\" /><Bay "));
        }

        [Fact]
        public void MalformedNodeIsSkippedWithTheRestLoaded()
        {
            using var session = DisplaySession.Open();
            DocumentSession.Loaded(session);
            string source = DocumentSession.Stored(session, "privates/guidelines/gl-3d-1/files/source");
            DocumentSession.Store(session, "privates/guidelines/gl-3d-1/files/source", source.Replace("internalId=\"7\" externalId=\"item-1\" index=\"-1\" translate=\"-4,0.1,-2\"", "internalId=\"7\" externalId=\"item-1\" index=\"-1\" translate=\"bad\""));

            DocumentSession.Reopen(session);

            Assert.Equal(new[] { "item-2" }, DocumentSession.Items().Where(i => i.Model.GetExternalId().StartsWith("item-")).Select(i => i.Model.GetExternalId()));
            Assert.Single(DocumentSession.Items().OfType<BayShelfItem>());
        }

        /// <summary>A composite named by reference, not known yet, is loaded with its children and the scene ends loading.</summary>
        [Theory]
        [InlineData("composite-1")]
        [InlineData("composite-2")]
        public void CompositeNamedByReferenceIsLoadedWithItsChildren(string compositeId)
        {
            using var session = DisplaySession.Open();
            string source = DocumentSession.Stored(session, "privates/guidelines/gl-3d-1/files/source");
            DocumentSession.Store(session, "privates/guidelines/gl-3d-1/files/source", source.Replace("</Bay></children>",
                "</Bay><Product internalId=\"17\" externalId=\"" + compositeId + "\" index=\"-1\" translate=\"20,0,0\" rotate=\"0,0,0\" scale=\"1,1,1\" /></children>"));

            DocumentSession.Reopen(session);

            var composite = DocumentSession.Items().OfType<Composite3dItem>().Single();
            Assert.Equal(20f, composite.transform.position.x, 0);
            Assert.Equal(2, composite.Children.Count);
            Assert.All(composite.Children, child => Assert.InRange(child.transform.position.x, 19f, 21f));
        }

        [Fact]
        public void SaveIsRefusedWhileOneIsRunning()
        {
            using var session = DisplaySession.Open();
            var scene = DocumentSession.Loaded(session);
            int saves = 0;
            scene.AddOnGuidelineSavedCallback(_ => saves++);

            scene.Save();
            scene.Save();
            Assert.True(scene.IsSaving);
            DisplaySession.RunUntil(() => !scene.IsSaving);
            session.Host.Do("frames 20");

            Assert.Equal(1, saves);
        }
    }
}
