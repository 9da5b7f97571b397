/*
 * Reads one appSettings entry from the configuration file of whichever assembly called ReadConfig,
 * which may not be the running executable, and converts it with a parser the caller supplies. The
 * static constructor creates the singleton Instance, so callers use
 * AssemblyConfigHelper.Instance.ReadConfig and never construct the class. A missing section, a
 * missing key or an empty value all give back the supplied default.
 */
using System;
using System.Configuration;
using System.Reflection;

namespace CYTELOR.Helper
{
    /// <summary>
    /// 程序集配置文件帮助类
    /// </summary>
    public class AssemblyConfigHelper
    {
        #region 静态访问

        /// <summary>
        /// 该类的单例
        /// </summary>
        public static AssemblyConfigHelper Instance;

        /// <summary>
        /// 类构造函数
        /// </summary>
        static AssemblyConfigHelper()
        {
            Instance = new AssemblyConfigHelper();
        }
        /// <summary>
        /// 私有构造函数
        /// </summary>
        private AssemblyConfigHelper()
        {
        }

        #endregion

        #region 公共方法

        /// <summary>
        /// 读取程序集文件配置值
        /// </summary>
        /// <typeparam name="T">配置值类型</typeparam>
        /// <param name="defaultValue">配置值默认值</param>
        /// <param name="configKeyName">配置键名称</param>
        /// <param name="configValueParser">将配置键值转换为指定类型的函数委托</param>
        /// <returns></returns>
        public T ReadConfig<T>(T defaultValue, string configKeyName, Func<string, T> configValueParser)
        {
            //参数检查
            if (string.IsNullOrEmpty(configKeyName)) { throw new ArgumentNullException("configKeyName"); }
            if (configValueParser == null) { throw new ArgumentNullException("configValueParser"); }

            //打开程序集配置文件遍历对比
            var assemblyLocation = Assembly.GetCallingAssembly().Location;
            var configSection = ConfigurationManager.OpenExeConfiguration(assemblyLocation);
            if (configSection != null)
            {
                var configSetting = configSection.AppSettings.Settings[configKeyName];
                var configValue = configSetting == null ? null : configSetting.Value;
                if (!string.IsNullOrEmpty(configValue))
                {
                    // Parser exceptions are not caught and reach the caller. For example,
                    // ReadConfig(30, "Timeout", int.Parse) returns 45 when the stored value is
                    // "45" but throws FormatException when it is "abc".
                    return configValueParser.Invoke(configValue);
                }
            }
            return defaultValue;
        }

        #endregion
    }
}
