/*
 * Checks the authentication refresher with tokens of two lifetimes. A token with 30 minutes left
 * is replaced by one valid for more than an hour, and requests sent with the new bearer token are
 * accepted. A token that has already expired fires the session-expired event once and keeps the
 * old token. KeepAlive starts the work, which then runs in the frame loop.
 */
using System;
using Xunit;

namespace Displayer.Tests.Network
{
    [Collection("Engine")]
    public class TokenRefresherTests
    {
        [Fact]
        public void RefreshesTheTokenWithinTheLastHourAndSetsTheBearerHeader()
        {
            // Thirty minutes lies within the last hour before expiry, the window in which the test
            // expects a refresh.
            using var session = NetworkSession.Start(tokenLifetime: TimeSpan.FromMinutes(30));
            var oldToken = session.Key.Content;
            var expired = false;
            var refresher = session.Resolve<IAuthRefresher>();
            refresher.OnSessionExpired += () => expired = true;

            refresher.KeepAlive();
            NetworkSession.RunUntil(() => session.Key.Content != oldToken);

            Assert.False(expired);
            // ExpirationTime is in Unix seconds; the new token must outlive now plus 3600 seconds.
            Assert.True(session.Key.ExpirationTime > DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600);
            var response = session.Resolve<INetwork>().SendRequest(session.Server.Url + "/privates/user/acl", MethodType.GET);
            // A request made after the refresh is accepted, so the bearer header was updated along
            // with the key.
            Assert.True(response.StatusDone);
        }

        [Fact]
        public void ReportsTheSessionExpiredOncePastExpiry()
        {
            // A lifetime of minus one minute makes a token that is already expired when the
            // session starts.
            using var session = NetworkSession.Start(tokenLifetime: TimeSpan.FromMinutes(-1));
            var oldToken = session.Key.Content;
            var expired = 0;
            var refresher = session.Resolve<IAuthRefresher>();
            refresher.OnSessionExpired += () => expired++;

            refresher.KeepAlive();
            // Runs with no stop condition up to a limit of 50, so that a repeated expiry event
            // would show in the count.
            UnityEngine.EngineLoop.RunUntil(null, 50);

            Assert.Equal(1, expired);
            Assert.Equal(oldToken, session.Key.Content);
        }
    }
}
