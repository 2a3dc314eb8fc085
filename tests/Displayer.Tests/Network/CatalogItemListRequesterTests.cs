/*
 * Builds catalog item filters through the container's factory and sends them through the list
 * requester to the test server. A guideline load by id returns the items found, with their codes,
 * folders, absolute file URLs and variants, and lists separately the ids the server lacks. A
 * search by folder and types returns names in sorted order.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Displayer.Tests.Network
{
    [Collection("Engine")]
    public class CatalogItemListRequesterTests
    {
        [Fact]
        public void RequestsCatalogItemsByFilterAndReportsTheUnavailableOnes()
        {
            using var session = NetworkSession.Start();
            // A guideline load for three ids, one of which is unknown to the server.
            var filter = session.Resolve<ElementFilterFactory<ICatalogItemFilter>>().Create(new Dictionary<ElementFilter.FilterCategory, List<string>>
            {
                { ElementFilter.FilterCategory.ID, new List<string> { "item-1", "fixture-1", "item-gone" } },
                { ElementFilter.FilterCategory.REQUEST_TYPE, new List<string> { CatalogItemRequestType.GUIDELINE_LOAD.ToString() } },
                { ElementFilter.FilterCategory.GUIDELINE_ID, new List<string> { "gl-3d-1" } }
            });
            List<ICatalogItem> items = null;
            List<string> unavailable = null;
            var answered = false;

            session.Resolve<ICatalogItemListRequester>().Request(filter, "gl-3d-1", (i, u) => { items = i; unavailable = u; answered = true; });
            NetworkSession.RunUntil(() => answered);

            // The returned order of loaded items is not fixed, so the ids are sorted before
            // comparing.
            Assert.Equal(new[] { "fixture-1", "item-1" }, items.Select(i => i.Id).OrderBy(id => id));
            // Ids that the server lacks come back in the callback's second list.
            Assert.Equal(new[] { "item-gone" }, unavailable);
            var lipstick = items.Single(i => i.Id == "item-1");
            Assert.Equal("LIP-001", lipstick.Code1);
            Assert.Equal("folder-1", lipstick.FolderId);
            // The texture and source URLs are absolute, built on the test server's URL.
            Assert.Equal(session.Server.Url + "/files/textures/texture-1.png", lipstick.TextureLocation.HidefURL);
            // Variants are grouped by placement: this item has two laid variants and one hanging.
            Assert.Equal(2, lipstick.VariantInfoLists.Laid.Count);
            Assert.Single(lipstick.VariantInfoLists.Hanging);
            Assert.Equal(session.Server.Url + "/items/fixture-1/files/source", items.Single(i => i.Id == "fixture-1").SourceUrl);
        }

        [Fact]
        public void SearchesCatalogItemsByTypeAndFolder()
        {
            using var session = NetworkSession.Start();
            var filter = session.Resolve<ElementFilterFactory<ICatalogItemFilter>>().Create(new Dictionary<ElementFilter.FilterCategory, List<string>>
            {
                { ElementFilter.FilterCategory.FOLDER_IDS, new List<string> { "folder-1" } },
                { ElementFilter.FilterCategory.TYPES, new List<string> { "product", "tester" } },
                { ElementFilter.FilterCategory.SORT, new List<string> { "name" } },
                { ElementFilter.FilterCategory.REQUEST_TYPE, new List<string> { CatalogItemRequestType.SEARCH.ToString() } }
            });
            List<ICatalogItem> items = null;

            // A search passes no guideline id.
            session.Resolve<ICatalogItemListRequester>().Request(filter, null, (i, u) => items = i);
            NetworkSession.RunUntil(() => items != null);

            // The names come back in name order, as the SORT category asks.
            Assert.Equal(new[] { "Lipstick Rouge", "Mascara Noir" }, items.Select(i => i.Name));
        }
    }
}
