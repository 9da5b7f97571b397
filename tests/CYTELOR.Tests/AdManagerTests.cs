/*
 * Checks AdManager against description files read through DiskFileCloud from ad/ in a temporary
 * folder, with media URLs served by an HttpListener that echoes the requested path. The regcode
 * description must win over the scene one. Media must download under the app's ad-files root while
 * relative sources stay as they are. Unknown or non-JSON codes must fail, and one failed save must
 * not stop later loads.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CYTELOR.DiskCloud;
using CYTELOR.Entity;
using CYTELOR.ResourceManager;
using CYTELOR.Runtime;
using Xunit;

namespace CYTELOR.Tests
{
    public class AdManagerTests
    {
        /// <summary>
        /// Three pages: a JPG with orientation and a QR rectangle, an MP4 without QR, and a PNG
        /// with the relative source ads/c.png; media is the URL prefix used by the first two.
        /// </summary>
        private static string Description(string name, string media)
        {
            return "{ \"name\": \"" + name + "\", \"desc\": \"ads\", \"list\": [ " +
                "{ \"name\": \"burger\", \"type\": \"0\", \"src\": \"" + media + "a.jpg\", \"time\": 5, \"orientation\": \"1\", \"qrCode\": { \"x\": 10, \"y\": 20, \"w\": 100, \"h\": 100 } }, " +
                "{ \"name\": \"movie\", \"type\": \"4\", \"src\": \"" + media + "b.mp4\", \"time\": 30 }, " +
                "{ \"name\": \"local\", \"type\": \"2\", \"src\": \"ads/c.png\", \"time\": 5 } ] }";
        }

        [Fact]
        public void LoadsTheDescriptionAndDownloadsItsMediaIntoTheAdFolder()
        {
            var port = TestPorts.Free();
            var media = "http://127.0.0.1:" + port + "/media/";
            // A fresh code per run keeps names apart in the shared ad-files root, which lies
            // outside the temporary folder and keeps what earlier runs wrote.
            var code = Guid.NewGuid().ToString("N");
            using (var folder = new TempFolder())
            using (var listener = new HttpListener())
            using (var adManager = new AdManager())
            {
                // For the same code, R gives a regcode file and S gives a scene file; B holds text
                // that is not JSON.
                folder.File("ad/R" + code + ".ad.json", Description("regcode ads", media));
                folder.File("ad/S" + code + ".ad.json", Description("scene ads", media));
                folder.File("ad/B" + code + ".ad.json", "not json");
                listener.Prefixes.Add(media);
                listener.Start();
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        var bytes = System.Text.Encoding.UTF8.GetBytes("media " + context.Request.Url.AbsolutePath);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });
                adManager.Initialize(null, new NetService(null, new DiskFileCloud(folder.Path), null));
                Thread.Sleep(500);

                Assert.True(adManager.LoadAdDescription("S" + code, "R" + code, out var description, out var files));
                Assert.Equal("regcode ads", description.Name);
                Assert.Equal(3, description.AdPageList.Count);
                var page = description.AdPageList[0];
                Assert.Null(description.AdPageList[1].AdQrcodePosition);
                Assert.Equal(EAdPageType.Jpg, page.AdPageType);
                Assert.Equal(EOrientation.Landscape, page.Orientation);
                Assert.Equal(100, page.AdQrcodePosition.W);
                // The local path must lie under the ad-files root and hold exactly what the
                // listener sent for that URL.
                var local = files[media + "a.jpg"];
                Assert.StartsWith(NTAppConfig.GetAppAdFilesRootPath(), local);
                Assert.Equal("media /media/a.jpg", File.ReadAllText(local));
                Assert.Equal("media /media/b.mp4", File.ReadAllText(files[media + "b.mp4"]));
                Assert.Equal("ads/c.png", files["ads/c.png"]);

                // With no regcode, the scene file is used. With neither file present, or with only
                // the non-JSON B file, the call returns false.
                Assert.True(adManager.LoadAdDescription("S" + code, null, out description, out files));
                Assert.Equal("scene ads", description.Name);
                Assert.False(adManager.LoadAdDescription("S" + code + "x", "R" + code + "x", out description, out files));
                Assert.False(adManager.LoadAdDescription(null, "B" + code, out description, out files));

                // the description cannot be written to the ad folder: that load fails, later ones still work
                folder.File("ad/W" + code + ".ad.json", Description("unwritable ads", media));
                Directory.CreateDirectory(Path.Combine(NTAppConfig.GetAppAdFilesRootPath(), "ad", "W" + code + ".ad.json"));
                // A false return, not an exception, shows the save failure is reported through the
                // result; the N load right after must still succeed.
                Assert.False(adManager.LoadAdDescription(null, "W" + code, out description, out files));
                folder.File("ad/N" + code + ".ad.json", Description("new ads", media));
                Assert.True(adManager.LoadAdDescription(null, "N" + code, out description, out files));
            }
        }
    }
}
