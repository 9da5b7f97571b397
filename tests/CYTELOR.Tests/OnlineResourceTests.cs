/*
 * Tests OnlineResource against a cloud folder served through DiskFileCloud. FillCloud writes one
 * file and a JSON description that names it together with its SHA-256 hash. Update runs
 * UpdateCultureResource for the DefaultScene, zh-CN, 1.0 description into an app-data folder, and
 * can collect progress rates. The first test downloads, then deletes the cloud and reads the cache
 * through a fresh instance, then damages the cached file and updates again. The second test fills
 * resources in memory to check lookup order and observer notification.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CYTELOR.DiskCloud;
using CYTELOR.Helper;
using CYTELOR.Interface;
using CYTELOR.ResourceManager;
using CYTELOR.Runtime;
using Xunit;

namespace CYTELOR.Tests
{
    public class OnlineResourceTests
    {
        /// <summary>
        /// Keeps the last resource manager passed in, so a test can check which instance notified
        /// it.
        /// </summary>
        private class Observer : IResourceManagerObserver
        {
            public IResourceManager Told { get; private set; }

            public void OnNotifiedWhenResourceManagerChanged(IResourceManager resourceManager)
            {
                Told = resourceManager;
            }
        }

        /// <summary>
        /// Content of the cloud file; downloaded and cached copies are compared against these exact
        /// bytes.
        /// </summary>
        private static readonly byte[] Logo = { 0x89, 0x50, 0x4e, 0x47, 1, 2, 3 };

        private static void FillCloud(string cloud)
        {
            var logo = Path.Combine(cloud, "res", "logo.png");
            Directory.CreateDirectory(Path.GetDirectoryName(logo));
            File.WriteAllBytes(logo, Logo);
            // The hash is taken from the file just written, so the description's hashcode matches
            // its content.
            HashHelper.Instance.CalcFileSHA256HashCode(new FileInfo(logo), out var hash);
            // The description lives at version/scene/culture/version.json, and the same relative
            // path is later expected under the app-data folder.
            var description = Path.Combine(cloud, "1.0", "DefaultScene", "zh-CN", "1.0.json");
            Directory.CreateDirectory(Path.GetDirectoryName(description));
            File.WriteAllText(description, "{ \"scene\": \"DefaultScene\", \"culture\": \"zh-CN\", \"version\": \"1.0\", " +
                "\"resourceText\": [ { \"id\": \"SCENE_USER_NAME\", \"value\": \"姓名\" } ], " +
                "\"resourceFile\": [ { \"id\": \"LOGO\", \"key\": \"res/logo.png\", \"cache\": true, \"hashcode\": \"" + hash + "\" } ] }");
        }

        private static OnlineResource Update(string cloud, string appData, List<double> rates)
        {
            var resource = new OnlineResource(CultureInfo.GetCultureInfo("zh-CN"));
            var netService = new NetService(null, new DiskFileCloud(cloud), null);
            // The cast gives the lambda a delegate type so the conditional compiles with null on
            // the other branch. Each progress report appends only its rate.
            resource.UpdateCultureResource(null, netService, "DefaultScene", "zh-CN", "1.0", "cloud", appData, rates == null ? null : (DownloadOnlieResourceFinishRateChanged)((rate, speed, message) => rates.Add(rate)));
            return resource;
        }

        [Fact]
        public void DownloadsCachesAndReadsTheCultureResources()
        {
            using (var folder = new TempFolder())
            {
                var cloud = Path.Combine(folder.Path, "cloud");
                var appData = Path.Combine(folder.Path, "appData");
                Directory.CreateDirectory(appData);
                FillCloud(cloud);
                var rates = new List<double>();

                var resource = Update(cloud, appData, rates);
                Assert.Equal("姓名", resource["SCENE_USER_NAME"]);
                var logo = Assert.IsAssignableFrom<IFileResource>(resource.RequireResource("LOGO"));
                Assert.Equal(Logo, File.ReadAllBytes(logo.FilePath));
                // The last reported rate is 1, marking the download as complete.
                Assert.Equal(1d, rates[rates.Count - 1]);
                Assert.True(File.Exists(Path.Combine(appData, "1.0", "DefaultScene", "zh-CN", "1.0.json")));

                // With the cloud gone, the checks below can only pass by reading the app-data
                // cache.
                Directory.Delete(cloud, true);
                var cached = new OnlineResource(CultureInfo.GetCultureInfo("zh-CN"));
                Assert.True(cached.IsResourceCached("DefaultScene", "1.0", "zh-CN", appData));
                Assert.True(cached.ReadCachedResource("DefaultScene", "1.0", "zh-CN", appData));
                Assert.Equal("姓名", cached["SCENE_USER_NAME"]);
                // Reading from the cache points at the same file path the download used.
                Assert.Equal(logo.FilePath, ((IFileResource)cached.RequireResource("LOGO")).FilePath);
                // A version that was never downloaded is not reported as cached.
                Assert.False(cached.IsResourceCached("DefaultScene", "2.0", "zh-CN", appData));

                // Overwriting the cached file with one byte makes it differ from the hash in the
                // description. The next update is expected to restore the original bytes.
                File.WriteAllBytes(logo.FilePath, new byte[] { 0 });
                FillCloud(cloud);
                Update(cloud, appData, rates);
                Assert.Equal(Logo, File.ReadAllBytes(logo.FilePath));

                // no progress callback: the description is cached all the same
                var quiet = Path.Combine(folder.Path, "quiet");
                Directory.CreateDirectory(quiet);
                // A null rates list runs the update with no progress callback.
                Update(cloud, quiet, null);
                Assert.True(new OnlineResource(CultureInfo.GetCultureInfo("zh-CN")).IsResourceCached("DefaultScene", "1.0", "zh-CN", quiet));
            }
        }

        [Fact]
        public void MissingTextFallsBackToTheDefaultAndObserversAreTold()
        {
            var resource = new OnlineResource(CultureInfo.GetCultureInfo("zh-CN"));
            resource.AddOrUpdateCultureResource("SCENE_USER_NAME", CultureInfo.GetCultureInfo("zh-CN"), "姓名");
            resource.AddDefaultResource("SCENE_USER_NAME", new TextResource("SCENE_USER_NAME", "Name"));
            resource.AddDefaultResource("SCENE_USER_PHONE", new TextResource("SCENE_USER_PHONE", "Phone"));
            // SCENE_USER_NAME has both culture text and a default, and the culture text wins.
            // SCENE_USER_PHONE has only a default. SCENE_USER_CARDID has neither, which yields an
            // empty string.
            Assert.Equal("姓名", resource["SCENE_USER_NAME"]);
            Assert.Equal("Phone", resource["SCENE_USER_PHONE"]);
            Assert.Equal(string.Empty, resource["SCENE_USER_CARDID"]);

            var observer = new Observer();
            resource.RegistOneObserver(observer);
            resource.NotifyObservers();
            Assert.Same(resource, observer.Told);
        }
    }
}
