/*
 * Runs a sign-in form that looks up an existing tester by name and phone through the workspace's
 * network service. The OK button, or Enter in either text box, trims and checks both inputs and
 * sends them as a key/value query. A found user goes to the scene's user holder; otherwise a
 * message appears under the form. Cancel passes null to the same holder. When the form sits in a
 * window opened with ShowDialog, either outcome closes that window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using CYTELOR.Basic;
using CYTELOR.Interface;
using CYTELOR.Entity;

namespace CYTELOR.Scenes.DefaultScene.Pages.AnimationControl
{
    /// <summary>
    /// LoginControl.xaml 的交互逻辑
    /// </summary>
    public partial class LoginControl : NTBaseControl
    {
        private IScene _scene = null;
        private NTAppRegist _appRegist = null;
        private NTAppSetting _appSetting = null;
        private IDetectionUser _detectionUser = null;
        private IWorkspaceRuntime _workspaceRuntime = null;
        private ISceneDetectionUserHolder _sceneDetectionUserHolder = null;

        public LoginControl(IScene scene, NTAppRegist appRegist, NTAppSetting appSetting,
            IDetectionUser detectionUser, IWorkspaceRuntime workspaceRuntime,
            ISceneDetectionUserHolder sceneDetectionUserHolder)
            : base(workspaceRuntime)
        {
            InitializeComponent();

            _scene = scene;
            _appRegist = appRegist;
            _appSetting = appSetting;
            _detectionUser = detectionUser;
            _workspaceRuntime = workspaceRuntime;
            _sceneDetectionUserHolder = sceneDetectionUserHolder;
        }

        /// <summary>
        /// Gives the holder the user or null, then closes the host window only if it was opened
        /// with ShowDialog. WPF allows DialogResult only on such windows, so the owner and
        /// modal-thread checks guard the assignment. The result is true for both sign-in and
        /// cancel.
        /// </summary>
        private void SignInUser(IDetectionUser detectionUser)
        {
            if (_sceneDetectionUserHolder != null)
            {
                _sceneDetectionUserHolder.SetDetectionUser(detectionUser);
            }

            // 弹出模式
            Window window = Window.GetWindow(this);
            if (window != null && window.Owner != null && System.Windows.Interop.ComponentDispatcher.IsThreadModal)
            {
                window.DialogResult = true;
            }
        }

        private void tbxName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Raising Click on btnOK makes Enter run the same validation and query as a mouse
                // click on the button.
                btnOK.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, btnOK));
            }
        }

        private void tbxPhone_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnOK.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, btnOK));
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Trimming means a field holding only spaces counts as empty, so it gets focus and
            // nothing is sent.
            string realName = tbxName.Text.Trim();
            string phone = tbxPhone.Text.Trim();

            if (string.IsNullOrEmpty(realName))
            {
                tbxName.Focus();
                return;
            }
            if (string.IsNullOrEmpty(phone))
            {
                tbxPhone.Focus();
                return;
            }

            // The previous message is hidden before each attempt and shown again only when no user
            // comes back.
            tbxMessage.Visibility = Visibility.Hidden;
            string message = null;
            // With no runtime or no network service, the click ends here, leaving the message
            // hidden.
            if (_workspaceRuntime != null)
            {
                INetService netService = _workspaceRuntime.NetService;
                if (netService != null)
                {
                    IDetectionUser detectionUser = null;
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("realName", realName);
                    dic.Add("phone", phone);
                    // The keys realName and phone form the lookup. The returned user, not the
                    // boolean, decides between signing in and showing a message.
                    bool result = netService.QueryTesterInfoByUserKeyDatas(dic, _scene, out detectionUser, out message);
                    if (detectionUser != null)
                    {
                        SignInUser(detectionUser);
                    }
                    else
                    {
                        // If the call succeeded but found nobody and gave no text, the localized
                        // user-not-exist text is shown. For example, result true with message null
                        // shows that text, while result false shows whatever message the service
                        // returned.
                        if (result && string.IsNullOrEmpty(message))
                        {
                            if (_workspaceRuntime != null && _workspaceRuntime.ResourceManager != null)
                            {
                                message = _workspaceRuntime.ResourceManager[SceneResourceIDS.SCENE_MESSAGE_USERNOTEXIST];
                            }
                        }

                        tbxMessage.Text = message;
                        tbxMessage.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            SignInUser(null);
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
                // Invoke runs the updates on the control's UI thread and waits for them, so this
                // notification may come from another thread.
                base.Dispatcher.Invoke(() =>
                {
                    btnOK.Content = resourceManager[NTResourceIDS.LOGIN_BTN_LOGIN];
                    btnCancel.Content = resourceManager[NTResourceIDS.APP_BTN_CANCEL];

                    tbkName.Text = resourceManager[SceneResourceIDS.SCENE_USER_NAME];
                    tbkPhone.Text = resourceManager[SceneResourceIDS.SCENE_USER_PHONE];
                });
            }
        }

        #endregion

        #endregion
    }
}
