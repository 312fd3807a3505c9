/*
 * Runs the settings windows and the update check against a local HTTP server. The constructor
 * picks a free loopback port and registers it with the listener. Serve then starts the listener
 * and a background thread that answers version-file requests, and returns an app source URL on
 * that port so the app's check reaches the server. Open presses the settings button and returns
 * the popup, and StatusAfterCheck waits for the status text to change. Tests stop the listener
 * between servers, which ends the serving thread; Dispose closes it.
 */
using System;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Xunit;

namespace DLPlayer.Tests
{
    public class SettingsTests : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly int port;

        /// <summary>
        /// The app's own server on this machine: it answers the version file with the given
        /// status and text, or holds the request without an answer.
        /// </summary>
        public SettingsTests()
        {
            // Binding to port 0 lets the system pick a free port. Stopping the probe releases that
            // port so HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Dispose()
        {
            listener.Close();
        }

        string Serve(int status, string text)
        {
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        // Checks that each request the app makes is for the version file and
                        // nothing else.
                        Assert.Equal("/ClientBin/DLPlayer_zenvito.xap.ver.txt", context.Request.Url.AbsolutePath);
                        // Status 0 means the request is read but never answered, so the app's
                        // check gets no reply.
                        if (status == 0)
                        {
                            continue;
                        }
                        context.Response.StatusCode = status;
                        var bytes = Encoding.UTF8.GetBytes(text);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            return "http://127.0.0.1:" + port + "/ClientBin/DLPlayer_zenvito.xap?page=1";
        }

        static T Open<T>() where T : ChildWindow
        {
            TestHost.Click("btnSettings");
            return TestHost.OpenWindow<T>();
        }

        static string StatusAfterCheck(CWSettings window)
        {
            var status = (TextBlock)window.FindName("TBUpdateStatus");
            // Waits up to 15 s for the check to finish; the unanswered-request case needs that
            // long to resolve.
            TestHost.Run(() => status.Text != "Checking for update.", 15);
            return status.Text;
        }

        [Fact]
        public void Settings_show_the_version_and_ok_keeps_the_full_screen_choice()
        {
            TestHost.Start(source: Serve(200, "current=1.0.0.0\nminimum=0.9.0.0\n"));
            var window = Open<CWSettings>();
            Assert.Equal("Version 1.0.0", ((TextBlock)window.FindName("TBVersion")).Text);
            Assert.Equal(Visibility.Collapsed, ((CheckBox)window.FindName("CBRenameWmv")).Visibility);
            Assert.Equal("No update available.", StatusAfterCheck(window));
            Assert.Equal(Visibility.Collapsed, ((Button)window.FindName("BtnUpdate")).Visibility);
            ((CheckBox)window.FindName("CBPlayerFullScreen")).RaiseClick();
            ((Button)window.FindName("OKButton")).RaiseClick();
            // OK closes the window, so no settings popup remains.
            Assert.Null(TestHost.OpenWindow<CWSettings>());

            TestHost.Start(source: "http://player-staging.invalid/ClientBin/DLPlayer_zenvito.xap", first: false);
            window = Open<CWSettings>();
            Assert.Equal(true, ((CheckBox)window.FindName("CBPlayerFullScreen")).IsChecked);
            // With the second source the version line gains a suffix in parentheses.
            Assert.Equal("Version 1.0.0 (http-staging)", ((TextBlock)window.FindName("TBVersion")).Text);
            ((CheckBox)window.FindName("CBPlayerFullScreen")).RaiseClick();
            ((Button)window.FindName("CancelButton")).RaiseClick();
            // Cancel drops the second click, so the saved choice from the first OK stays "True".
            Assert.Equal("True", IsolatedStorageSettings.ApplicationSettings[Garteria.AppSettings.keyPlayerFullScreen]);
        }

        [Fact]
        public void Player_settings_open_after_a_launcher_start_and_a_failed_save_keeps_them_open()
        {
            TestHost.Start(file: "");
            var window = Open<CWPlayerSettings>();
            Assert.Equal("Version 1.0.0", ((TextBlock)window.FindName("TBVersion")).Text);
            using (var isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // A directory is made under the name the save uses, so the save fails, the failure
                // is reported and the window stays open.
                isf.CreateDirectory("__LocalSettings");
            }
            ((Button)window.FindName("OKButton")).RaiseClick();
            Assert.Contains("Failed in saving settings.", TestHost.Messages);
            Assert.Same(window, TestHost.OpenWindow<CWPlayerSettings>());
        }

        [Fact]
        public void Update_available_and_update_downloaded_closes_the_window()
        {
            var app = TestHost.Start(source: Serve(200, "current=1.1.0.0\r\nminimum=0.9.0.0\r\n"));
            var window = Open<CWSettings>();
            Assert.Equal("Update available.", StatusAfterCheck(window));
            var update = (Button)window.FindName("BtnUpdate");
            Assert.Equal(Visibility.Visible, update.Visibility);

            // When the prompt is cancelled, the download does not start and the check's status
            // stays UpdateExists.
            MessageBox.Answer = MessageBoxResult.Cancel;
            update.RaiseClick();
            Assert.Equal(UpdateCheck.Status.UpdateExists, AppDL.update_check.status);

            bool exited = false;
            app.Exit += (sender, e) => exited = true;
            // A successful download result makes the app report the update and exit.
            app.UpdateResult = new CheckAndDownloadUpdateCompletedEventArgs(true, null);
            MessageBox.Answer = MessageBoxResult.OK;
            update.RaiseClick();
            Assert.True(TestHost.Run(() => exited));
            Assert.Contains("Exit for completing update.", TestHost.Messages);
        }

        [Fact]
        public void Update_check_failures_and_a_failed_download_are_reported()
        {
            var app = TestHost.Start(source: Serve(200, "current=2.0.0.0\nminimum=1.5.0.0\n"));
            var window = Open<CWSettings>();
            Assert.Equal("Improtant update available.", StatusAfterCheck(window));
            app.UpdateResult = new CheckAndDownloadUpdateCompletedEventArgs(false, new InvalidOperationException());
            ((Button)window.FindName("BtnUpdate")).RaiseClick();
            TestHost.Run(() => TestHost.Messages.Contains("Update failed"));
            Assert.Equal("Cannot update.", ((TextBlock)window.FindName("TBUpdateStatus")).Text);
            // Stopping the listener ends this server's thread before the next Serve restarts the
            // listener with a new answer.
            listener.Stop();

            // A 404 is treated as having no update, not as a failed check.
            TestHost.Start(source: Serve(404, "not here"));
            Assert.Equal("No update available.", StatusAfterCheck(Open<CWSettings>()));
            listener.Stop();

            // Nothing listens on the port now, so the connection fails and the check reports that
            // it cannot check.
            TestHost.Start(source: "http://127.0.0.1:" + port + "/ClientBin/DLPlayer_zenvito.xap");
            Assert.Equal("Cannot check for update.", StatusAfterCheck(Open<CWSettings>()));

            TestHost.Start(source: Serve(0, null));
            Assert.Equal("Cannot check for update.", StatusAfterCheck(Open<CWSettings>()));
        }
    }
}
