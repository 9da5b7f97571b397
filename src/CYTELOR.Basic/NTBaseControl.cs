/*
 * A WPF UserControl base that registers itself as an observer of the workspace's resource manager
 * when it is constructed. Derived controls override OnNotifiedWhenResourceManagerChanged to react,
 * since the base version does nothing. With a null runtime or a null manager nothing is
 * registered, and no notification reaches the control.
 */
using System.Windows.Controls;

using CYTELOR.Interface;

namespace CYTELOR.Basic
{
    /// <summary>
    /// 页面控件基类：作为工作区资源管理对象的观察者
    /// </summary>
    public class NTBaseControl : UserControl, IResourceManagerObserver
    {
        #region 构造函数

        /// <summary>
        /// 类构造函数，向工作区的资源管理对象注册为观察者
        /// </summary>
        /// <param name="workspaceRuntime">工作区运行时</param>
        public NTBaseControl(IWorkspaceRuntime workspaceRuntime)
        {
            if (workspaceRuntime != null && workspaceRuntime.ResourceManager != null)
            {
                workspaceRuntime.ResourceManager.RegistOneObserver(this);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// 资源管理对象发生变化时
        /// </summary>
        /// <param name="resourceManager">对应本次应用的资源管理对象</param>
        public virtual void OnNotifiedWhenResourceManagerChanged(IResourceManager resourceManager)
        {
        }

        #endregion
    }
}
