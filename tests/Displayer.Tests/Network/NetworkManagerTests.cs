/*
 * Checks the network manager's request queue and common headers against the backend. Queued
 * requests are sent by priority, and common headers can be set and removed between calls. An
 * unauthorized answer is reported both through StatusDone and through a single error notification.
 * Requests to a URL with no scheme come back as failed answers rather than never answering.
 */
using System.Collections.Generic;
using Xunit;

namespace Displayer.Tests.Network
{
    [Collection("Engine")]
    public class NetworkManagerTests
    {
        [Fact]
        public void SendsQueuedRequestsByPriority()
        {
            using var session = NetworkSession.Start();
            var network = session.Resolve<INetwork>();
            var url = session.Server.Url + "/privates/user/me";
            var responses = new Dictionary<string, IHttpResponse>();

            // Four low-priority requests are sent first, each keyed by its own request UID; the
            // three that follow are then expected to wait in the queue, which is what lets their
            // send order be checked.
            for (var i = 0; i < 4; i++)
            {
                network.SendRequestAsync(url, r => responses["busy" + r.RequestUID] = r, Priority.LOW);
            }
            network.SendRequestAsync(url, r => responses["low"] = r, Priority.LOW);
            network.SendRequestAsync(url, r => responses["normal"] = r, Priority.NORMAL);
            network.SendRequestAsync(url, r => responses["high"] = r, Priority.HIGH);
            // With one request of each priority queued, Priority1RequestsToSendCount reads 1, and
            // it is back to 0 once all seven answers are in.
            Assert.Equal(1, network.Priority1RequestsToSendCount);
            NetworkSession.RunUntil(() => responses.Count == 7);

            // A smaller RequestUID is read as sent earlier: high, then normal, then low, the
            // reverse of the order in which they were queued.
            Assert.True(responses["high"].RequestUID < responses["normal"].RequestUID);
            Assert.True(responses["normal"].RequestUID < responses["low"].RequestUID);
            Assert.Equal(0, network.Priority1RequestsToSendCount);
            // Every answer, the four filler requests included, must carry the session user's
            // profile.
            Assert.All(responses.Values, r => Assert.Contains("jane.doe@example.com", r.Text));
        }

        [Fact]
        public void SetsAndRemovesCommonHeaders()
        {
            using var session = NetworkSession.Start();
            var network = session.Resolve<INetwork>();
            var url = session.Server.Url + "/privates/user/acl";

            Assert.True(network.SendRequest(url, MethodType.GET).StatusDone);
            // Passing null removes the header; without the bearer token the backend refuses and
            // StatusDone is false until it is set again.
            network.SetCommonHeaders("Authorization", null);
            Assert.False(network.SendRequest(url, MethodType.GET).StatusDone);
            network.SetCommonHeaders("Authorization", "Bearer " + session.Key.Content);
            Assert.True(network.SendRequest(url, MethodType.GET).StatusDone);
        }

        [Fact]
        public void ReportsAnErrorStatusThroughTheNotificationAndStatusDone()
        {
            using var session = NetworkSession.Start();
            var network = session.Resolve<INetwork>();
            var notifications = new List<CommonEnums.NotificationLevel>();
            // Only the level is recorded; exactly one Error is expected for the one refused
            // request.
            network.NotificationCallback += (level, message) => notifications.Add(level);
            network.SetCommonHeaders("Authorization", null);
            IHttpResponse response = null;

            network.SendRequestAsync(session.Server.Url + "/privates/user/acl", r => response = r);
            NetworkSession.RunUntil(() => response != null);

            Assert.False(response.StatusDone);
            Assert.Contains("bearer token", response.Text);
            Assert.Equal(new[] { CommonEnums.NotificationLevel.Error }, notifications);
        }

        [Fact]
        public void AnswersARequestThatCannotBeMadeAsFailed()
        {
            using var session = NetworkSession.Start();
            var network = session.Resolve<INetwork>();
            var responses = new List<IHttpResponse>();

            for (var i = 0; i < 5; i++)
            {
                // Dropping the scheme gives a URL that no request can be made with; all five must
                // still get an answer, or the wait for five would time out.
                network.SendRequestAsync(session.Server.Url.Replace("http://", "") + "/privates/user/acl", r => responses.Add(r));
            }
            NetworkSession.RunUntil(() => responses.Count == 5);

            Assert.All(responses, r => Assert.False(r.StatusDone));
        }
    }
}
