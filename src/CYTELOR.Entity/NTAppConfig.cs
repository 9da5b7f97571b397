/*
 * Static helpers for application settings. They return the assembly version through an out
 * parameter and fetch the device ID from EnvironmentHelper. They also build the path of the ad
 * cache folder under the program's base directory.
 */
using System;
using System.IO;
using System.Reflection;

using CYTELOR.Helper;

namespace CYTELOR.Entity
{
    /// <summary>
    /// 应用程序配置
    /// </summary>
    public static class NTAppConfig
    {
        #region 公共方法

        /// <summary>
        /// 应用程序版本号
        /// </summary>
        public static void GetVersion(out string version)
        {
            // GetEntryAssembly returns null when the process was started from unmanaged code, and
            // in that case the assembly running this code is used instead.
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            version = assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// 设备ID(网卡物理地址)
        /// </summary>
        public static void GetDeviceID(out string deviceID)
        {
            deviceID = EnvironmentHelper.Instance.GetDeviceID();
        }

        /// <summary>
        /// 广告文件缓存目录(应用程序目录下)
        /// </summary>
        public static string GetAppAdFilesRootPath()
        {
            // Only the path is built; the folder is neither created nor checked for existence.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AdFiles");
        }

        #endregion
    }
}
