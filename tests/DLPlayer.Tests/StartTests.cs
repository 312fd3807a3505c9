/*
 * Checks which page each kind of start shows, that exit raises the save handler, how a bad launch
 * file is reported in two UI cultures, and how the install button handles success and failure.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Garteria;
using Xunit;

namespace DLPlayer.Tests
{
    public class StartTests
    {
        [Fact]
        public void Each_start_shows_its_page_and_exit_saves()
        {
            TestHost.Start(out_of_browser: true);
            Assert.IsType<FileListPage>(TestHost.Page);

            TestHost.Start(out_of_browser: false);
            Assert.IsType<InstallPage>(TestHost.Page);

            // A launch file opens the player page even when the app is running in the browser.
            var app = TestHost.Start(out_of_browser: false, file: TestHost.Mp4("movie.mp4"), first: false);
            var player_page = Assert.IsType<PlayerPage>(TestHost.Page);
            Assert.Equal("movie.mp4", player_page.Player.CurrentPlaylistItem.Title);
            bool saved = false;
            AppDL.save_data_handler += (sender, e) => saved = true;
            app.RaiseExit();
            Assert.True(saved);

            // A missing launch file falls back to the file list page and reports it.
            TestHost.Start(file: "/no/such/movie.mp4");
            Assert.IsType<FileListPage>(TestHost.Page);
            Assert.Contains("Not supported file.", TestHost.Messages);

            var culture = CultureInfo.CurrentUICulture;
            // The Japanese UI culture switches the message to its localized text. The finally
            // block restores the culture so later tests still see the English messages.
            CultureInfo.CurrentUICulture = new CultureInfo("ja-JP");
            try
            {
                TestHost.Start(file: "/no/such/movie.mp4");
                Assert.Contains("再生できないファイルです", TestHost.Messages);
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void Install_button_installs_once_and_ignores_an_install_error()
        {
            var app = TestHost.Start(out_of_browser: false);
            var button = TestHost.Find<Button>("btnInstall");
            Assert.True(button.IsEnabled);
            button.RaiseClick();
            // The button disables itself after one click.
            Assert.False(button.IsEnabled);
            Assert.Equal(InstallState.Installed, app.InstallState);

            app = TestHost.Start(out_of_browser: false);
            // When the install fails, the button still ends up disabled and the state stays
            // NotInstalled, with nothing checked about a message.
            app.InstallError = new InvalidOperationException("refused");
            TestHost.Click("btnInstall");
            Assert.False(TestHost.Find<Button>("btnInstall").IsEnabled);
            Assert.Equal(InstallState.NotInstalled, app.InstallState);
        }
    }
}
