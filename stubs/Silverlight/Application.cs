// Stand-in for the Silverlight plug-in runtime's application model (not the real runtime): the
// members that DLPlayer uses, so that its code builds and runs on .NET. The host part (the
// program that starts the app, or a test) sets the page address, the browser mode and the
// answers of the runtime's own dialogs, and raises Startup and Exit.
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public enum InstallState { NotInstalled, Installed }

    public class StartupEventArgs : EventArgs
    {
        public StartupEventArgs(IDictionary<string, string> init_params)
        {
            InitParams = init_params;
        }

        public IDictionary<string, string> InitParams { get; private set; }
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class CheckAndDownloadUpdateCompletedEventArgs : EventArgs
    {
        public CheckAndDownloadUpdateCompletedEventArgs(bool update_available, Exception error)
        {
            UpdateAvailable = update_available;
            Error = error;
        }

        public bool UpdateAvailable { get; private set; }
        public Exception Error { get; private set; }
    }

    public delegate void CheckAndDownloadUpdateCompletedEventHandler(object sender, CheckAndDownloadUpdateCompletedEventArgs e);

    public class Application
    {
        private UIElement root_visual;
        private bool exited;

        public Application()
        {
            // Each application starts as a new plug-in would: its own dispatcher, page and settings.
            Current = this;
            Deployment.Current = new Deployment();
            Host = new SilverlightHost();
            MainWindow = new Window();
            HtmlPage.Reset();
            VisualTreeHelper.open_popups.Clear();
            IsolatedStorageSettings.Reset();
            MessageBox.Answer = MessageBoxResult.OK;
            Keyboard.Modifiers = ModifierKeys.None;
            OpenFileDialog.Chosen = null;
            UpdateResult = new CheckAndDownloadUpdateCompletedEventArgs(false, null);
        }

        public static Application Current { get; private set; }

        public SilverlightHost Host { get; private set; }
        public Window MainWindow { get; private set; }

        /// <summary>Set by the host part.</summary>
        public bool IsRunningOutOfBrowser { get; set; }
        /// <summary>Set by the host part; Install() moves it to Installed.</summary>
        public InstallState InstallState { get; set; }
        /// <summary>Set by the host part: the error that Install() throws, if any.</summary>
        public Exception InstallError { get; set; }
        /// <summary>Set by the host part: what the update download reports.</summary>
        public CheckAndDownloadUpdateCompletedEventArgs UpdateResult { get; set; }

        public UIElement RootVisual
        {
            get { return root_visual; }
            set
            {
                root_visual = value;
                value.SetLive(true);
            }
        }

        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event CheckAndDownloadUpdateCompletedEventHandler CheckAndDownloadUpdateCompleted;

        public bool Install()
        {
            if (InstallError != null)
            {
                throw InstallError;
            }
            InstallState = InstallState.Installed;
            return true;
        }

        public void CheckAndDownloadUpdateAsync()
        {
            var result = UpdateResult;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (CheckAndDownloadUpdateCompleted != null)
                {
                    CheckAndDownloadUpdateCompleted(this, result);
                }
            });
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        /// <summary>The host part starts the application.</summary>
        public void RaiseStartup(IDictionary<string, string> init_params)
        {
            if (Startup != null)
            {
                Startup(this, new StartupEventArgs(init_params));
            }
        }

        /// <summary>The host part, or the window's Close, ends the application once.</summary>
        public void RaiseExit()
        {
            if (!exited)
            {
                exited = true;
                if (Exit != null)
                {
                    Exit(this, EventArgs.Empty);
                }
            }
        }
    }

    public class Deployment : DependencyObject
    {
        internal readonly Dispatcher dispatcher = new Dispatcher();

        public static Deployment Current { get; internal set; }
    }

    public class Window
    {
        public string Title { get; set; }

        public void Close()
        {
            Application.Current.RaiseExit();
        }
    }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { OK, Cancel }

    public static class MessageBox
    {
        /// <summary>Set by the host part: the button that the user presses.</summary>
        public static MessageBoxResult Answer { get; set; }

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("[MessageBox " + caption + "] " + messageText);
            return button == MessageBoxButton.OK ? MessageBoxResult.OK : Answer;
        }
    }

    public static class DataFormats
    {
        public static readonly string FileDrop = "FileDrop";
    }

    public interface IDataObject
    {
        object GetData(string format);
    }

    /// <summary>What the host part drops: one format and its data.</summary>
    public class DataObject : IDataObject
    {
        private readonly string format;
        private readonly object data;

        public DataObject(string format, object data)
        {
            this.format = format;
            this.data = data;
        }

        public object GetData(string format)
        {
            return format == this.format ? data : null;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public SilverlightHost()
        {
            Content = new Content();
        }

        /// <summary>Set by the host part: the package's address.</summary>
        public Uri Source { get; set; }
        public Content Content { get; private set; }
    }

    public class Content
    {
        public bool IsFullScreen { get; set; }
        /// <summary>Set by the host part: the plug-in's area.</summary>
        public double ActualWidth { get; set; }
        public double ActualHeight { get; set; }
    }
}
