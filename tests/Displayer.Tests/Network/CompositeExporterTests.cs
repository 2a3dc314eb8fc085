/*
 * Checks that exporting a composite scene source answers through a callback with a catalog URL and
 * that the backend stored both the source and a catalog record under the id at the end of that
 * URL. The test runs the frame loop until the callback has set its flag, because the answer is
 * handed back there.
 */
using Xunit;

namespace Displayer.Tests.Network
{
    [Collection("Engine")]
    public class CompositeExporterTests
    {
        [Fact]
        public void ExportsACompositeAndGetsItsItemSheetUrl()
        {
            using var session = NetworkSession.Start();
            const string source = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Document><children><Item internalId=\"1\" /></children></Document>";
            string url = null;
            var answered = false;

            session.Resolve<ICompositeExporter>().Export(source, u => { url = u; answered = true; });
            NetworkSession.RunUntil(() => answered);

            Assert.StartsWith("https://client.example.com/catalog/composite-", url);
            // The id is whatever follows the last slash, so a URL ending in /composite-7 gives
            // composite-7, which then keys both stored files below.
            var id = url.Substring(url.LastIndexOf('/') + 1);
            Assert.Equal(source, session.StoredFile("items/" + id + "/files/source"));
            // The catalog record is expected to name the guideline that NetworkSession.Start uses
            // by default, gl-3d-1.
            Assert.Contains("Composite from gl-3d-1", session.StoredFile("privates/catalog/items/" + id + ".json"));
        }
    }
}
