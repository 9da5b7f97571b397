/*
 * Runs one pass of the host's work from the command line. It reads three texts of the default
 * scene from the disk file cloud beside the program, builds a three-frame detection for one body
 * and packages it into the output folder. It then prints the entries of the single zip produced
 * and the first two lines of original.csv. A second argument becomes the tester service base URL,
 * and is then used to register a tester and query that tester back by name and phone. args[0] is
 * required; with no arguments Main throws IndexOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using BodyDevice;
using CYTELOR.DiskCloud;
using CYTELOR.Entity;
using CYTELOR.Interface;
using CYTELOR.Packagers;
using CYTELOR.ResourceManager;
using CYTELOR.Runtime;

namespace CYTELOR.Example
{
    /// <summary>
    /// Does the host window's part: joins the parts, reads the scene's texts, packages one detection
    /// and, when a tester service URL is given, registers and signs in a tester.
    /// Usage: CYTELOR.Example.exe OUTPUT_FOLDER [TESTER_SERVICE_URL]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var baseFolder = AppDomain.CurrentDomain.BaseDirectory;
            // A relative output folder is resolved against the current directory.
            var outputFolder = Path.GetFullPath(args[0]);
            // CreateDirectory also succeeds when the folder already exists, and returns it either
            // way.
            var appData = Directory.CreateDirectory(Path.Combine(outputFolder, "appData")).FullName;

            // resources of the default scene, from the disk file cloud shipped beside the program
            var netService = new NetService(null, new DiskFileCloud(Path.Combine(baseFolder, "cloud")), args.Length > 1 ? args[1] : null);
            var resourceManager = new OnlineResource(CultureInfo.GetCultureInfo("zh-CN"));
            // The callback passed last does nothing, so no report of this step is printed.
            resourceManager.UpdateCultureResource(null, netService, "DefaultScene", "zh-CN", "1.0", "cloud", appData, (rate, speed, message) => { });
            foreach (var id in new[] { "SCENE_USER_NAME", "SCENE_USER_PHONE", "SCENE_MESSAGE_USERNOTEXIST" })
            {
                // The indexer gives the text of the resource manager's current language for each
                // ID.
                Console.WriteLine("{0} = {1}", id, resourceManager[id]);
            }

            // one detection of three frames, the left arm bent at a right angle
            var application = new NTApplication { AppRegist = new NTAppRegist { RegisterShop = new NTShop { ID = "S001", Name = "Demo shop", Address = "1 Demo Road" } } };
            // Both the runtime and NetService get a null logger, so a failed tester call is not
            // logged and shows only as the returned message.
            var workspaceRuntime = new WorkspaceRuntime(application, netService, resourceManager, null);
            // The device's JointList supplies the BodyJoint instances used as position keys.
            // BodyJoint keeps reference equality, so only these same objects match later lookups.
            var device = new KinectBodyDevice();
            var frames = new BodyFrameDescriptionCollection();
            for (var i = 0; i < 3; i++)
            {
                var positions = new BodyJointPositions();
                // Every joint gets a distinct position. For example, j = 0 gives (-0.6, 0, 2.0)
                // and j = 5 gives (-0.35, 0.1, 2.1).
                for (var j = 0; j < device.JointList.Count; j++)
                {
                    // Writing through the dictionary indexer replaces any earlier value for the
                    // same joint.
                    positions[device.JointList[j]] = new BodyJointPosition { X = 0.05f * j - 0.6f, Y = 0.1f * (j % 4), Z = 2f + 0.02f * j };
                }
                // Three joints are overwritten after the loop. If the device has no joint of that
                // name, JointList gives null, and a null dictionary key throws
                // ArgumentNullException.
                positions[device.JointList["ShoulderLeft"]] = new BodyJointPosition { X = -0.2f, Y = 0.4f, Z = 2f };
                // From the elbow, the shoulder lies at (0, 0.3, 0) and the wrist at (0.3, 0, 0).
                // Their dot product is 0, so AngleMeasurer gives 90 degrees at the elbow.
                positions[device.JointList["ElbowLeft"]] = new BodyJointPosition { X = -0.2f, Y = 0.1f, Z = 2f };
                positions[device.JointList["WristLeft"]] = new BodyJointPosition { X = 0.1f, Y = 0.1f, Z = 2f };
                // Frames are 33 ms apart (0, 33 and 66 ms after the start), so the keys are
                // distinct; a repeated time would make Add throw.
                var time = new DateTime(2026, 12, 1, 10, 0, 0).AddMilliseconds(33 * i);
                // Each frame holds one body, under body ID "1".
                frames.Add(time, new BodyFrameDescription { FrameDateTime = time, BodyJointPostionsList = new Dictionary<string, BodyJointPositions> { { "1", positions } } });
            }
            // DetectionUser is left null; the user appears only in the tester part below, and is
            // not joined to this detection.
            var detection = new DetectionInfo { ID = "DEMO0001", StartDate = frames.Keys.First(), ActionGroup = new NTActionGroup { Code = "G01" }, BodyDevice = device };
            // The action's back-reference needs the detection object to exist first, so the
            // actions are assigned after the detection is built.
            detection.DetectionActions = new[] { new DetectionAction { DetectionInfo = detection, ActionInfo = new NTActionInfo { Code = "A01" }, SkeletonTable = frames } };

            // No encryption password is passed. Single throws InvalidOperationException unless
            // PackageFile returns exactly one path.
            var zipFile = new Packager20200101().PackageFile(outputFolder, detection, new PackagerHolder(workspaceRuntime, Path.Combine(baseFolder, "Data"))).Single();
            Console.WriteLine("package {0}", zipFile);
            using (var zip = Ionic.Zip.ZipFile.Read(zipFile))
            {
                foreach (var entry in zip.Entries)
                {
                    Console.WriteLine("  {0}", entry.FileName);
                }
                var original = new MemoryStream();
                zip["original.csv"].Extract(original);
                // Splitting on '\n' and trimming each line also removes a trailing '\r' from CRLF
                // line ends. lines[1] needs at least one newline in the file.
                var lines = System.Text.Encoding.UTF8.GetString(original.ToArray()).Split('\n');
                Console.WriteLine("original.csv {0}", lines[0].Trim());
                Console.WriteLine("original.csv {0}", lines[1].Trim());
            }

            // register and sign in a tester through the tester service
            if (args.Length > 1)
            {
                // The card ID is a new GUID in 32-hex-digit form and the phone is the current tick
                // count, so each run registers fresh values.
                var tester = new Dictionary<string, object> { { "realName", "李雷" }, { "gender", "男" }, { "birthday", "1990-05-01" }, { "cardID", Guid.NewGuid().ToString("N") }, { "phone", DateTime.Now.Ticks.ToString() } };
                // registered is not used; a null message means success, because PostTesterForm
                // returns true only when the answer has no message.
                netService.RegistTester(tester, null, out var registered, out var message);
                Console.WriteLine("regist: {0}", message ?? "ok");
                var login = new Dictionary<string, string> { { "realName", "李雷" }, { "phone", (string)tester["phone"] } };
                // Only realName and phone are sent, and with no scene no "scene" field is added.
                netService.QueryTesterInfoByUserKeyDatas(login, null, out var detectionUser, out message);
                // Prints the returned user as JSON, or the message when no user came back.
                Console.WriteLine("signed in: {0}", detectionUser == null ? message : detectionUser.SerializeToJSON());
            }
        }
    }
}
