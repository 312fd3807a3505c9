/*
 * Dialog for the player's full-screen setting and, when the feature flags allow it, the rename-wmv
 * option. It reuses the static helpers of CWSettings to fill the check boxes on load and to save
 * them on OK, and it appends the application version to TBVersion.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;

namespace DLPlayer
{
    public partial class CWPlayerSettings : ChildWindow
    {
        /// <summary>
        /// Both fields are filled by InitSettingControls on Loaded and read back by ApplySettings,
        /// so the OK button relies on Loaded having run.
        /// </summary>
        private IsolatedStorageSettings appSettings;
        private bool can_change_wmv_to_wswmv;

        public CWPlayerSettings()
        {
            InitializeComponent();
            InitCWPlayerSettings();
        }
        private void InitCWPlayerSettings()
        {
            Loaded += new RoutedEventHandler(CWPlayerSettings_Loaded);
            Unloaded += new RoutedEventHandler(CWPlayerSettings_Unloaded);
        }

        private void CWPlayerSettings_Loaded(object sender, RoutedEventArgs e)
        {
            CWSettings.InitSettingControls(ref appSettings, ref can_change_wmv_to_wswmv, CBPlayerFullScreen, CBRenameWmv);

            TBVersion.Text += CWSettings.GetAppVerString();
        }

        private void CWPlayerSettings_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog stays open when saving fails: setting DialogResult, even to false, closes
            // it, and ApplySettings returns false after showing an error message.
            if (CWSettings.ApplySettings(ref appSettings, ref can_change_wmv_to_wswmv, CBPlayerFullScreen, CBRenameWmv))
                DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
