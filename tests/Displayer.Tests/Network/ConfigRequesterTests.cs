/*
 * Checks that one config request hands back privileges, user infos, locales, item types and an HD
 * flag together in a single callback, and what each holds for the default session user. The wait
 * keys on the HD flag because that nullable stays null until the callback runs. It therefore marks
 * the answer even when other arguments, such as the locales, come back null.
 */
using Xunit;

namespace Displayer.Tests.Network
{
    [Collection("Engine")]
    public class ConfigRequesterTests
    {
        [Fact]
        public void GetsPrivilegesUserInfosAndItemTypes()
        {
            using var session = NetworkSession.Start();
            IUserPrivileges privileges = null;
            IUserInfos userInfos = null;
            ILocales locales = null;
            IItemTypes itemTypes = null;
            bool? isHd = null;

            session.Resolve<IConfigRequester>().Request((p, u, l, i, hd) => { privileges = p; userInfos = u; locales = l; itemTypes = i; isHd = hd; });
            NetworkSession.RunUntil(() => isHd != null);

            Assert.True(privileges.OthersGuidelinesWriteEnabled);
            Assert.True(privileges.ItemCompositeUpdateEnabled);
            Assert.Equal("jane.doe@example.com", userInfos.Email);
            Assert.Equal("mm", userInfos.MeasureUnit);
            Assert.True(itemTypes.Product.IsUsed);
            Assert.True(itemTypes.StoreComponent.IsAvailable);
            Assert.False(itemTypes.Visual.IsUsed);
            Assert.False(itemTypes.Shoes.IsAvailable);
            // Locales are null in this answer; LocalesRequesterTests fetches them through their
            // own requester.
            Assert.Null(locales);
            Assert.False(isHd);
        }
    }
}
