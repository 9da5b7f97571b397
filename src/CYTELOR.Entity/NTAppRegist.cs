namespace CYTELOR.Entity
{
    /// <summary>
    /// 应用程序
    /// </summary>
    public class NTApplication
    {
        /// <summary>
        /// 应用程序注册信息
        /// </summary>
        public NTAppRegist AppRegist { get; set; }
    }

    /// <summary>
    /// 应用程序注册信息
    /// </summary>
    public class NTAppRegist
    {
        /// <summary>
        /// 注册的门店
        /// </summary>
        public NTShop RegisterShop { get; set; }
    }

    /// <summary>
    /// 门店
    /// </summary>
    public class NTShop
    {
        /// <summary>
        /// Shop recorded at registration. Every field is a plain string with no checks, so any of
        /// them may be null.
        /// </summary>
        public string ID { get; set; }

        public string Name { get; set; }

        public string Address { get; set; }
    }

    /// <summary>
    /// 应用程序设置
    /// </summary>
    public class NTAppSetting
    {
    }
}
