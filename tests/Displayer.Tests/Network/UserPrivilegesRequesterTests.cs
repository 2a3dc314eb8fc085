/*
 * Checks that the privileges requester returns the user's access rights. It also checks that a
 * request refused for lack of a bearer header answers null without keeping a later request on the
 * same requester from getting the rights.
 */
using System.Collections.Generic;
using Xunit;

namespace Displayer.Tests.Network
{
    [Collection("Engine")]
    public class UserPrivilegesRequesterTests
    {
        [Fact]
        public void GetsTheUsersAcl()
        {
            using var session = NetworkSession.Start();
            IUserPrivileges privileges = null;

            session.Resolve<IUserPrivilegesRequester>().Request(p => privileges = p);
            NetworkSession.RunUntil(() => privileges != null);

            Assert.True(privileges.ItemCompositeCreationEnabled);
            Assert.True(privileges.OthersGuidelinesWriteEnabled);
        }

        [Fact]
        public void GetsTheAclAgainAfterAFailedRequest()
        {
            using var session = NetworkSession.Start();
            var requester = session.Resolve<IUserPrivilegesRequester>();
            var answers = new List<IUserPrivileges>();

            // Removing Authorization makes the first answer null; restoring it lets the second
            // request succeed on the same requester instance.
            session.Resolve<INetwork>().SetCommonHeaders("Authorization", null);
            requester.Request(p => answers.Add(p));
            NetworkSession.RunUntil(() => answers.Count == 1);
            session.Resolve<INetwork>().SetCommonHeaders("Authorization", "Bearer " + session.Key.Content);
            requester.Request(p => answers.Add(p));
            NetworkSession.RunUntil(() => answers.Count == 2);

            Assert.Null(answers[0]);
            Assert.True(answers[1].ItemCompositeCreationEnabled);
        }
    }
}
