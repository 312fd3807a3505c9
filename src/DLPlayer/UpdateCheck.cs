/*
 * Checks for and applies application updates. StartCheck fetches a text file next to the
 * application package and reads "current=" and "minimum=" four-part versions from it. ReadCallback
 * compares those versions with the assembly file version to set the status. StartUpdate then asks
 * the platform to download the update, and the completion handler tells the user and may close the
 * window. Each status change raises StatusChanged.
 */
using System;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Reflection;

namespace DLPlayer
{
    public class UpdateCheck
    {
        public enum Status
        {
            Unknown = 0,
            Checking,
            Updating,
            UpdateSucceded,
            UpdateFailed,
            NoUpdate,
            UpdateExists,
            UpdateNeeded,
        }

        private static Regex current_regex = new Regex(@"current=(?<version>[0-9]+\.[0-9]+\.[0-9]+\.[0-9]+)",  RegexOptions.Multiline);
        private static Regex minimum_regex = new Regex(@"minimum=(?<version>[0-9]+\.[0-9]+\.[0-9]+\.[0-9]+)", RegexOptions.Multiline);

        private const string ver_postfix  = ".ver.txt";

        public Version ver_application { get; private set; }
        public Version ver_current     { get; private set; }
        public Version ver_minimum     { get; private set; }

        public event RoutedEventHandler StatusChanged;
        private UpdateCheck.Status _status;
        public UpdateCheck.Status status
        {
            get { return _status; }
            private set
            {
                // StatusChanged fires only on a real change, and with null event data, so
                // listeners must read status themselves.
                if (_status != value)
                {
                    _status = value;
                    if (StatusChanged != null)
                    {
                        StatusChanged(this, null);
                    }
                }
            }
        }

        public UpdateCheck()
        {
            // Each instance subscribes to the application-wide completion event.
            Application.Current.CheckAndDownloadUpdateCompleted += new CheckAndDownloadUpdateCompletedEventHandler(Application_Current_CheckAndDownloadUpdateCompleted);
            status = UpdateCheck.Status.Unknown;
            ver_application = null;
            try
            {
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                var attributes = assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                // ver_application stays null if the attribute is absent or unparsable; StartCheck
                // then does nothing.
                if (attributes != null && attributes.Length > 0)
                {
                    var fileVer = attributes[0] as AssemblyFileVersionAttribute;
                    ver_application = Version.Parse(fileVer.Version);
                }
            }
            catch
            {
            }
        }

        private void ShowOKMessageBox(string message)
        {
            MessageBox.Show(message, Application.Current.MainWindow.Title, MessageBoxButton.OK);
        }

        private void Application_Current_CheckAndDownloadUpdateCompleted(object sender, CheckAndDownloadUpdateCompletedEventArgs e)
        {
            // run on UI Thread
            var is_ja = AppDL.ui_culture_is_ja;
            // UpdateAvailable means the update was downloaded. The window is closed after the
            // message, and on macOS the message also warns about a possible error on restart.
            if (e.UpdateAvailable)
            {
                status = UpdateCheck.Status.UpdateSucceded;
                SmartDispatcher.BeginInvoke(() =>
                    {
                        if (Environment.OSVersion.Platform == PlatformID.MacOSX)
                        {
                            string message = is_ja
                                             ? "更新を完了するため終了します" + Environment.NewLine + "再起動時にエラーが発生することがあります"
                                             : "Exit for completing update." + Environment.NewLine + "You may encounter OS Error while restarting application.";
                            ShowOKMessageBox(message);
                        }
                        else
                        {
                            string message = is_ja ? "更新を完了するため終了します" : "Exit for completing update.";
                            ShowOKMessageBox(message);
                        }
                        Application.Current.MainWindow.Close();
                    });
            }
            else if (e.Error != null)
            {
                status = UpdateCheck.Status.UpdateFailed;
                // Only a platform-support error closes the window. A security error and other
                // errors just show a message and leave the status UpdateFailed.
                if (e.Error is PlatformNotSupportedException)
                {
                    // old Silverlight version
                    // or out of browser disabled
                    SmartDispatcher.BeginInvoke(() =>
                        {
                            string message = is_ja
                                             ? "更新のためには Silverlight の最新版をインストールする必要があります" + Environment.NewLine + "Silverlight の最新版をインストールしてからやり直してください"
                                             : "You must install Silverlight latest version before update." + Environment.NewLine + "Please install Silverlight latest version first.";
                            ShowOKMessageBox(message);
                            Application.Current.MainWindow.Close();
                        });
                }
                else if (e.Error is System.Security.SecurityException)
                {
                    // out of browser update not allowed
                    SmartDispatcher.BeginInvoke(() =>
                        {
                            string message = is_ja
                                             ? "自動で更新することがきません" + Environment.NewLine + "一旦削除してから再インストールしてください"
                                             : "Cannot update within application." + Environment.NewLine + "Please uninstall and then install newer version.";
                            ShowOKMessageBox(message);
                        });
                }
                else
                {
                    SmartDispatcher.BeginInvoke(() =>
                        {
                            string message = is_ja ? "更新できませんでした" : "Update failed";
                            ShowOKMessageBox(message);
                        });
                }
            }

        }

        private HttpWebRequest conn;
        private bool _stopTimer;
        private DispatcherTimer tmr;

        public void StartCheck()
        {
            if (ver_application != null)
            {
                // A check starts only from Unknown, NoUpdate or UpdateExists, so it never overlaps
                // a running check or update and does not repeat after UpdateNeeded.
                if (status == UpdateCheck.Status.Unknown
                    || status == UpdateCheck.Status.NoUpdate
                    || status == UpdateCheck.Status.UpdateExists
                   )
                {
                    ver_current = null;
                    ver_minimum = null;

                    // The query and fragment of the package address are dropped before the suffix
                    // is added: a source ".../App.xap?x=1" yields ".../App.xap.ver.txt".
                    var url = Application.Current.Host.Source.GetComponents(UriComponents.Scheme | UriComponents.UserInfo | UriComponents.Host | UriComponents.Port | UriComponents.Path, UriFormat.SafeUnescaped);
                    status = UpdateCheck.Status.Checking;
                    GetConnection(url + ver_postfix);
                }
            }
        }

        public void StartUpdate()
        {
            // An update starts only after a check found a newer version.
            if (status == UpdateCheck.Status.UpdateExists || status == UpdateCheck.Status.UpdateNeeded)
            {
                status = UpdateCheck.Status.Updating;
                Application.Current.CheckAndDownloadUpdateAsync();
            }
        }

        private void parse_line(string str)
        {
            try
            {
                Match m;

                // Each line yields at most one value, with "current=" tried first. A later
                // matching line overwrites an earlier one, and a malformed version is ignored.
                m = current_regex.Match(str);
                if (m.Success)
                {
                    ver_current = Version.Parse(m.Groups["version"].Value);
                }
                else
                {
                    m = minimum_regex.Match(str);
                    if (m.Success)
                    {
                        ver_minimum = Version.Parse(m.Groups["version"].Value);
                    }
                }
            }
            catch
            {
            }
        }

        public void GetConnection(string url)
        {
            conn = WebRequest.Create(new Uri(url)) as HttpWebRequest;
            conn.Method = "GET";

            // If no response arrives within 10 seconds, the timer aborts the request. The abort
            // then reaches ReadCallback as a WebException and ends as Unknown. An earlier check's
            // timer is stopped so that it cannot abort this request.
            if (tmr != null)
            {
                tmr.Stop();
            }
            tmr = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
            tmr.Tick += new EventHandler(tmr_Tick);

            _stopTimer = false;
            conn.BeginGetResponse(new AsyncCallback(ReadCallback), conn);

            tmr.Start();
        }

        private void tmr_Tick(object sender, EventArgs e)
        {
            tmr.Stop();
            // The timer fires once. It aborts only if no response has reached ReadCallback yet.
            if (!_stopTimer)
            {
                conn.Abort();
            }
        }

        private void ReadCallback(IAsyncResult asynchronousResult)
        {
            // Set first so a timer tick arriving during parsing does not abort a request that
            // already answered.
            _stopTimer = true;
            HttpWebRequest req = (HttpWebRequest)asynchronousResult.AsyncState;

            try
            {
                HttpWebResponse resp   = req.EndGetResponse(asynchronousResult) as HttpWebResponse;
                Stream          stream = resp.GetResponseStream();

                using (resp)
                using (var reader = new StreamReader(stream))
                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    parse_line(line);
                }

                // status update
                if ((ver_application != null && ver_minimum != null) && ver_application < ver_minimum)
                {
                    status = UpdateCheck.Status.UpdateNeeded;
                }
                else if ((ver_application != null && ver_current != null) && ver_application < ver_current)
                {
                    status = UpdateCheck.Status.UpdateExists;
                }
                else
                {
                    status = UpdateCheck.Status.NoUpdate;
                }
                return;
            }
            catch (WebException e)
            {
                try
                {
                    // A missing version file (404) means no update. A failure without a response
                    // makes resp null, and the resulting exception is swallowed so the status ends
                    // as Unknown.
                    using (var resp = e.Response as HttpWebResponse)
                    if (resp.StatusCode == HttpStatusCode.NotFound)
                    {
                        status = UpdateCheck.Status.NoUpdate;
                        return;
                    }
                }
                catch
                {
                }
            }
            catch (Exception)
            {
                // error
            }
            status = UpdateCheck.Status.Unknown;
        }
    }
}
