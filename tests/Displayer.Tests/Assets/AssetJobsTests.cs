/*
 * Checks the asset manager and data loading against a served display session. Each test asks for
 * something asynchronously, then pumps engine frames with DisplaySession.RunUntil until its
 * callback has fired, and asserts on what was delivered. The tests cover textures in low and high
 * definition with their reference counts, bay themes, library entries for each variant type, items
 * built from stored documents edited beforehand, and placing from the library through the UI. Each
 * session is disposed when its test ends, through using var.
 */
using System.Collections.Generic;
using System.Linq;
using Displayer.Tests.Display;
using Displayer.Tests.Documents;
using Displayer.Tests.UI;
using LORREDOR.Displayer.Resources;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Displayer.Tests.Assets
{
    /// <summary>
    /// xUnit runs test classes of one collection one after another, so these tests never share the
    /// AssetManager and UserSettings singletons with another "Engine" test at the same time.
    /// </summary>
    [Collection("Engine")]
    public class AssetJobsTests
    {
        [Fact]
        public void RequestsTexturesInLowAndHighDefinitionCountingTheirReferences()
        {
            using var session = DisplaySession.Open();
            var assets = AssetManager.GetInstance();
            var url = session.Server.Url + "/files/textures/texture-1.png";
            Texture2DResource ld = null, hd = null;
            // Two low-definition requests for the same id go out before either completes, and only
            // the first stores its result; the count of 2 asserted below is one reference per
            // request.
            assets.RequestLDTexture("poster-1", url, (r, u) => ld = r, true, true);
            assets.RequestLDTexture("poster-1", url, (r, u) => { }, true, false);
            DisplaySession.RunUntil(() => ld != null);
            assets.RequestHDTexture("poster-1", url, (r, u) => hd = r, false, false);
            DisplaySession.RunUntil(() => hd != null);

            // The third argument is the number of decimal places compared, so the mean colour must
            // match 192/255 and 43/255 to three places.
            Assert.Equal(192f / 255, ld.meanColor.r, 3);
            Assert.Equal(43f / 255, ld.meanColor.b, 3);
            // The contour's smallest x must be 0 and its largest y 4.
            Assert.Equal((0f, 4f), (ld.contour.Min(p => p.x), ld.contour.Max(p => p.y)));
            Assert.Equal(2, ld.GetReferencesCount());
            // Only the low-definition resource is expected to carry a contour.
            Assert.Null(hd.contour);

            // With the HD setting on, GetTexture for the id must give the high-definition
            // resource; with it off, at 243, it must give the low-definition one.
            UserSettings.GetInstance().SetSetting(Setting.HD, true);
            Assert.Same(hd, assets.GetTexture("poster-1"));
            // After these two removals the test expects the high-definition texture to be gone,
            // while the low-definition count reads 3.
            assets.RemoveReferenceOnTexture("poster-1");
            assets.RemoveReferenceOnTexture("poster-1");
            UserSettings.GetInstance().SetSetting(Setting.HD, false);

            Assert.Null(assets.GetHDTexture("poster-1"));
            Assert.Same(ld, assets.GetTexture("poster-1"));
            Assert.Equal(3, ld.GetReferencesCount());
        }

        /// <summary>A texture already loaded and downloaded again for a new caller counts that caller's reference too.</summary>
        [Fact]
        public void TextureRequestedAgainOnceLoadedCountsTheNewCallersReference()
        {
            using var session = DisplaySession.Open();
            var assets = AssetManager.GetInstance();
            var url = session.Server.Url + "/files/textures/texture-1.png";
            var received = new List<Texture2DResource>();
            // Two low-definition requests, then two high-definition ones; the array's delegate
            // type fixes the shared signature: id, url, callback and two flags.
            foreach (var request in new System.Action<string, string, System.Action<Texture2DResource, string>, bool, bool>[] { assets.RequestLDTexture, assets.RequestLDTexture, assets.RequestHDTexture, assets.RequestHDTexture })
            {
                // The count is taken before each request and the loop waits for one more result,
                // so each request completes before the next one starts and finds the texture
                // already loaded.
                int count = received.Count;
                request("poster-1", url, (r, u) => received.Add(r), false, false);
                DisplaySession.RunUntil(() => received.Count > count);
            }

            // Each pair must give the same resource, holding one reference per caller: 2.
            Assert.Same(received[0], received[1]);
            Assert.Equal(2, received[0].GetReferencesCount());
            Assert.Same(received[2], received[3]);
            Assert.Equal(2, received[2].GetReferencesCount());
        }

        [Fact]
        public void LoadsBayThemesBesideTheDefaultTheme()
        {
            using var session = DisplaySession.Open();
            var assets = AssetManager.GetInstance();
            var loaded = 0;

            // Both requests have to finish, which is why the wait is for loaded == 2; the first
            // list also holds a null id.
            assets.RequestBayThemes(new List<string> { "theme-1", null }, () => loaded++);
            assets.RequestBayThemes(new List<string> { "theme-1" }, () => loaded++);
            DisplaySession.RunUntil(() => loaded == 2);

            Assert.True(assets.HasBayTheme("theme-1"));
            Assert.Equal("theme-1", assets.GetBayTheme("theme-1").Id);
            // The default theme always reports the id "-1", whatever themes were requested.
            Assert.Equal("-1", assets.GetDefaultBayTheme().Id);
            Assert.False(assets.HasBayTheme(null));
        }

        [Fact]
        public void RequestsLibraryEntriesByIdInBatchesWithAVisualRepresentationForEachVariantType()
        {
            using var session = DisplaySession.Open();
            var received = new Dictionary<string, LibEntry>();
            // There is one id for each variant type, plus "item-gone", which must be delivered as
            // null. The dictionary is keyed by id, so the wait ends after six distinct callbacks.
            foreach (var id in new[] { "item-1", "visual-1", "floorplan-1", "model-1", "composite-1", "item-gone" })
            {
                AssetManager.GetInstance().RequestLibEntry(id, new ItemProvenance("gl-3d-1", ItemProvenanceType.Project), e => received[id] = e);
            }
            DisplaySession.RunUntil(() => received.Count == 6);

            Assert.Null(received["item-gone"]);
            // The delivered entry must be the one held by LibEntry's static lookup, not a copy.
            Assert.Same(received["composite-1"], LibEntry.GetLibEntry("composite-1"));
            // Only the entries that were built, mapped from id to their visual representation.
            var created = received.Where(e => e.Value != null).ToDictionary(e => e.Key, e => e.Value.VisualRepresentationSource);
            // item-1 has two shapes. Its laid variant is 0.02 × 0.08 × 0.02, and its hanging
            // variant is flat in y, with a transform name ending in "TwoSided".
            var lipstick = created["item-1"];
            Assert.Equal(2, lipstick.ShapeCount);
            AssertSize(new Vector3(.02f, .08f, .02f), lipstick.DefaultLaid);
            Assert.EndsWith("TwoSided", lipstick.DefaultHanging.Transform.name);
            AssertSize(new Vector3(.06f, 0, .12f), lipstick.DefaultHanging);
            AssertSize(new Vector3(.4f, .001f, .6f), created["visual-1"].DefaultLaid);
            AssertSize(new Vector3(8, 0, 6), created["floorplan-1"].DefaultLaid);
            // A model variant must be pickable.
            Assert.NotNull(created["model-1"].DefaultLaid.Transform.GetComponent<Pickable>());
        }

        /// <summary>An item whose files the backend does not give is built from its model, in the default colour.</summary>
        [Fact]
        public void ModelItemWithoutFilesIsBuilt()
        {
            using var session = DisplaySession.Open();
            // The stored document is read, stripped of its "files" property and stored back before
            // the request, so the entry is built from a document with no files.
            var item = JObject.Parse(DocumentSession.Stored(session, "privates/catalog/items/model-1.json"));
            item.Remove("files");
            DocumentSession.Store(session, "privates/catalog/items/model-1.json", item.ToString());
            LibEntry entry = null;

            AssetManager.GetInstance().RequestLibEntry("model-1", new ItemProvenance("gl-3d-1", ItemProvenanceType.Project), e => entry = e);
            DisplaySession.RunUntil(() => entry != null);

            Assert.NotNull(entry.VisualRepresentationSource.DefaultLaid.Transform.GetComponent<Pickable>());
        }

        /// <summary>A model variant placed from the library gets its bundle's location from the backend; a model it doesn't know leaves the item undefined.</summary>
        [Fact]
        public void ModelVariantPlacedFromTheLibraryIsBuiltFromItsServedBundle()
        {
            using var session = UIActionsTests.OpenLoaded();
            // model-2 is a copy of model-1's document with both ids replaced, so its model id
            // becomes "model-3d-9". The test expects a log line saying model-2's 3D content is
            // undefined.
            DocumentSession.Store(session, "privates/catalog/items/model-2.json",
                DocumentSession.Stored(session, "privates/catalog/items/model-1.json").Replace("model-1", "model-2").Replace("model-3d-1", "model-3d-9"));
            var log = new List<string>();
            // Each log line is kept as its type followed by the message, so the loop can wait for
            // a given message.
            Application.logMessageReceived += (message, stack, type) => log.Add(type + " " + message);
            // Screen point of item 6, where each library item is dropped.
            Vector2 shelf = Camera.main.WorldToScreenPoint(UIActionsTests.ItemWithId(6).transform.position);

            foreach (var id in new[] { "model-1", "model-2" })
            {
                // Each item is chosen from the library with a minimal catalog item. After 2 frames
                // the shelf is clicked, and the loop waits for that id's "Lib entry" log line and
                // for scene-altering commands to be unblocked. It then lets 5 more frames pass
                // before the next id.
                GuidelineUIManager.GetInstance().LibraryItemHandler(JsonConvert.DeserializeObject<CatalogItem>("{\"id\":\"" + id + "\",\"type\":\"product\"}"));
                session.Host.Do("frames 2");
                session.Host.Do("mouse " + shelf.x + " " + shelf.y + " click");
                DisplaySession.RunUntil(() => log.Any(line => line.Contains("Lib entry : " + id)) && !CommandManager.GetInstance().BlockCommandsAlteringScene);
                session.Host.Do("frames 5");
            }

            // Single throws unless exactly one item's entry is model-1, and that item must be
            // loaded.
            Assert.True(Object.FindObjectsOfType<Item>().Single(item => item.Model.LibEntry?.CatalogItem.Id == "model-1").IsLoaded);
            Assert.Contains(log, line => line.Contains("model-2 3D content is undefined!"));
        }

        /// <summary>A model whose renderer has an empty material slot is built all the same.</summary>
        [Fact]
        public void ModelWithAnEmptyMaterialSlotIsBuilt()
        {
            using var session = DisplaySession.Open();
            AssetBundle bundle = null;
            // The bundle is loaded before the entry is requested, so the test can edit its
            // placeholder prefab's renderer before the model is built from it.
            DataLoadingManager.Instance.GetAssetBundle("model-3d-1", session.Server.Url + "/files/models/model-3d-1_unity5-4.assetbundle", "9470855044e65a3b2352b0e30df48026", (ab, url) => bundle = ab);
            DisplaySession.RunUntil(() => bundle != null);
            var renderer = bundle.LoadAsset<GameObject>("placeholder").GetComponent<MeshRenderer>();
            // This keeps the first material and adds an empty second slot.
            renderer.sharedMaterials = new[] { renderer.sharedMaterial, null };

            LibEntry entry = null;
            AssetManager.GetInstance().RequestLibEntry("model-1", new ItemProvenance("gl-3d-1", ItemProvenanceType.Project), e => entry = e);
            DisplaySession.RunUntil(() => entry != null);

            Assert.NotNull(entry.VisualRepresentationSource?.DefaultLaid);
        }

        private static void AssertSize(Vector3 expected, IVariant variant)
        {
            // Sizes match when they are within 1e-4 of each other in Euclidean distance; on
            // failure, the size is printed to four decimals.
            Assert.True((expected - variant.Size).magnitude < 1e-4f, expected + " expected, got " + variant.Size.ToString("F4"));
        }
    }
}
