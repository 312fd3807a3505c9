/*
 * Supplies the feature switches for this build: non-DRM media and the WMV variant are accepted,
 * while play-speed control, multi-language use, WMV-to-WSWMV renaming and hiding the launcher file
 * list are off. License-address override and validation go to the helpers inherited from LaUrl.
 */
using System.Windows;

using Garteria;

namespace DLPlayer
{
    public class Features : LaUrl, ILaUrlOverride, IDLFreatures
    {
        /// <summary>
        /// Returns true and sets override_url only when the inherited helper recognises la_url;
        /// otherwise override_url keeps its incoming value.
        /// </summary>
        public bool GetLaUrlOverride(ref string override_url, string la_url, string content_distributor, string cid)
        {
            if (GetLaUrlOverride_zenvito(ref override_url, la_url, content_distributor, cid))
            {
                return true;
            }

            return false;
        }

        public bool AcceptNonDRM  { get { return true; } }
        public bool HideFileListFromLauncher  { get { return false; } }
        public bool AcceptWmvPyv  { get { return true; } }

        public bool CanChangeWmvToWswmv { get { return false; } }

        public bool IsValidLaUrl(string la_url)
        {
            return IsValidLaUrl_zenvito(la_url);
        }

        public bool CanChangePlaySpeed { get { return false; } }

        public bool CanUseMultiLanguage { get { return false; } }
    }
}
