/*
 * The default scene keeps the app registration, app settings and workspace runtime passed to its
 * constructor. It also holds the detection user set through SetDetectionUser, and hands all of
 * these to each RegistrationPage it creates.
 */
using CYTELOR.Entity;
using CYTELOR.Interface;
using CYTELOR.Scenes.DefaultScene.Pages;

namespace CYTELOR.Scenes.DefaultScene
{
    /// <summary>
    /// 缺省场景插件：场景本身，保存登录的检测用户，并创建登录注册页面
    /// </summary>
    public class DefaultScenePlugin : IScene, ISceneDetectionUserHolder
    {
        #region 字段与属性

        private NTAppRegist _appRegist = null;
        private NTAppSetting _appSetting = null;
        private IWorkspaceRuntime _workspaceRuntime = null;

        /// <summary>
        /// 场景名称
        /// </summary>
        public string Name
        {
            get { return "DefaultScene"; }
        }

        /// <summary>
        /// 当前登录的检测用户
        /// </summary>
        public IDetectionUser DetectionUser { get; private set; }

        #endregion

        #region 构造函数

        public DefaultScenePlugin(NTAppRegist appRegist, NTAppSetting appSetting, IWorkspaceRuntime workspaceRuntime)
        {
            _appRegist = appRegist;
            _appSetting = appSetting;
            _workspaceRuntime = workspaceRuntime;
        }

        #endregion

        #region 公共方法

        public void SetDetectionUser(IDetectionUser detectionUser)
        {
            DetectionUser = detectionUser;
        }

        /// <summary>
        /// 创建登录注册页面
        /// </summary>
        public RegistrationPage CreateRegistrationPage()
        {
            // The plugin is passed twice, in two argument positions, and DetectionUser is read at
            // this moment, so it is null if SetDetectionUser has not been called yet.
            return new RegistrationPage(this, _appRegist, _appSetting, DetectionUser, _workspaceRuntime, this);
        }

        #endregion
    }
}
