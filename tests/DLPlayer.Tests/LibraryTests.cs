/*
 * Tests for the player's library parts: the licence-address gate PlayerTool.CheckLaUrl, run on ASF
 * headers built in memory; playlist items and player start; the popup list menu; the HTML frame
 * overlaid on the plugin; and unpadded base64url. Most tests begin with TestHost.Start and then
 * check results through the stubbed element tree, the open-popup list and the scripts recorded on
 * HtmlPage.Window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Garteria;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Xunit;

namespace DLPlayer.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Each call passes a new Features. la_url receives the licence address the gate read, even
        /// when the gate refuses the file.
        /// </summary>
        static bool Check(string path, out string la_url)
        {
            return PlayerTool.CheckLaUrl(out la_url, new Features(), path);
        }

        [Fact]
        public void Gate_accepts_the_distributors_address_with_the_override_and_non_drm_files()
        {
            TestHost.Start();
            string la_url;
            // A header whose Extended Content Encryption object names the distributor's address
            // passes, and la_url comes back as the override address rather than the address in the
            // file.
            Assert.True(Check(TestHost.Write("ece.wmv", TestHost.AsfHeader(TestHost.ExtendedContentEncryption(TestHost.DistributorUrl))), out la_url));
            Assert.Equal(TestHost.OverrideUrl, la_url);
            // An unrelated ASF object comes first, so the PlayReady object passes only if the gate
            // looks past the first object in the header.
            var other = TestHost.AsfObject("8CABDCA1-A947-11CF-8EE4-00C00C205365", new byte[8]);
            Assert.True(Check(TestHost.Write("pr.wmv", TestHost.AsfHeader(other, TestHost.PlayReady(TestHost.DistributorUrl))), out la_url));
            Assert.Equal(TestHost.OverrideUrl, la_url);
            // A header with no licence object passes and gives no address, and an .mp4 passes as
            // well.
            Assert.True(Check(TestHost.Write("plain.wmv", TestHost.AsfHeader(other)), out la_url));
            Assert.Null(la_url);
            Assert.True(Check(TestHost.Mp4("a.mp4"), out la_url));

            // This source is served from a staging host and its .xap name carries a suffix. The
            // expected licence address shows both, so the override address comes from the source,
            // not from a fixed value.
            TestHost.Start(source: "http://lic-staging.example/ClientBin/DLPlayer_zenvito.xap");
            Assert.True(Check(TestHost.Write("ece.wmv", TestHost.AsfHeader(TestHost.ExtendedContentEncryption(TestHost.DistributorUrl))), out la_url));
            Assert.StartsWith("http://lic-staging.mediahost.example/wsprapi/rightsmanager/un/zenvito/", la_url);
        }

        [Fact]
        public void Gate_refuses_other_addresses_and_unreadable_files()
        {
            TestHost.Start();
            string la_url;
            Assert.False(Check(TestHost.Write("other.wmv", TestHost.AsfHeader(TestHost.PlayReady("https://elsewhere.example/rightsmanager.asmx"))), out la_url));
            Assert.Equal("https://elsewhere.example/rightsmanager.asmx", la_url);
            // This address holds a host and path like the distributor's, but only after another
            // host, and it is refused.
            Assert.False(Check(TestHost.Write("mirror.wmv", TestHost.AsfHeader(TestHost.PlayReady("http://mirror.example/lic.mediahost.example/wsprapi/rightsmanager/un/zenvito/x"))), out la_url));
            var header = TestHost.AsfHeader(TestHost.ExtendedContentEncryption(TestHost.DistributorUrl));
            // A header cut 20 bytes short, a text file and a path that does not exist are all
            // refused with false. None of them throws.
            Assert.False(Check(TestHost.Write("cut.wmv", header.Take(header.Length - 20).ToArray()), out la_url));
            Assert.False(Check(TestHost.Text("notes.txt"), out la_url));
            Assert.False(Check("/no/such/file.wmv", out la_url));
        }

        [Fact]
        public void Player_tool_makes_items_starts_the_player_and_keeps_paths()
        {
            TestHost.Start();
            var features = new Features();
            string a = TestHost.Mp4("a.mp4");
            var item = (WSPlaylistItem)PlayerTool.CreatePlaylistItem(features, a, 3, "A");
            Assert.Equal(3, item.index);
            Assert.Equal("A", item.Title);
            Assert.Equal(new Uri("file://" + a), item.MediaSource);
            Assert.Null(PlayerTool.CreatePlaylistItem(features, TestHost.Text("notes.txt"), 0, "N"));

            var page = PlayerTool.CreatePlayerPage(features);
            var second = PlayerTool.CreatePlaylistItem(features, TestHost.Mp4("b.mp4"), 4, "B");
            // Starting with a playlist and a chosen item makes the page TestHost's page and that
            // item current, even though it is not first.
            PlayerTool.StartPlayer(page, new ObservableCollection<PlaylistItem> { item, second }, second);
            Assert.Same(page, TestHost.Page);
            Assert.Same(second, page.Player.CurrentPlaylistItem);
            // The single-item form replaces the playlist with a list that holds only that item.
            PlayerTool.StartPlayer(page, item);
            Assert.Same(item, page.Player.Playlist.Single());

            string wmv = TestHost.Write("clip.wmv", TestHost.AsfHeader());
            // The rename setting is stored as the string "True". Even with it set, a .wmv path
            // comes back unchanged and the file stays where it was.
            System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings[AppSettings.keyRenameWmv] = "True";
            Assert.Equal(wmv, PlayerTool.GetFinalPath(features, wmv));
            Assert.True(System.IO.File.Exists(wmv));
        }

        [Fact]
        public void List_box_menu_runs_the_clicked_label_and_closes_on_a_click_outside()
        {
            var app = TestHost.Start();
            app.Host.Content.ActualWidth = 800;
            app.Host.Content.ActualHeight = 600;
            var ran = new List<string>();
            var menu = new ListBoxMenu(new List<Tuple<string, Action>> { Tuple.Create<string, Action>("Play", () => ran.Add("Play")), Tuple.Create<string, Action>("Delete", () => ran.Add("Delete")) });

            // The content is 800 by 600, so a menu opened at (700, 500) gets list-area margins of
            // 800 - 700 = 100 on the right and 600 - 500 = 100 on the bottom. Child 0 of the
            // popup's grid is the area outside the list.
            menu.Open(new Point(700, 500));
            var root = (Grid)VisualTreeHelper.GetOpenPopups().Single().Child;
            Assert.Equal(800, root.Width);
            var list_area = (Grid)root.Children[1];
            Assert.Equal(new Thickness(0, 0, 100, 100), list_area.Margin);
            var labels = ((ListBox)list_area.Children.Single()).Items.Cast<TextBlock>().ToList();
            Assert.Equal(new[] { "Play", "Delete" }, labels.Select(l => l.Text));
            // Releasing the mouse on a label runs only that label's action and closes the popup.
            labels[1].RaiseMouseLeftButtonUp();
            Assert.Empty(VisualTreeHelper.GetOpenPopups());
            Assert.Equal(new[] { "Delete" }, ran);

            menu.Open(new Point(10, 10));
            var outside = ((Grid)VisualTreeHelper.GetOpenPopups().Single().Child).Children[0];
            // A right click outside the list is reported as handled and closes the menu. A left
            // press outside also closes it, and neither runs an action, so ran keeps its single
            // entry.
            Assert.True(outside.RaiseMouseRightButtonDown());
            Assert.Empty(VisualTreeHelper.GetOpenPopups());
            menu.Open(new Point(10, 10));
            ((Grid)VisualTreeHelper.GetOpenPopups().Single().Child).Children[0].RaiseMouseLeftButtonDown();
            Assert.Empty(VisualTreeHelper.GetOpenPopups());
            Assert.Single(ran);
        }

        [Fact]
        public void Html_host_overlays_a_frame_in_the_browser_only()
        {
            TestHost.Start(out_of_browser: false);
            var comma_culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma_culture.NumberFormat.NumberDecimalSeparator = ",";
            // The comma decimal separator shows whether the pixel values and script arguments are
            // written culture-independently.
            CultureInfo.CurrentCulture = comma_culture;
            var host = new WSHtmlHost { Width = 320, Height = 240, Margin = new Thickness(20.5, 30, 0, 0), NavigationUrl = "http://localhost/info.html" };
            var area = new Grid { Margin = new Thickness(10, 5, 0, 0) };
            area.Children.Add(host);
            var layout_root = TestHost.Find<Grid>("LayoutRoot");
            layout_root.Children.Add(area);
            Assert.NotEqual("", HtmlPage.Plugin.Id);

            host.HostVisible = true;
            var div = HtmlPage.Document.Body.Children.Last();
            Assert.Equal("div", div.TagName);
            // The offsets add the two margins: 20.5 + 10 = 30.5px left and 30 + 5 = 35px top. The
            // 20.5 would be written as 30,5 if the current culture were used.
            Assert.Equal(new[] { "30.5px", "35px", "320px", "240px" }, new[] { "left", "top", "width", "height" }.Select(div.GetStyleAttribute));
            var frame = div.Children.Single();
            Assert.Equal("iframe", frame.TagName);
            Assert.Equal("http://localhost/info.html", frame.GetAttribute("src"));
            host.setHtmlString("<p>it's\n</p>");
            // <, > and the apostrophe become \x3c, \x3e and \x27 inside the doc.write string, and
            // the newline becomes \n.
            Assert.Contains(@"doc.write('\x3cp\x3eit\x27s\n\x3c/p\x3e')", HtmlPage.Window.Evaluated.Last());
            Assert.Null(host.InvokeScript("show", new object[] { "a\"b", 3, 1.5, true, null }));
            // The script was built under the comma culture in the line above, so checking it after
            // the reset still proves that 1.5 was written with a dot. The quote in "a\"b" becomes
            // \x22.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Contains(".contentWindow.show('a\\x22b',3,1.5,true,null);", HtmlPage.Window.Evaluated.Last());
            host.HostVisible = false;
            // Hiding removes the overlay div. Showing again builds a new frame with the same
            // address.
            Assert.DoesNotContain(div, HtmlPage.Document.Body.Children);
            host.HostVisible = true;
            Assert.Equal("http://localhost/info.html", HtmlPage.Document.Body.Children.Last().Children.Single().GetAttribute("src"));

            Func<int> polls = () => HtmlPage.Window.Evaluated.Count(script => script.Contains("getElementAbsolutePos(\""));
            // Removing the area takes the host out of the tree. With the record cleared, no
            // getElementAbsolutePos poll may appear during the short wait, and polling must resume
            // once the area is added back.
            layout_root.Children.Remove(area);
            HtmlPage.Window.Evaluated.Clear();
            Assert.False(TestHost.Run(() => polls() > 0, 0.3));
            layout_root.Children.Add(area);
            Assert.True(TestHost.Run(() => polls() > 0));
            // Exactly one poll has been recorded at the moment the wait first succeeds.
            Assert.Equal(1, polls());

            TestHost.Start(out_of_browser: true);
            // When started out of the browser, adding a host is expected to leave the plugin id
            // empty.
            TestHost.Find<Grid>("LayoutRoot").Children.Add(new WSHtmlHost());
            Assert.Equal("", HtmlPage.Plugin.Id);
        }

        [Fact]
        public void Base64_url_strings_round_trip_without_padding()
        {
            var bytes = new byte[] { 0xfb, 0xff, 0xfe, 0x01, 0x02 };
            // Lengths 0 to 5 give remainders 0, 1, 2, 0, 1, 2 modulo 3. Together they cover the
            // empty array and both unpadded endings, with one or two leftover bytes.
            for (int length = 0; length <= bytes.Length; length++)
            {
                string s = CommonTool.ToBase64UrlString(bytes.Take(length).ToArray());
                Assert.DoesNotContain(s, c => c == '+' || c == '/' || c == '=');
                Assert.Equal(bytes.Take(length), CommonTool.FromBase64UrlString(s));
            }
        }
    }
}
