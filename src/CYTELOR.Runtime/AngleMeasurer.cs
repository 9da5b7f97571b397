/*
 * Computes angles in degrees from three joint positions. Each method forms the vectors from center
 * to header and from center to tailer. The axis variants set one coordinate of both vectors to 0,
 * projecting them onto the plane perpendicular to that axis. CalculateAngle then takes the
 * arccosine of their normalized dot product, so the result lies between 0 and 180 and does not
 * change when header and tailer swap.
 */
using System;

using CYTELOR.Entity;
using CYTELOR.Interface;

namespace CYTELOR.Runtime
{
    /// <summary>
    /// 角度测量：以center为顶点，center到header与center到tailer两条线之间的角度(度)
    /// </summary>
    public class AngleMeasurer : IAngleMeasurer
    {
        #region IAngleMeasurer

        public double Calclulate3DimensionAngle(BodyJointPosition header, BodyJointPosition center, BodyJointPosition tailer)
        {
            // Example: a shoulder at (-0.2, 0.4, 2), elbow at (-0.2, 0.1, 2) and wrist at (0.1,
            // 0.1, 2) give vectors (0, 0.3, 0) and (0.3, 0, 0), with a dot product of 0 and so 90
            // degrees.
            return CalculateAngle(header.X - center.X, header.Y - center.Y, header.Z - center.Z, tailer.X - center.X, tailer.Y - center.Y, tailer.Z - center.Z);
        }

        /// <summary>
        /// 投影到垂直于X轴的平面上的角度
        /// </summary>
        public double Calclulate3DimensionAngleAxisX(BodyJointPosition header, BodyJointPosition center, BodyJointPosition tailer)
        {
            // If a projected vector has zero length, the denominator is 0 and the cosine is NaN.
            // That happens when a point matches center on Y and Z, as the wrist in the example
            // above does. Math.Max, Math.Min and Math.Acos all pass NaN through, so the result is
            // NaN.
            return CalculateAngle(0, header.Y - center.Y, header.Z - center.Z, 0, tailer.Y - center.Y, tailer.Z - center.Z);
        }

        /// <summary>
        /// 投影到垂直于Y轴的平面上的角度
        /// </summary>
        public double Calclulate3DimensionAngleAxisY(BodyJointPosition header, BodyJointPosition center, BodyJointPosition tailer)
        {
            return CalculateAngle(header.X - center.X, 0, header.Z - center.Z, tailer.X - center.X, 0, tailer.Z - center.Z);
        }

        /// <summary>
        /// 投影到垂直于Z轴的平面上的角度
        /// </summary>
        public double Calclulate3DimensionAngleAxisZ(BodyJointPosition header, BodyJointPosition center, BodyJointPosition tailer)
        {
            return CalculateAngle(header.X - center.X, header.Y - center.Y, 0, tailer.X - center.X, tailer.Y - center.Y, 0);
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 两个向量之间的角度(度)
        /// </summary>
        private static double CalculateAngle(double ax, double ay, double az, double bx, double by, double bz)
        {
            // Taking one square root of the product of the squared lengths gives the same value as
            // multiplying the two lengths. The float coordinates are widened to double before the
            // arithmetic.
            var cosine = (ax * bx + ay * by + az * bz) / Math.Sqrt((ax * ax + ay * ay + az * az) * (bx * bx + by * by + bz * bz));
            // Clamping keeps rounding, such as a cosine of 1.0000000002 for parallel vectors, from
            // turning into NaN. A cosine of 0 gives Acos = π/2, which converts to 90 degrees.
            return Math.Acos(Math.Max(-1d, Math.Min(1d, cosine))) * 180d / Math.PI;
        }

        #endregion
    }
}
