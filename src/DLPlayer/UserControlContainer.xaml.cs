/*
 * Hosts a single page at a time in LayoutRoot; the static SwitchControl swaps the page shown by
 * the application's root visual.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace DLPlayer
{
    public partial class UserControlContainer : UserControl
    {
        public UserControlContainer()
        {
            InitializeComponent();
        }

        private void DoSwitchControl(UserControl newControl)
        {
            // Full screen is left only when running out of browser, before the page is replaced.
            if (Application.Current.IsRunningOutOfBrowser)
            {
                if (Application.Current.Host.Content.IsFullScreen == true)
                {
                    Application.Current.Host.Content.IsFullScreen = false;
                }
            }

            LayoutRoot.Children.Clear();
            // Passing null just empties the container. Otherwise the container takes the new
            // page's size.
            if (newControl != null)
            {
                this.Height = newControl.Height;
                this.Width  = newControl.Width;
                LayoutRoot.Children.Add(newControl);
            }
        }

        public static void SwitchControl(UserControl newControl)
        {
            // Nothing happens if the root visual is not a UserControlContainer.
            var container = Application.Current.RootVisual as UserControlContainer;
            if (container != null)
            {
                container.DoSwitchControl(newControl);
            }
        }
    }
}
