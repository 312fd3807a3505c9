/*
 * Helpers that build player pages and playlist items from local files. CheckLaUrl decides whether
 * a file may play: MP4 and unprotected ASF pass on AcceptNonDRM, while protected ASF has its
 * license address optionally overridden and then validated. CreatePlaylistItem turns a passing
 * file into a playlist entry. StartPlayer shows the page and may switch to full screen;
 * GetFinalPath may rename a .wmv file first.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

using Microsoft.SilverlightMediaFramework.Core.Media;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;

using Garteria;

namespace DLPlayer
{
    public static class PlayerTool
    {
        public static PlayerPage CreatePlayerPage(Features features)
        {
            var player_page = new PlayerPage();
            player_page.Player.ui_culture_is_ja    = AppDL.ui_culture_is_ja;

            if (features.CanChangePlaySpeed)
            {
                // The speed control is set only when the feature is on and the features object
                // also implements IPlaySpeedControl; otherwise the cast yields null.
                player_page.Player.play_speed_control = features as IPlaySpeedControl;
            }

            player_page.Player.player_aspect_ratio = null;
            // Set unconditionally; it stays null unless the features object, or a subclass of it,
            // implements IFixAspectRatio.
            player_page.Player.fix_aspect_ratio    = features as IFixAspectRatio;

            return player_page;
        }

        public static void StartPlayer(PlayerPage player_page, ObservableCollection<PlaylistItem> playlist, PlaylistItem start_item)
        {
            // Cleared before the new playlist is assigned, so no item from a previous playlist
            // stays current; with a null start_item it stays null.
            player_page.Player.CurrentPlaylistItem = null;
            player_page.Player.Playlist            = playlist;
            if (start_item != null)
            {
                player_page.Player.CurrentPlaylistItem = start_item;
            }

            UserControlContainer.SwitchControl(player_page);

            var start_fullscreen = false;
            try
            {
                var settings = AppSettings.GetSettings();
                // A missing key, a non-string value or unparsable text leaves start_fullscreen
                // false.
                start_fullscreen = bool.Parse(settings[AppSettings.keyPlayerFullScreen] as string);
            }
            catch
            {
            }
            // Holding Shift inverts the saved choice: a saved "True" plus Shift starts windowed,
            // while "False" plus Shift starts full screen.
            start_fullscreen ^= (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            if (start_fullscreen)
            {
                Application.Current.Host.Content.IsFullScreen = true;
            }
        }

        public static void StartPlayer(PlayerPage player_page, PlaylistItem playlist_item)
        {
            var playlist = new ObservableCollection<PlaylistItem>();
            playlist.Add(playlist_item);
            // No start item is given, so the single item is only placed in the playlist and not
            // made current here.
            StartPlayer(player_page, playlist, null);
        }

        private const string local_file_prefix = "file://";
        public static bool CheckLaUrl(out string la_url, Features features, string path)
        {
            la_url = null;

            try
            {
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // An MP4 file carries no ASF license header, so it is treated as non-DRM and
                    // la_url stays null.
                    if (MP4File.IsMP4File(fs))
                    {
                        return features.AcceptNonDRM;
                    }

                    var asf  = new AsfEncryptedFile(fs, fs.Length);
                    // Closed early because the ASF header has already been read; the using block
                    // still disposes it afterwards.
                    fs.Close();

                    var info = asf.GetLaInfo();
                    la_url   = info.la_url;
                    if (string.IsNullOrEmpty(la_url))
                    {
                        // An ASF file without a license address counts as unprotected.
                        return features.AcceptNonDRM;
                    }

                    var or   = features as ILaUrlOverride;
                    string override_url = null;
                    // The override is tried only when the WMV variant is accepted and the features
                    // object implements the hook. A returned false leaves la_url as read from the
                    // file.
                    if (features.AcceptWmvPyv && or != null
                        && or.GetLaUrlOverride(ref override_url, la_url, info.content_distributor, info.cid))
                    {
                        la_url = override_url;
                    }

                    // Even an overridden address must pass validation. The out value can be set
                    // even when the result is false.
                    return features.IsValidLaUrl(la_url);
                }
            }
            catch
            {
            }
            // Any failure to open or parse the file rejects it.
            return false;
        }

        public static PlaylistItem CreatePlaylistItem(Features features, string path, int? index, string title)
        {
            var fi = new FileInfo(path);
            string la_url;

            if (fi.Exists && PlayerTool.CheckLaUrl(out la_url, features, path))
            {
                var item = new WSPlaylistItem()
                {
                    index          = index,
                    la_url         = la_url,
                    MediaSource    = new Uri(local_file_prefix + fi.FullName),
                    DeliveryMethod = DeliveryMethods.AdaptiveStreaming,
                    Title          = title,
                };

                return item;
            }

            return null;
        }

        public static string GetFinalPath(Features features, string path)
        {
            bool rename_wmv = false;
            try
            {
                // All three conditions must hold; a settings failure leaves renaming off. The
                // Features class in this build always returns false for CanChangeWmvToWswmv.
                rename_wmv = features.AcceptWmvPyv
                             && features.CanChangeWmvToWswmv
                             && bool.Parse(AppSettings.GetSettings()[AppSettings.keyRenameWmv] as string);
            }
            catch
            {
            }

            var file = new FileInfo(path);
            // The extension test ignores case, so "clip.WMV" becomes "clip.wswmv".
            if (rename_wmv && file.Extension.Equals(".wmv", StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    var wmv_path   = file.FullName;
                    var wswmv_path = Path.ChangeExtension(wmv_path, ".wswmv");

                    // If the move fails, for example because the target exists, the catch falls
                    // through and the original path is returned.
                    File.Move(wmv_path, wswmv_path);

                    return wswmv_path;
                }
                catch
                {
                }
            }
            return path;
        }
    }
}
