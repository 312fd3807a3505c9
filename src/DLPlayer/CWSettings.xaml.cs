/*
 * Settings dialog that holds the two check boxes shared with CWPlayerSettings and also shows
 * update status and lets the user start an update. Its static helpers load check-box state from
 * the settings store and write it back for both dialogs. On load it subscribes to the shared
 * update checker's StatusChanged event and starts a check; each status change re-renders the
 * status text and update button, and Unloaded removes the subscription.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;

namespace DLPlayer
{
    public partial class CWSettings : ChildWindow
    {
        private IsolatedStorageSettings appSettings;
        private bool can_change_wmv_to_wswmv;

        public CWSettings()
        {
            InitializeComponent();
            InitCWSettings();
        }
        private void InitCWSettings()
        {
            Loaded += new RoutedEventHandler(CWSettings_Loaded);
            Unloaded += new RoutedEventHandler(CWSettings_Unloaded);
        }

        /// <summary>
        /// Decides whether the rename box is shown, then sets each box from its stored text. Any
        /// failure, such as a stored value that is not a string or text that bool.Parse rejects, is
        /// swallowed and leaves the remaining boxes in their XAML state.
        /// </summary>
        public static void InitSettingControls(ref IsolatedStorageSettings is_setting, ref bool can_rename_wmv, CheckBox cb_player_full_screen, CheckBox cb_rename_wmv)
        {
            Features features = new Features();
            can_rename_wmv = features.AcceptWmvPyv && features.CanChangeWmvToWswmv;
            cb_rename_wmv.Visibility = can_rename_wmv ? Visibility.Visible : Visibility.Collapsed;

            is_setting = Garteria.AppSettings.GetSettings();
            try
            {
                cb_player_full_screen.IsChecked = bool.Parse(is_setting[Garteria.AppSettings.keyPlayerFullScreen] as string);
                if (can_rename_wmv)
                    cb_rename_wmv.IsChecked = bool.Parse(is_setting[Garteria.AppSettings.keyRenameWmv] as string);
            }
            catch { }
        }

        /// <summary>
        /// IsChecked is stored as its text, "True" or "False" for a checked or unchecked box, which
        /// is the form InitSettingControls parses back. The rename key is written only when its box
        /// can show. Any exception, including one from Save, shows a message and returns false so
        /// the caller keeps the dialog open.
        /// </summary>
        public static bool ApplySettings(ref IsolatedStorageSettings is_setting, ref bool can_rename_wmv, CheckBox cb_player_full_screen, CheckBox cb_rename_wmv)
        {
            try
            {
                is_setting[Garteria.AppSettings.keyPlayerFullScreen] = cb_player_full_screen.IsChecked.ToString();
                if (can_rename_wmv)
                    is_setting[Garteria.AppSettings.keyRenameWmv] = cb_rename_wmv.IsChecked.ToString();

                is_setting.Save();
                return true;
            }
            catch
            {
                string str_message = AppDL.ui_culture_is_ja ? "設定が保存できませんでした" : "Failed in saving settings.";
                MessageBox.Show(str_message, Application.Current.MainWindow.Title, MessageBoxButton.OK);
            }
            return false;
        }

        public static string GetAppVerString()
        {
            Version app_ver = AppDL.update_check.ver_application;
            var est_ver = app_ver.Revision == 0 ? new Version(app_ver.Major, app_ver.Minor, app_ver.Build) : app_ver;
            return est_ver.ToString();
        }

        /// <summary>
        /// Builds a suffix for the version text from the host the app was loaded from: a fixed
        /// label for a test host, the scheme plus "-staging" for a staging host, or " (https)" over
        /// HTTPS only while Shift is held. Otherwise it returns null, which concatenates as
        /// nothing.
        /// </summary>
        private string GetExtraAppInfo()
        {
            string scheme = Application.Current.Host.Source.Scheme;

            bool test_addr_worker = Application.Current.Host.Source.Host.IndexOf("203.0.113.10") >= 0;
            bool test_addr_staging = Application.Current.Host.Source.Host.IndexOf("player-staging") >= 0;

            if (test_addr_worker)
                return " (検証版)";
            if (test_addr_staging)
                return " (" + scheme + "-staging" + ")";

            if (scheme == Uri.UriSchemeHttps && (Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                return " (https)";
            return null;
        }

        private void CWSettings_Loaded(object sender, RoutedEventArgs e)
        {
            InitSettingControls(ref appSettings, ref can_change_wmv_to_wswmv, CBPlayerFullScreen, CBRenameWmv);
            BtnUpdate.Click += new RoutedEventHandler(BtnUpdate_Click);

            // Shows the status already known, before the check started below reports anything.
            UpdateControls();
            TBVersion.Text += GetAppVerString() + GetExtraAppInfo();

            // Update check
            AppDL.update_check.StatusChanged += new RoutedEventHandler(UpdateCheck_StatusChanged);
            // The handler is attached before StartCheck, so a status change raised by the check is
            // not missed.
            AppDL.update_check.StartCheck();
        }

        private void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            bool is_ja = AppDL.ui_culture_is_ja;
            string message = is_ja ? "更新を開始します" + Environment.NewLine + "結果についてはあとで通知されます" : "Begin update." + Environment.NewLine + "The result will be informed later.";
            // Only OK starts the update, and its outcome arrives later through StatusChanged.
            MessageBoxResult result = MessageBox.Show(message, Application.Current.MainWindow.Title, MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                AppDL.update_check.StartUpdate();
            }
        }

        private void CWSettings_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate over the same method and target compares equal, so this removes the
            // handler added on Loaded and the shared checker stops calling into this dialog.
            AppDL.update_check.StatusChanged -= new RoutedEventHandler(UpdateCheck_StatusChanged);
        }

        void UpdateCheck_StatusChanged(object sender, RoutedEventArgs e)
        {
            // UpdateControls touches controls, so it is queued through SmartDispatcher instead of
            // being run on whatever thread raised the event.
            System.Windows.Threading.SmartDispatcher.BeginInvoke(() =>
            {
                UpdateControls();
            });
        }

        private void UpdateControls()
        {
            bool is_ja = AppDL.ui_culture_is_ja;

            UpdateCheck check = AppDL.update_check;
            string status_string = "";
            bool enable_btn_update = false;
            // The update button is shown and enabled only for UpdateExists and UpdateNeeded. A
            // status not listed here leaves the text empty and the button hidden.
            switch (check.status)
            {
                case UpdateCheck.Status.Unknown:
                    status_string = is_ja ? "更新があるか確認できません" : "Cannot check for update.";
                    break;
                case UpdateCheck.Status.Checking:
                    status_string = is_ja ? "更新があるか確認しています" : "Checking for update.";
                    break;
                case UpdateCheck.Status.Updating:
                    status_string = is_ja ? "更新しています" : "Updating...";
                    break;
                case UpdateCheck.Status.UpdateSucceded:
                    status_string = is_ja ? "更新を完了するため再起動が必要です" : "Need to restart application for completing update.";
                    break;
                case UpdateCheck.Status.UpdateFailed:
                    status_string = is_ja ? "更新ができません" : "Cannot update.";
                    break;
                case UpdateCheck.Status.NoUpdate:
                    status_string = is_ja ? "更新はありません" : "No update available.";
                    break;
                case UpdateCheck.Status.UpdateExists:
                    status_string = is_ja ? "更新があります" : "Update available.";
                    enable_btn_update = true;
                    break;
                case UpdateCheck.Status.UpdateNeeded:
                    status_string = is_ja ? "重要な更新があります" : "Improtant update available.";
                    enable_btn_update = true;
                    break;
            }

            TBUpdateStatus.Text = status_string;
            BtnUpdate.IsEnabled = enable_btn_update;
            BtnUpdate.Visibility = enable_btn_update ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (ApplySettings(ref appSettings, ref can_change_wmv_to_wswmv, CBPlayerFullScreen, CBRenameWmv))
                DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
