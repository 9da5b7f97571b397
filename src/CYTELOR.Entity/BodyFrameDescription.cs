/*
 * Holds skeleton data: a device's joint list, one body's joint positions in a frame, a frame's
 * bodies keyed by body ID, and frames keyed by time. Positions are keyed by BodyJoint instances,
 * and BodyJoint keeps reference equality, so a key matches only the same object. The string
 * indexers search by Name instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYTELOR.Entity
{
    /// <summary>
    /// 人体关节
    /// </summary>
    public class BodyJoint
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// 人体设备的关节列表
    /// </summary>
    public class BodyJointList : List<BodyJoint>
    {
        /// <summary>
        /// 按名称取关节，不存在时为null
        /// </summary>
        public BodyJoint this[string name]
        {
            // The list is scanned in order. The first joint with that name wins, and null comes
            // back when none matches.
            get { return this.FirstOrDefault(x => x.Name == name); }
        }
    }

    /// <summary>
    /// 关节位置(相机空间或彩色图像空间)
    /// </summary>
    public class BodyJointPosition
    {
        public float X { get; set; }

        public float Y { get; set; }

        public float Z { get; set; }
    }

    /// <summary>
    /// 一个人体在一帧中的各关节位置
    /// </summary>
    public class BodyJointPositions : Dictionary<BodyJoint, BodyJointPosition>
    {
        /// <summary>
        /// 按关节名称取位置，不存在时为null
        /// </summary>
        public BodyJointPosition this[string name]
        {
            // The entries are enumerated linearly. The first key whose Name matches gives its
            // value; null comes back when none matches, and with duplicate names, whichever comes
            // first in enumeration order wins.
            get { return this.Where(x => x.Key.Name == name).Select(x => x.Value).FirstOrDefault(); }
        }
    }

    /// <summary>
    /// 一帧人体数据
    /// </summary>
    public class BodyFrameDescription
    {
        public DateTime FrameDateTime { get; set; }

        /// <summary>
        /// 按人体ID保存的关节位置
        /// </summary>
        public Dictionary<string, BodyJointPositions> BodyJointPostionsList { get; set; }
    }

    /// <summary>
    /// 按帧时间保存的人体数据
    /// </summary>
    public class BodyFrameDescriptionCollection : Dictionary<DateTime, BodyFrameDescription>
    {
    }
}
