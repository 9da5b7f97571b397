/*
 * Contracts for packaging a detection. A packager writes one detection into files in a folder and
 * returns their paths, drawing the workspace runtime and the angle and angle-filter definitions
 * from its holder. Each action points back to its detection and holds skeleton frames keyed by
 * time. The device supplies the joint list whose instances key the positions, its pixel size, and
 * a mapping from camera space to color space.
 */
using System;
using System.Collections.Generic;

using CYTELOR.Entity;
using CYTELOR.Entity.NTAngleFilter;

namespace CYTELOR.Interface
{
    /// <summary>
    /// 检测数据打包
    /// </summary>
    public interface IPackager
    {
        string Version { get; }

        /// <summary>
        /// The holder and the password default to null. Program calls this without a password and
        /// expects exactly one path back.
        /// </summary>
        List<string> PackageFile(string folderPath, IDetectionInfo detectionInfo, IPackagerHolder packagerHolder = null, string encryptionFilePassword = null);
    }

    /// <summary>
    /// 打包器的持有者
    /// </summary>
    public interface IPackagerHolder
    {
        IWorkspaceRuntime WorkspaceRuntime { get; }

        void ReadAngleDefination(out NTAngleDefination angleDefination);

        void ReadAngleFilterDefination(out NTAngleFilterDefination angleFilterDefination);
    }

    /// <summary>
    /// 一次检测
    /// </summary>
    public interface IDetectionInfo
    {
        string ID { get; }

        DateTime StartDate { get; }

        NTActionGroup ActionGroup { get; }

        IDetectionUser DetectionUser { get; }

        IBodyDevice BodyDevice { get; }

        IEnumerable<IDetectionAction> DetectionActions { get; }
    }

    /// <summary>
    /// 检测中的一个动作
    /// </summary>
    public interface IDetectionAction
    {
        IDetectionInfo DetectionInfo { get; }

        NTActionInfo ActionInfo { get; }

        bool IsIgnored { get; }

        BodyFrameDescriptionCollection SkeletonTable { get; }
    }

    /// <summary>
    /// 人体检测设备
    /// </summary>
    public interface IBodyDevice
    {
        BodyJointList JointList { get; }

        int PixelWidth { get; }

        int PixelHeight { get; }

        BodyJointPosition MapCameraPointToColorSpace(BodyJointPosition cameraPoint);
    }
}
