/*
 * Resource IDs passed to the resource manager's text indexer. Each constant's value equals its
 * name.
 */
namespace CYTELOR.Entity
{
    /// <summary>
    /// 应用程序公共资源ID
    /// </summary>
    public static class NTResourceIDS
    {
        public const string LOGIN_BTN_LOGIN = "LOGIN_BTN_LOGIN";
        public const string LOGIN_BTN_REGIST = "LOGIN_BTN_REGIST";
        public const string APP_BTN_CANCEL = "APP_BTN_CANCEL";
    }
}
