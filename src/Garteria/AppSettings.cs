/*
 * Holds the isolated-storage key names for volume, mute, full-screen and WMV renaming, and gives
 * access to the application settings store, returning null when it cannot be opened.
 */
namespace Garteria
{
    using System;
    using System.IO.IsolatedStorage;

    public static class AppSettings
    {
        public static IsolatedStorageSettings GetSettings()
        {
            try
            {
                return IsolatedStorageSettings.ApplicationSettings;
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static string keyVolumeLevel = "VolumeLevel";

        public static string keyMuted = "Muted";

        public static string keyPlayerFullScreen = "PlayerFullScreen";

        public static string keyRenameWmv = "RenameWmv";
    }
}
