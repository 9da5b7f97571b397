/*
 * Reads facts about the local Windows machine through the shared Instance: the hardware address of
 * the first network interface, network availability, and the services and programs registered in
 * the registry. GetInstalledService and GetInstalledProgram call the matching GetAll method, which
 * builds a fresh list on every call, then take the first case-insensitive match or return null.
 * The registry readers open keys read-only and fill plain data objects, so nothing is cached
 * between calls and every lookup rescans the registry.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace CYTELOR.Helper
{
    /// <summary>
    /// 环境管理类
    /// </summary>
    public class EnvironmentHelper
    {
        #region 静态访问

        /// <summary>
        /// 该类的单例
        /// </summary>
        public static EnvironmentHelper Instance;

        /// <summary>
        /// 类构造函数
        /// </summary>
        static EnvironmentHelper()
        {
            Instance = new EnvironmentHelper();
        }

        /// <summary>
        /// 私有构造函数
        /// </summary>
        private EnvironmentHelper()
        {
        }

        #endregion

        #region 数据结构

        /// <summary>
        /// 已安装的服务信息
        /// </summary>
        public class InstalledServiceInfomation
        {
            /// <summary>
            /// 服务名
            /// </summary>
            public string ServiceName { get; set; }
        }

        /// <summary>
        /// 已安装的程序信息
        /// </summary>
        public class InstalledProgramInfomation
        {
            /// <summary>
            /// 程序名
            /// </summary>
            public string DisplayName { get; set; }

            /// <summary>
            /// 程序版本号
            /// </summary>
            public string DisplayVersion { get; set; }

            /// <summary>
            /// 程序安装位置
            /// </summary>
            public string InstallLocation { get; set; }

            /// <summary>
            /// 程序卸载命令字符
            /// </summary>
            public string UninstallString { get; set; }

            /// <summary>
            /// 类构造函数
            /// </summary>
            /// <param name="displayName">程序名</param>
            /// <param name="displayVersion">程序版本号</param>
            /// <param name="installLocation">程序安装位置</param>
            /// <param name="uninstallString">程序卸载命令字符</param>
            public InstalledProgramInfomation(string displayName, string displayVersion, string installLocation, string uninstallString)
            {
                DisplayName = displayName;
                DisplayVersion = displayVersion;
                InstallLocation = installLocation;
                UninstallString = uninstallString;
            }
        }

        #endregion
        #region 公开方法

        /// <summary>
        /// 获取当前设备网卡适配器的物理地址
        /// </summary>
        /// <returns>取得的物理地址</returns>
        public string GetDeviceID()
        {
            // The device ID is the hyphenated hex address from GetFirstOrDefaultPhysicalAddress,
            // or null when the machine reports no interface.
            return GetFirstOrDefaultPhysicalAddress();
        }

        /// <summary>
        /// 检查是否当前设备连接网络
        /// </summary>
        /// <returns></returns>
        public bool IsNetworkAvailable()
        {
            // Returns true when at least one interface other than loopback or tunnel is up; this
            // does not prove that any remote host is reachable.
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// 获取当前环境下检查到的第一个网卡物理地址
        /// </summary>
        /// <returns></returns>
        public string GetFirstOrDefaultPhysicalAddress()
        {
            //获取机器中所有网卡
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            if (networkInterfaces != null && networkInterfaces.Length > 0)
            {
                //查询最先出现的网卡物理地址
                NetworkInterface firstNetworkAdapter = null;
                // Interfaces come in the order the operating system reports them, and only the
                // first is examined.
                firstNetworkAdapter = networkInterfaces.FirstOrDefault();
                if (firstNetworkAdapter != null)
                {
                    // BitConverter.ToString writes each byte as two uppercase hex digits joined by
                    // hyphens, so bytes 0x0A and 0xFF give "0A-FF". An interface with an empty
                    // address gives an empty string rather than null.
                    var physicalAddress = firstNetworkAdapter.GetPhysicalAddress();
                    if (physicalAddress != null)
                    {
                        //将物理地址转换为Hex字符串值
                        return BitConverter.ToString(physicalAddress.GetAddressBytes());
                    }
                }
            }
            // 空值
            return null;
        }

        /// <summary>
        /// 获取指定服务名的已安装服务详情
        /// </summary>
        /// <param name="serviceName">服务名</param>
        /// <returns></returns>
        public InstalledServiceInfomation GetInstalledService(string serviceName)
        { 
            IList<InstalledServiceInfomation> installedServiceInfomations;
            GetAllInstalledServices(out installedServiceInfomations);
            if (installedServiceInfomations != null)
            {
                foreach (var installedServiceInfomation in installedServiceInfomations)
                {
                    // Passing true ignores case, so "myservice" matches a key named "MyService".
                    // The first match in registry enumeration order is returned.
                    if (string.Compare(installedServiceInfomation.ServiceName, serviceName, true) == 0)
                    {
                        return installedServiceInfomation;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 获取当前系统已安装的服务详情
        /// </summary>
        /// <param name="installedServiceInfomations"></param>
        public void GetAllInstalledServices(out IList<InstalledServiceInfomation> installedServiceInfomations)
        {
            // The list is assigned first, so callers get an empty list rather than null when the
            // Services key cannot be opened.
            installedServiceInfomations = new List<InstalledServiceInfomation>();
            // 服务注册键的每个子键即一个已安装的服务
            using (var registryServicesKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services"))
            {
                if (registryServicesKey == null) { return; }
                // Every subkey name is taken as a service without reading any values beneath it.
                foreach (var subKeyName in registryServicesKey.GetSubKeyNames())
                {
                    installedServiceInfomations.Add(new InstalledServiceInfomation() { ServiceName = subKeyName });
                }
            }
        }

        /// <summary>
        /// 获取指定显示名称的已安装程序详情
        /// </summary>
        /// <param name="programName">程序显示名称</param>
        public InstalledProgramInfomation GetInstalledProgram(string programName)
        {
            // 获取所有安装的程序详情
            IList<InstalledProgramInfomation> installedProgramInfomations;
            GetAllInstalledPrograms(out installedProgramInfomations);
            if (installedProgramInfomations != null)
            {
                // 循环查找指定的程序详情
                IList<InstalledProgramInfomation> installedProgramInfomationsWithName = null;
                // All matches are gathered and the first is returned. When a program appears in
                // several places, scan order decides which entry wins: current user native,
                // current user Wow6432Node, local machine native, then local machine Wow6432Node.
                installedProgramInfomationsWithName = new List<InstalledProgramInfomation>();
                foreach (var installedProgramInfomation in installedProgramInfomations)
                {
                    if (string.Compare(installedProgramInfomation.DisplayName, programName, true) == 0)
                    {
                        installedProgramInfomationsWithName.Add(installedProgramInfomation);
                    }
                }
                if (installedProgramInfomationsWithName.Count > 0)
                {
                    return installedProgramInfomationsWithName.FirstOrDefault();
                }
            }
            return null;
        }
        /// <summary>
        /// 获取当前系统已安装的程序详情
        /// </summary>
        /// <param name="installedProgramInfomations"></param>
        public void GetAllInstalledPrograms(out IList<InstalledProgramInfomation> installedProgramInfomations)
        {
            installedProgramInfomations = new List<InstalledProgramInfomation>();
            var registryKeys = new List<RegistryKey>();
            // The current-user hive is scanned before the local-machine hive. Within each hive the
            // native Uninstall path comes before the Wow6432Node one, and this order decides which
            // duplicate GetInstalledProgram returns.
            registryKeys.Add(Registry.CurrentUser);
            registryKeys.Add(Registry.LocalMachine);
            var subKeyStrings = new string[] {
                "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall",
                "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall" }; //64位系统上32位程序的路径
            // 循环根注册键
            foreach (var registryKey in registryKeys)
            {
                if (registryKey == null) { continue; }
                // 循环子键
                foreach (var subKeyString in subKeyStrings)
                {
                    var registryKnownKey = registryKey.OpenSubKey(subKeyString);
                    // A path that does not exist in a hive is skipped rather than treated as an
                    // error.
                    if (registryKnownKey == null) { continue; }
                    var subKeyNames = registryKnownKey.GetSubKeyNames();
                    if (subKeyNames == null) { continue; }
                    // 循环子键，查询所有安装信息
                    foreach (var subKeyName in subKeyNames)
                    {
                        //获取指定子键
                        var registryUnknownKey = registryKnownKey.OpenSubKey(subKeyName);
                        if (registryUnknownKey != null)
                        {
                            //获取子键值
                            object displayNameObject = null;
                            object displayVersionObject = null;
                            object installLocationObject = null;
                            object uninstallStringObject = null;
                            //获取子键属性信息
                            displayNameObject = registryUnknownKey.GetValue("DisplayName");
                            displayVersionObject = registryUnknownKey.GetValue("DisplayVersion");
                            installLocationObject = registryUnknownKey.GetValue("InstallLocation");
                            uninstallStringObject = registryUnknownKey.GetValue("UninstallString");
                            // All four values are read before Close, so each entry's handle is
                            // released right away instead of being held for the whole scan.
                            registryUnknownKey.Close();
                            // Entries without a non-empty DisplayName are left out, so every
                            // returned item has a name. Missing version, location or uninstall
                            // values become empty strings, never null.
                            if (displayNameObject != null && !string.IsNullOrEmpty(displayNameObject.ToString()))
                            {
                                //组装新信息
                                installedProgramInfomations.Add(new InstalledProgramInfomation(
                                    displayNameObject.ToString(),
                                    displayVersionObject == null ? string.Empty : displayVersionObject.ToString(),
                                    installLocationObject == null ? string.Empty : installLocationObject.ToString(),
                                    uninstallStringObject == null ? string.Empty : uninstallStringObject.ToString()));
                            }
                        }
                    }
                    // The Uninstall key is closed once its subkeys are walked. The root hives are
                    // static registry objects and are not closed.
                    registryKnownKey.Close();
                }
            }
        }
        #endregion
    }
}
