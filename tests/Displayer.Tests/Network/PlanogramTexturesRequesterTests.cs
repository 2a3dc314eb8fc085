/*
 * Checks that requesting a planogram texture by id gives its image location, with the same server
 * file for high and low definition. Fetching that URL through a synchronous request on the shared
 * network must return a 4 by 4 texture.
 */
using Xunit;

namespace Displayer.Tests.Network
{
    [Collection("Engine")]
    public class PlanogramTexturesRequesterTests
    {
        [Fact]
        public void GetsAPlanogramTextureLocationAndItsImage()
        {
            using var session = NetworkSession.Start();
            IImageLocation location = null;

            session.Resolve<IPlanogramTexturesRequester>().RequestTexture("texture-1", l => location = l);
            NetworkSession.RunUntil(() => location != null);

            Assert.Equal("texture-1", location.Id);
            Assert.Equal(session.Server.Url + "/files/textures/texture-1.png", location.HidefURL);
            Assert.Equal(location.HidefURL, location.LodefURL);
            var texture = session.Resolve<INetwork>().SendRequest(location.HidefURL, MethodType.GET).Texture;
            Assert.Equal(4, texture.width);
            Assert.Equal(4, texture.height);
        }
    }
}
