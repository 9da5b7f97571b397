/*
 * Hosts a page with two tab-like buttons that switch a frame between a sign-in form and a
 * registration form. Both forms are built once in the constructor with the same arguments and are
 * reused on every switch, so both report to the same user holder. When loaded, the page opens on
 * the sign-in form, and the active tab is drawn larger and in the brighter color.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using CYTELOR.Basic;
using CYTELOR.Interface;
using CYTELOR.Entity;
using CYTELOR.Scenes.DefaultScene.Pages.AnimationControl;

namespace CYTELOR.Scenes.DefaultScene.Pages
{
    /// <summary>
    /// RegistrationPage.xaml 的交互逻辑
    /// </summary>
    public partial class RegistrationPage : NTBaseControl
    {
        /// <summary>
        /// Sets the text color of the selected tab; _normalColor is the grey used for the
        /// unselected one.
        /// </summary>
        private Color _hoverColor = Color.FromRgb(255, 255, 255);
        private Color _normalColor = Color.FromRgb(170, 170, 170);

        private LoginControl _loginControl = null;
        private RegistControl _registControl = null;

        private IScene _scene = null;
        private NTAppRegist _appRegist = null;
        private NTAppSetting _appSetting = null;
        private IDetectionUser _detectionUser = null;
        private IWorkspaceRuntime _workspaceRuntime = null;
        private ISceneDetectionUserHolder _detectionUserHolder = null;

        public RegistrationPage(IScene scene, NTAppRegist appRegist, NTAppSetting appSetting,
            IDetectionUser detectionUser, IWorkspaceRuntime workspaceRuntime,
            ISceneDetectionUserHolder detectionUserHolder)
            : base(workspaceRuntime)
        {
            InitializeComponent();

            _scene = scene;
            _appRegist = appRegist;
            _appSetting = appSetting;
            _detectionUser = detectionUser;
            _workspaceRuntime = workspaceRuntime;
            _detectionUserHolder = detectionUserHolder;

            // Each form is created once and kept, so switching back shows the same instance with
            // what was typed still in it.
            _loginControl = new LoginControl(scene, appRegist, appSetting, detectionUser, workspaceRuntime,
                detectionUserHolder);
            _registControl = new RegistControl(scene, appRegist, appSetting, detectionUser, workspaceRuntime,
                detectionUserHolder);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Each Loaded event resets the page to the sign-in tab, whichever tab was showing
            // before.
            Registration_SwitchToLoginPage(sender, e);
        }

        private void btnSwitchLogin_Click(object sender, RoutedEventArgs e)
        {
            Registration_SwitchToLoginPage(sender, e);
        }

        private void btnSwitchRegist_Click(object sender, RoutedEventArgs e)
        {
            Registration_SwitchToRegistPage(sender, e);
        }

        /// <summary>
        /// Gives the selected tab size 20 and _hoverColor, and the other size 16 and _normalColor.
        /// A new brush is created on every switch.
        /// </summary>
        private void Registration_SwitchToLoginPage(object sender, RoutedEventArgs e)
        {
            btnSwitchLogin.FontSize = 20;
            btnSwitchLogin.Foreground = new SolidColorBrush(_hoverColor);
            btnSwitchRegist.FontSize = 16;
            btnSwitchRegist.Foreground = new SolidColorBrush(_normalColor);

            if (_loginControl != null)
            {
                // Navigating to an object puts that control into the frame as its content instead
                // of loading a URI.
                inputFrame.Navigate(_loginControl);
            }
        }

        private void Registration_SwitchToRegistPage(object sender, RoutedEventArgs e)
        {
            btnSwitchLogin.FontSize = 16;
            btnSwitchLogin.Foreground = new SolidColorBrush(_normalColor);
            btnSwitchRegist.FontSize = 20;
            btnSwitchRegist.Foreground = new SolidColorBrush(_hoverColor);

            if (_registControl != null)
            {
                inputFrame.Navigate(_registControl);
            }
        }

        #region Methods

        #region Methods 2017-07-30  资源管理对象发生变化时

        /// <summary>
        /// 资源管理对象发生变化时
        /// </summary>
        /// <param name="resourceManager">对应本次应用的资源管理对象</param>
        public override void OnNotifiedWhenResourceManagerChanged(IResourceManager resourceManager)
        {
            base.OnNotifiedWhenResourceManagerChanged(resourceManager);

            if (resourceManager != null)
            {
                // Invoke moves the text updates onto the UI thread and blocks until they finish,
                // so callers on other threads can use this notification.
                base.Dispatcher.Invoke(() =>
                {
                    btnSwitchLogin.Content = resourceManager[NTResourceIDS.LOGIN_BTN_LOGIN];
                    btnSwitchRegist.Content = resourceManager[NTResourceIDS.LOGIN_BTN_REGIST];
                });
            }
        }

        #endregion

        #endregion
    }
}
