/*
 * Serves a four-byte bundle file from the test server and follows one asset bundle through the
 * loading manager's sources. The first load goes over the network with a save to disk, the next
 * comes from memory, and the last comes from the disk cache after the server copy is gone. Two
 * requests for the same id and version, made before the first answer arrives, share one result.
 */
using System.IO;
using Displayer.Tests.Network;
using UnityEngine;
using Xunit;

namespace Displayer.Tests.Models
{
    [Collection("Engine")]
    public class DataLoadingTests
    {
        [Fact]
        public void GetsAssetBundleThroughHttpDiskCacheAndMemoryMergingDuplicateRequests()
        {
            using var session = NetworkSession.Start();
            // A fresh persistent data path starts the disk cache empty.
            Application.persistentDataPath = Directory.CreateTempSubdirectory("models-cache").FullName;
            var bundleFile = Path.Combine(session.Server.WorkFolder, "files", "bundles", "model-1.assetbundle");
            Directory.CreateDirectory(Path.GetDirectoryName(bundleFile));
            File.WriteAllBytes(bundleFile, new byte[] { 1, 2, 3, 4 });
            var url = session.Server.Url + "/files/bundles/model-1.assetbundle";
            var manager = session.Container.InstantiateComponent<DataLoadingManager>(new GameObject("DataLoadingManager"));
            Assert.Equal(DataLoadingManager.LoadingFlag.HTTP, manager.DefaultLoadingFlag);
            // The default flag is HTTP. Switching to CACHE_HTTP_SAVE is what lets a later request
            // find the bundle on disk.
            manager.DefaultLoadingFlag = DataLoadingManager.LoadingFlag.CACHE_HTTP_SAVE;
            AssetBundle first = null, duplicate = null, fromMemory = null, fromDisk = null;

            DataLoadingManager.Instance.GetAssetBundle("model-1", url, "v1", (ab, u) => first = ab);
            DataLoadingManager.Instance.GetAssetBundle("model-1", url, "v1", (ab, u) => duplicate = ab);
            NetworkSession.RunUntil(() => first != null && duplicate != null);
            Assert.Same(first, duplicate);
            // The download was saved under its id with version v1.
            Assert.True(session.Resolve<ICacheStorage>().MatchesVersion("model-1", "v1"));

            // There is no RunUntil here, because a bundle already in memory is handed back during
            // the call.
            DataLoadingManager.Instance.GetAssetBundle("model-1", url, "v1", (ab, u) => fromMemory = ab);
            Assert.Same(first, fromMemory);

            File.Delete(bundleFile);
            DataLoadingManager.Instance.UnloadAllRegisteredAssetBundles();
            // With the server file deleted and memory unloaded, only the disk cache can answer.
            // The result is a new object that still holds a loadable asset.
            DataLoadingManager.Instance.GetAssetBundle("model-1", url, "v1", (ab, u) => fromDisk = ab);
            NetworkSession.RunUntil(() => fromDisk != null);
            Assert.NotSame(first, fromDisk);
            Assert.NotNull(fromDisk.LoadAsset<GameObject>(fromDisk.GetAllAssetNames()[0]));
        }
    }
}
