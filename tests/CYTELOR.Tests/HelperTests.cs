/*
 * Exercises the helper singletons against real files, a local HTTP echo server and the registry.
 * It covers CSV with and without a title row, AES keyed by a sign string, SHA-256 of text and
 * files, zip archives with passwords (including an entry that would escape the output folder),
 * each HttpClientHelper request kind, config reading, and registry lookups. The registry test
 * removes the keys it creates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CYTELOR.Helper;
using Ionic.Zip;
using Microsoft.Win32;
using Xunit;

namespace CYTELOR.Tests
{
    public class HelperTests
    {
        [Fact]
        public void CsvRoundTripKeepsColumnsAndRowsWithAndWithoutTitle()
        {
            using (var folder = new TempFolder())
            {
                var table = new DataTable();
                table.Columns.Add("Name");
                table.Columns.Add("Angle");
                table.Rows.Add("ElbowLeft", "90");
                table.Rows.Add("KneeRight", "45.5");
                var file = Path.Combine(folder.Path, "t.csv");

                // With a title row the column names come back from the file, and "45.5" returns as
                // the same string.
                DataTableHelper.Instance.WriteDatatableToCsv(file, true, table);
                DataTableHelper.Instance.ReadDatatableFromCsv(file, true, out var titled);
                Assert.Equal(new[] { "Name", "Angle" }, titled.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(new object[] { "KneeRight", "45.5" }, titled.Rows[1].ItemArray);

                // Without a title row, reading must not turn the first data row into names: both
                // rows and both columns remain.
                DataTableHelper.Instance.WriteDatatableToCsv(file, false, table);
                DataTableHelper.Instance.ReadDatatableFromCsv(file, false, out var untitled);
                Assert.Equal(2, untitled.Columns.Count);
                Assert.Equal(new object[] { "ElbowLeft", "90" }, untitled.Rows[0].ItemArray);
                Assert.Equal(2, untitled.Rows.Count);
                // A missing file must throw FileNotFoundException rather than yield an empty
                // table.
                Assert.Throws<FileNotFoundException>(() => DataTableHelper.Instance.ReadDatatableFromCsv(file + ".none", true, out _));
            }
        }

        [Fact]
        public void AesBySignGivesTheTextBackOnlyWithTheSameSign()
        {
            // Mixed Chinese and Latin text checks that the round trip keeps non-ASCII characters.
            var cipher = EncryptHelper.Instance.EncryptAESBySign("shop-1", "身体检测 data");
            Assert.Equal("身体检测 data", EncryptHelper.Instance.DecryptAESBySign("shop-1", cipher));
            string other = null;
            // A wrong sign may throw CryptographicException or decrypt to other text; either
            // passes, and only getting the original back fails.
            try { other = EncryptHelper.Instance.DecryptAESBySign("shop-2", cipher); } catch (CryptographicException) { }
            Assert.NotEqual("身体检测 data", other);
        }

        [Fact]
        public void Sha256OfTextAndFile()
        {
            HashHelper.Instance.CalcTextSHA256HashCode("abc", out var textHash);
            // The expected value is the SHA-256 of the three bytes of "abc" in lowercase hex, so
            // the helper must hash ASCII text one byte per character and print lowercase digits.
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", textHash);
            using (var folder = new TempFolder())
            {
                HashHelper.Instance.CalcFileSHA256HashCode(new FileInfo(folder.File("a.txt", "abc")), out var fileHash);
                // The file holds the same text, so the hashes match only if it is written without
                // a byte-order mark.
                Assert.Equal(textHash, fileHash);
                Assert.Throws<FileNotFoundException>(() => HashHelper.Instance.CalcFileSHA256HashCode(new FileInfo(Path.Combine(folder.Path, "none")), out _));
            }
        }

        [Fact]
        public void ZipWithPasswordRoundTripsAppendsAndExtractsByName()
        {
            using (var folder = new TempFolder())
            {
                var source = Path.Combine(folder.Path, "data");
                folder.File("data/a.txt", "first");
                folder.File("data/sub/b.txt", "second");
                var extra = folder.File("extra.txt", "appended");
                var zip = Path.Combine(folder.Path, "data.zip");

                // Entries are expected relative to the source folder: a.txt at the top and b.txt
                // under sub.
                ZipCompressHelper.Instance.CompressFolder(source, zip, "secret", false);
                ZipCompressHelper.Instance.AppendFileToZipFile(zip, extra, "secret");
                var output = Path.Combine(folder.Path, "out");
                ZipCompressHelper.Instance.DecompressFile(zip, output, "secret", true, false);
                Assert.Equal("first", File.ReadAllText(Path.Combine(output, "a.txt")));
                Assert.Equal("second", File.ReadAllText(Path.Combine(output, "sub", "b.txt")));
                Assert.Equal("appended", File.ReadAllText(Path.Combine(output, "extra.txt")));

                // A wrong password must throw DotNetZip's BadPasswordException out of
                // DecompressFile.
                Assert.Throws<BadPasswordException>(() => ZipCompressHelper.Instance.DecompressFile(zip, Path.Combine(folder.Path, "bad"), "wrong", true, false));

                var named = Path.Combine(folder.Path, "named");
                // The overload with an entry name must extract only that entry, so the output
                // holds a.txt and not the file from sub.
                ZipCompressHelper.Instance.DecompressFile(zip, named, null, "a.txt", "secret", true, false);
                Assert.Equal(new[] { "a.txt" }, Directory.GetFiles(named, "*", SearchOption.AllDirectories).Select(Path.GetFileName));
            }
        }

        [Fact]
        public void ZipEntryLeavingTheOutputFolderIsRefused()
        {
            using (var folder = new TempFolder())
            {
                var zip = Path.Combine(folder.Path, "evil.zip");
                // The entry name "../evil.txt" points one level above the output folder.
                using (var archive = System.IO.Compression.ZipFile.Open(zip, ZipArchiveMode.Create))
                using (var writer = new StreamWriter(archive.CreateEntry("../evil.txt").Open()))
                {
                    writer.Write("x");
                }
                var output = Path.Combine(folder.Path, "out");
                // Extraction must throw IOException and leave nothing in the parent folder, where
                // that entry would have landed.
                Assert.Throws<IOException>(() => ZipCompressHelper.Instance.DecompressFile(zip, output, null, true, false));
                Assert.False(File.Exists(Path.Combine(folder.Path, "evil.txt")));
            }
        }

        [Fact]
        public async Task HttpGetAndEveryPostKindSendWhatTheyWereGiven()
        {
            var url = "http://127.0.0.1:" + TestPorts.Free() + "/echo/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                var server = Task.Run(() =>
                {
                    // Exactly seven requests are answered, one per call below. Each reply is the
                    // method, raw query, content type and a newline, followed by the request body.
                    for (var i = 0; i < 7; i++)
                    {
                        var context = listener.GetContext();
                        var body = new MemoryStream();
                        context.Request.InputStream.CopyTo(body);
                        var head = Encoding.UTF8.GetBytes(context.Request.HttpMethod + " " + context.Request.Url.Query + " " + context.Request.ContentType + "\n");
                        context.Response.OutputStream.Write(head, 0, head.Length);
                        context.Response.OutputStream.Write(body.ToArray(), 0, (int)body.Length);
                        context.Response.Close();
                    }
                });
                var http = HttpClientHelper.Instance;
                string Text(byte[] answer) => Encoding.UTF8.GetString(answer);

                // A GET carries no content type, so nothing stands between the last space and the
                // newline.
                Assert.Equal("GET ?id=7&scene=default \n", Text(http.ExecuteGet(url, null, new Dictionary<string, string> { { "id", "7" }, { "scene", "default" } })));
                var query = new Dictionary<string, string> { { "name", "Li Lei & 韩梅梅=1" } };
                // The value holds a space, "&", "=" and Chinese, so it must be escaped. A raw
                // space would break the split on spaces, and splitting on the first "=" then
                // URL-decoding must give back the name and the value.
                var firstPair = Text(http.ExecuteGet(url, null, query)).Split(' ')[1].TrimStart('?').Split('&')[0].Split(new[] { '=' }, 2);
                Assert.Equal(new[] { "name", "Li Lei & 韩梅梅=1" }, firstPair.Select(WebUtility.UrlDecode));
                // a caller whose synchronization context runs nothing while it waits (a busy UI thread)
                var onUiThread = Task.Factory.StartNew(() =>
                {
                    // BlockedContext drops every posted callback, so a helper that resumes on the
                    // captured context would hang; the five-second WhenAny below turns such a hang
                    // into a failure.
                    SynchronizationContext.SetSynchronizationContext(new BlockedContext());
                    return Text(http.ExecutePostStringContent(url, null, "hello"));
                }, TaskCreationOptions.LongRunning);
                Assert.Same(onUiThread, await Task.WhenAny(onUiThread, Task.Delay(5000)));
                // The empty query shows as two spaces; string content must go as text/plain with a
                // UTF-8 charset.
                Assert.Equal("POST  text/plain; charset=utf-8\nhello", await onUiThread);
                // The header is skipped up to its newline, and the body must return byte for byte,
                // including 255.
                Assert.Equal(new byte[] { 1, 2, 255 }, http.ExecutePostByteArrayContent(url, null, new byte[] { 1, 2, 255 }).SkipWhile(b => b != '\n').Skip(1));
                Assert.EndsWith("\nstreamed", Text(http.ExecutePostStreamContent(url, null, new MemoryStream(Encoding.UTF8.GetBytes("streamed")))));

                var form = new HttpClientHelper.HttpClientFormUrlEncodedContent();
                form.AddNameValuePairContent("realName", "Li Lei");
                form.AddNameValuePairContent("phone", "138");
                // Form values are expected in the order added, with "+" for spaces.
                Assert.Equal("POST  application/x-www-form-urlencoded\nrealName=Li+Lei&phone=138", Text(http.ExecutePostFormUrlEncodedContent(url, null, form)));

                using (var folder = new TempFolder())
                {
                    var multipart = new HttpClientHelper.HttpClientMultipartFormDataContent();
                    multipart.AddFile("upload", new FileInfo(folder.File("photo.jpg", "JPEGBYTES")));
                    multipart.AddString("note", "a note", Encoding.UTF8);
                    var answer = Text(http.ExecutePostMultipartFormDataContent(url, null, multipart));
                    // Only pieces of the multipart body are checked: the file part's name and
                    // filename appear unquoted, and both contents must be present.
                    Assert.StartsWith("POST  multipart/form-data", answer);
                    Assert.Contains("name=upload; filename=photo.jpg", answer);
                    Assert.Contains("JPEGBYTES", answer);
                    Assert.Contains("name=note", answer);
                    Assert.Contains("a note", answer);
                }
                // The server task ends only after all seven replies, so it must finish within five
                // seconds.
                Assert.Same(server, await Task.WhenAny(server, Task.Delay(5000)));
            }
        }

        /// <summary>
        /// Post discards its callback, so a continuation scheduled through this context never runs.
        /// </summary>
        private sealed class BlockedContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { }
        }

        [Fact]
        public void ReadConfigReadsTheCallingAssemblysConfigOrGivesTheDefault()
        {
            // The test assembly's config must hold greeting "hello from config". The first
            // argument is the value returned when the key is absent, as -1 shows.
            Assert.Equal("hello from config", AssemblyConfigHelper.Instance.ReadConfig("none", "greeting", x => x));
            Assert.Equal(-1, AssemblyConfigHelper.Instance.ReadConfig(-1, "absentKey", int.Parse));
        }

        [Fact]
        public void InstalledProgramAndServiceAreFoundInTheRegistry()
        {
            var name = "CytelorTest" + Guid.NewGuid().ToString("N");
            var uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + name;
            var service = @"SYSTEM\CurrentControlSet\Services\" + name;
            // The program key goes under the current user's Uninstall key with a unique name, so
            // GetInstalledProgram must look there and read DisplayVersion.
            using (var key = Registry.CurrentUser.CreateSubKey(uninstall))
            {
                key.SetValue("DisplayName", name);
                key.SetValue("DisplayVersion", "1.2.3");
            }
            // Writing under LocalMachine needs administrator rights on Windows, so this test only
            // passes when run elevated.
            Registry.LocalMachine.CreateSubKey(service).Dispose();
            try
            {
                Assert.Equal("1.2.3", EnvironmentHelper.Instance.GetInstalledProgram(name).DisplayVersion);
                Assert.Equal(name, EnvironmentHelper.Instance.GetInstalledService(name).ServiceName, ignoreCase: true);
                Assert.Null(EnvironmentHelper.Instance.GetInstalledProgram(name + "x"));
                Assert.Null(EnvironmentHelper.Instance.GetInstalledService(name + "x"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(uninstall);
                Registry.LocalMachine.DeleteSubKeyTree(service);
            }
        }
    }
}
