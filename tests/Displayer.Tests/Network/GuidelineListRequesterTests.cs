/*
 * Checks the guideline list requester against the backend's guideline records. Filtering a
 * personal folder by 3D format returns exactly one guideline, with its campaign, linked folders
 * and source URL. A guideline whose catalog section is empty yields empty linked folder and brand
 * lists rather than failing. The second test rewrites the stored JSON record in the server's work
 * folder before it sends the request.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Displayer.Tests.Network
{
    [Collection("Engine")]
    public class GuidelineListRequesterTests
    {
        [Fact]
        public void ListsTheGuidelinesOfAFolderByFormat()
        {
            using var session = NetworkSession.Start();
            // The guideline type is given as a plain string, next to the folder id and the element
            // type.
            var filter = session.Resolve<ElementFilterFactory<IGuidelineFilter>>().Create(new Dictionary<ElementFilter.FilterCategory, List<string>>
            {
                { ElementFilter.FilterCategory.FOLDER_IDS, new List<string> { "personal-1" } },
                { ElementFilter.FilterCategory.GUIDELINE_TYPES, new List<string> { "GUIDELINE_3D" } },
                { ElementFilter.FilterCategory.TYPES, new List<string> { "guideline" } }
            });
            List<IGuideline> guidelines = null;

            // The callback's second argument is ignored; the wait ends only when the list is set,
            // so a null list would end in a timeout.
            session.Resolve<IGuidelineListRequester>().Request(filter, (g, u) => guidelines = g);
            NetworkSession.RunUntil(() => guidelines != null);

            var guideline = Assert.Single(guidelines);
            Assert.Equal("gl-3d-1", guideline.Id);
            Assert.Equal("campaign-1", guideline.CampaignId);
            Assert.Equal(new[] { "folder-1", "folder-2" }, guideline.LinkedFolderIdList);
            // The source URL is built from the server URL and the guideline id under the private
            // guidelines path.
            Assert.Equal(session.Server.Url + "/privates/guidelines/gl-3d-1/files/source", guideline.SourceUrl);
        }

        [Fact]
        public void GuidelineCatalogWithoutFoldersOrBrandsLinksNone()
        {
            using var session = NetworkSession.Start();
            var path = Path.Combine(session.Server.WorkFolder, "privates", "guidelines", "gl-3d-1.json");
            // Swaps the exact catalog JSON text, brands and item folders included, for an empty
            // object; Replace changes nothing if the stored text differs in any character, spacing
            // included.
            File.WriteAllText(path, File.ReadAllText(path).Replace("\"catalog\":{\"brands\":[{\"id\":\"brand-1\"}],\"itemFolders\":[{\"id\":\"folder-1\"},{\"id\":\"folder-2\"}]}", "\"catalog\":{}"));
            var filter = session.Resolve<ElementFilterFactory<IGuidelineFilter>>().Create(new Dictionary<ElementFilter.FilterCategory, List<string>>
            {
                { ElementFilter.FilterCategory.FOLDER_IDS, new List<string> { "personal-1" } }
            });
            List<IGuideline> guidelines = null;

            session.Resolve<IGuidelineListRequester>().Request(filter, (g, u) => guidelines = g);
            NetworkSession.RunUntil(() => guidelines != null);

            // Only a folder filter is given here, so more than one guideline may come back; the
            // one under test is picked by its id.
            var guideline = guidelines.Single(g => g.Id == "gl-3d-1");
            Assert.Empty(guideline.LinkedFolderIdList);
            Assert.Empty(guideline.LinkedBrandIdList);
        }
    }
}
