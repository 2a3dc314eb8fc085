/*
 * Checks that the guideline source requester returns each format's source text, XML for the 3D
 * guideline and JSON for the 2D one, and null for an unknown id. It then checks that after
 * rebinding the interface to the migrated requester, the saved XML document is served instead.
 * Request waits on a separate flag, so a null source still ends the wait.
 */
using Xunit;

namespace Displayer.Tests.Network
{
    [Collection("Engine")]
    public class GuidelineSourceRequesterTests
    {
        private static string Request(NetworkSession session, string guidelineId)
        {
            string source = null;
            var answered = false;
            session.Resolve<IGuidelineSourceRequester>().Request(guidelineId, s => { source = s; answered = true; });
            NetworkSession.RunUntil(() => answered);
            return source;
        }

        [Fact]
        public void GetsAGuidelinesSourceThroughItsFiles()
        {
            using var session = NetworkSession.Start();

            Assert.StartsWith("<?xml", Request(session, "gl-3d-1"));
            Assert.Contains("\"bays\"", Request(session, "gl-2d-1"));
            Assert.Null(Request(session, "unknown-guideline"));
        }

        [Fact]
        public void GetsTheSavedSourceInAutoSaveMode()
        {
            using var session = NetworkSession.Start();
            // Rebind replaces the installer's binding in this session's container only, and
            // AsSingle makes every later Resolve return the same migrated requester.
            session.Container.Rebind<IGuidelineSourceRequester>().To<GuidelineMigratedSourceRequester>().AsSingle();

            Assert.IsType<GuidelineMigratedSourceRequester>(session.Resolve<IGuidelineSourceRequester>());
            Assert.Contains("<Document>", Request(session, "gl-3d-1"));
        }
    }
}
