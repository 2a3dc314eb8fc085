using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Player;
using UnityEngine;
using Xunit;
using Zenject;

namespace Displayer.Tests.Foundation
{
    /// <summary>
    /// The first parts of the build, resolved through the display installer's bindings as the program does.
    /// </summary>
    [Collection("Engine")]
    public class FoundationTests
    {
        /// <summary>
        /// Fields are key=value pairs separated by "|_|"; the first test removes the token pair to
        /// show that a missing field is refused.
        /// </summary>
        private const string SessionString =
            "token=abc|_|ClientBaseUrl=http://127.0.0.1:1/client|_|instanceName=demo|_|GuidelineId=42|_|apiUrl=http://127.0.0.1:1|_|locale=fr_FR";

        /// <summary>
        /// A new Host creates a fresh display scene on each call, so each test resolves from its
        /// own container.
        /// </summary>
        private static DiContainer DisplayContainer()
        {
            var host = new Host();
            host.CreateDisplayScene();
            return host.Context.Container;
        }

        [Fact]
        public void DisplaySessionStringIsParsedAndAMissingFieldRefused()
        {
            var factory = DisplayContainer().Resolve<SessionInfoFromStringFactory>();

            ISessionInfo session = factory.Create(SessionString);

            // GuidelineId becomes the element id and, as the next assertion shows, also marks the
            // session as a guideline context.
            Assert.Equal("42", session.ElementId);
            Assert.True(session.GuidelineContext);
            Assert.Equal("http://127.0.0.1:1", session.ApiUrl);
            Assert.Equal("fr_FR", session.UserLanguageString);
            // The test expects an API address on the local host to be classified as the DEV
            // environment.
            Assert.Equal(LORREDORUrlParser.EnvironmentType.DEV, session.Environment);
            // Removing "token=abc|_|" leaves every other field in place, so the
            // ArgumentNullException can only come from the missing token.
            Assert.Throws<ArgumentNullException>(() => factory.Create(SessionString.Replace("token=abc|_|", "")));
        }

        [Fact]
        public void TranslationsAreLoadedAndKeysAndDatesLocalized()
        {
            var container = DisplayContainer();
            var loader = container.Resolve<ITranslationLoader>();
            var localizer = container.Resolve<ILocalizer>();

            // Init takes the loaded translations and a unit string; this localizer is built for
            // French.
            localizer.Init(loader.LoadRequestedOrDefault("fr"), "mm");

            // After Init, the resolved localizer is the same object that the static GetInstance
            // returns.
            Assert.Same(localizer, Localizer.GetInstance());
            Assert.Equal("Enregistrer", localizer.Localize("popup.save.title"));
            // A key with no translation comes back unchanged instead of empty.
            Assert.Equal("unknown.key", localizer.Localize("unknown.key"));
            // French formats dates day first: 31 December 2026 gives 31/12/2026.
            Assert.Equal("31/12/2026", localizer.Localize(new DateTime(2026, 12, 31)));
            var english = new Localizer();
            // The unknown locale xx_XX falls back to the default translations, which are English
            // here.
            english.Init(loader.LoadRequestedOrDefault("xx_XX"), "in");
            // The key is written in upper case and still matches, so lookup ignores case.
            Assert.Equal("Save", english.Localize("POPUP.SAVE.TITLE"));
            // The fallback locale formats the same date month first: 12/31/2026.
            Assert.Equal("12/31/2026", english.Localize(new DateTime(2026, 12, 31)));
        }

        [Fact]
        public void TranslationsAfterABlankLineAreLoaded()
        {
            var loader = DisplayContainer().Resolve<ITranslationLoader>();
            string dataPath = Application.dataPath;
            // Points the data path at an empty temporary folder so the loader can read only the
            // file written below.
            Application.dataPath = Directory.CreateTempSubdirectory("translations").FullName;
            try
            {
                Directory.CreateDirectory(Path.Combine(Application.dataPath, "Resources"));
                // Entries are key;value lines. The blank line between the two must not end
                // reading, so the key after it is still found.
                File.WriteAllText(Path.Combine(Application.dataPath, "Resources", "en_US.txt"), "popup.save.title;Save\n\nguideline.popup.export.cancel;Cancel\n");
                EngineLoop.Reset();

                var localizer = new Localizer();
                localizer.Init(loader.LoadRequestedOrDefault("en_US"), "mm");

                Assert.Equal("Cancel", localizer.Localize("guideline.popup.export.cancel"));
            }
            finally
            {
                // Other tests read translations from the repository path that the module
                // initializer sets, so the path is put back even when an assertion fails.
                Application.dataPath = dataPath;
                EngineLoop.Reset();
            }
        }

        [Fact]
        public void RecordsAreReadFromJson()
        {
            var serializer = DisplayContainer().Resolve<ISerializer>();

            var items = new CatalogItemList();
            items.Populate("{\"items\":[{\"id\":\"7\",\"name\":\"Lipstick\",\"type\":\"product\"}]}");
            Assert.Equal("Lipstick", items.Elements.Single().Name);

            var guideline = new Guideline();
            guideline.Populate("{\"id\":\"42\",\"name\":\"Spring\",\"type\":\"GUIDELINE_3D\"}");
            Assert.Equal("Spring", guideline.Name);

            List<IFolderItem> folders = serializer.DeserializeList<IFolderItem, FolderItem>(
                "[{\"id\":\"f1\",\"name\":\"Root\"},{\"id\":\"f2\",\"name\":\"Child\",\"parent\":{\"id\":\"f1\"}}]");
            // The child's nested parent object {"id":"f1"} is flattened into ParentId, while the
            // root has no parent field.
            Assert.Equal("f1", folders[1].ParentId);

            var user = new UserInfos();
            user.Populate("{\"id\":\"u1\",\"email\":\"a@b.c\",\"settings\":{\"unitOfLength\":\"in\"}}");
            // MeasureUnit is read from the nested settings.unitOfLength.
            Assert.Equal("in", user.MeasureUnit);

            var privileges = new UserPrivileges();
            privileges.Populate("{\"guidelines\":{\"guideline\":{\"editOthersGuidelines\":true}},\"catalog\":{\"item\":{\"create\":true}}}");
            Assert.True(privileges.OthersGuidelinesWriteEnabled);
            Assert.True(privileges.ItemCompositeCreationEnabled);
            // Update appears nowhere in the JSON, so its flag keeps the value false while the two
            // present privileges read true.
            Assert.False(privileges.ItemCompositeUpdateEnabled);

            var file = new FileDetails();
            file.Populate("{\"id\":\"t1\",\"fileURL\":\"http://x/t1.png\",\"type\":\"facing\"}");
            // The JSON field fileURL maps to Url.
            Assert.Equal("http://x/t1.png", file.Url);
        }

        [Fact]
        public void ElementFiltersAreBuiltByTheirFactoriesAndInvalidOnesRefused()
        {
            var container = DisplayContainer();
            var factory = container.Resolve<ElementFilterFactory<ICatalogItemFilter>>();
            // The container's factory is the static instance too, so code that calls GetInstance
            // sees the same binding.
            Assert.Same(factory, ElementFilterFactory<ICatalogItemFilter>.GetInstance());

            ICatalogItemFilter filter = factory.Create(new Dictionary<ElementFilter.FilterCategory, List<string>>
            {
                { ElementFilter.FilterCategory.ID, new List<string> { "1", "2" } },
                { ElementFilter.FilterCategory.REQUEST_TYPE, new List<string> { "SEARCH" } },
                { ElementFilter.FilterCategory.IS_ENABLED, new List<string> { "true" } }
            });
            // ID keeps both values in order, REQUEST_TYPE is parsed to the enum and IS_ENABLED
            // parses the string "true" to a bool.
            Assert.Equal(new[] { "1", "2" }, filter.Ids);
            Assert.Equal(CatalogItemRequestType.SEARCH, filter.ItemsRequestType);
            Assert.True(filter.IsEnabled);

            // TEXT takes a single value, so two values are refused. ThrowsAny also accepts
            // exceptions derived from ArgumentException.
            Assert.ThrowsAny<ArgumentException>(() => factory.Create(new Dictionary<ElementFilter.FilterCategory, List<string>>
            {
                { ElementFilter.FilterCategory.TEXT, new List<string> { "a", "b" } }
            }));
            // IS_ARCHIVED must parse as a bool, so "maybe" is refused, here by the guideline
            // filter factory.
            Assert.ThrowsAny<ArgumentException>(() => container.Resolve<ElementFilterFactory<IGuidelineFilter>>().Create(
                new Dictionary<ElementFilter.FilterCategory, List<string>>
                {
                    { ElementFilter.FilterCategory.IS_ARCHIVED, new List<string> { "maybe" } }
                }));
        }

        [Fact]
        public void ItemTypesAreBoundAsTheOneInstance()
        {
            var itemTypes = DisplayContainer().Resolve<IItemTypes>();

            // The container binding and ItemTypes.GetInstance give the same object.
            Assert.Same(itemTypes, ItemTypes.GetInstance());
            Assert.Equal("product", itemTypes.Product.Name);
            // Fixture is one of All and is also among the names listed in NoHookOption.
            Assert.Contains(itemTypes.All, t => t.Name == itemTypes.Fixture.Name);
            Assert.Contains(itemTypes.Fixture.Name, itemTypes.NoHookOption);
        }

        [Fact]
        public void PngExportModelIsSerializedWithItsCamera()
        {
            var container = DisplayContainer();
            IPNGExportModel model = container.Resolve<ExportModelFactory<IPNGExportModel>>().Create();
            // Serializing before an export camera is set throws.
            Assert.ThrowsAny<Exception>(() => model.Serialize());

            model.SetUseMainAuthoringCamera(true);
            // The camera is built with field of view 45, near clip plane 0.1 and position (1, 2,
            // 3), which the JSON writes as translate "1,2,3".
            model.SetExportCamera(container.Resolve<ExportCameraFactory>().Create(45f, 0.1f, new Vector3(1, 2, 3), new Vector3(0, 90, 0)));
            model.SetUISettings(new ExportUISettings { ShowGrid = true });
            string json = model.Serialize();

            // Numbers and vectors are written as JSON strings, with commas joining a vector's
            // components, while flags stay booleans.
            Assert.Contains("\"useMainCamera\":true", json);
            Assert.Contains("\"translate\":\"1,2,3\"", json);
            Assert.Contains("\"hFov\":\"45\"", json);
            Assert.Contains("\"showGrid\":true", json);

            var culture = CultureInfo.CurrentCulture;
            // The fr-FR culture would write 0.1 as "0,1", so the expected "0.1" shows that
            // serialization ignores the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                Assert.Contains("\"nearClipPlane\":\"0.1\"", model.Serialize());
            }
            finally
            {
                // The original culture is restored so later tests in the collection format numbers
                // as before.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CountdownCallsBackWithItsLatestMessage()
        {
            var countdown = new CountdownHandler();
            string received = null;
            var done = new ManualResetEventSlim();

            // The countdown starts at 1 second and is then updated to 2 seconds with a message.
            // The callback must not fire within the first half second, and it must fire within
            // five seconds more.
            countdown.Start(1, message => { received = message; done.Set(); });
            countdown.Update(2, "Closing");

            Assert.False(done.Wait(500));
            Assert.True(done.Wait(5000));
            // The callback receives the message followed by the time given to Update, as "Closing(
            // 2s )".
            Assert.Equal("Closing( 2s )", received);
            // A zero duration is refused.
            Assert.ThrowsAny<Exception>(() => new CountdownHandler().Start(0, _ => { }));
        }

        [Fact]
        public void MainThreadDispatcherRunsQueuedActionsOnTheNextUpdate()
        {
            new Host();
            var dispatcher = new GameObject("Dispatcher").AddComponent<MainThreadDispatcher>();
            int runs = 0;
            Action action = () => runs++;

            // Both dispatches come from another thread, and Join makes sure both are queued before
            // the count is checked.
            var thread = new Thread(() => { dispatcher.Dispatch(action); dispatcher.Dispatch(action); });
            thread.Start();
            thread.Join();
            // Nothing runs on the dispatching thread; queued actions wait for the engine loop.
            Assert.Equal(0, runs);

            EngineLoop.Step();
            // One Step runs the action once, even though the same delegate was dispatched twice.
            Assert.Equal(1, runs);
        }

        [Fact]
        public void StyleIsLookedUpByNameWithDuplicateNamesRenamed()
        {
            var list = ScriptableObject.CreateInstance<ColorStylesList>();

            // Both entries are named accent. The first keeps the name and the second is reachable
            // as accent_1.
            JsonUtility.FromJsonOverwrite(
                "{\"_list\":[{\"Name\":\"accent\",\"Value\":{\"r\":1,\"g\":0,\"b\":0,\"a\":1}},{\"Name\":\"accent\",\"Value\":{\"r\":0,\"g\":0,\"b\":1,\"a\":1}}]}",
                list);

            Assert.Equal(Color.red, list.Get("accent").Value);
            Assert.Equal(Color.blue, list.Get("accent_1").Value);
            // An unknown name gives null.
            Assert.Null(list.Get("missing"));
        }
    }
}
