/*
 * Tests Packager20200101.PackageFile, which turns one DetectionInfo into a zip of JSON and CSV
 * files. Frames builds synthetic skeleton frames with a known left-elbow angle. Detection wraps
 * them in two actions, the second of them ignored. Package runs the packager with a PackagerHolder
 * and a data folder, and Unzip, Column and Numbers read the result back as text. The tests check
 * entry names and header fields, angles and missing joints, a password plus a setting read from
 * the assembly's config file, and an angle filter that changes the processed angle but leaves the
 * original.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BodyDevice;
using CYTELOR.Entity;
using CYTELOR.Interface;
using CYTELOR.Packagers;
using CYTELOR.Runtime;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CYTELOR.Tests
{
    public class PackagerTests
    {
        /// <summary>
        /// Fixed start time for every frame; data.json's time field is expected to show it.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2026, 12, 1, 10, 0, 0);
        /// <summary>
        /// Default data folder beside the test binaries; the filter test copies
        /// AngleDefination.json from here.
        /// </summary>
        private static readonly string DataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

        /// <summary>
        /// Frames in which the left shoulder, elbow and wrist stand at one depth and at a right angle
        /// </summary>
        private static BodyFrameDescriptionCollection Frames(KinectBodyDevice device, int count)
        {
            var frames = new BodyFrameDescriptionCollection();
            for (var i = 0; i < count; i++)
            {
                var positions = new BodyJointPositions();
                for (var j = 0; j < device.JointList.Count; j++)
                {
                    // Each joint gets a position spread by its index so joints don't coincide; the
                    // three left-arm joints are then overwritten.
                    positions[device.JointList[j]] = new BodyJointPosition { X = j * 0.07f - 0.8f, Y = (j % 5) * 0.2f - 0.4f, Z = 2f + j * 0.01f };
                }
                // Elbow to shoulder is (0, 0.3, 0) and elbow to wrist is (0.3, 0, 0). Their dot
                // product is 0, so the ElbowLeft angle is 90 degrees in every frame.
                positions[device.JointList["ShoulderLeft"]] = new BodyJointPosition { X = -0.2f, Y = 0.4f, Z = 2f };
                positions[device.JointList["ElbowLeft"]] = new BodyJointPosition { X = -0.2f, Y = 0.1f, Z = 2f };
                positions[device.JointList["WristLeft"]] = new BodyJointPosition { X = 0.1f, Y = 0.1f, Z = 2f };
                if (i == 0)
                {
                    // the right knee is not tracked in the first frame
                    positions[device.JointList["KneeRight"]] = null;
                }
                // Frames are 33 ms apart: three frames sit at 0, 33 and 66 ms after Start. The
                // time also serves as the collection key.
                var time = Start.AddMilliseconds(33 * i);
                // Each frame holds a single body under the key body-1.
                frames.Add(time, new BodyFrameDescription { FrameDateTime = time, BodyJointPostionsList = new Dictionary<string, BodyJointPositions> { { "body-1", positions } } });
            }
            return frames;
        }

        private static DetectionInfo Detection(int frameCount)
        {
            var device = new KinectBodyDevice();
            // The detection ID names both the zip and the folder it is built from.
            var detection = new DetectionInfo { ID = "D20261201", StartDate = Start, ActionGroup = new NTActionGroup { Code = "G1" }, BodyDevice = device, DetectionUser = new DetectionUser { ID = "7", RealName = "李雷" } };
            detection.DetectionActions = new IDetectionAction[]
            {
                new DetectionAction { DetectionInfo = detection, ActionInfo = new NTActionInfo { Code = "A01" }, SkeletonTable = Frames(device, frameCount) },
                new DetectionAction { DetectionInfo = detection, ActionInfo = new NTActionInfo { Code = "B02" }, IsIgnored = true, SkeletonTable = Frames(device, frameCount) }
            };
            return detection;
        }

        private static string Package(string folder, int frameCount, string dataFolder = null, string password = null)
        {
            var application = new NTApplication { AppRegist = new NTAppRegist { RegisterShop = new NTShop { ID = "S1", Name = "Shop", Address = "1 Road" } } };
            // WorkspaceRuntime gets only the application, from which the shop fields in data.json
            // come.
            var holder = new PackagerHolder(new WorkspaceRuntime(application, null, null, null), dataFolder ?? DataFolder);
            // Single fails the test unless PackageFile returns exactly one path.
            return new Packager20200101().PackageFile(folder, Detection(frameCount), holder, password).Single();
        }

        private static Dictionary<string, string> Unzip(string zip, string password = null)
        {
            using (var file = Ionic.Zip.ZipFile.Read(zip))
            {
                // A null password leaves encrypted entries unreadable, which the password test
                // expects to throw a ZipException.
                file.Password = password;
                return file.Entries.ToDictionary(e => e.FileName, e =>
                {
                    var stream = new MemoryStream();
                    e.Extract(stream);
                    // Rewinding is needed because Extract leaves the stream at its end; without it
                    // ReadToEnd would return nothing.
                    stream.Position = 0;
                    return new StreamReader(stream).ReadToEnd();
                });
            }
        }

        private static string[] Column(string csv, string name)
        {
            // Dropping empty lines keeps a trailing newline from adding a row. The first line is
            // the header.
            var lines = csv.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            // A name missing from the header gives -1, and indexing each row with it then throws,
            // failing the test.
            var index = Array.IndexOf(lines[0].Split(','), name);
            return lines.Skip(1).Select(line => line.Split(',')[index]).ToArray();
        }

        private static double[] Numbers(string csv, string name)
        {
            // Invariant culture makes parsing the decimal point independent of the machine's
            // locale.
            return Column(csv, name).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        }

        [Fact]
        public void PackagesOneDetectionWithItsAnglesAndWithoutTheIgnoredAction()
        {
            using (var folder = new TempFolder())
            {
                var zip = Package(folder.Path, 3);
                Assert.Equal(Path.Combine(folder.Path, "D20261201.zip"), zip);
                // Once the zip exists, the working folder named after the detection ID is gone.
                Assert.False(Directory.Exists(Path.Combine(folder.Path, "D20261201")));

                var entries = Unzip(zip);
                // An ordinal sort gives a fixed order. Only A01 has position files because B02 is
                // ignored.
                Assert.Equal(new[] { "data.json", "joint.csv", "original.csv", "position-A01-summay.csv", "position-A01.csv", "skeleton.csv" }, entries.Keys.OrderBy(x => x, StringComparer.Ordinal));

                var data = JObject.Parse(entries["data.json"]);
                Assert.Equal("2026-12-01 10:00:00", (string)data["time"]);
                Assert.Equal("20200101", (string)data["packager"]);
                Assert.Equal("D20261201", (string)data["detectionID"]);
                Assert.Equal("G1", (string)data["accode"]);
                Assert.Equal("1 Road", (string)data["shop"]["address"]);
                Assert.Equal("李雷", (string)data["user"]["realName"]);
                Assert.NotNull(data["version"]);
                Assert.NotNull(data["deviceID"]);

                // A precision of 3 compares to three decimal places, allowing for rounding in the
                // CSV.
                Assert.All(Numbers(entries["original.csv"], "ElbowLeft"), angle => Assert.Equal(90d, angle, 3));
                Assert.Equal(new[] { "A01", "A01", "A01" }, Column(entries["original.csv"], "Acode"));
                Assert.Equal(3, Numbers(entries["position-A01.csv"], "ElbowLeft_X").Length);
                // Compared as text, so both the fifth row's X average and its four-decimal format
                // are fixed.
                Assert.Equal("-0.2000", Column(entries["position-A01-summay.csv"], "X-Avg")[4]);
                Assert.Equal(new[] { "A01", "A01", "A01" }, Column(entries["skeleton.csv"], "Acode"));
                var skeleton = entries["skeleton.csv"].Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                var kneeRight = Array.IndexOf(skeleton[0].Split(','), "KneeRight");
                // In the first data row KneeRight was null, so the three cells after its header
                // position must be empty rather than zeros.
                Assert.Equal(new[] { "", "", "" }, skeleton[1].Split(',').Skip(kneeRight + 1).Take(3));
            }
        }

        [Fact]
        public void PasswordAndSettingsFileAreApplied()
        {
            // The packager's settings come from the config file beside its assembly. The test
            // edits it and restores the shipped text in finally, so other tests see the original
            // settings.
            var config = typeof(Packager20200101).Assembly.Location + ".config";
            var shipped = File.ReadAllText(config);
            using (var folder = new TempFolder())
            {
                try
                {
                    // Only includeJointCSV is flipped. If the exact attribute text were absent,
                    // Replace would change nothing and the joint.csv check would fail.
                    File.WriteAllText(config, shipped.Replace("\"includeJointCSV\" value=\"true\"", "\"includeJointCSV\" value=\"false\""));
                    var zip = Package(folder.Path, 3, password: "pw");
                    // Without the password the entries cannot be extracted.
                    Assert.ThrowsAny<Ionic.Zip.ZipException>(() => Unzip(zip));
                    var entries = Unzip(zip, "pw");
                    Assert.Contains("original.csv", entries.Keys);
                    Assert.DoesNotContain("joint.csv", entries.Keys);
                }
                finally
                {
                    File.WriteAllText(config, shipped);
                }
            }
        }

        [Fact]
        public void FilterBringsTheJointAngleToItsExpectedValueAndLeavesTheOriginal()
        {
            using (var folder = new TempFolder())
            {
                var dataFolder = Path.Combine(folder.Path, "data");
                Directory.CreateDirectory(dataFolder);
                File.Copy(Path.Combine(DataFolder, "AngleDefination.json"), Path.Combine(dataFolder, "AngleDefination.json"));
                // A filter for A01's ElbowLeft: floor 100, ceiling 120, expected 110. The raw 90
                // degrees lies outside that band. joint.csv is expected to hold values between 105
                // and 115, while original.csv stays at 90.
                File.WriteAllText(Path.Combine(dataFolder, "AngleFilterDefination.json"),
                    "{ \"AngleFilters\": [ { \"ActionCode\": \"A01\", \"AngleName\": \"ElbowLeft\", \"AngleFilterView3D\": { \"HasFilter\": true, \"FloorValue\": 100, \"CeilingValue\": 120, \"ExpectedValue\": 110, \"AngularSpeedValue\": 1000 } } ] }");

                // The packager is given an output folder that does not exist yet.
                var entries = Unzip(Package(Path.Combine(folder.Path, "out"), 5, dataFolder));
                Assert.All(Numbers(entries["joint.csv"], "ElbowLeft"), angle => Assert.InRange(angle, 105d, 115d));
                // Five frames in and five rows out, so filtering changes values without dropping
                // frames.
                Assert.Equal(5, Numbers(entries["joint.csv"], "ElbowLeft").Length);
                Assert.All(Numbers(entries["original.csv"], "ElbowLeft"), angle => Assert.Equal(90d, angle, 3));
            }
        }
    }
}
