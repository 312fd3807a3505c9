/*
 * Drives the player page through the test host. Each test starts the app, adds small media files
 * to the list, presses the list page's buttons, and then checks the player's playlist, current
 * item, position and window state. Player and Current look the player up on the current root
 * visual on every call, so after a new Start they read the new app's page. Return goes back to the
 * file list, where resume points and button states are checked.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garteria;
using Xunit;

namespace DLPlayer.Tests
{
    public class PlaybackTests
    {
        static WSPlayer Player
        {
            get { return TestHost.Find<WSPlayer>("Player"); }
        }

        static WSPlaylistItem Current
        {
            get { return (WSPlaylistItem)Player.CurrentPlaylistItem; }
        }

        static void Return()
        {
            TestHost.Find<Button>("btnReturn").RaiseClick();
        }

        [Fact]
        public void Play_hands_the_selected_row_to_the_player_page()
        {
            var app = TestHost.Start();
            string a = TestHost.Mp4("a.mp4");
            TestHost.Add(a, TestHost.Mp4("b.mp4"));
            // Selecting row 0 overrides Add's choice of the last row, so Play hands a.mp4 to the
            // player.
            TestHost.Grid.SelectedIndex = 0;
            TestHost.Click("btnPlay");

            Assert.IsType<PlayerPage>(TestHost.Page);
            // Play passes only the selected row, so the playlist holds one item with index 0, no
            // licence address and no start position.
            Assert.Single(Player.Playlist);
            Assert.Equal(0, Current.index);
            Assert.Null(Current.la_url);
            Assert.Equal(new Uri("file://" + a), Current.MediaSource);
            Assert.Equal("a.mp4", Current.Title);
            Assert.Null(Current.StartPosition);
            Assert.False(app.Host.Content.IsFullScreen);

            Return();
            Assert.IsType<FileListPage>(TestHost.Page);
            // The full-screen choice is read at each Play, so storing "True" in the settings makes
            // the next Play enter full screen.
            System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings[AppSettings.keyPlayerFullScreen] = "True";
            TestHost.Click("btnPlay");
            Assert.True(app.Host.Content.IsFullScreen);
            Return();
            // Holding Shift while pressing Play inverts the stored choice, so full screen stays
            // off even though the setting is "True".
            Keyboard.Modifiers = ModifierKeys.Shift;
            TestHost.Click("btnPlay");
            Assert.False(app.Host.Content.IsFullScreen);
        }

        [Fact]
        public void Play_all_over_rows_that_cannot_play_reports_them_and_keeps_the_list()
        {
            TestHost.Start();
            string missing = TestHost.Mp4("missing.mp4");
            TestHost.Add(missing, TestHost.Mp4("changed.mp4"));
            // One row's file is deleted and the other is overwritten with text, so neither row can
            // play; Play All then stays on the list and reports the problem.
            File.Delete(missing);
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(missing), "changed.mp4"), "no longer a video");
            TestHost.Click("btnPlayAll");
            Assert.IsType<FileListPage>(TestHost.Page);
            Assert.Contains("Not exist or not supported file.", TestHost.Messages);
        }

        [Fact]
        public void Resume_starts_one_row_at_its_position_and_resume_all_at_the_playlist_point()
        {
            TestHost.Start();
            TestHost.Add(TestHost.Mp4("a.mp4"), TestHost.Mp4("b.mp4"));
            // Add selected the last row, so Play starts b.mp4 at index 1. Seeking to 30 s and
            // returning leaves a single-row resume point, which enables Resume but not Resume All.
            TestHost.Click("btnPlay");
            Player.SeekToPosition(TimeSpan.FromSeconds(30));
            Return();
            Assert.True(TestHost.Find<Button>("btnPlayResume").IsEnabled);
            Assert.False(TestHost.Find<Button>("btnPlayAllResume").IsEnabled);

            TestHost.Click("btnPlayResume");
            Assert.Equal(1, Current.index);
            Assert.Equal(TimeSpan.FromSeconds(30), Player.PlaybackPosition);
            // Playing to the end returns to the list and clears that row's resume point, which
            // disables Resume again.
            Player.PlayToEnd();
            Assert.IsType<FileListPage>(TestHost.Page);
            Assert.False(TestHost.Find<Button>("btnPlayResume").IsEnabled);

            TestHost.Click("btnPlayAll");
            Assert.Equal(0, Current.index);
            // Ending item 0 advances whole-list playback to item 1, and seeking there to 12 s sets
            // the playlist resume point.
            Player.PlayToEnd();
            Player.SeekToPosition(TimeSpan.FromSeconds(12));
            Return();
            Assert.True(TestHost.Find<Button>("btnPlayAllResume").IsEnabled);
            // The selection does not limit Resume All: it reloads both rows and starts at item 1,
            // 12 s in.
            TestHost.Grid.SelectedIndex = 0;
            TestHost.Click("btnPlayAllResume");
            Assert.Equal(2, Player.Playlist.Count);
            Assert.Equal(1, Current.index);
            Assert.Equal(TimeSpan.FromSeconds(12), Player.PlaybackPosition);
        }

        [Fact]
        public void Player_uses_the_licence_address_and_keeps_volume_and_mute()
        {
            TestHost.Start();
            // The file is an ASF header holding only an encryption object whose licence address is
            // DistributorUrl.
            TestHost.Add(TestHost.Write("drm.wmv", TestHost.AsfHeader(TestHost.ExtendedContentEncryption(TestHost.DistributorUrl))));
            TestHost.Click("btnPlay");
            // The player gets OverrideUrl instead, both on the item and as the licence acquirer's
            // server override.
            Assert.Equal(TestHost.OverrideUrl, Current.la_url);
            Assert.Equal(new Uri(TestHost.OverrideUrl), Player.LicenseAcquirer.LicenseServerUriOverride);
            Assert.Equal(Visibility.Collapsed, TestHost.Find<TextBlock>("tbInfo").Visibility);
            Assert.Equal(Visibility.Collapsed, TestHost.Find<Grid>("wbContainer").Visibility);
            Player.VolumeLevel = 0.25;
            Player.IsMuted = true;
            // Volume and mute are saved at exit, and the restart with first: false keeps isolated
            // storage so they come back.
            Application.Current.RaiseExit();

            TestHost.Start(first: false);
            TestHost.Click("btnPlay");
            Assert.Equal(0.25, Player.VolumeLevel);
            Assert.True(Player.IsMuted);
        }

        [Fact]
        public void Escape_leaves_full_screen_and_right_click_is_swallowed_only_out_of_browser()
        {
            var app = TestHost.Start(file: TestHost.Mp4("a.mp4"));
            var page = (PlayerPage)TestHost.Page;
            app.Host.Content.IsFullScreen = true;
            // RaiseKeyDown returns whether the page handled the key. Out of browser, Escape in
            // full screen is handled and leaves full screen, while a second Escape outside full
            // screen is not handled.
            Assert.True(page.RaiseKeyDown(Key.Escape));
            Assert.False(app.Host.Content.IsFullScreen);
            Assert.False(page.RaiseKeyDown(Key.Escape));
            Assert.True(page.RaiseMouseRightButtonDown());

            // In the browser, the page handles neither Escape nor the right button, and full
            // screen stays on.
            app = TestHost.Start(out_of_browser: false, file: TestHost.Mp4("a.mp4"));
            page = (PlayerPage)TestHost.Page;
            app.Host.Content.IsFullScreen = true;
            Assert.False(page.RaiseKeyDown(Key.Escape));
            Assert.True(app.Host.Content.IsFullScreen);
            Assert.False(page.RaiseMouseRightButtonDown());
        }
    }
}
