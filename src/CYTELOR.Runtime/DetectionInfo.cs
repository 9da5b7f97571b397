/*
 * Plain, mutable implementations of the detection interfaces, with public setters so a caller can
 * build a detection step by step. Each action's DetectionInfo has to be set to the owning
 * detection by the caller, as Program does after building it. Nothing checks that these
 * back-references agree.
 */
using System;
using System.Collections.Generic;

using CYTELOR.Entity;
using CYTELOR.Interface;

namespace CYTELOR.Runtime
{
    /// <summary>
    /// 一次检测的数据
    /// </summary>
    public class DetectionInfo : IDetectionInfo
    {
        public string ID { get; set; }

        public DateTime StartDate { get; set; }

        public NTActionGroup ActionGroup { get; set; }

        public IDetectionUser DetectionUser { get; set; }

        public IBodyDevice BodyDevice { get; set; }

        public IEnumerable<IDetectionAction> DetectionActions { get; set; }
    }

    /// <summary>
    /// 检测中一个动作的数据
    /// </summary>
    public class DetectionAction : IDetectionAction
    {
        public IDetectionInfo DetectionInfo { get; set; }

        public NTActionInfo ActionInfo { get; set; }

        public bool IsIgnored { get; set; }

        public BodyFrameDescriptionCollection SkeletonTable { get; set; }
    }
}
