namespace CYTELOR.Entity
{
    /// <summary>
    /// 检测动作组
    /// </summary>
    public class NTActionGroup
    {
        /// <summary>
        /// Only the code is kept; the group carries no other fields.
        /// </summary>
        public string Code { get; set; }
    }

    /// <summary>
    /// 检测动作
    /// </summary>
    public class NTActionInfo
    {
        public string Code { get; set; }
    }
}
