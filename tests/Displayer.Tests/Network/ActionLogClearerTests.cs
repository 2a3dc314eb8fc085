/*
 * Posts a guideline action log to the test server, clears it through the action log clearer and
 * checks that the stored file is gone.
 */
using System.Text;
using Xunit;

namespace Displayer.Tests.Network
{
    [Collection("Engine")]
    public class ActionLogClearerTests
    {
        [Fact]
        public void ClearsTheGuidelinesActionLogs()
        {
            using var session = NetworkSession.Start();
            var stored = session.Resolve<INetwork>().SendRequest(session.Server.Url + "/privates/logs/display3d/actionlogs", MethodType.POST,
                Encoding.UTF8.GetBytes("{\"elementId\":\"gl-3d-1\",\"type\":\"guideline\",\"actions\":[{\"action\":\"open\"}]}"));
            // The post must succeed and be stored before clearing can be checked.
            Assert.True(stored.StatusDone);
            Assert.True(session.IsStored("privates/logs/display3d/actionlogs/guideline/gl-3d-1.json"));

            bool? cleared = null;
            session.Resolve<IActionLogClearer>().ClearActionsLog(done => cleared = done);
            // The clearer answers through its callback, and RunUntil pumps the loop until it does.
            NetworkSession.RunUntil(() => cleared != null);

            Assert.True(cleared);
            Assert.False(session.IsStored("privates/logs/display3d/actionlogs/guideline/gl-3d-1.json"));
        }
    }
}
