/*
 * Checks that the scene source saver writes a guideline source that the guideline source requester
 * then serves back unchanged, with the extra guideline data in a file of its own. It also checks
 * that a composite source is written to the item's source file. Each save waits for its callback
 * before anything is read back.
 */
using Xunit;

namespace Displayer.Tests.Network
{
    [Collection("Engine")]
    public class SceneSourceSaverTests
    {
        private const string Source = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Document><globals /><children><Item internalId=\"3\" /></children></Document>";

        [Fact]
        public void SavesAGuidelineSourceThatIsThenServedBack()
        {
            using var session = NetworkSession.Start();
            bool? saved = null;
            string served = null;

            // The last argument is the guideline data, which is stored next to the source as
            // source.guidelineData.
            session.Resolve<ISceneSourceSaver>().Save("gl-3d-1", Source, done => saved = done, SourceSaverRequestType.GUIDELINE, "{\"children\":[]}");
            NetworkSession.RunUntil(() => saved != null);
            // Reading back through the requester rather than the file shows the saved source is
            // what the server now serves.
            session.Resolve<IGuidelineSourceRequester>().Request("gl-3d-1", source => served = source);
            NetworkSession.RunUntil(() => served != null);

            Assert.True(saved);
            Assert.Equal(Source, served);
            Assert.Equal("{\"children\":[]}", session.StoredFile("privates/guidelines/gl-3d-1/files/source.guidelineData"));
        }

        [Fact]
        public void SavesACompositeSource()
        {
            // The session is started on an item id instead of a guideline, to match the composite
            // save below.
            using var session = NetworkSession.Start("ItemId=composite-1");
            bool? saved = null;

            session.Resolve<ISceneSourceSaver>().Save("composite-1", Source, done => saved = done, SourceSaverRequestType.COMPOSITE);
            NetworkSession.RunUntil(() => saved != null);

            Assert.True(saved);
            Assert.Equal(Source, session.StoredFile("items/composite-1/files/source"));
        }
    }
}
