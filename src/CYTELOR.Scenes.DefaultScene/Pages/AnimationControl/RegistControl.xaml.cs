/*
 * Runs a registration form that creates a new tester record through the workspace's network
 * service. The OK button checks name, card ID, birthday, gender and phone in that order, packs
 * them into a key/value map and passes it to the service. A returned user goes to the scene's user
 * holder; otherwise the service message is shown. Cancel passes null to the holder instead. In a
 * window opened with ShowDialog, either outcome closes the window. On load, the registered shop's
 * address fills tbkShop, and labels follow the resource manager.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using CYTELOR.Interface;
using CYTELOR.Entity;
using CYTELOR.Basic;

namespace CYTELOR.Scenes.DefaultScene.Pages.AnimationControl
{
    /// <summary>
    /// RegistControl.xaml 的交互逻辑
    /// </summary>
    public partial class RegistControl : NTBaseControl
    {
        private IScene _scene = null;
        private NTAppRegist _appRegist = null;
        private NTAppSetting _appSetting = null;
        private IDetectionUser _detectionUser = null;
        private IWorkspaceRuntime _workspaceRuntime = null;
        private ISceneDetectionUserHolder _sceneDetectionUserHolder = null;

        public RegistControl(IScene scene, NTAppRegist appRegist, NTAppSetting appSetting,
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
        /// Leaves tbkShop as it is when there is no registration info or no shop.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_appRegist != null)
            {
                if (_appRegist.RegisterShop != null)
                {
                    tbkShop.Text = _appRegist.RegisterShop.Address;
                }
            }
        }

        /// <summary>
        /// Works like the hand-off in the sign-in form: the holder gets the user or null. A window
        /// opened with ShowDialog is closed with result true, which WPF permits only for such
        /// windows.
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

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string realName = tbxName.Text.Trim();
            string cardID = tbxCardID.Text.Trim();
            DateTime? birthday = dpkBirthday.SelectedDate;
            bool isMan = ckxGenderMan.IsChecked == true;
            bool isWoman = ckxGenderWoman.IsChecked == true;
            string phone = tbxPhone.Text.Trim();

            // Checks stop at the first missing field and focus it. For example, a filled name with
            // a blank card ID focuses tbxCardID, and the birthday is never checked.
            if (string.IsNullOrEmpty(realName))
            {
                tbxName.Focus();
                return;
            }
            if (string.IsNullOrEmpty(cardID))
            {
                tbxCardID.Focus();
                return;
            }
            if (birthday == null)
            {
                dpkBirthday.Focus();
                return;
            }
            // With neither gender box checked, the click returns without moving focus or showing a
            // message.
            if (!isMan && !isWoman)
            {
                return;
            }
            if (string.IsNullOrEmpty(phone))
            {
                tbxPhone.Focus();
                return;
            }

            // The old message is hidden first and shown again only on failure. With no runtime or
            // no network service, nothing more happens.
            tbxMessage.Visibility = Visibility.Hidden;
            string message = null;
            if (_workspaceRuntime != null)
            {
                INetService netService = _workspaceRuntime.NetService;
                if (netService != null)
                {
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    dic.Add("realName", realName);
                    // Gender is sent as one of two fixed strings, picked by which box is checked.
                    dic.Add("gender", (isMan ? "男" : (isWoman ? "女" : "")));
                    // Only the date part is used, so any time on the picker's value is dropped.
                    // The text has a four-digit year and two-digit month and day, separated by
                    // hyphens.
                    dic.Add("birthday", birthday.Value.Date.ToString("yyyy-MM-dd"));
                    dic.Add("cardID", cardID);
                    dic.Add("phone", phone);

                    IDetectionUser detectionUser = null;
                    // The returned user, not a status value, decides the outcome. On failure, the
                    // service message is shown as given, even when it is empty.
                    netService.RegistTester(dic, _scene, out detectionUser, out message);
                    if (detectionUser != null)
                    {
                        SignInUser(detectionUser);
                    }
                    else
                    {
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

        /// <summary>
        /// Clearing the other box makes the two boxes act as a single choice. Setting IsChecked to
        /// false raises Unchecked, not Checked, so the two handlers do not call each other in a
        /// loop. The IsLoaded check skips this while the control is still being built.
        /// </summary>
        private void ckxGenderMan_Checked(object sender, RoutedEventArgs e)
        {
            if (this.IsLoaded)
            {
                if (ckxGenderWoman != null)
                {
                    ckxGenderWoman.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Does the same as the handler above, for the female box.
        /// </summary>
        private void ckxGenderWoman_Checked(object sender, RoutedEventArgs e)
        {
            if (this.IsLoaded)
            {
                if (ckxGenderMan != null)
                {
                    ckxGenderMan.IsChecked = false;
                }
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

            // Unlike the sign-in form, this writes straight to the controls without a dispatcher,
            // so the caller must already be on the UI thread.
            if (resourceManager != null)
            {
                btnOK.Content = resourceManager[NTResourceIDS.LOGIN_BTN_REGIST];
                btnCancel.Content = resourceManager[NTResourceIDS.APP_BTN_CANCEL];

                tbkName.Text = resourceManager[SceneResourceIDS.SCENE_USER_NAME];
                tbkCardID.Text = resourceManager[SceneResourceIDS.SCENE_USER_CARDID];
                tbkBirthDate.Text = resourceManager[SceneResourceIDS.SCENE_USER_BIRTHDATE];
                tbkPhone.Text = resourceManager[SceneResourceIDS.SCENE_USER_PHONE];
                tbkAddress.Text = resourceManager[SceneResourceIDS.SCENE_USER_ADDRESS];
                tbkGender.Text = resourceManager[SceneResourceIDS.SCENE_USER_GENDER];

                ckxGenderMan.Content = resourceManager[SceneResourceIDS.SCENE_USER_GENDER_MAN];
                ckxGenderWoman.Content = resourceManager[SceneResourceIDS.SCENE_USER_GENDER_WOMAN];
            }
        }

        #endregion

        #endregion

    }
}
