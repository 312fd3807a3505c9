/*
 * Gives the tests one app at a time. Start builds and starts an app and captures its message
 * output, and the other members find controls on its root visual, press buttons, wait on the
 * dispatcher and write media files to a temporary folder. AsfHeader, AsfObject,
 * ExtendedContentEncryption and PlayReady build media headers byte by byte that carry a licence
 * address. The members that read the app assume Start has run. Because the app, the capture,
 * isolated storage and the folder are shared statics, the assembly turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DLPlayer.Tests
{
    /// <summary>The host part, as examples/Host does it, and the files the tests play.</summary>
    public static class TestHost
    {
        /// <summary>
        /// Default app source used when a test gives none.
        /// </summary>
        public const string Source = "http://localhost/ClientBin/DLPlayer_zenvito.xap";
        /// <summary>
        /// Licence address written into protected test files.
        /// </summary>
        public const string DistributorUrl = "https://license.distributor.example/wm/IssueLicense.asp";
        /// <summary>
        /// Licence address the tests expect the app to hand the player instead.
        /// </summary>
        public const string OverrideUrl = "http://lic.mediahost.example/wsprapi/rightsmanager/un/zenvito/avchannelcom_wm";
        /// <summary>
        /// Replaced at each Start, so Messages covers only the latest app.
        /// </summary>
        static StringWriter output;
        /// <summary>
        /// Every written file goes into this one folder, and a file of the same name is
        /// overwritten.
        /// </summary>
        static readonly string dir = Path.Combine(Path.GetTempPath(), "DLPlayer.Tests");

        /// <summary>A first start clears what earlier runs kept in isolated storage; a later one is the next run.</summary>
        public static DLPlayer_zenvito.App Start(bool out_of_browser = true, string file = null, string source = Source, bool first = true)
        {
            if (first)
            {
                using (var isf = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    isf.Remove();
                }
            }
            // Message text written to the console lands in this writer.
            output = new StringWriter();
            Console.SetOut(output);
            var app = new DLPlayer_zenvito.App();
            // The source and browser mode are set before startup, because startup chooses the
            // first page from them.
            app.Host.Source = new Uri(source);
            app.IsRunningOutOfBrowser = out_of_browser;
            // A null file gives no startup parameters. Any other value, an empty string included,
            // is passed as the "file" parameter.
            app.RaiseStartup(file == null ? new Dictionary<string, string>() : new Dictionary<string, string> { { "file", file } });
            return app;
        }

        /// <summary>What the message boxes said since the start.</summary>
        public static string Messages
        {
            get { return output.ToString(); }
        }

        public static object Page
        {
            // The page is the only child of LayoutRoot; Single throws if there are none or
            // several.
            get { return ((Grid)((FrameworkElement)Application.Current.RootVisual).FindName("LayoutRoot")).Children.Single(); }
        }

        public static T Find<T>(string name)
        {
            return (T)((FrameworkElement)Application.Current.RootVisual).FindName(name);
        }

        public static void Click(string name)
        {
            Find<Button>(name).RaiseClick();
        }

        public static DataGrid Grid
        {
            get { return Find<DataGrid>("dgElement"); }
        }

        /// <summary>The user chooses the files in Add's dialog.</summary>
        public static void Add(params string[] paths)
        {
            // The chosen files are queued before the click so that Add's dialog returns them.
            OpenFileDialog.Chosen = paths.Select(p => new FileInfo(p)).ToArray();
            Click("btnAdd");
        }

        public static T OpenWindow<T>()
        {
            // Returns null when no popup of that type is open, and throws if more than one is.
            return VisualTreeHelper.GetOpenPopups().Select(p => p.Child).OfType<T>().SingleOrDefault();
        }

        public static bool Run(Func<bool> until, double seconds = 5)
        {
            // Pumps the dispatcher until the condition holds or the time runs out; callers use the
            // result as whether the condition came true.
            return Deployment.Current.Dispatcher.Run(TimeSpan.FromSeconds(seconds), until);
        }

        public static string Mp4(string name)
        {
            // Writes a fixed 16-byte sequence under the given name and returns its full path.
            return Write(name, new byte[] { 0, 0, 0, 16, (byte)'f', (byte)'t', (byte)'y', (byte)'p', (byte)'m', (byte)'p', (byte)'4', (byte)'2', 0, 0, 0, 0 });
        }

        public static string Text(string name)
        {
            return Write(name, Encoding.ASCII.GetBytes("not a video"));
        }

        public static string Write(string name, byte[] bytes)
        {
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// An ASF header object holding the given objects; a header of another count or size can
        /// be given as it is.
        /// </summary>
        public static byte[] AsfHeader(params byte[][] children)
        {
            // The body is the child count as 4 bytes in the machine's byte order, two bytes 1 and
            // 2, then the children. For example, one 50-byte child gives a 56-byte body and an
            // 80-byte header object.
            var body = BitConverter.GetBytes(children.Length).Concat(new byte[] { 1, 2 }).Concat(children.SelectMany(c => c)).ToArray();
            return AsfObject("75B22630-668E-11CF-A6D9-00AA0062CE6C", body);
        }

        public static byte[] AsfObject(string guid, byte[] body)
        {
            // Layout: the GUID's 16 bytes, an 8-byte total size that counts those 24 header bytes,
            // then the body. A 56-byte body gives a size of 80.
            return new Guid(guid).ToByteArray().Concat(BitConverter.GetBytes((long)(24 + body.Length))).Concat(body).ToArray();
        }

        /// <summary>The Extended Content Encryption object, with its licence address in LAINFO.</summary>
        public static byte[] ExtendedContentEncryption(string la_url)
        {
            // The XML is UTF-16, and the object body is its byte length as 4 bytes followed by the
            // bytes.
            var xml = Encoding.Unicode.GetBytes("<WRMHEADER version=\"2.0.0.0\"><DATA><LAINFO>" + la_url + "</LAINFO><CID>c1</CID></DATA></WRMHEADER>");
            return AsfObject("298AE614-2622-4C17-B935-DAE07EE9289C", BitConverter.GetBytes(xml.Length).Concat(xml).ToArray());
        }

        /// <summary>A PlayReady protection system record, with its licence address in LA_URL.</summary>
        public static byte[] PlayReady(string la_url)
        {
            var xml = Encoding.Unicode.GetBytes("<WRMHEADER xmlns=\"http://schemas.microsoft.com/DRM/2007/03/PlayReadyHeader\"><DATA><LA_URL>" + la_url + "</LA_URL></DATA></WRMHEADER>");
            // The record is two 16-bit values of 1, the XML's byte length as a 16-bit value, then
            // the XML. The cast wraps lengths above 32767.
            var record = BitConverter.GetBytes((short)1).Concat(BitConverter.GetBytes((short)1)).Concat(BitConverter.GetBytes((short)xml.Length)).Concat(xml).ToArray();
            // The record follows a 16-byte system GUID and 12 zero bytes.
            var body = new Guid("F4637010-03C3-42CD-B932-B48ADF3A6A54").ToByteArray().Concat(new byte[12]).Concat(record).ToArray();
            return AsfObject("9A04F079-9840-4286-AB92-E65BE0885F95", body);
        }
    }
}
