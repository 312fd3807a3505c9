/*
 * The application class creates the shared AppDL helper with itself before loading its XAML.
 */
using System.Windows;
using Microsoft.SilverlightMediaFramework;

using DLPlayer;

namespace DLPlayer_zenvito
{
    public partial class App : Application
    {
        AppDL appdl;

        public App()
        {
            appdl = new AppDL(this);
            InitializeComponent();
        }
    }
}
