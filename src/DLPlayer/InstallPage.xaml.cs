/*
 * Lets the user install the application: the button is enabled on load only while it is not
 * installed, is disabled on click, and any install error is ignored.
 */
using System.Windows;
using System.Windows.Controls;

namespace DLPlayer
{
    public partial class InstallPage : UserControl
    {
        public InstallPage()
        {
            InitializeComponent();
            InitInstallPage();
        }
        private void InitInstallPage()
        {
            Loaded += InstallPage_Loaded;
            btnInstall.Click += btnInstall_Click;
        }

        private void InstallPage_Loaded(object sender, RoutedEventArgs e)
        {
            btnInstall.IsEnabled = (Application.Current.InstallState == InstallState.NotInstalled);
        }

        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled before Install, so a second click cannot start another
            // install.
            btnInstall.IsEnabled = false;
            if (Application.Current.InstallState == InstallState.NotInstalled)
            {
                try
                {
                    Application.Current.Install();
                }
                catch
                {
                }
            }
        }
    }
}
