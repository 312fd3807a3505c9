namespace Garteria
{
	using System;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Controls;
	using Microsoft.SilverlightMediaFramework.Core;

	public class WSPlayer : SMFPlayer
	{
		public bool ui_culture_is_ja;
		public IPlaySpeedControl play_speed_control;
		public Tuple<int, int> player_aspect_ratio;
		public IFixAspectRatio fix_aspect_ratio;

		public event RoutedEventHandler ReturnClick;

		private TextBlock tb_info;
		private Grid wb_container;
		private WebBrowser wb_host;
		private WSHtmlHost ws_html_host;
		private Button btnReturn = new Button() { Name = "btnReturn" };

		public WSPlayer()
		{
			RestoreVolume();
			VolumeLevelChanged += WSPlayer_VolumeChanged;
			IsMutedChanged += WSPlayer_VolumeChanged;
			PlaylistItemChanged += WSPlayer_PlaylistItemChanged;
			MediaOpened += WSPlayer_MediaOpened;
			Loaded += WSPlayer_Loaded;

			btnReturn.Click += (sender, e) =>
			{
				if (ReturnClick != null)
				{
					ReturnClick(this, e);
				}
			};
			Content = btnReturn;
		}

		/// <summary>
		/// Out of browser the page passes its WebBrowser pair, in the browser its HTML overlay host;
		/// the others are null.
		/// </summary>
		public void SetUIElements(TextBlock tb_info, Grid wb_container, WebBrowser wb_host, WSHtmlHost ws_html_host)
		{
			this.tb_info = tb_info;
			this.wb_container = wb_container;
			this.wb_host = wb_host;
			this.ws_html_host = ws_html_host;
		}

		private void WSPlayer_Loaded(object sender, RoutedEventArgs e)
		{
			btnReturn.Content = ui_culture_is_ja ? "戻る" : "Return";
		}

		/// <summary>
		/// The licence for the item's media is asked from the address that the file list checked.
		/// </summary>
		private void WSPlayer_PlaylistItemChanged(object sender, EventArgs e)
		{
			var item = CurrentPlaylistItem as WSPlaylistItem;
			LicenseAcquirer.LicenseServerUriOverride = (item != null && !string.IsNullOrEmpty(item.la_url)) ? new Uri(item.la_url) : null;
		}

		private void WSPlayer_MediaOpened(object sender, EventArgs e)
		{
			var item = CurrentPlaylistItem as WSPlaylistItem;
			if (item != null && item.StartPosition != null)
			{
				SeekToPosition(item.StartPosition.Value);
			}
		}

		/// <summary>
		/// Values are stored as strings, as the other settings are; a missing or unparsable value
		/// keeps the player's own.
		/// </summary>
		private void RestoreVolume()
		{
			try
			{
				var settings = AppSettings.GetSettings();
				VolumeLevel = double.Parse(settings[AppSettings.keyVolumeLevel] as string, CultureInfo.InvariantCulture);
				IsMuted = bool.Parse(settings[AppSettings.keyMuted] as string);
			}
			catch
			{
			}
		}

		private void WSPlayer_VolumeChanged(object sender, EventArgs e)
		{
			try
			{
				var settings = AppSettings.GetSettings();
				settings[AppSettings.keyVolumeLevel] = VolumeLevel.ToString(CultureInfo.InvariantCulture);
				settings[AppSettings.keyMuted] = IsMuted.ToString();
				settings.Save();
			}
			catch
			{
			}
		}
	}
}
