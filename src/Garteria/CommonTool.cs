/*
 * Converts between bytes and URL-safe Base64, which swaps + and / for - and _ and drops the =
 * padding.
 */
namespace Garteria
{
    using System;
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using Microsoft.SilverlightMediaFramework.Plugins;
    using Microsoft.SilverlightMediaFramework.Plugins.Metadata;

    public static class CommonTool
    {
        public static string ToBase64UrlString(byte[] inArray)
        {
            return Convert.ToBase64String(inArray).Replace('+', '-').Replace('/', '_').TrimEnd('=');
        }

        public static byte[] FromBase64UrlString(string s)
        {
            s = s.Trim();
            // Restores padding to a multiple of four: length 10 gives 10&3=2, so (4-2)&3 adds two
            // = signs, while length 8 gives (4-0)&3, so none are added.
            int padding = (4 - (s.Length & 3)) & 3;
            s = s.Replace('-', '+').Replace('_', '/') + new string('=', padding);
            return Convert.FromBase64String(s);
        }
    }
}
