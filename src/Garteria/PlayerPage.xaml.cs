/*
 * Code-behind for the player page: it gives the player its info text block and an HTML host suited
 * to where the app runs, and hides those elements once loaded. Out of browser only, it also lets
 * Escape leave full screen and swallows right clicks.
 */
namespace Garteria
{
	using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.SilverlightMediaFramework.Plugins;
using Microsoft.SilverlightMediaFramework.Plugins.Metadata;

	using System.IO.IsolatedStorage;
	using System.Windows.Browser;
	using Microsoft.SilverlightMediaFramework.Plugins.Primitives;
public partial class PlayerPage : UserControl
	{
		// Constructor
		public PlayerPage()
		{
			InitializeComponent();
			InitPlayerPage();
		}

		private void InitPlayerPage()
		{
			// Out of browser, the wbContainer and wbHost pair serves as the HTML surface; in the
			// browser, the iframe overlay wsHtmlHost does, and the unused slots get null.
			if (Application.Current.IsRunningOutOfBrowser)
			{
				this.Player.SetUIElements(tbInfo, wbContainer, wbHost, null);
			}
			else
			{
				this.Player.SetUIElements(tbInfo, null, null, wsHtmlHost);
			}

			this.Loaded += new RoutedEventHandler(PlayerPage_Loaded);
			this.Unloaded += new RoutedEventHandler(PlayerPage_Unloaded);
			if (Application.Current.IsRunningOutOfBrowser)
			{
				this.KeyDown += new KeyEventHandler(PlayerPage_KeyDown);
				this.MouseRightButtonDown += new MouseButtonEventHandler(PlayerPage_MouseRightButtonDown);
			}
		}

		private void PlayerPage_Loaded(object sender, RoutedEventArgs e)
		{
			this.wbContainer.Visibility = Visibility.Collapsed;
			this.wsHtmlHost.HostVisible = false; 
			this.tbInfo.Visibility = Visibility.Collapsed;
		}

		private void PlayerPage_Unloaded(object sender, RoutedEventArgs e)
		{
		}

		private void PlayerPage_KeyDown(object sender, KeyEventArgs e)
		{
			// Escape only acts while in full screen; otherwise the key is left unhandled.
			if (e.Key == Key.Escape && Application.Current.Host.Content.IsFullScreen)
			{
				Application.Current.Host.Content.IsFullScreen = false;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Marking the right click handled keeps the default Silverlight context menu from
		/// appearing.
		/// </summary>
		private void PlayerPage_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
		}
	}
}
