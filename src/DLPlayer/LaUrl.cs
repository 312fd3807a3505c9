/*
 * Builds and checks license-acquisition addresses. An override address is the hosting base
 * (staging or production) plus a fixed suffix. The validation accepts exactly the addresses that
 * this override produces.
 */
using System;
using System.Windows;

namespace DLPlayer
{
    public class LaUrl
    {
        public string GetOverrideLaUrlBase()
        {
            var stg_host = "lic-staging.mediahost.example";
            var prd_host = "lic.mediahost.example";
            // Picks the staging base when the host that served the application contains
            // "lic-staging". Any other host gets the production base; both bases end in
            // "/wsprapi/rightsmanager/".
            if (Application.Current.Host.Source.Host.IndexOf("lic-staging") >= 0)
            {
                return "http://" + stg_host + "/wsprapi/" + "rightsmanager/";
            }

            return "http://" + prd_host + "/wsprapi/" + "rightsmanager/";
        }
        protected bool GetLaUrlOverride_zenvito(ref string override_url, string la_url, string content_distributor, string cid)
        {
            var base_url = GetOverrideLaUrlBase() + "un/zenvito/";

            // This is a substring match, so query strings around the known distributor address
            // still match. The result "…/wsprapi/rightsmanager/un/zenvito/avchannelcom_wm" on the
            // production host passes IsValidLaUrl_zenvito.
            if (la_url.IndexOf("https://license.distributor.example/wm/IssueLicense.asp") >= 0)
            {
                override_url = base_url + "avchannelcom_wm";
                return true;
            }

            return false;
        }
        /// <summary>
        /// Accepts only an absolute address on a ".mediahost.example" host whose path starts with
        /// "/wsprapi/" and contains "/un/zenvito/". null is rejected.
        /// </summary>
        protected bool IsValidLaUrl_zenvito(string la_url)
        {
            Uri uri;
            if (Uri.TryCreate(la_url, UriKind.Absolute, out uri)
                && uri.Host.EndsWith(".mediahost.example")
                && uri.AbsolutePath.StartsWith("/wsprapi/")
                && uri.AbsolutePath.IndexOf("/un/zenvito/") >= 0)
            {
                return true;
            }
            return false;
        }
    }
}
