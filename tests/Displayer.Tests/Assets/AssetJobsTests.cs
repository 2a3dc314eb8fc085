using System.Collections.Generic;
using System.Linq;
using Displayer.Tests.Display;
using LORREDOR.Displayer.Resources;
using UnityEngine;
using Xunit;

namespace Displayer.Tests.Assets
{
    [Collection("Engine")]
    public class AssetJobsTests
    {
        [Fact]
        public void RequestsLibraryEntriesByIdInBatches()
        {
            using var session = DisplaySession.Open();
            var received = new Dictionary<string, LibEntry>();
            var provenance = new ItemProvenance("gl-3d-1", ItemProvenanceType.Project);
            foreach (var id in new[] { "visual-1", "floorplan-1", "composite-1", "item-gone" })
            {
                AssetManager.GetInstance().RequestLibEntry(id, provenance, e => received[id] = e);
            }

            DisplaySession.RunUntil(() => received.Count == 4);

            Assert.Null(received["item-gone"]);
            Assert.True(received["visual-1"].HasVisualRepresentation);
            Assert.Same(received["floorplan-1"], LibEntry.GetLibEntry("floorplan-1"));
        }

        [Fact]
        public void RequestsTexturesInLowAndHighDefinitionCountingTheirReferences()
        {
            using var session = DisplaySession.Open();
            var assets = AssetManager.GetInstance();
            var url = session.Server.Url + "/files/textures/texture-1.png";
            Texture2DResource ld = null, hd = null;
            assets.RequestLDTexture("poster-1", url, (r, u) => ld = r, true, true);
            assets.RequestLDTexture("poster-1", url, (r, u) => { }, true, false);
            DisplaySession.RunUntil(() => ld != null);
            assets.RequestHDTexture("poster-1", url, (r, u) => hd = r, false, false);
            DisplaySession.RunUntil(() => hd != null);

            Assert.Equal(192f / 255, ld.meanColor.r, 3);
            Assert.Equal(43f / 255, ld.meanColor.b, 3);
            Assert.Equal((0f, 4f), (ld.contour.Min(p => p.x), ld.contour.Max(p => p.y)));
            Assert.Equal(2, ld.GetReferencesCount());
            Assert.Null(hd.contour);

            UserSettings.GetInstance().SetSetting(Setting.HD, true);
            Assert.Same(hd, assets.GetTexture("poster-1"));
            assets.RemoveReferenceOnTexture("poster-1");
            assets.RemoveReferenceOnTexture("poster-1");
            UserSettings.GetInstance().SetSetting(Setting.HD, false);

            Assert.Null(assets.GetHDTexture("poster-1"));
            Assert.Same(ld, assets.GetTexture("poster-1"));
            Assert.Equal(3, ld.GetReferencesCount());
        }

        [Fact]
        public void LoadsBayThemesBesideTheDefaultTheme()
        {
            using var session = DisplaySession.Open();
            var assets = AssetManager.GetInstance();
            var loaded = 0;

            assets.RequestBayThemes(new List<string> { "theme-1", null }, () => loaded++);
            assets.RequestBayThemes(new List<string> { "theme-1" }, () => loaded++);
            DisplaySession.RunUntil(() => loaded == 2);

            Assert.True(assets.HasBayTheme("theme-1"));
            Assert.Equal("theme-1", assets.GetBayTheme("theme-1").Id);
            Assert.Equal("-1", assets.GetDefaultBayTheme().Id);
            Assert.False(assets.HasBayTheme(null));
        }

        [Fact]
        public void CreatesAVisualRepresentationForEachVariantType()
        {
            using var session = DisplaySession.Open();
            var filter = session.Resolve<ElementFilterFactory<ICatalogItemFilter>>().Create(new Dictionary<ElementFilter.FilterCategory, List<string>>
            {
                { ElementFilter.FilterCategory.ID, new List<string> { "item-1", "visual-1", "floorplan-1", "model-1" } }
            });
            List<ICatalogItem> items = null;
            session.Resolve<ICatalogItemListRequester>().Request(filter, "gl-3d-1", (i, u) => items = i);
            DisplaySession.RunUntil(() => items != null);
            var model = new AssetBundleResourceLocation();
            model.Populate("{\"fileURL\":\"" + session.Server.Url + "/files/models/model-3d-1_unity5-4.assetbundle\",\"checksum\":\"v1\"}");
            items.Single(i => i.Id == "model-1").VariantInfoLists.Laid[0].Model3D.AssetBundleResourceLocation = model;
            var created = new Dictionary<string, IVisualRepresentation>();

            foreach (var item in items)
            {
                new VisualRepresentationCreator().Create(item, vr => created[item.Id] = vr);
            }
            DisplaySession.RunUntil(() => created.Count == 4);

            var lipstick = created["item-1"];
            Assert.Equal(2, lipstick.ShapeCount);
            AssertSize(new Vector3(.02f, .08f, .02f), lipstick.DefaultLaid);
            Assert.EndsWith("TwoSided", lipstick.DefaultHanging.Transform.name);
            AssertSize(new Vector3(.06f, 0, .12f), lipstick.DefaultHanging);
            AssertSize(new Vector3(.4f, .001f, .6f), created["visual-1"].DefaultLaid);
            AssertSize(new Vector3(8, 0, 6), created["floorplan-1"].DefaultLaid);
            Assert.NotNull(created["model-1"].DefaultLaid.Transform.GetComponent<Pickable>());
        }

        private static void AssertSize(Vector3 expected, IVariant variant)
        {
            Assert.True((expected - variant.Size).magnitude < 1e-4f, expected + " expected, got " + variant.Size.ToString("F4"));
        }
    }
}
