/*
 * Requests campaign-1 from the test server and checks its name and its start and end dates as
 * parsed from the answer.
 */
using DALTETEC.Module;
using Xunit;

namespace Displayer.Tests.Network
{
    [Collection("Engine")]
    public class CampaignRequesterTests
    {
        [Fact]
        public void GetsACampaign()
        {
            using var session = NetworkSession.Start();
            ICampaign campaign = null;
            var answered = false;

            session.Resolve<ICampaignRequester>().Request("campaign-1", c => { campaign = c; answered = true; });
            // The requester answers through its callback, so the loop runs until it has.
            NetworkSession.RunUntil(() => answered);

            Assert.Equal("Spring 2024", campaign.Name);
            Assert.Equal(2024, campaign.StartDate.Year);
            Assert.Equal(5, campaign.EndDate.Month);
        }
    }
}
