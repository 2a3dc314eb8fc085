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
    }
}
