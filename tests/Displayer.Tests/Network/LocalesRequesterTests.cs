/*
 * Checks that the locales requester maps each locale and translation scope to a file URL on the
 * server. It also checks that a request failing because the Authorization header was removed
 * answers null, yet does not stop a later request from succeeding. The second test switches the
 * common header on the shared network between two requests made through the same requester.
 */
using System.Collections.Generic;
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

            // The dictionary is keyed by locale and then by scope: en_US with application gives
            // en_US.json, and fr_FR with instance gives fr_FR.instance.json.
            Assert.Equal(session.Server.Url + "/files/translations/en_US.json", locales.Dictionary["en_US"]["application"]);
            Assert.Equal(session.Server.Url + "/files/translations/fr_FR.instance.json", locales.Dictionary["fr_FR"]["instance"]);
        }

        [Fact]
        public void GetsTheLocalesAgainAfterAFailedRequest()
        {
            using var session = NetworkSession.Start();
            var requester = session.Resolve<ILocalesRequester>();
            var answers = new List<ILocales>();

            // Without the bearer header the backend refuses the first request, which the requester
            // reports as a null answer.
            session.Resolve<INetwork>().SetCommonHeaders("Authorization", null);
            requester.Request(l => answers.Add(l));
            NetworkSession.RunUntil(() => answers.Count == 1);
            session.Resolve<INetwork>().SetCommonHeaders("Authorization", "Bearer " + session.Key.Content);
            requester.Request(l => answers.Add(l));
            NetworkSession.RunUntil(() => answers.Count == 2);

            // The second call, made with the header back, still reaches the server and gets real
            // locales, so the earlier failure was not kept as the answer.
            Assert.Null(answers[0]);
            Assert.Equal(session.Server.Url + "/files/translations/en_US.json", answers[1].Dictionary["en_US"]["application"]);
        }
    }
}
