/*
 * Groups the services a workspace shares. It also declares the angle contract: the angle in
 * degrees at center between the lines to header and tailer. In AngleMeasurer, each Axis variant
 * drops that axis's coordinate before measuring, which projects both lines onto the plane
 * perpendicular to that axis.
 */
using CYTELOR.Entity;

namespace CYTELOR.Interface
{
    /// <summary>
    /// 工作区运行时
    /// </summary>
    public interface IWorkspaceRuntime
    {
        NTApplication Application { get; }

        INetService NetService { get; }

        IResourceManager ResourceManager { get; }

        ILogger Logger { get; }

        IAngleMeasurer AngleMeasurer { get; }
    }

    /// <summary>
    /// 角度测量：以center为顶点、到header与tailer两条线之间的角度(度)
    /// </summary>
    public interface IAngleMeasurer
    {
        double Calclulate3DimensionAngle(BodyJointPosition header, BodyJointPosition center, BodyJointPosition tailer);

        double Calclulate3DimensionAngleAxisX(BodyJointPosition header, BodyJointPosition center, BodyJointPosition tailer);

        double Calclulate3DimensionAngleAxisY(BodyJointPosition header, BodyJointPosition center, BodyJointPosition tailer);

        double Calclulate3DimensionAngleAxisZ(BodyJointPosition header, BodyJointPosition center, BodyJointPosition tailer);
    }
}
