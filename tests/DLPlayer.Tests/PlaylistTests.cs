/*
 * Checks the file list page's grid: adding and dropping files, refusing duplicates and unsupported
 * files, moving and deleting rows, editing titles, and saving the list to Playlist.xml at exit so
 * the next start can read it back. Titles reads the titles straight from the grid's items.
 * SavedPlaylist opens the saved XML with FileMode.Open, so it throws if no exit has written it
 * yet. Tests that restart with first: false read what the previous exit left in isolated storage.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Xunit;

namespace DLPlayer.Tests
{
    public class PlaylistTests
    {
        static string[] Titles
        {
            get { return TestHost.Grid.ItemsSource.Cast<PlaylistItemElement>().Select(e => e.Title).ToArray(); }
        }

        static XElement SavedPlaylist()
        {
            using (var isf = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = isf.OpenFile("Playlist.xml", FileMode.Open))
            {
                return XElement.Load(stream);
            }
        }

        [Fact]
        public void Add_lists_the_chosen_files_and_selects_the_last()
        {
            TestHost.Start();
            TestHost.Add(TestHost.Mp4("a.mp4"), TestHost.Mp4("b.mp4"));
            Assert.Equal(new[] { "a.mp4", "b.mp4" }, Titles);
            Assert.Equal(1, TestHost.Grid.SelectedIndex);
            // An empty capture means Add raised no message box.
            Assert.Equal("", TestHost.Messages);
        }

        [Fact]
        public void Add_and_drop_report_duplicates_and_unsupported_files()
        {
            TestHost.Start();
            string a = TestHost.Mp4("a.mp4");
            TestHost.Add(a);
            // Re-adding a.mp4 together with a text file gives one combined message covering both
            // kinds of refusal.
            TestHost.Add(a, TestHost.Text("notes.txt"));
            Assert.Contains("Already in list or not supported file.", TestHost.Messages);
            TestHost.Add(a);
            // Carriage returns are dropped so the check holds for either line ending. The trailing
            // newline makes it match only the stand-alone duplicate message, not the start of the
            // combined one.
            Assert.Contains("Already in list\n", TestHost.Messages.Replace("\r", ""));
            TestHost.Add(TestHost.Text("notes.txt"));
            Assert.Contains("Not supported file.", TestHost.Messages);

            // RaiseDrop returns whether the grid handled the drop: file lists are taken and plain
            // text is not.
            Assert.True(TestHost.Grid.RaiseDrop(new DataObject(DataFormats.FileDrop, new[] { new FileInfo(TestHost.Mp4("c.mp4")) })));
            Assert.False(TestHost.Grid.RaiseDrop(new DataObject("Text", "c.mp4")));
            Assert.Equal(new[] { "a.mp4", "c.mp4" }, Titles);
            // The dropped row becomes the selection, so c.mp4 at index 1 is selected.
            Assert.Equal(1, TestHost.Grid.SelectedIndex);
        }

        [Fact]
        public void Buttons_follow_the_selection_and_rows_move_with_it()
        {
            TestHost.Start();
            // With no rows there is nothing to select, so Play starts disabled.
            Assert.False(TestHost.Find<Button>("btnPlay").IsEnabled);
            TestHost.Add(TestHost.Mp4("a.mp4"), TestHost.Mp4("b.mp4"), TestHost.Mp4("c.mp4"));
            Assert.True(TestHost.Find<Button>("btnPlayAll").IsEnabled);
            Assert.False(TestHost.Find<Button>("btnPlayResume").IsEnabled);
            // Add selected the last row (index 2), so Down is disabled and there is no resume
            // point yet.
            Assert.False(TestHost.Find<Button>("btnDown").IsEnabled);

            // Up swaps the selected row with the one above it and the selection moves with it, so
            // c.mp4 goes from index 2 to index 1.
            TestHost.Click("btnUp");
            Assert.Equal(new[] { "a.mp4", "c.mp4", "b.mp4" }, Titles);
            Assert.Equal(1, TestHost.Grid.SelectedIndex);
            TestHost.Click("btnUp");
            Assert.Equal(0, TestHost.Grid.SelectedIndex);
            Assert.False(TestHost.Find<Button>("btnUp").IsEnabled);
            TestHost.Click("btnDown");
            // Down undoes the second Up, moving c.mp4 back to index 1 with the same order as
            // before.
            Assert.Equal(new[] { "a.mp4", "c.mp4", "b.mp4" }, Titles);
            Assert.Equal(1, TestHost.Grid.SelectedIndex);

            TestHost.Click("btnDelete");
            Assert.Equal(new[] { "a.mp4", "b.mp4" }, Titles);
            // Deleting leaves no selection, so Delete disables itself.
            Assert.Equal(-1, TestHost.Grid.SelectedIndex);
            Assert.False(TestHost.Find<Button>("btnDelete").IsEnabled);

            TestHost.Grid.SelectedIndex = 1;
            ((PlaylistItemElement)TestHost.Grid.SelectedItem).Title = "Second";
            // Committing the cell edit is what marks the list changed; the following exit writes
            // the new title to the saved XML.
            TestHost.Grid.RaiseCellEditEnded(DataGridEditAction.Commit);
            Application.Current.RaiseExit();
            Assert.Equal(new[] { "a.mp4", "Second" }, SavedPlaylist().Elements("PlaylistItem").Select(e => (string)e.Attribute("Title")));
        }

        [Fact]
        public void Exit_keeps_the_list_its_selection_and_resume_points()
        {
            var app = TestHost.Start();
            string a = TestHost.Mp4("a.mp4");
            TestHost.Add(a, TestHost.Mp4("b.mp4"));
            TestHost.Click("btnPlayAll");
            var player = TestHost.Find<Garteria.WSPlayer>("Player");
            player.PlayToEnd();
            player.SeekToPosition(System.TimeSpan.FromSeconds(10));
            TestHost.Find<Button>("btnReturn").RaiseClick();
            TestHost.Grid.SelectedIndex = 0;
            app.RaiseExit();

            var saved = SavedPlaylist();
            // Selected is the grid row, Index is the playlist item to resume, and Position is in
            // 100 ns ticks: 10 s × 10,000,000 = 100000000.
            Assert.Equal("0", (string)saved.Attribute("Selected"));
            Assert.Equal("1", (string)saved.Attribute("Index"));
            Assert.Equal("100000000", (string)saved.Attribute("Position"));
            var first = saved.Elements("PlaylistItem").First();
            Assert.Equal("a.mp4", (string)first.Attribute("Title"));
            Assert.Equal("file://" + a, (string)first.Attribute("MediaSource"));

            TestHost.Start(first: false);
            Assert.Equal(new[] { "a.mp4", "b.mp4" }, Titles);
            Assert.Equal(0, TestHost.Grid.SelectedIndex);
            Assert.True(TestHost.Find<Button>("btnPlayAllResume").IsEnabled);
        }

        [Fact]
        public void A_broken_playlist_or_a_selection_past_the_end_starts_clean()
        {
            TestHost.Start();
            using (var isf = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(isf.OpenFile("Playlist.xml", FileMode.Create)))
            {
                // The selection points past the single item, so loading keeps the item but clears
                // the selection to -1.
                writer.Write("<Playlist Selected=\"5\"><PlaylistItem Title=\"a\" MediaSource=\"file:///tmp/a.mp4\" /></Playlist>");
            }
            TestHost.Start(first: false);
            Assert.Equal(new[] { "a" }, Titles);
            Assert.Equal(-1, TestHost.Grid.SelectedIndex);

            using (var isf = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(isf.OpenFile("Playlist.xml", FileMode.Create)))
            {
                // Truncated XML cannot be parsed, so the next start shows an empty list instead of
                // failing.
                writer.Write("<Playlist><PlaylistItem");
            }
            TestHost.Start(first: false);
            Assert.Empty(Titles);
        }
    }
}
