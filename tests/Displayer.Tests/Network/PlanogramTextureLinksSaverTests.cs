/*
 * Checks that the texture links saver stores a list of texture ids as a JSON array of id objects,
 * under the guideline's path for a guideline and under the composite's path for a composite. It
 * also checks that both saves report success. Both saves are started before the frame loop runs,
 * and the wait ends only once both callbacks have answered.
 */
using System.Collections.Generic;
using Xunit;

namespace Displayer.Tests.Network
{
    [Collection("Engine")]
    public class PlanogramTextureLinksSaverTests
    {
        [Fact]
        public void SavesTheTextureLinksOfAGuidelineAndOfAComposite()
        {
            using var session = NetworkSession.Start();
            var saver = session.Resolve<IPlanogramTextureLinksSaver>();
            bool? guidelineSaved = null;
            bool? compositeSaved = null;

            saver.SaveGuidelineTextureLinks("gl-3d-1", new List<string> { "texture-1", "texture-2" }, done => guidelineSaved = done);
            saver.SaveCompositeTextureLinks("composite-1", new List<string> { "texture-1" }, done => compositeSaved = done);
            NetworkSession.RunUntil(() => guidelineSaved != null && compositeSaved != null);

            Assert.True(guidelineSaved);
            Assert.True(compositeSaved);
            // The stored array keeps the order in which the ids were given.
            Assert.Equal("[{\"id\":\"texture-1\"},{\"id\":\"texture-2\"}]", session.StoredFile("privates/guidelines/gl-3d-1/planogram/textures.json"));
            Assert.Equal("[{\"id\":\"texture-1\"}]", session.StoredFile("privates/composite3D/composite-1/planogram/textures.json"));
        }
    }
}
