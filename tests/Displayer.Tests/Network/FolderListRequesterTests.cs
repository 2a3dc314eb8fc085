/*
 * Checks the folder list requester for two request types: the catalog folder tree, filtered by
 * guideline and item type, and the personal folders, with no other filter. Request builds a folder
 * filter from category-to-values pairs, sends it, ignores the callback's second argument and runs
 * the frame loop until the answer arrives.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Displayer.Tests.Network
{
    [Collection("Engine")]
    public class FolderListRequesterTests
    {
        /// <summary>
        /// The wait is on a separate flag rather than on the list, so a null folder list still ends
        /// the wait and is returned as null.
        /// </summary>
        private static List<IFolderItem> Request(NetworkSession session, Dictionary<ElementFilter.FilterCategory, List<string>> filters)
        {
            List<IFolderItem> folders = null;
            var answered = false;
            var filter = session.Resolve<ElementFilterFactory<IFolderItemFilter>>().Create(filters);
            session.Resolve<IFolderListRequester>().Request(filter, (f, unavailable) => { folders = f; answered = true; });
            NetworkSession.RunUntil(() => answered);
            return folders;
        }

        [Fact]
        public void GetsTheCatalogFolderTreeAndThePersonalFolders()
        {
            using var session = NetworkSession.Start();

            // The request type goes in as the enum's name string, like every other filter value.
            var tree = Request(session, new Dictionary<ElementFilter.FilterCategory, List<string>>
            {
                { ElementFilter.FilterCategory.REQUEST_TYPE, new List<string> { FolderItemRequestType.CATALOG.ToString() } },
                { ElementFilter.FilterCategory.GUIDELINE_ID, new List<string> { "gl-3d-1" } },
                { ElementFilter.FilterCategory.TYPES, new List<string> { "product" } }
            });
            var personal = Request(session, new Dictionary<ElementFilter.FilterCategory, List<string>>
            {
                { ElementFilter.FilterCategory.REQUEST_TYPE, new List<string> { FolderItemRequestType.PERSONAL_GUIDELINES.ToString() } }
            });

            // The tree comes back as one flat list, brand first; folder-2, the third entry, names
            // folder-1 as its parent.
            Assert.Equal(new[] { "brand-1", "folder-1", "folder-2" }, tree.Select(f => f.Id));
            Assert.Equal("folder-1", tree[2].ParentId);
            Assert.Equal(new[] { "personal-1", "personal-2" }, personal.Select(f => f.Id));
        }
    }
}
