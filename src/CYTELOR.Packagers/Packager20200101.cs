/*
 * Builds a zip package from one detection's recorded skeleton data. PackageFile creates a scratch
 * folder named after the detection ID, SaveZipFile fills it with the files that ReadSetting
 * enables and compresses it, and the folder is deleted afterwards. Each output file comes from a
 * private Save method that asks a protected Prepare method for a DataTable or JObject and then
 * writes it, so the preparation step can be reused on its own. The angle CSVs pass through
 * CalculateAngleDataValueAndExecuteFilter, which computes angles, speeds and accelerations, and
 * applies the configured filters and random adjustments only when building joint.csv.
 */
namespace CYTELOR.Packagers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using CYTELOR.Entity;
    using CYTELOR.Helper;
    using CYTELOR.Interface;
    using NTAngleFilter = CYTELOR.Entity.NTAngleFilter;

    /// <summary>
    /// Version and PackageFile are virtual and the Prepare methods are protected, so a derived
    /// packager can override the former and reuse the latter.
    /// </summary>
    public class Packager20200101 : IPackager
    {
        /// <summary>
        /// Identifies this packager. PrepareDataContent also writes this value into data.json under
        /// the "packager" key, so an override changes both.
        /// </summary>
        public virtual string Version
        {
            get
            {
                return "20200101";
            }
        }

        /// <summary>
        /// Returns null unless folderPath is non-empty and both detectionInfo and packagerHolder
        /// are set. packagerHolder defaults to null, so a caller that leaves it out gets no output
        /// at all. On success the list holds one path, the ID-named zip inside folderPath, and the
        /// method does not check that the zip was actually produced.
        /// </summary>
        public virtual List<string> PackageFile(string folderPath, IDetectionInfo detectionInfo, IPackagerHolder packagerHolder = null, string encryptionFilePassword = null)
        {
            if (!string.IsNullOrEmpty(folderPath) && detectionInfo is not null && packagerHolder is not null)
            {
                // SaveZipFile looks for exactly this folder, the zip path's parent plus the
                // detection ID, and returns without writing anything if it is missing, so the two
                // path computations must stay in step. CreateDirectory does nothing when the
                // folder already exists, so any files already in it are zipped along with the new
                // ones.
                var directoryInfo = Directory.CreateDirectory(Path.Combine(folderPath, detectionInfo.ID));

                // For example, a folderPath of out and an ID of 42 give out\42 as the scratch
                // folder and out\42.zip as the package.
                var zipFilePath = Path.Combine(folderPath, $"{detectionInfo.ID}.zip");
                try
                {
                    SaveZipFile(zipFilePath, detectionInfo, packagerHolder, encryptionFilePassword);
                }
                finally
                {
                    // The finally block removes the scratch folder and its contents even when
                    // SaveZipFile throws, so only the zip is left. Any exception still reaches the
                    // caller after this cleanup.
                    Directory.Delete(directoryInfo.FullName, true);
                }
                return new List<string>() { zipFilePath }; 
            }
            return null;
        }

        /// <summary>
        /// Writes one action's per-frame joint positions as CSV through DataTableHelper. Nothing is
        /// written when the path is empty or PrepareBodyFrameData returns null.
        /// </summary>
        private void SaveBodyFrameFile(string filePath, IBodyDevice bodyDevice, NTAngleFilter.NTAngleDefination angleDefination, BodyFrameDescriptionCollection jointRecordData)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                var datatable = PrepareBodyFrameData(bodyDevice, angleDefination, jointRecordData);
                if (datatable is not null)
                {
                    DataTableHelper.Instance.WriteDatatableToCsv(filePath, true, datatable);
                }
            }
        }

        /// <summary>
        /// Returns null when the device, the frame collection or the device JointList is missing.
        /// Otherwise it returns a table with a long Time column in milliseconds and, for each
        /// device joint, a string name column plus float _X, _Y and _Z columns, with one row per
        /// usable frame.
        /// </summary>
        protected DataTable PrepareBodyFrameData(IBodyDevice bodyDevice, NTAngleFilter.NTAngleDefination angleDefination, BodyFrameDescriptionCollection jointRecordData)
        {
            DataTable datatable = null;
            if (bodyDevice is not null && jointRecordData is not null)
            {
                var joints = bodyDevice.JointList;
                if (joints is not null)
                {
                    datatable = new DataTable();
                    var datatableTmColumnName = "Time";
                    datatable.Columns.Add(datatableTmColumnName, typeof(long));
                    // Column names come from joint names. Two joints with the same name, or a
                    // joint named like another joint's _X column, would make Columns.Add throw
                    // DuplicateNameException.
                    for (int jointsIndex = 0; jointsIndex < joints.Count; jointsIndex++)
                    {
                        var jointName = joints[jointsIndex].Name;
                        var datatableMemberColumnName = jointName;
                        var datatableXColumnName = $"{jointName}_X";
                        var datatableYColumnName = $"{jointName}_Y";
                        var datatableZColumnName = $"{jointName}_Z";
                        datatable.Columns.Add(datatableMemberColumnName, typeof(string));
                        datatable.Columns.Add(datatableXColumnName, typeof(float));
                        datatable.Columns.Add(datatableYColumnName, typeof(float));
                        datatable.Columns.Add(datatableZColumnName, typeof(float));
                    }

                    // Sorting by FrameDateTime puts rows in time order whatever order Values
                    // enumerates in. Only the first key of each frame's BodyJointPostionsList, in
                    // that dictionary's enumeration order, is read; any other entries in the frame
                    // are ignored.
                    foreach (var jointRecordItemValueItem in jointRecordData.Values.OrderBy(x=>x.FrameDateTime))
                    {
                        if (jointRecordItemValueItem.BodyJointPostionsList is not null)
                        {
                            var firstRow = jointRecordItemValueItem.BodyJointPostionsList.Keys.FirstOrDefault();
                            // A frame with a null position list or an empty first key produces no
                            // row, so the table can have fewer rows than the collection has
                            // frames.
                            if (!string.IsNullOrEmpty(firstRow))
                            {
                                var dataRow = datatable.NewRow();
                                // The row is added before its cells are set. DataRow values can
                                // still be assigned after Add, and any cell left unassigned stays
                                // DBNull.
                                datatable.Rows.Add(dataRow);
                                // Integer division truncates to whole milliseconds since
                                // DateTime.MinValue. For example, 25,000,007 ticks become 2500.
                                var datatableTm = jointRecordItemValueItem.FrameDateTime.Ticks / TimeSpan.TicksPerMillisecond;
                                dataRow[datatableTmColumnName] = datatableTm;
                                var rowValues = jointRecordItemValueItem.BodyJointPostionsList[firstRow];
                                if (rowValues is not null)
                                {
                                    for (int jointsIndex = 0; jointsIndex < joints.Count; jointsIndex++)
                                    {
                                        var joint = joints[jointsIndex];
                                        var jointName = joints[jointsIndex].Name;
                                        var datatableMemberColumnName = jointName;
                                        var datatableXColumnName = $"{jointName}_X";
                                        var datatableYColumnName = $"{jointName}_Y";
                                        var datatableZColumnName = $"{jointName}_Z";
                                        // A joint absent from the frame leaves all four of its
                                        // cells, including the name, DBNull. A joint present with
                                        // a null position gets its name and NaN on every axis, so
                                        // the two cases stay distinguishable in the table.
                                        if (rowValues.ContainsKey(joint))
                                        {
                                            var position = rowValues[joint];
                                            dataRow[datatableMemberColumnName] = jointName;
                                            if (position is null)
                                            {
                                                dataRow[datatableXColumnName] = float.NaN;
                                                dataRow[datatableYColumnName] = float.NaN;
                                                dataRow[datatableZColumnName] = float.NaN;
                                            }
                                            else
                                            {
                                                dataRow[datatableXColumnName] = position.X;
                                                dataRow[datatableYColumnName] = position.Y;
                                                dataRow[datatableZColumnName] = position.Z;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return datatable;
        }

        /// <summary>
        /// Same pattern as SaveBodyFrameFile, but for the per-joint summary table. It is skipped on
        /// an empty path or a null table.
        /// </summary>
        private void SaveBodyFrameSummaryFile(string filePath, IBodyDevice bodyDevice, NTAngleFilter.NTAngleDefination angleDefination, BodyFrameDescriptionCollection jointRecordData)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                var datatable = PrepareBodyFrameSummaryData(bodyDevice, angleDefination, jointRecordData);
                if (datatable is not null)
                {
                    DataTableHelper.Instance.WriteDatatableToCsv(filePath, true, datatable);
                }
            }
        }

        /// <summary>
        /// Produces one row for each entry of the fixed joint table below, in table order, whatever
        /// joints the device reports. Each row holds the entry's Value, Member and Description
        /// followed by nine statistic strings. The method returns null only when the device or the
        /// frame collection is null.
        /// </summary>
        protected DataTable PrepareBodyFrameSummaryData(IBodyDevice bodyDevice, NTAngleFilter.NTAngleDefination angleDefination, BodyFrameDescriptionCollection jointRecordData)
        {
            DataTable datatable = null;
            // Member is the key passed to the bodyDevice.JointList name lookup, so these names
            // must match what that lookup accepts before any statistics can appear for a joint.
            var positionInfos = new[] 
            {
                new { Value = 0, Member = "SpineBase", Description = "Base of the spine" },
                new { Value = 1, Member = "SpineMid", Description = "Middle of the spine" },
                new { Value = 2, Member = "Neck", Description = "Neck" },
                new { Value = 3, Member = "Head", Description = "Head" },
                new { Value = 4, Member = "ShoulderLeft", Description = "Left shoulder" },
                new { Value = 5, Member = "ElbowLeft", Description = "Left elbow" },
                new { Value = 6, Member = "WristLeft", Description = "Left wrist" },
                new { Value = 7, Member = "HandLeft", Description = "Left hand" },
                new { Value = 8, Member = "ShoulderRight", Description = "Right shoulder" },
                new { Value = 9, Member = "ElbowRight", Description = "Right elbow" },
                new { Value = 10, Member = "WristRight", Description = "Right wrist" },
                new { Value = 11, Member = "HandRight", Description = "Right hand" },
                new { Value = 12, Member = "HipLeft", Description = "Left hip" },
                new { Value = 13, Member = "KneeLeft", Description = "Left knee" },
                new { Value = 14, Member = "AnkleLeft", Description = "Left ankle" },
                new { Value = 15, Member = "FootLeft", Description = "Left foot" },
                new { Value = 16, Member = "HipRight", Description = "Right hip" },
                new { Value = 17, Member = "KneeRight", Description = "Right knee" },
                new { Value = 18, Member = "AnkleRight", Description = "Right ankle" },
                new { Value = 19, Member = "FootRight", Description = "Right foot" },
                new { Value = 20, Member = "SpineShoulder", Description = "Spine" },
                new { Value = 21, Member = "HandTipLeft", Description = "Tip of the left hand" },
                new { Value = 22, Member = "ThumbLeft", Description = "Left thumb" },
                new { Value = 23, Member = "HandTipRight", Description = "Tip of the right hand" },
                new { Value = 24, Member = "ThumbRight", Description = "Right thumb" }
            };
            if (bodyDevice is not null && jointRecordData is not null)
            {
                datatable = new DataTable();
                var datatableValueColumnName = "Value";
                datatable.Columns.Add(datatableValueColumnName, typeof(int));
                var datatableMemberColumnName = "Member";
                datatable.Columns.Add(datatableMemberColumnName, typeof(string));
                var datatableDescriptionColumnName = "Description";
                datatable.Columns.Add(datatableDescriptionColumnName, typeof(string));

                // Adds nine string columns, axis first: X-Avg, X-Max, X-Min, then the Y and Z
                // triples. Both Rows.Add calls below pass values in this same order, so the loops
                // and those argument lists must change together.
                var axisFields = new string[] { "X", "Y", "Z" };
                var axisAggregationFields = new string[] { "Avg", "Max", "Min" };
                for (int axisFieldsIndex = 0; axisFieldsIndex < axisFields.Length; axisFieldsIndex++)
                {
                    for (int axisAggregationFieldsIndex = 0; axisAggregationFieldsIndex < axisAggregationFields.Length; axisAggregationFieldsIndex++)
                    {
                        var axisFieldsItem = axisFields[axisFieldsIndex];
                        var axisAggregationFieldsItem = axisAggregationFields[axisAggregationFieldsIndex];
                        datatable.Columns.Add($"{axisFieldsItem}-{axisAggregationFieldsItem}", typeof(string));
                    }
                }
                for (int positionInfoIndex = 0; positionInfoIndex < positionInfos.Length; ++positionInfoIndex)
                {
                    var value = positionInfos[positionInfoIndex].Value;
                    var member = positionInfos[positionInfoIndex].Member;
                    var description = positionInfos[positionInfoIndex].Description;
                    // When the name lookup returns null, the row carries only the three identity
                    // cells and null for all nine statistics, which DataTable stores as DBNull.
                    var joint = bodyDevice.JointList[member];
                    if (joint is null)
                    {
                        datatable.Rows.Add(
                            value,
                            member,
                            description,
                            null, null, null,
                            null, null, null,
                            null, null, null);
                    }
                    else
                    {
                        // Counts, sums and extremes are kept per axis, because one axis of a
                        // position can be finite while another is NaN or infinite. Each max and
                        // min stays null until the first finite value on its axis is seen.
                        var memberCountX = 0;
                        var memberCountY = 0;
                        var memberCountZ = 0;
                        var memberValueSumX = 0f;
                        var memberValueSumY = 0f;
                        var memberValueSumZ = 0f;
                        float? memberValueMaxX = null;
                        float? memberValueMinX = null;
                        float? memberValueMaxY = null;
                        float? memberValueMinY = null;
                        float? memberValueMaxZ = null;
                        float? memberValueMinZ = null;
                        // Frames are not sorted here, because counts, sums, minimums and maximums
                        // do not depend on frame order, apart from float rounding in the sums.
                        foreach (var jointRecordItemValueItem in jointRecordData.Values)
                        {
                            if (jointRecordItemValueItem.BodyJointPostionsList is not null)
                            {
                                var firstRow = jointRecordItemValueItem.BodyJointPostionsList.Keys.FirstOrDefault();
                                if (!string.IsNullOrEmpty(firstRow))
                                {
                                    var rowValues = jointRecordItemValueItem.BodyJointPostionsList[firstRow];
                                    if (rowValues is not null && rowValues.ContainsKey(joint))
                                    {
                                        var position = rowValues[joint];
                                        if (position is not null)
                                        {
                                            // Only finite values count toward the count, sum, max
                                            // and min. The Y and Z blocks below apply the same
                                            // rule independently, so one bad axis does not drop
                                            // the other two.
                                            if (!float.IsNaN(position.X) && !float.IsNegativeInfinity(position.X) && !float.IsPositiveInfinity(position.X))
                                            {
                                                memberCountX += 1;
                                                memberValueSumX += position.X;
                                                if (!memberValueMaxX.HasValue || position.X > memberValueMaxX.Value)
                                                {
                                                    memberValueMaxX = position.X;
                                                }
                                                if (!memberValueMinX.HasValue || position.X < memberValueMinX.Value )
                                                {
                                                    memberValueMinX = position.X;
                                                }
                                            }
                                            if (!float.IsNaN(position.Y) && !float.IsNegativeInfinity(position.Y) && !float.IsPositiveInfinity(position.Y))
                                            {
                                                memberCountY += 1;
                                                memberValueSumY += position.Y;
                                                if (!memberValueMaxY.HasValue || position.Y > memberValueMaxY.Value)
                                                {
                                                    memberValueMaxY = position.Y;
                                                }
                                                if (!memberValueMinY.HasValue || position.Y < memberValueMinY.Value)
                                                {
                                                    memberValueMinY = position.Y;
                                                }
                                            }
                                            if (!float.IsNaN(position.Z) && !float.IsNegativeInfinity(position.Z) && !float.IsPositiveInfinity(position.Z))
                                            {
                                                memberCountZ += 1;
                                                memberValueSumZ += position.Z;
                                                if (!memberValueMaxZ.HasValue || position.Z > memberValueMaxZ.Value)
                                                {
                                                    memberValueMaxZ = position.Z;
                                                }
                                                if (!memberValueMinZ.HasValue || position.Z < memberValueMinZ.Value)
                                                {
                                                    memberValueMinZ = position.Z;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Values are formatted with four decimals in the current culture. An axis
                        // with no finite value keeps a null max and min, which become DBNull
                        // cells.
                        var memberValueMaxXStringValue = !memberValueMaxX.HasValue ? null : memberValueMaxX.Value.ToString("F4");
                        var memberValueMaxYStringValue = !memberValueMaxY.HasValue ? null : memberValueMaxY.Value.ToString("F4");
                        var memberValueMaxZStringValue = !memberValueMaxZ.HasValue ? null : memberValueMaxZ.Value.ToString("F4");
                        var memberValueMinXStringValue = !memberValueMinX.HasValue ? null : memberValueMinX.Value.ToString("F4");
                        var memberValueMinYStringValue = !memberValueMinY.HasValue ? null : memberValueMinY.Value.ToString("F4");
                        var memberValueMinZStringValue = !memberValueMinZ.HasValue ? null : memberValueMinZ.Value.ToString("F4");
                        // Worked example: X values of 0.1, NaN and 0.3 across three frames give
                        // count 2 and sum 0.4, so X-Avg is "0.2000", X-Max "0.3000" and X-Min
                        // "0.1000". A zero count yields null, so there is no division by zero.
                        var memberAvgX = memberCountX == 0 ? null : (memberValueSumX / memberCountX).ToString("F4");
                        var memberAvgY = memberCountY == 0 ? null : (memberValueSumY / memberCountY).ToString("F4");
                        var memberAvgZ = memberCountZ == 0 ? null : (memberValueSumZ / memberCountZ).ToString("F4");
                        // Arguments follow the column order set up above: the three identity
                        // cells, then Avg, Max and Min for X, then for Y, then for Z.
                        datatable.Rows.Add(
                                value,
                                member,
                                description,
                                memberAvgX, memberValueMaxXStringValue, memberValueMinXStringValue,
                                memberAvgY, memberValueMaxYStringValue, memberValueMinYStringValue,
                                memberAvgZ, memberValueMaxZStringValue, memberValueMinZStringValue);
                    }
                }
            }
            return datatable;
        }

        /// <summary>
        /// Serializes the JObject from PrepareDataContent as UTF-8 JSON. File.Create creates or
        /// truncates the file before the null check, so a null content object still leaves an empty
        /// data.json in the folder to be zipped.
        /// </summary>
        private void SaveDataFile(string filePath, IDetectionInfo detectionInfo, IPackagerHolder packagerHolder)
        {
            var dataContentObject = PrepareDataContent(detectionInfo, packagerHolder);
            using (FileStream fileStream = File.Create(filePath))
            {
                if (dataContentObject is not null)
                {
                    Byte[] dataContentData = new UTF8Encoding(true).GetBytes(
                                    JsonConvert.SerializeObject(dataContentObject));
                    fileStream.Write(dataContentData, 0, dataContentData.Length);
                }
                fileStream.Close();
            }
        }

        /// <summary>
        /// Returns null for a null detectionInfo. Otherwise it returns an object with time,
        /// version, deviceID, packager and detectionID, plus accode, shop and user only when their
        /// sources are present, so readers of data.json must treat those last three as optional.
        /// </summary>
        protected JObject PrepareDataContent(IDetectionInfo detectionInfo, IPackagerHolder packagerHolder)
        {
            JObject jObjectValue = null;
            if (detectionInfo is not null)
            {
                jObjectValue = new JObject();
                
                //time
                var startTime = detectionInfo.StartDate.ToString("yyyy-MM-dd HH:mm:ss");

                //version
                NTAppConfig.GetVersion(out var version);

                //device id
                NTAppConfig.GetDeviceID(out var deviceID);

                //package version
                var packageVersion = this.Version;

                //detection id
                var detectionID = detectionInfo.ID;

                // Keys appear in the output in the order of these Add calls. JObject.Add throws if
                // a name is added twice, so each key is added exactly once.
                jObjectValue.Add(new JProperty("time", startTime));
                jObjectValue.Add(new JProperty("version", version));
                jObjectValue.Add(new JProperty("deviceID", deviceID));
                jObjectValue.Add(new JProperty("packager", packageVersion));
                jObjectValue.Add(new JProperty("detectionID", detectionID));

                // accode is written only when ActionGroup is set, and holds that group's Code
                // unchanged.
                if(detectionInfo.ActionGroup is not null)
                {
                    var acode = detectionInfo.ActionGroup.Code;
                    jObjectValue.Add(new JProperty("accode", acode));
                }

                // shop
                if (packagerHolder is not null && packagerHolder.WorkspaceRuntime is not null && packagerHolder.WorkspaceRuntime.Application is not null && packagerHolder.WorkspaceRuntime.Application.AppRegist is not null && packagerHolder.WorkspaceRuntime.Application.AppRegist.RegisterShop is not null)
                {
                    // The shop object is emitted only when every link from the holder through
                    // WorkspaceRuntime, Application, AppRegist and RegisterShop is non-null. It
                    // nests the shop's id, name and address fields.
                    var shopSource = packagerHolder.WorkspaceRuntime.Application.AppRegist.RegisterShop;
                    jObjectValue.Add(
                        new JProperty("shop",
                            new JObject(
                                new JProperty("id", shopSource.ID),
                                new JProperty("name", shopSource.Name),
                                new JProperty("address", shopSource.Address)
                                )
                            )
                        );
                }

                // user info
                if (detectionInfo.DetectionUser is not null)
                {
                    // DetectionUser serializes itself, and the text is parsed back so the user
                    // nests as a JSON object rather than as a quoted string. JObject.Parse throws
                    // if SerializeToJSON returns anything other than a JSON object.
                    jObjectValue.Add(
                        "user",
                            JObject.Parse(detectionInfo.DetectionUser.SerializeToJSON()));
                }

            }
            return jObjectValue;
        }

        /// <summary>
        /// Writes the angle table as CSV. SaveZipFile calls this twice with identical columns:
        /// original.csv with executeFilter false, and joint.csv with executeFilter true, which is
        /// the only switch that enables filtering and random adjustment.
        /// </summary>
        private void SaveJointFile(string filePath, NTAngleFilter.NTAngleDefination angleDefination, NTAngleFilter.NTAngleFilterDefination angleFilterDefination, IDetectionInfo detectionInfo, IPackagerHolder packagerHolder, bool executeFilter)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                var datatable = PrepareJointData(angleDefination, angleFilterDefination, detectionInfo, packagerHolder, executeFilter);
                if (datatable is not null)
                {
                    DataTableHelper.Instance.WriteDatatableToCsv(filePath, true, datatable);
                }
            }
        }

        /// <summary>
        /// Returns null without an angle definition or AngleList. Otherwise it defines twelve
        /// double columns per AngleList entry plus Tm, Time and Acode, then appends the rows of
        /// every non-ignored action in DetectionActions order, so one table mixes actions and Acode
        /// tells them apart.
        /// </summary>
        protected DataTable PrepareJointData(NTAngleFilter.NTAngleDefination angleDefination, NTAngleFilter.NTAngleFilterDefination angleFilterDefination, IDetectionInfo detectionInfo, IPackagerHolder packagerHolder, bool executeFilter)
        {
            DataTable datatable = null;
            if (angleDefination is not null && angleDefination.AngleList is not null)
            {
                datatable = new DataTable();
                //define data columns for datatable.
                foreach (var angle in angleDefination.AngleList)
                {
                    // For an angle named N, the twelve columns are N, N_S, N_SP, then N_X, N_X_S,
                    // N_X_SP, and likewise for _Y and _Z: value, speed and acceleration for the 3D
                    // angle and for each axis angle. This order must mirror the twelve-slot arrays
                    // that CalculateAngleDataValueAndExecuteFilter loads by position.
                    var jointName = angle.Name;
                    var varAngleCode = jointName;
                    var varAngleCodeAngularSpeed = $"{varAngleCode}_S";
                    var varAngleCodeAngularAcceleratedSpeed = $"{varAngleCode}_SP";
                    datatable.Columns.AddRange((new string[] { varAngleCode, varAngleCodeAngularSpeed, varAngleCodeAngularAcceleratedSpeed }).Select(x => new DataColumn(x, typeof(double))).ToArray());

                    var varAngleCodeAxisX = $"{jointName}_X";
                    var varAngleCodeAxisXAngularSpeed = $"{varAngleCodeAxisX}_S";
                    var varAngleCodeAxisXAngularAcceleratedSpeed = $"{varAngleCodeAxisX}_SP";
                    datatable.Columns.AddRange((new string[] { varAngleCodeAxisX, varAngleCodeAxisXAngularSpeed, varAngleCodeAxisXAngularAcceleratedSpeed }).Select(x => new DataColumn(x, typeof(double))).ToArray());

                    var varAngleCodeAxisY = $"{jointName}_Y";
                    var varAngleCodeAxisYAngularSpeed = $"{varAngleCodeAxisY}_S";
                    var varAngleCodeAxisYAngularAcceleratedSpeed = $"{varAngleCodeAxisY}_SP";
                    datatable.Columns.AddRange((new string[] { varAngleCodeAxisY, varAngleCodeAxisYAngularSpeed, varAngleCodeAxisYAngularAcceleratedSpeed }).Select(x => new DataColumn(x, typeof(double))).ToArray());

                    var varAngleCodeAxisZ = $"{jointName}_Z";
                    var varAngleCodeAxisZAngularSpeed = $"{varAngleCodeAxisZ}_S";
                    var varAngleCodeAxisZAngularAcceleratedSpeed = $"{varAngleCodeAxisZ}_SP";
                    datatable.Columns.AddRange((new string[] { varAngleCodeAxisZ, varAngleCodeAxisZAngularSpeed, varAngleCodeAxisZAngularAcceleratedSpeed }).Select(x => new DataColumn(x, typeof(double))).ToArray());
                }

                // These three columns receive, in order, the whole-millisecond count, the
                // formatted time string and the action code that are appended after each row's
                // angle slots.
                datatable.Columns.Add("Tm", typeof(long));
                datatable.Columns.Add("Time", typeof(string));
                datatable.Columns.Add("Acode", typeof(string));

                // With no actions, the table keeps its columns and has no rows.
                if (detectionInfo.DetectionActions is not null)
                {
                    foreach (var jointRecordItem in detectionInfo.DetectionActions)
                    {
                        if (!jointRecordItem.IsIgnored)
                        {
                            CalculateAngleDataValueAndExecuteFilter(detectionInfo.BodyDevice, jointRecordItem, packagerHolder, ref datatable, angleDefination, angleFilterDefination, executeFilter);
                        }
                    }
                }
            }
            return datatable;
        }

        /// <summary>
        /// Applies one filter view to one angle across all frames of an action, changing the double
        /// arrays inside frameAngleDataRows in place. angleFilterAxis picks the three-slot block: 0
        /// for the 3D angle and 1 to 3 for the X, Y and Z axis angles. The method does nothing when
        /// the view has no filter, there are no frames, or the angle name is empty.
        /// </summary>
        private void ExecuteAngleFrameDataRowsFilterView(
            NTAngleFilter.NTAngleFilterView angleFilterView, 
            int angleFilterAxis, 
            string filterAngleName,
            ref List<KeyValuePair<DateTime, List<KeyValuePair<string, double[]>>>> frameAngleDataRows)
        {
            if (angleFilterView is not null && angleFilterView.HasFilter && frameAngleDataRows is not null && frameAngleDataRows.Count > 0 && !string.IsNullOrEmpty(filterAngleName))
            {
                // submitFrameIndex is the frame being accepted and lastVaildFrameIndex is the
                // latest accepted frame, the anchor. Frames between the two are the gap that gets
                // interpolated below.
                int submitFrameIndex = -1;
                int lastVaildFrameIndex = -1;

                int submitFrameAngleIndex = -1;

                // For example, axis 2 gives value slot 6, speed slot 7 and acceleration slot 8.
                int valueIndex = angleFilterAxis * 3;
                int angularSpeedIndex = angleFilterAxis * 3 + 1;
                int angularAcceleratedSpeedIndex = angleFilterAxis * 3 + 2;

                // Seeding from the first four bytes of a new GUID gives each call its own seed,
                // not one derived from the clock.
                var random = new Random(BitConverter.ToInt32(Guid.NewGuid().ToByteArray(), 0));
                List<KeyValuePair<string, double[]>> frameAngleDataRowsItemValue = null;
                for (int frameAngleDataRowIndex = 0; frameAngleDataRowIndex < frameAngleDataRows.Count; frameAngleDataRowIndex++)
                {
                    frameAngleDataRowsItemValue = frameAngleDataRows[frameAngleDataRowIndex].Value;
                    // The first frame always becomes the initial anchor. Only its value may be
                    // adjusted; its speed is left as the first speed pass set it, which is zero.
                    if (frameAngleDataRowIndex == 0)
                    {
                        lastVaildFrameIndex = 0;

                        for (int frameAngleIndex = 0; frameAngleIndex < frameAngleDataRowsItemValue.Count; frameAngleIndex++)
                        {
                            var frameAngleItem = frameAngleDataRowsItemValue[frameAngleIndex];
                            // Angle names are matched without regard to case. Each branch breaks
                            // after the first match, so only the first matching entry in a frame
                            // is considered.
                            if (string.Compare(filterAngleName, frameAngleItem.Key, true) == 0)
                            {
                                var valueX = frameAngleItem.Value[valueIndex];
                                // Because the test uses negated comparisons, a NaN value counts as
                                // in range here and is left alone. A value below FloorValue or
                                // above CeilingValue is replaced with ExpectedValue plus a random
                                // offset.
                                if (!(valueX < angleFilterView.FloorValue) && !(valueX > angleFilterView.CeilingValue))
                                {
                                    //nothing to do
                                    break;
                                }
                                else
                                {
                                    // NextDouble is in [0, 1), so this offset lies in [-5, 5).
                                    // With an ExpectedValue of 90, the new value falls between 85
                                    // and just under 95.
                                    var randomOffset = random.NextDouble()*10-5;
                                    // Copying the KeyValuePair copies only the reference to its
                                    // double array, so this write changes the array held in
                                    // frameAngleDataRows.
                                    var adjustSourceMasterFrameDataItem = frameAngleDataRowsItemValue[frameAngleIndex];
                                    adjustSourceMasterFrameDataItem.Value[valueIndex] = angleFilterView.ExpectedValue + randomOffset;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A later frame is valid when its value lies within [FloorValue,
                        // CeilingValue] and the absolute speed from the first speed pass does not
                        // exceed AngularSpeedValue. A NaN value fails these range tests.
                        var vaildAngle = false;
                        for (int frameAngleIndex = 0; frameAngleIndex < frameAngleDataRowsItemValue.Count; frameAngleIndex++)
                        {
                            var frameAngleItem = frameAngleDataRowsItemValue[frameAngleIndex];
                            if (string.Compare(filterAngleName, frameAngleItem.Key, true) == 0)
                            {
                                var valueX = frameAngleItem.Value[valueIndex];
                                var valueXAngularSpeed = frameAngleItem.Value[angularSpeedIndex];
                                var valueXAngularAcceleratedSpeed = frameAngleItem.Value[angularAcceleratedSpeedIndex];

                                if (valueX >= angleFilterView.FloorValue && valueX <= angleFilterView.CeilingValue)
                                {
                                    vaildAngle = Math.Abs(valueXAngularSpeed) <= angleFilterView.AngularSpeedValue;
                                }

                                // An invalid frame is skipped unless it is the last frame. In that
                                // case its value and speed are set to ExpectedValue and
                                // AngularSpeedValue plus one shared random offset, and it is
                                // treated as valid so a gap still open at the end can be closed.
                                if(vaildAngle || frameAngleDataRowIndex != frameAngleDataRows.Count - 1)
                                {
                                    break;
                                }
                                else
                                {
                                    vaildAngle = true;
                                    var randomOffset = random.NextDouble() * 10 - 5;
                                    var adjustSourceMasterFrameDataItem = frameAngleDataRowsItemValue[frameAngleIndex];
                                    adjustSourceMasterFrameDataItem.Value[valueIndex] = angleFilterView.ExpectedValue + randomOffset;
                                    adjustSourceMasterFrameDataItem.Value[angularSpeedIndex] = angleFilterView.AngularSpeedValue + randomOffset;
                                    break;
                                }
                            }
                        }

                        // A frame in which no entry matches the angle name keeps vaildAngle false
                        // and is skipped entirely.
                        if(vaildAngle)
                        {
                            submitFrameIndex = frameAngleDataRowIndex;
                            submitFrameAngleIndex = lastVaildFrameIndex;

                            // submitAngle and lastAngle stay 0.0 if the angle name is not found in
                            // their respective frames.
                            var submitAngle = 0.0d;
                            var submitFrameTm = frameAngleDataRows[submitFrameIndex].Key;
                            var submitFrameItems = frameAngleDataRows[submitFrameIndex].Value;

                            var lastAngle = 0.0d;
                            var lastFrameTm = frameAngleDataRows[submitFrameAngleIndex].Key;
                            var lastFrameItems = frameAngleDataRows[submitFrameAngleIndex].Value;

                            for (int frameAngleIndex = 0; frameAngleIndex < submitFrameItems.Count; frameAngleIndex++)
                            {
                                var frameAngleItem = submitFrameItems[frameAngleIndex];
                                if (string.Compare(filterAngleName, frameAngleItem.Key, true) == 0)
                                {
                                    submitAngle = frameAngleItem.Value[valueIndex];
                                    break;
                                }
                            }

                            for (int frameAngleIndex = 0; frameAngleIndex < lastFrameItems.Count; frameAngleIndex++)
                            {
                                var frameAngleItem = lastFrameItems[frameAngleIndex];
                                if (string.Compare(filterAngleName, frameAngleItem.Key, true) == 0)
                                {
                                    lastAngle = frameAngleItem.Value[valueIndex];
                                    break;
                                }
                            }

                            // This is the slope from the anchor to the candidate in units per
                            // second. Equal timestamps make TotalSeconds zero, and the double
                            // division then gives infinity or NaN instead of throwing; both fail
                            // the limit test below.
                            var submitAngularSpeed = (submitAngle - lastAngle) / (submitFrameTm - lastFrameTm).TotalSeconds;
                            // Only a slope within AngularSpeedValue makes this frame the new
                            // anchor. Otherwise the anchor stays put, and later frames are
                            // measured against it.
                            if (Math.Abs(submitAngularSpeed) <= angleFilterView.AngularSpeedValue)
                            {
                                lastVaildFrameIndex = submitFrameIndex;

                                // When frames were skipped, each frame after the anchor up to and
                                // including the accepted one gets the slope as its speed and a
                                // linearly interpolated value. Example: anchor 30 at 0 s and
                                // accepted 40 at 0.2 s give a slope of 50 per second, so a skipped
                                // frame at 0.1 s becomes 35 and the accepted frame is recomputed
                                // as 40. Adjacent accepted frames keep their own speeds.
                                if (submitFrameIndex > submitFrameAngleIndex + 1)
                                {
                                    for (int i = submitFrameAngleIndex + 1; i <= submitFrameIndex; i++)
                                    {
                                        var submitFrameItemTime = frameAngleDataRows[i].Key;
                                        var submitFrameItemValues = frameAngleDataRows[i].Value;
                                        for (int frameAngleIndex = 0; frameAngleIndex < submitFrameItemValues.Count; frameAngleIndex++)
                                        {
                                            var frameAngleItem = submitFrameItemValues[frameAngleIndex];
                                            if (string.Compare(filterAngleName, frameAngleItem.Key, true) == 0)
                                            {
                                                var submitFrameItemValueDataItem = submitFrameItemValues[frameAngleIndex];
                                                submitFrameItemValueDataItem.Value[angularSpeedIndex] = submitAngularSpeed;
                                                submitFrameItemValueDataItem.Value[valueIndex] = lastAngle + submitAngularSpeed * (submitFrameItemTime - lastFrameTm).TotalSeconds;
                                                break;
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Computes the per-frame angle arrays for one action and appends them to actionAngleTable.
        /// The steps run in this order: optional first-frame jitter, angle computation, speeds,
        /// optional filters, optional extremum adjustment, accelerations, and loading.
        /// Accelerations are taken after filtering, so they use any speeds the filter wrote.
        /// </summary>
        private void CalculateAngleDataValueAndExecuteFilter(IBodyDevice bodyDevice, IDetectionAction detectionAction, IPackagerHolder packagerHolder, ref DataTable actionAngleTable, NTAngleFilter.NTAngleDefination angleDefination, NTAngleFilter.NTAngleFilterDefination angleFilterDefination, bool executeFilter)
        {
            // Nothing is appended unless every object in this chain is present, including the
            // holder's AngleMeasurer. A missing piece silently produces no rows for this action.
            if (bodyDevice is not null && detectionAction is not null && angleDefination is not null && angleDefination.AngleList is not null && detectionAction.ActionInfo is not null && detectionAction.SkeletonTable is not null && packagerHolder is not null && packagerHolder.WorkspaceRuntime is not null && packagerHolder.WorkspaceRuntime.AngleMeasurer is not null)
            {
                var jointRecordData = detectionAction.SkeletonTable;
                var random = new Random(BitConverter.ToInt32(Guid.NewGuid().ToByteArray(), 0));
                // OrderBy is deferred, so the sort runs each time jointRecordItemValues is
                // enumerated: once for the first frame and again for the main loop.
                var jointRecordItemValues = jointRecordData.Values.OrderBy(x => x.FrameDateTime);
                var angleMaster = packagerHolder.WorkspaceRuntime.AngleMeasurer;
                List<KeyValuePair<DateTime, List<KeyValuePair<string, double[]>>>> frameAngleDataRows = null;
                // With filtering on, each non-null joint in the earliest frame has its X, Y and Z
                // raised before any angle is computed.
                if (executeFilter)
                {
                    var frame = jointRecordItemValues.FirstOrDefault();
                    if(frame is not null)
                    {
                        var firstRow = frame.BodyJointPostionsList.Keys.FirstOrDefault();
                        if (!string.IsNullOrEmpty(firstRow))
                        {
                            var rowValues = frame.BodyJointPostionsList[firstRow];
                            foreach (var joint in rowValues.Keys)
                            {
                                if (rowValues[joint] is null) { continue; }
                                // Next(1, 100000) yields 1 to 99999, so each offset is between
                                // 0.00000001 and 0.00099999.
                                var randomX = random.Next(1, 100000) / 100000000f;
                                var randomY = random.Next(1, 100000) / 100000000f;
                                var randomZ = random.Next(1, 100000) / 100000000f;
                                rowValues[joint].X = rowValues[joint].X + randomX;
                                rowValues[joint].Y = rowValues[joint].Y + randomY;
                                rowValues[joint].Z = rowValues[joint].Z + randomZ;
                            }
                        }
                    }
                }
                // Each entry pairs a frame time with one twelve-slot array per AngleList item, in
                // AngleList order. Slots 0, 3, 6 and 9 hold the 3D, X, Y and Z angles, and the two
                // slots after each hold its speed and acceleration.
                frameAngleDataRows = new List<KeyValuePair<DateTime, List<KeyValuePair<string, double[]>>>>();
                foreach (var jointRecordItemValueItem in jointRecordItemValues)
                {
                    if (jointRecordItemValueItem.BodyJointPostionsList is not null)
                    {
                        var firstRow = jointRecordItemValueItem.BodyJointPostionsList.Keys.FirstOrDefault();
                        // Frames with an empty first key are left out, so the time differences
                        // below are taken between the remaining neighbouring frames.
                        if (!string.IsNullOrEmpty(firstRow))
                        {
                            var positionTm = jointRecordItemValueItem.FrameDateTime;
                            var angleDataRowValues = new List<KeyValuePair<string, double[]>>();

                            var rowValues = jointRecordItemValueItem.BodyJointPostionsList[firstRow];
                            foreach (var measure in angleDefination.AngleList)
                            {
                                var headerPoint = rowValues[measure.Header];
                                var centerPoint = rowValues[measure.Center];
                                var tailerPoint = rowValues[measure.Tailer];
                                // If any of the three points is null, the angle gets an all-zero
                                // array. Every frame therefore still has one entry per AngleList
                                // item, and the columns stay aligned.
                                if (headerPoint is null || centerPoint is null || tailerPoint is null)
                                {
                                    angleDataRowValues.Add(new KeyValuePair<string, double[]>(measure.Name, new double[12]));
                                }
                                else
                                {
                                    // The 3D angle is measured on points passed through
                                    // MapCameraPointToColorSpace, while the axis angles use the
                                    // raw points. The Z-axis call receives the points in tailer,
                                    // center, header order, the reverse of the other three calls.
                                    var headerValue = bodyDevice.MapCameraPointToColorSpace(headerPoint);
                                    var centerValue = bodyDevice.MapCameraPointToColorSpace(centerPoint);
                                    var tailerValue = bodyDevice.MapCameraPointToColorSpace(tailerPoint);
                                    var angle = angleMaster.Calclulate3DimensionAngle(headerValue, centerValue, tailerValue);
                                    var angleX = angleMaster.Calclulate3DimensionAngleAxisX(headerPoint, centerPoint, tailerPoint);
                                    var angleY = angleMaster.Calclulate3DimensionAngleAxisY(headerPoint, centerPoint, tailerPoint);
                                    var angleZ = angleMaster.Calclulate3DimensionAngleAxisZ(tailerPoint,centerPoint, headerPoint);
                                    angleDataRowValues.Add(new KeyValuePair<string, double[]>(measure.Name, new double[] { angle, 0.0d, 0.0d, angleX, 0.0d, 0.0d, angleY, 0.0d, 0.0d, angleZ, 0.0d, 0.0d }));
                                }
                            }
                            frameAngleDataRows.Add(new KeyValuePair<DateTime, List<KeyValuePair<string, double[]>>>(positionTm, angleDataRowValues));
                        }
                    }
                }
                // First difference pass: for each frame after the first, slots 1, 4, 7 and 10
                // become the change in slots 0, 3, 6 and 9 divided by the seconds since the
                // previous frame. For example, 30 then 33 taken 0.1 s apart give 30 per second.
                // The first frame keeps speed zero.
                for (int frameAngleDataRowsIndex = 1; frameAngleDataRowsIndex < frameAngleDataRows.Count; frameAngleDataRowsIndex++)
                {
                    var jointRecordItem = frameAngleDataRows[frameAngleDataRowsIndex];
                    var jointRecordPrevItem = frameAngleDataRows[frameAngleDataRowsIndex - 1];
                    var tm = jointRecordItem.Key;
                    // Two frames with the same FrameDateTime give a zero tmOffset, which makes the
                    // differences infinite or NaN rather than throwing.
                    var tmOffset = (tm - jointRecordPrevItem.Key).TotalSeconds;
                    // Every frame was built with one entry per AngleList item, so the counts
                    // match. Entries are paired by index and checked by name without regard to
                    // case.
                    if (jointRecordItem.Value.Count == jointRecordPrevItem.Value.Count)
                    {
                        for (int jointRecordCollectionIndex = 0; jointRecordCollectionIndex < jointRecordItem.Value.Count; jointRecordCollectionIndex++)
                        {
                            var jointRecordCollectionItem = jointRecordItem.Value[jointRecordCollectionIndex];
                            var jointRecordCollectionPrevItem = jointRecordPrevItem.Value[jointRecordCollectionIndex];
                            if (string.Compare(jointRecordCollectionItem.Key, jointRecordCollectionPrevItem.Key, true) == 0)
                            {
                                var posX = jointRecordCollectionItem.Value[0];
                                var posXAngularSpeed = jointRecordCollectionItem.Value[3];
                                var posXAngularAcceleratedSpeed = jointRecordCollectionItem.Value[6];
                                var posXAngularAcceleratedSpeed2 = jointRecordCollectionItem.Value[9];

                                var prevPosX = jointRecordCollectionPrevItem.Value[0];
                                var prevPosXAngularSpeed = jointRecordCollectionPrevItem.Value[3];
                                var prevPosXAngularAcceleratedSpeed = jointRecordCollectionPrevItem.Value[6];
                                var prevPosXAngularAcceleratedSpeed2 = jointRecordCollectionPrevItem.Value[9];

                                jointRecordCollectionItem.Value[1] = (posX - prevPosX) / tmOffset;
                                jointRecordCollectionItem.Value[4] = (posXAngularSpeed - prevPosXAngularSpeed) / tmOffset;
                                jointRecordCollectionItem.Value[7] = (posXAngularAcceleratedSpeed - prevPosXAngularAcceleratedSpeed) / tmOffset;
                                jointRecordCollectionItem.Value[10] = (posXAngularAcceleratedSpeed2 - prevPosXAngularAcceleratedSpeed2) / tmOffset;
                            }
                        }
                    }
                }
                // Filters run only when executeFilter is set, and only those whose ActionCode
                // matches this action's code without regard to case. Several filters can adjust
                // the same angle one after another, each seeing the previous one's changes.
                if(executeFilter && angleFilterDefination is not null && angleFilterDefination.AngleFilters is not null)
                {
                    IEnumerable<NTAngleFilter.NTAngleFilter> targetFilters = null;
                    targetFilters = angleFilterDefination.AngleFilters.Where(x => string.Compare(x.ActionCode, detectionAction.ActionInfo.Code, true) == 0);
                    if(targetFilters is not null && targetFilters.Count() > 0)
                    {
                        foreach (var angleFilterItem in targetFilters)
                        {
                            if(angleFilterItem.AngleFilterView3D.HasFilter)
                            {
                                // Each filter's 3D view works on block 0, and its X, Y and Z views
                                // on blocks 1 to 3. The blocks match the twelve-slot layout.
                                ExecuteAngleFrameDataRowsFilterView(angleFilterItem.AngleFilterView3D, 0, angleFilterItem.AngleName, ref frameAngleDataRows);
                            }
                            if (angleFilterItem.AngleFilterViewAxisX.HasFilter)
                            {
                                ExecuteAngleFrameDataRowsFilterView(angleFilterItem.AngleFilterViewAxisX, 1, angleFilterItem.AngleName, ref frameAngleDataRows);
                            }
                            if (angleFilterItem.AngleFilterViewAxisY.HasFilter)
                            {
                                ExecuteAngleFrameDataRowsFilterView(angleFilterItem.AngleFilterViewAxisY, 2, angleFilterItem.AngleName, ref frameAngleDataRows);
                            }
                            if (angleFilterItem.AngleFilterViewAxisZ.HasFilter)
                            {
                                ExecuteAngleFrameDataRowsFilterView(angleFilterItem.AngleFilterViewAxisZ, 3, angleFilterItem.AngleName, ref frameAngleDataRows);
                            }
                        }
                    }
                }

                // Extremum pass, also limited to executeFilter: for each angle and each of its
                // four values, interior frames are scanned for a strict local minimum and a strict
                // local maximum. If either is missing and there are at least four frames, the
                // first four values are nudged and rearranged.
                if (executeFilter && angleDefination is not null && angleDefination.AngleList is not null)
                {
                    for (int angelDefinationIndex = 0; angelDefinationIndex < angleDefination.AngleList.Count; angelDefinationIndex++)
                    {
                        for (int subValueIndex = 0; subValueIndex < 4; subValueIndex++)
                        {
                            bool valueSfxHasSmall = false;
                            bool valueSfxHasLarge = false;
                            // Only interior frames are scanned, because the first and last frames
                            // each lack a neighbour on one side.
                            for (int masterFrameDataRowsIndex = 1; masterFrameDataRowsIndex < frameAngleDataRows.Count - 1; masterFrameDataRowsIndex++)
                            {
                                var frameAngleDataRowsItemValue = frameAngleDataRows[masterFrameDataRowsIndex].Value[angelDefinationIndex];
                                var frameAngleDataRowsPrevItemValue = frameAngleDataRows[masterFrameDataRowsIndex - 1].Value[angelDefinationIndex];
                                var frameAngleDataRowsDstItemValue = frameAngleDataRows[masterFrameDataRowsIndex + 1].Value[angelDefinationIndex];
                                // 3 * subValueIndex picks slot 0, 3, 6 or 9, which is the value of
                                // the 3D, X, Y or Z angle.
                                var frameDataAngle = frameAngleDataRowsItemValue.Value[3 * subValueIndex];
                                var frameDataPrevAngle = frameAngleDataRowsPrevItemValue.Value[3 * subValueIndex];
                                var frameDataDstAngle = frameAngleDataRowsDstItemValue.Value[3 * subValueIndex];
                                if (frameDataAngle < frameDataPrevAngle && frameDataAngle < frameDataDstAngle)
                                {
                                    valueSfxHasSmall = true;
                                }
                                if (frameDataAngle > frameDataPrevAngle && frameDataAngle > frameDataDstAngle)
                                {
                                    valueSfxHasLarge = true;
                                }
                                if (valueSfxHasSmall && valueSfxHasLarge)
                                {
                                    break;
                                }
                            }
                            if (!valueSfxHasSmall || !valueSfxHasLarge)
                            {
                                // With fewer than four frames, the values are left unchanged.
                                if (frameAngleDataRows.Count >= 4)
                                {
                                    for (int frameAngleDataRowsIndex = 0; frameAngleDataRowsIndex < 4; frameAngleDataRowsIndex++)
                                    {
                                        // Each of the first four values gets its own random
                                        // increase of 0.00000001 to 0.00099999, which separates
                                        // values that were equal.
                                        var randomOffset = random.Next(1, 100000) / 100000000f;
                                        var adjustSourceMasterFrameDataItem = frameAngleDataRows[frameAngleDataRowsIndex].Value[angelDefinationIndex];
                                        adjustSourceMasterFrameDataItem.Value[3 * subValueIndex] = adjustSourceMasterFrameDataItem.Value[3 * subValueIndex] + randomOffset;
                                    }
                                    var dataList = new double[4];
                                    for (int frameAngleDataRowsIndex = 0; frameAngleDataRowsIndex < 4; frameAngleDataRowsIndex++)
                                    {
                                        var angleValueSet = frameAngleDataRows[frameAngleDataRowsIndex].Value[angelDefinationIndex];
                                        dataList[frameAngleDataRowsIndex] = angleValueSet.Value[3 * subValueIndex];
                                    }

                                    // With the values sorted so that t0 >= t1 >= t2 >= t3, frames
                                    // 0 to 3 receive t3, t1, t2 and t0. Example: 10.0003, 10.0001,
                                    // 10.0004 and 10.0002 become 10.0001, 10.0003, 10.0002 and
                                    // 10.0004. Frame 1 is then a strict local maximum and frame 2
                                    // a strict local minimum, as long as the four values are
                                    // distinct.
                                    var targetValues = dataList.OrderByDescending(x => x).ToArray();
                                    frameAngleDataRows[0].Value[angelDefinationIndex].Value[3 * subValueIndex] = targetValues[3];
                                    frameAngleDataRows[1].Value[angelDefinationIndex].Value[3 * subValueIndex] = targetValues[1];
                                    frameAngleDataRows[2].Value[angelDefinationIndex].Value[3 * subValueIndex] = targetValues[2];
                                    frameAngleDataRows[3].Value[angelDefinationIndex].Value[3 * subValueIndex] = targetValues[0];
                                }
                            }
                        }
                    }

                }

                // Second difference pass: slots 2, 5, 8 and 11 become the change in the speed
                // slots 1, 4, 7 and 10 over the elapsed seconds. Speeds are not recomputed here,
                // so values changed by the filter or the extremum pass keep their earlier speeds
                // unless the filter wrote new ones.
                for (int frameAngleDataRowsIndex = 1; frameAngleDataRowsIndex < frameAngleDataRows.Count; frameAngleDataRowsIndex++)
                {
                    var frameAngleDataRowsItem = frameAngleDataRows[frameAngleDataRowsIndex];
                    var frameAngleDataRowsPrevItem = frameAngleDataRows[frameAngleDataRowsIndex - 1];
                    var tm = frameAngleDataRowsItem.Key;
                    var tmOffset = (tm - frameAngleDataRowsPrevItem.Key).TotalSeconds;
                    if (frameAngleDataRowsItem.Value.Count == frameAngleDataRowsPrevItem.Value.Count)
                    {
                        for (int jointRecordCollectionIndex = 0; jointRecordCollectionIndex < frameAngleDataRowsItem.Value.Count; jointRecordCollectionIndex++)
                        {
                            var jointRecordCollectionItem = frameAngleDataRowsItem.Value[jointRecordCollectionIndex];
                            var jointRecordCollectionPrevItem = frameAngleDataRowsPrevItem.Value[jointRecordCollectionIndex];
                            if (string.Compare(jointRecordCollectionItem.Key, jointRecordCollectionPrevItem.Key, true) == 0)
                            {
                                var posY = jointRecordCollectionItem.Value[1];
                                var posYAngularSpeed = jointRecordCollectionItem.Value[4];
                                var posYAngularAcceleratedSpeed = jointRecordCollectionItem.Value[7];
                                var posYAngularAcceleratedSpeed2 = jointRecordCollectionItem.Value[10];

                                var prevPosY = jointRecordCollectionPrevItem.Value[1];
                                var prevPosYAngularSpeed = jointRecordCollectionPrevItem.Value[4];
                                var prevPosYAngularAcceleratedSpeed = jointRecordCollectionPrevItem.Value[7];
                                var prevPosYAngularAcceleratedSpeed2 = jointRecordCollectionPrevItem.Value[10];

                                jointRecordCollectionItem.Value[2] = (posY - prevPosY) / tmOffset;
                                jointRecordCollectionItem.Value[5] = (posYAngularSpeed - prevPosYAngularSpeed) / tmOffset;
                                jointRecordCollectionItem.Value[8] = (posYAngularAcceleratedSpeed - prevPosYAngularAcceleratedSpeed) / tmOffset;
                                jointRecordCollectionItem.Value[11] = (posYAngularAcceleratedSpeed2 - prevPosYAngularAcceleratedSpeed2) / tmOffset;
                            }
                        }
                    }
                }
                // BeginLoadData suspends notifications, index maintenance and constraints until
                // EndLoadData. The table built by PrepareJointData has no primary key, so each
                // LoadDataRow call appends a new row, and passing false leaves that row in the
                // Added state.
                actionAngleTable.BeginLoadData();
                for (int frameAngleDataRowsIndex = 0; frameAngleDataRowsIndex < frameAngleDataRows.Count; frameAngleDataRowsIndex++)
                {
                    var frameAngleDataRow = frameAngleDataRows[frameAngleDataRowsIndex];
                    // Values are appended by position: twelve per angle in AngleList order, then
                    // milliseconds, time string and action code. This matches the column order
                    // defined in PrepareJointData.
                    var datatableCalculateItemValue = new List<object>();
                    foreach (var angleDataItem in frameAngleDataRow.Value)
                    {
                        foreach (var angleItemRow in angleDataItem.Value)
                        {
                            datatableCalculateItemValue.Add(angleItemRow);
                        }
                    }
                    // Whole milliseconds since DateTime.MinValue, computed the same way as the
                    // Time column of the per-action position CSVs.
                    datatableCalculateItemValue.Add(frameAngleDataRow.Key.Ticks / TimeSpan.TicksPerMillisecond);
                    datatableCalculateItemValue.Add(frameAngleDataRow.Key.ToString("yyyy-MM-dd HH:mm:sss"));
                    datatableCalculateItemValue.Add(detectionAction.ActionInfo.Code);
                    actionAngleTable.LoadDataRow(datatableCalculateItemValue.ToArray(), false);
                }
                actionAngleTable.EndLoadData();
            }
        }

        /// <summary>
        /// No file is written at filePath itself. Its name is used as a pattern for two files per
        /// non-ignored action that has ActionInfo. Example: position.csv and action code A1 give
        /// position-A1.csv, with per-frame positions, and position-A1-summay.csv, with the joint
        /// summary, in the same folder.
        /// </summary>
        private void SavePositionFile(string filePath, NTAngleFilter.NTAngleDefination angleDefination, IDetectionInfo detectionInfo)
        {
            if (detectionInfo is not null && detectionInfo.DetectionActions is not null)
            {
                var filePathExtensionName = Path.GetExtension(filePath);
                var filePathDirectoryName = Path.GetDirectoryName(filePath);
                var filePathFileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
                foreach (var detectionActionItem in detectionInfo.DetectionActions)
                {
                    if(!detectionActionItem.IsIgnored && detectionActionItem.ActionInfo is not null)
                    {
                        var newFileNameWithoutExtension = filePathFileNameWithoutExtension;
                        var newActionFileNamePart = detectionActionItem.ActionInfo.Code;
                        var newFileName = $"{newFileNameWithoutExtension}-{newActionFileNamePart}{filePathExtensionName}";
                        var newFileNameSummary = $"{newFileNameWithoutExtension}-{newActionFileNamePart}-summay{filePathExtensionName}";
                        var actionFilePath = Path.Combine(filePathDirectoryName, newFileName);
                        SaveBodyFrameFile(actionFilePath, detectionInfo.BodyDevice, angleDefination, detectionActionItem.SkeletonTable);
                        var actionFilePathSummary = Path.Combine(filePathDirectoryName, newFileNameSummary);
                        SaveBodyFrameSummaryFile(actionFilePathSummary, detectionInfo.BodyDevice, angleDefination, detectionActionItem.SkeletonTable);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the skeleton table by hand instead of through DataTableHelper, because most of
        /// its column names are GUIDs. The header line comes from CalculateSkeletonTableHeaderText.
        /// </summary>
        private void SaveSkeletonFile(string filePath, NTAngleFilter.NTAngleDefination angleDefination, IDetectionInfo detectionInfo)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                var datatable = PrepareSkeletonData(angleDefination, detectionInfo);
                if (datatable is not null)
                {
                    var csvFileColumnDelimiter = ",";
                    //read data from datatable.
                    using (FileStream fileStream = File.Create(filePath))
                    {
                        using (StreamWriter streamWriter = new StreamWriter(fileStream))
                        {
                            // The header and every data row have four entries per JointList joint
                            // plus two more, so they line up column for column.
                            CalculateSkeletonTableHeaderText(angleDefination, csvFileColumnDelimiter, out string angleDataTableHeaderText);
                            if (!string.IsNullOrEmpty(angleDataTableHeaderText))
                            {
                                streamWriter.WriteLine(angleDataTableHeaderText);
                            }
                            foreach (DataRow dataRow in datatable.Rows)
                            {
                                List<string> dataValues = new List<string>();
                                foreach (var item in dataRow.ItemArray)
                                {
                                    // Unassigned cells hold DBNull, whose ToString returns an
                                    // empty string. Both null and DBNull therefore end up as empty
                                    // fields between the commas.
                                    dataValues.Add(item == null ? string.Empty : item.ToString());
                                }
                                streamWriter.WriteLine(string.Join(csvFileColumnDelimiter, dataValues.ToArray()));
                            }
                            streamWriter.Close();
                        }
                        fileStream.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns null without a JointList. Otherwise it defines four string columns per joint,
        /// the joint name and then three GUID-named columns, followed by a double column and a
        /// string column, and appends the rows of every non-ignored action in order.
        /// </summary>
        protected DataTable PrepareSkeletonData(NTAngleFilter.NTAngleDefination angleDefination, IDetectionInfo detectionInfo)
        {
            DataTable datatable = null;
            if (angleDefination is not null && angleDefination.JointList is not null)
            {
                datatable = new DataTable();

                //define columns by angleDefination.
                foreach (var angleDefinationItem in angleDefination.JointList)
                {
                    var jointTable = angleDefinationItem.Name;
                    datatable.Columns.Add(jointTable, typeof(string));
                    for (int jointNodeIndex = 0; jointNodeIndex < 3; jointNodeIndex++)
                    {
                        // The GUIDs only need to be unique column names, because DataTable rejects
                        // duplicates and the visible header is written separately.
                        var colunmDefinationName = Guid.NewGuid().ToString();
                        datatable.Columns.Add(colunmDefinationName, typeof(string));
                    }
                }

                // These trailing columns hold the frame time as double milliseconds and the action
                // code.
                datatable.Columns.Add(Guid.NewGuid().ToString(), typeof(double));
                datatable.Columns.Add(Guid.NewGuid().ToString(), typeof(string));
                
                if (detectionInfo.DetectionActions is not null)
                {
                    foreach (var jointRecordItem in detectionInfo.DetectionActions)
                    {
                        if (!jointRecordItem.IsIgnored)
                        {
                            CalculateSkeletonDataValueResult(jointRecordItem, ref datatable, angleDefination);
                        }
                    }
                }
            }
            return datatable;
        }

        /// <summary>
        /// Builds the header from each joint's name followed by x, y and z, then Time and Acode,
        /// joined with the delimiter. It returns null for an empty delimiter. JointList is read
        /// without a null check; this holds because the method is only called after
        /// PrepareSkeletonData returned a table, which requires a non-null JointList.
        /// </summary>
        private void CalculateSkeletonTableHeaderText(NTAngleFilter.NTAngleDefination angleDefination, string csvFileColumnDelimiter, out string angleDataTableHeaderText)
        {
            angleDataTableHeaderText = null;
            if (!string.IsNullOrEmpty(csvFileColumnDelimiter))
            {
                var datatableTmColumnName = "Time";
                var datatableActionCodeColumnName = "Acode";
                var datatableItems = new List<string>();

                foreach (var angleDefinationItem in angleDefination.JointList)
                {
                    datatableItems.AddRange(new string[] { angleDefinationItem.Name, "x", "y", "z" });
                }

                datatableItems.AddRange(new List<string>() { datatableTmColumnName, datatableActionCodeColumnName });
                angleDataTableHeaderText = string.Join(csvFileColumnDelimiter, datatableItems.ToArray());
            }
        }

        /// <summary>
        /// Appends one row per usable frame, in time order, with three 2D points per joint: the
        /// MapCameraPointToColorSpace result, a front view plotting Z across and Y vertically, and
        /// a left view plotting X across and Z vertically. Both views are fitted into the device's
        /// PixelWidth by PixelHeight area using a bounding box over the whole action, so every
        /// frame uses the same scale.
        /// </summary>
        private void CalculateSkeletonDataValueResult(IDetectionAction detectionAction, ref DataTable actionSkeletonTable, NTAngleFilter.NTAngleDefination angleDefination)
        {
            // Nothing is added unless the action, the definition and its JointList, the
            // ActionInfo, the SkeletonTable, the DetectionInfo and its BodyDevice are all present.
            if (detectionAction is not null && angleDefination is not null && angleDefination.JointList is not null && detectionAction.ActionInfo is not null && detectionAction.SkeletonTable is not null && detectionAction.DetectionInfo is not null && detectionAction.DetectionInfo.BodyDevice is not null)
            {
                var jointRecordData = detectionAction.SkeletonTable;
                var bodyDevice = detectionAction.DetectionInfo.BodyDevice;

                var jointRecordItemValues = jointRecordData.Values.OrderBy(x => x.FrameDateTime);

                // Minimums start at float.MaxValue and maximums at float.MinValue, the most
                // negative float, so the first finite coordinate replaces both.
                float mapCameraPositionMinX = float.MaxValue;
                float mapCameraPositionMinY = float.MaxValue;
                float mapCameraPositionMinZ = float.MaxValue;
                float mapCameraPositionMaxX = float.MinValue;
                float mapCameraPositionMaxY = float.MinValue;
                float mapCameraPositionMaxZ = float.MinValue;

                // First pass: builds a bounding box over all frames and all JointList joints, each
                // axis on its own, ignoring null positions and NaN or infinite coordinates.
                foreach (var jointRecordItemValueItem in jointRecordItemValues)
                {
                    if (jointRecordItemValueItem.BodyJointPostionsList is not null)
                    {
                        var firstRow = jointRecordItemValueItem.BodyJointPostionsList.Keys.FirstOrDefault();
                        if (!string.IsNullOrEmpty(firstRow))
                        {
                            var rowValues = jointRecordItemValueItem.BodyJointPostionsList[firstRow];
                            foreach (var jointItem in angleDefination.JointList)
                            {
                                var position = rowValues[jointItem.Name];
                                if (position is not null)
                                {
                                    if (!float.IsNaN(position.X) && !float.IsInfinity(position.X))
                                    {
                                        if (position.X < mapCameraPositionMinX)
                                        {
                                            mapCameraPositionMinX = position.X;
                                        }
                                        if (position.X > mapCameraPositionMaxX)
                                        {
                                            mapCameraPositionMaxX = position.X;
                                        }
                                    }
                                    if (!float.IsNaN(position.Y) && !float.IsInfinity(position.Y))
                                    {
                                        if (position.Y < mapCameraPositionMinY)
                                        {
                                            mapCameraPositionMinY = position.Y;
                                        }
                                        if (position.Y > mapCameraPositionMaxY)
                                        {
                                            mapCameraPositionMaxY = position.Y;
                                        }
                                    }
                                    if (!float.IsNaN(position.Z) && !float.IsInfinity(position.Z))
                                    {
                                        if (position.Z < mapCameraPositionMinZ)
                                        {
                                            mapCameraPositionMinZ = position.Z;
                                        }
                                        if (position.Z > mapCameraPositionMaxZ)
                                        {
                                            mapCameraPositionMaxZ = position.Z;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // These are the box sizes per axis. The midpoints computed below become the centre
                // of each view.
                float mapCameraPositionWidth = mapCameraPositionMaxX - mapCameraPositionMinX;
                float mapCameraPositionHeight = mapCameraPositionMaxY - mapCameraPositionMinY;
                float mapCameraPositionDepth = mapCameraPositionMaxZ - mapCameraPositionMinZ;

                // The device's pixel dimensions are the target area for both the front and the
                // left view.
                float targetWidth = bodyDevice.PixelWidth;
                float targetHeight = bodyDevice.PixelHeight;

                // The figure fills 90 percent of the pixel area in its limiting direction, leaving
                // a margin on each side.
                const float occupyRatio = 0.9f;

                var offsetCameraPositionX = (mapCameraPositionMaxX + mapCameraPositionMinX) / 2;
                var offsetCameraPositionY = (mapCameraPositionMaxY + mapCameraPositionMinY) / 2;
                var offsetCameraPositionZ = (mapCameraPositionMaxZ + mapCameraPositionMinZ) / 2;

                float TargetRatioFrontView;

                // Front view: the box is Z wide and Y tall. If its aspect ratio is wider than the
                // pixel area's, width limits the scale; otherwise height does. Example with
                // PixelWidth 1920 and PixelHeight 1080: depth 0.8 and height 1.8 give about 0.44,
                // which is not above about 1.78, so the scale is 1080 * 0.9 / 1.8 = 540 pixels per
                // unit.
                if (mapCameraPositionDepth / mapCameraPositionHeight > targetWidth / targetHeight)
                {
                    TargetRatioFrontView = targetWidth * occupyRatio / mapCameraPositionDepth;
                }
                else
                {
                    TargetRatioFrontView = targetHeight * occupyRatio / mapCameraPositionHeight;
                }


                float TargetRatioLeftView;
                // Left view: the box is X wide and Z tall, and the limiting direction is chosen
                // the same way.
                if (mapCameraPositionWidth / mapCameraPositionDepth > targetWidth / targetHeight)
                {
                    TargetRatioLeftView = targetWidth * occupyRatio / mapCameraPositionWidth;
                }
                else
                {
                    TargetRatioLeftView = targetHeight * occupyRatio / mapCameraPositionDepth;
                }

                // Second pass over the ordered frames. Every JointList joint is emitted in the
                // same order as the header, whether or not it has a position.
                foreach (var jointRecordItemValueItem in jointRecordItemValues)
                {
                    if (jointRecordItemValueItem.BodyJointPostionsList is not null)
                    {
                        var firstRow = jointRecordItemValueItem.BodyJointPostionsList.Keys.FirstOrDefault();
                        if (!string.IsNullOrEmpty(firstRow))
                        {
                            var positionTm = jointRecordItemValueItem.FrameDateTime;
                            var colorPointResultList = new List<KeyValuePair<string, string[]>>();
                            var rowValues = jointRecordItemValueItem.BodyJointPostionsList[firstRow];
                            foreach (var jointItem in angleDefination.JointList)
                            {
                                var position = rowValues[jointItem.Name];
                                if (position is not null)
                                {
                                    // The colour-space point is taken from the raw position,
                                    // independent of the bounding box.
                                    var colorPoint = bodyDevice.MapCameraPointToColorSpace(position);

                                    // Each view centres the box on the pixel area. The vertical
                                    // term is subtracted, so a larger Y, or a larger Z in the left
                                    // view, lands nearer row zero. Continuing the example, a point
                                    // 0.9 above the Y midpoint maps to 540 - 0.9 * 540 = 54.
                                    var resultFrontX = targetWidth / 2 + (position.Z - offsetCameraPositionZ) * TargetRatioFrontView;
                                    var resultFrontY = targetHeight / 2 - (position.Y - offsetCameraPositionY) * TargetRatioFrontView;

                                    var resultLeftX = targetWidth / 2 + (position.X - offsetCameraPositionX) * TargetRatioLeftView;
                                    var resultLeftY = targetHeight / 2 - (position.Z - offsetCameraPositionZ) * TargetRatioLeftView;
                                    // Each point becomes two F3-formatted numbers joined by a
                                    // colon, such as "812.500:54.000".
                                    var colorPointResultItemEx = new KeyValuePair<string, string[]>(jointItem.Name, new string[] { 
                                        string.Format(@"{0}:{1}", colorPoint.X.ToString("F3"), colorPoint.Y.ToString("F3")),
                                        string.Format(@"{0}:{1}", resultFrontX.ToString("F3"), resultFrontY.ToString("F3")),
                                        string.Format(@"{0}:{1}", resultLeftX.ToString("F3"), resultLeftY.ToString("F3")) });
                                    colorPointResultList.Add(colorPointResultItemEx);
                                }
                                else
                                {
                                    // 未跟踪到的关节留空，保持每个关节四列
                                    colorPointResultList.Add(new KeyValuePair<string, string[]>(jointItem.Name, new string[] { string.Empty, string.Empty, string.Empty }));
                                }
                            }

                            List<object> actionSkeletonTableNewRow;
                            {
                                actionSkeletonTableNewRow = new List<object>();
                                foreach (var colorPointResultItem in colorPointResultList)
                                {
                                    // An empty string fills the joint-name column, followed by the
                                    // three point strings.
                                    actionSkeletonTableNewRow.Add(string.Empty);
                                    actionSkeletonTableNewRow.AddRange(colorPointResultItem.Value);
                                }
                                // DateTime.MinValue has zero ticks, so this equals the frame's
                                // ticks in milliseconds, kept as a double with its fraction.
                                actionSkeletonTableNewRow.Add((positionTm - DateTime.MinValue).TotalMilliseconds); //original ms
                                actionSkeletonTableNewRow.Add(detectionAction.ActionInfo.Code);
                                // Rows.Add with an object array maps values to columns by
                                // position, so this list must keep exactly four cells per joint
                                // plus the two trailing values.
                                actionSkeletonTable.Rows.Add(actionSkeletonTableNewRow.ToArray());
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Writes the enabled files into the scratch folder, the zip path's parent plus the
        /// detection ID, then compresses that folder to filePath with the optional password. It
        /// relies on PackageFile having created the folder and returns silently if it does not
        /// exist.
        /// </summary>
        private void SaveZipFile(string filePath, IDetectionInfo detectionInfo, IPackagerHolder packagerHolder, string zipFilePassword = null)
        {
            var dataTempdirectoryName = new DirectoryInfo(Path.Combine(Directory.GetParent(filePath).FullName, detectionInfo.ID));
            
            if (!dataTempdirectoryName.Exists)
            {
                return;
            }

            NTAngleFilter.NTAngleDefination angleDefination = null;
            NTAngleFilter.NTAngleFilterDefination angleFilterDefination = null;
            // A null holder leaves both definitions null. The angle and skeleton tables then come
            // back null and those CSVs are not written, while the position files do not depend on
            // the definition.
            if (packagerHolder is not null)
            {
                packagerHolder.ReadAngleDefination(out angleDefination);
                packagerHolder.ReadAngleFilterDefination(out angleFilterDefination);
            }

            var dataFileName = "data.json";
            var jointFileName = "joint.csv";
            var originalFileName = "original.csv";
            var positionFileName = "position.csv";
            var skeletonFileName = "skeleton.csv";

            var dataFilePath = Path.Combine(dataTempdirectoryName.FullName, dataFileName);
            var jointFilePath = Path.Combine(dataTempdirectoryName.FullName, jointFileName);
            var skeletonFilePath = Path.Combine(dataTempdirectoryName.FullName, skeletonFileName);
            var originalFilePath = Path.Combine(dataTempdirectoryName.FullName, originalFileName);
            var positionFilePath = Path.Combine(dataTempdirectoryName.FullName, positionFileName);

            // The logger is optional: ?. passes null when the holder or its runtime is missing,
            // and ReadSetting then records nothing if reading fails.
            ReadSetting(packagerHolder?.WorkspaceRuntime?.Logger, out var packagerSetting);

            if (packagerSetting is not null)
            {
                // Files are written in this order. joint.csv, the only one built with
                // executeFilter true, comes last, after original.csv.
                if (packagerSetting.IncludeDataJSON)
                {
                    SaveDataFile(dataFilePath, detectionInfo, packagerHolder);
                }
                if (packagerSetting.IncludePositionCSV)
                {
                    SavePositionFile(positionFilePath, angleDefination, detectionInfo);
                }
                if (packagerSetting.IncludeSkeletonCSV)
                {
                    SaveSkeletonFile(skeletonFilePath, angleDefination, detectionInfo);
                }
                if (packagerSetting.IncludeOriginalCSV)
                {
                    SaveJointFile(originalFilePath, angleDefination, angleFilterDefination, detectionInfo, packagerHolder, false);
                }
                if (packagerSetting.IncludeJointCSV)
                {
                    SaveJointFile(jointFilePath, angleDefination, angleFilterDefination, detectionInfo, packagerHolder, true);
                }
                // The whole folder is compressed, including any file already in it that is not
                // listed above.
                ZipCompressHelper.Instance.CompressFolder(dataTempdirectoryName.FullName, filePath, zipFilePassword, false);
            }
        }

        /// <summary>
        /// Starts with every file enabled, then lets each of five config keys override its own
        /// flag. All five reads happen before any parsing, so an exception in any read leaves every
        /// flag true and is only logged.
        /// </summary>
        private void ReadSetting(ILogger logger, out PackagerSetting packagerSetting)
        {
            packagerSetting = new PackagerSetting() { IncludeDataJSON = true, IncludeJointCSV = true, IncludeOriginalCSV = true, IncludePositionCSV = true, IncludeSkeletonCSV = true };

            var packagerSettingIncludeDataJSONValue = true;
            var packagerSettingIncludeJointCSVValue = true;
            var packagerSettingIncludeOriginalCSVValue = true;
            var packagerSettingIncludePositionCSVValue = true;
            var packagerSettingIncludeSkeletonCSVValue = true;

            try
            {
                var packagerSettingIncludeDataJSON = AssemblyConfigHelper.Instance.ReadConfig<string>(default, "includeDataJSON", x => x);
                var packagerSettingIncludeJointCSV = AssemblyConfigHelper.Instance.ReadConfig<string>(default, "includeJointCSV", x => x);
                var packagerSettingIncludeOriginalCSV = AssemblyConfigHelper.Instance.ReadConfig<string>(default, "includeOriginalCSV", x => x);
                var packagerSettingIncludePositionCSV = AssemblyConfigHelper.Instance.ReadConfig<string>(default, "includePositionCSV", x => x);
                var packagerSettingIncludeSkeletonCSV = AssemblyConfigHelper.Instance.ReadConfig<string>(default, "includeSkeletonCSV", x => x);

                // bool.TryParse accepts "true" or "false" in any letter case, with surrounding
                // white space, and returns false for null. A missing or unparsable key therefore
                // keeps its default of true.
                if (bool.TryParse(packagerSettingIncludeDataJSON, out packagerSettingIncludeDataJSONValue))
                {
                    packagerSetting.IncludeDataJSON = packagerSettingIncludeDataJSONValue;
                }
                if (bool.TryParse(packagerSettingIncludeJointCSV, out packagerSettingIncludeJointCSVValue))
                {
                    packagerSetting.IncludeJointCSV = packagerSettingIncludeJointCSVValue;
                }
                if (bool.TryParse(packagerSettingIncludeOriginalCSV, out packagerSettingIncludeOriginalCSVValue))
                {
                    packagerSetting.IncludeOriginalCSV = packagerSettingIncludeOriginalCSVValue;
                }
                if (bool.TryParse(packagerSettingIncludePositionCSV, out packagerSettingIncludePositionCSVValue))
                {
                    packagerSetting.IncludePositionCSV = packagerSettingIncludePositionCSVValue;
                }
                if (bool.TryParse(packagerSettingIncludeSkeletonCSV, out packagerSettingIncludeSkeletonCSVValue))
                {
                    packagerSetting.IncludeSkeletonCSV = packagerSettingIncludeSkeletonCSVValue;
                }

            }
            catch (Exception e)
            {
                if(logger is not null)
                {
                    // The message names the config file path, formed from the executing assembly's
                    // location plus ".config", and the exception details are written after it.
                    logger.WriteError($"read {Assembly.GetExecutingAssembly().Location}.config failed!");
                    logger.WriteException(e);
                }
            }
        }
    }
}
