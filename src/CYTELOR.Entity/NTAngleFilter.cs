/*
 * Data for measuring joint angles and limiting them per action. NTAngleDefination lists angles,
 * each named by three joint strings, together with the joints used. NTAngleFilterDefination lists
 * NTAngleFilter entries, and each entry ties an action code and an angle name to four
 * NTAngleFilterView range sets: one for the 3D angle and one for each of the X, Y and Z axis
 * views.
 */
using System.Collections.Generic;

namespace CYTELOR.Entity.NTAngleFilter
{
    /// <summary>
    /// 角度定义：测量的角度及使用的关节
    /// </summary>
    public class NTAngleDefination
    {
        public List<NTAngle> AngleList { get; set; }

        public List<NTAngleJoint> JointList { get; set; }
    }

    /// <summary>
    /// 以Center为顶点，Header、Tailer为两端的角
    /// </summary>
    public class NTAngle
    {
        public string Name { get; set; }

        public string Header { get; set; }

        public string Center { get; set; }

        public string Tailer { get; set; }
    }

    /// <summary>
    /// 角度定义使用的关节
    /// </summary>
    public class NTAngleJoint
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// 角度过滤定义
    /// </summary>
    public class NTAngleFilterDefination
    {
        public List<NTAngleFilter> AngleFilters { get; set; }
    }

    /// <summary>
    /// 一个动作中一个角度的过滤
    /// </summary>
    public class NTAngleFilter
    {
        public string ActionCode { get; set; }

        public string AngleName { get; set; }

        /// <summary>
        /// All four views start as new NTAngleFilterView objects with HasFilter false and every
        /// value 0, so none of them is null unless it is set to null.
        /// </summary>
        public NTAngleFilterView AngleFilterView3D { get; set; } = new NTAngleFilterView();

        public NTAngleFilterView AngleFilterViewAxisX { get; set; } = new NTAngleFilterView();

        public NTAngleFilterView AngleFilterViewAxisY { get; set; } = new NTAngleFilterView();

        public NTAngleFilterView AngleFilterViewAxisZ { get; set; } = new NTAngleFilterView();
    }

    /// <summary>
    /// 一个视图(3D或某坐标轴)上的角度过滤范围
    /// </summary>
    public class NTAngleFilterView
    {
        public bool HasFilter { get; set; }

        public double FloorValue { get; set; }

        public double CeilingValue { get; set; }

        public double ExpectedValue { get; set; }

        public double AngularSpeedValue { get; set; }
    }
}
