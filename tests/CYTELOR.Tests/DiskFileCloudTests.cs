/*
 * Checks DiskFileCloud, which keeps uploads under a given folder. Bytes and files must come back
 * unchanged, and a second upload to a key replaces the first. An unknown key must download as
 * null. A key with ".." that leaves the folder must throw UnauthorizedAccessException on both
 * upload and download, and nothing may be written outside.
 */
using System;
using System.IO;
using CYTELOR.DiskCloud;
using CYTELOR.Interface;
using Xunit;

namespace CYTELOR.Tests
{
    public class DiskFileCloudTests
    {
        [Fact]
        public void UploadedBytesAndFilesComeBackAndKeysOutsideTheFolderAreRefused()
        {
            using (var folder = new TempFolder())
            {
                // The cloud root is a subfolder of the temporary folder, so "../source.txt" names
                // a file that really exists and must still be refused.
                var cloud = new DiskFileCloud(Path.Combine(folder.Path, "cloud"));
                cloud.UploadFile("bytes.bin", new byte[] { 1, 2, 3 }, EFileScope.EFS_Cache);
                cloud.UploadFile("copy.txt", folder.File("source.txt", "file content"), EFileScope.LocalOrStorage);

                cloud.DownloadFile("bytes.bin", out var bytes, EFileScope.EFS_Cache);
                cloud.DownloadFile("copy.txt", out var copy, EFileScope.LocalOrStorage);
                cloud.DownloadFile("unknown.bin", out var unknown, EFileScope.EFS_Cache);
                Assert.Equal(new byte[] { 1, 2, 3 }, bytes);
                Assert.Equal("file content", System.Text.Encoding.UTF8.GetString(copy));
                cloud.UploadFile("copy.txt", folder.File("newer.txt", "newer content"), EFileScope.LocalOrStorage);
                cloud.DownloadFile("copy.txt", out copy, EFileScope.LocalOrStorage);
                Assert.Equal("newer content", System.Text.Encoding.UTF8.GetString(copy));
                Assert.Null(unknown);

                Assert.Throws<UnauthorizedAccessException>(() => cloud.UploadFile("../x", new byte[] { 1 }, EFileScope.EFS_Cache));
                Assert.Throws<UnauthorizedAccessException>(() => cloud.DownloadFile("../source.txt", out _, EFileScope.EFS_Cache));
                Assert.False(File.Exists(Path.Combine(folder.Path, "x")));
            }
        }
    }
}
