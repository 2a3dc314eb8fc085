using Xunit;

namespace Displayer.Tests.Network
{
    [Collection("Engine")]
    public class LocalesRequesterTests
    {
        [Fact]
        public void GetsTheLegacyLocales()
        {
            using var session = NetworkSession.Start();
            ILocales locales = null;
            var answered = false;

            session.Resolve<ILocalesRequester>().Request(l => { locales = l; answered = true; });
            NetworkSession.RunUntil(() => answered);

            Assert.Equal(session.Server.Url + "/files/translations/en_US.json", locales.Dictionary["en_US"]["application"]);
            Assert.Equal(session.Server.Url + "/files/translations/fr_FR.instance.json", locales.Dictionary["fr_FR"]["instance"]);
        }
    }
}
