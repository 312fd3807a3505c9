using System;
using System.Globalization;
using System.Windows;

namespace DLPlayer
{
    /// <summary>
    /// The application's own part of App: the page to start with, the launcher's file and the
    /// save at exit.
    /// </summary>
    public class AppDL
    {
        /// <summary>
        /// The launcher starts the player with the file to play in this start parameter; an empty
        /// value is a launcher start without a file.
        /// </summary>
        private const string init_param_file = "file";

        public static bool ui_culture_is_ja;
        public static UpdateCheck update_check;
        public static bool is_from_launcher;
        public static string filepath_from_launcher;
        public static event EventHandler save_data_handler;

        private Application app;

        public AppDL(Application app)
        {
            this.app = app;
            ui_culture_is_ja = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja";
            is_from_launcher = false;
            filepath_from_launcher = null;
            save_data_handler = null;
            update_check = new UpdateCheck();

            app.Startup += Application_Startup;
            app.Exit += Application_Exit;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.InitParams != null && e.InitParams.ContainsKey(init_param_file))
            {
                is_from_launcher = true;
                filepath_from_launcher = e.InitParams[init_param_file];
            }

            app.RootVisual = new UserControlContainer();
            if (app.IsRunningOutOfBrowser || is_from_launcher)
            {
                UserControlContainer.SwitchControl(new FileListPage());
            }
            else
            {
                UserControlContainer.SwitchControl(new InstallPage());
            }
        }

        private void Application_Exit(object sender, EventArgs e)
        {
            if (save_data_handler != null)
            {
                save_data_handler(this, EventArgs.Empty);
            }
        }
    }
}
