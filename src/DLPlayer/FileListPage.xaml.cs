/*
 * Keeps a list of local media files in a data grid and plays one entry or the whole list on a
 * shared player page. The list is read from an XML file in isolated storage when the page is
 * built. It is written back when the application's save-data event fires and the modified flag is
 * set. Play actions turn grid indices into player items that carry their index. Player events then
 * map positions back to entries, either as a per-entry resume position or as a play-all resume
 * point. Reordering or deleting entries clears the play-all resume point, because its stored index
 * would no longer match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.IO;
using System.Xml.Linq;
using System.IO.IsolatedStorage;
using System.Collections.ObjectModel;
using System.Windows.Threading;

using Microsoft.SilverlightMediaFramework.Core.Media;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;
using Garteria;

namespace DLPlayer
{
    public partial class FileListPage : UserControl
    {
        /// <summary>
        /// Shared by every instance and passed to each PlayerTool call; AddFileInfo2Playlist also
        /// reads it to decide whether .wmv files may be renamed.
        /// </summary>
        private static Features features = new Features();
        private const string local_file_prefix = "file://";

        /// <summary>
        /// Setting this to null makes ReadPlaylist and WritePlaylist do nothing.
        /// </summary>
        public string PlaylistFilename = "Playlist.xml";
        private PlayerPage player_page;
        /// <summary>
        /// Dirty flag: FileListPage_save_data writes the playlist only while this is true, then
        /// clears it.
        /// </summary>
        private bool modified = false;
        /// <summary>
        /// Bound to dgElement; positions in this collection are the indices stored in
        /// WSPlaylistItem.index and start_index, so any reorder or removal shifts their meaning.
        /// </summary>
        private ObservableCollection<PlaylistItemElement> elements;
        /// <summary>
        /// Play-all resume point: the element index and position where multi-item playback stopped;
        /// both are saved only when both are non-null.
        /// </summary>
        private int? start_index = null;
        private TimeSpan? start_position = null;

        public FileListPage()
        {
            InitializeComponent();
            InitFileListPage();
        }

        private void InitFileListPage()
        {
            AppDL.save_data_handler += FileListPage_save_data;

            // Cleared before ReadPlaylist, which may restore both values from the file.
            ResetStart();

            // Created once and reused for every playback, so the handlers below are attached only
            // once.
            player_page = PlayerTool.CreatePlayerPage(features);
            player_page.Player.AutoPlay = true;
            player_page.Player.MediaEnded += Player_MediaEnded;
            player_page.Player.PlaylistReachedEnd += Player_PlaylistReachedEnd;
            player_page.Player.ReturnClick += Player_ReturnClick;

            elements = new ObservableCollection<PlaylistItemElement>();
            // ReadPlaylist returns -1 when the file is missing or unreadable; clamping to 0
            // selects the first row, and the range check below keeps an empty list, or a stored
            // index beyond the count, unselected.
            int selected = ReadPlaylist();
            if (selected < 0)
            {
                selected = 0;
            }

            dgElement.ItemsSource = elements;
            if ((0 <= selected) && (selected < elements.Count))
            {
                dgElement.SelectedIndex = selected;
            }
            // Runs after the selection is set so the button states match the restored selection
            // and resume data.
            UpdateControls();

            // Launcher handling waits for Loaded, after the grid and list are ready.
            Loaded += FileListPage_Loaded;
        }

        private void FileListPage_Loaded(object sender, RoutedEventArgs e)
        {
            StartPlayFromLauncher();
        }

        /// <summary>
        /// Plays a file passed in from the launcher once. The path is cleared before use, so a
        /// later Loaded event does not replay it. A file already in the list is selected; otherwise
        /// it is added and the new last row is selected. Playback always starts from the beginning.
        /// A missing or unsupported file only queues a message.
        /// </summary>
        private void StartPlayFromLauncher()
        {
            if (AppDL.is_from_launcher && (!string.IsNullOrEmpty(AppDL.filepath_from_launcher)))
            {
                string filepath = AppDL.filepath_from_launcher;
                AppDL.filepath_from_launcher = null;
                FileInfo fi = new FileInfo(filepath);
                string la_url;
                if (fi.Exists && PlayerTool.CheckLaUrl(out la_url, features, filepath))
                {
                    bool exist = false;
                    for (int idx = 0; idx < elements.Count; idx++)
                    {
                        // The match is an exact string comparison of full paths, so differently
                        // cased paths count as different files.
                        if (elements[idx].FullName == fi.FullName)
                        {
                            dgElement.SelectedIndex = idx;
                            // Marks the list as modified so the new selection is saved.
                            modified = true;
                            exist = true;
                            break;
                        }
                    }
                    if (!exist)
                    {
                        AddFileInfo2Playlist(fi);
                        dgElement.SelectedIndex = elements.Count() - 1;
                    }
                    PlayStartOne(false);
                    return;
                }
                else
                {
                    string message = AppDL.ui_culture_is_ja ? "再生できないファイルです" : "Not supported file.";
                    // The message box is queued through SmartDispatcher instead of being shown
                    // inside the Loaded handler.
                    SmartDispatcher.BeginInvoke( () => { MessageBox.Show(message, Application.Current.MainWindow.Title, MessageBoxButton.OK); } );
                }
            }
        }

        private void ResetStart()
        {
            start_index = null;
            start_position = null;
        }

        private void FileListPage_save_data(object sender, EventArgs e)
        {
            // SavePosition runs first because it can update resume data and set modified; the
            // write below then includes that position.
            SavePosition();
            if (modified)
            {
                // The grid's current selection is stored as Selected, which is -1 when no row is
                // selected.
                WritePlaylist(dgElement.SelectedIndex);
                modified = false;
            }
        }

        /// <summary>
        /// Rebuilds elements from the XML file and returns its Selected value, or -1 when the
        /// attribute is missing or unparsable, or on any failure. The list is cleared first, so if
        /// an exception stops the read, only the entries loaded so far remain. Positions are stored
        /// as TimeSpan ticks (10,000,000 per second). Only items with a file-scheme MediaSource are
        /// kept; others are dropped silently.
        /// </summary>
        private int ReadPlaylist()
        {
            if (PlaylistFilename != null)
            {
                try
                {
                    int selected = -1;
                    elements.Clear();
                    using (var isf = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        using (var stream = new StreamReader(isf.OpenFile(PlaylistFilename, FileMode.Open)))
                        {
                            var playlist_el = XElement.Load(stream);
                            {
                                int v;
                                if ((playlist_el.Attribute("Selected") != null) && int.TryParse(playlist_el.Attribute("Selected").Value, out v))
                                {
                                    selected = v;
                                }
                            }
                            {
                                int index;
                                if ((playlist_el.Attribute("Index") != null) && int.TryParse(playlist_el.Attribute("Index").Value, out index))
                                {
                                    start_index = index;
                                }
                            }
                            {
                                long ticks;
                                if ((playlist_el.Attribute("Position") != null) && long.TryParse(playlist_el.Attribute("Position").Value, out ticks))
                                {
                                    start_position = new TimeSpan(ticks);
                                }
                            }
                            foreach (var playlist_item_el in playlist_el.Elements("PlaylistItem"))
                            {
                                string title = (playlist_item_el.Attribute("Title") != null) ? playlist_item_el.Attribute("Title").Value : null;
                                TimeSpan? pos = null;
                                {
                                    long v;
                                    if ((playlist_item_el.Attribute("Position") != null) && long.TryParse(playlist_item_el.Attribute("Position").Value, out v))
                                    {
                                        pos = new TimeSpan(v);
                                    }
                                }
                                if (playlist_item_el.Attribute("MediaSource") != null)
                                {
                                    // A malformed URI throws here; the catch below ends the whole
                                    // read, so later items are not loaded and -1 is returned.
                                    Uri uri = new Uri(playlist_item_el.Attribute("MediaSource").Value);
                                    if (uri.Scheme.Equals("file", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        string fullname = uri.LocalPath;
                                        var new_elem = new PlaylistItemElement { Title = title, FullName = fullname, Position = pos };
                                        elements.Add(new_elem);
                                    }
                                }
                            }
                        }
                    }
                    return selected;
                }
                catch
                {
                }
            }
            return -1;
        }

        /// <summary>
        /// Replaces the whole file (FileMode.Create) with the current list and selection. Index and
        /// Position are written only when both resume values exist. Exceptions are swallowed, so
        /// the caller still clears modified even if nothing was written.
        /// </summary>
        private void WritePlaylist(int selected)
        {
            if (PlaylistFilename != null)
            {
                try
                {
                    using (var isf = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        using (var stream = new IsolatedStorageFileStream(PlaylistFilename, FileMode.Create, isf))
                        {
                            var playlist_el = new XElement("Playlist");
                            playlist_el.SetAttributeValue("Selected", selected);
                            if ((start_index != null) && (start_position != null))
                            {
                                playlist_el.SetAttributeValue("Index", start_index.Value);
                                playlist_el.SetAttributeValue("Position", start_position.Value.Ticks);
                            }
                            foreach (var el in elements)
                            {
                                var playlist_item_el = new XElement("PlaylistItem");
                                playlist_item_el.SetAttributeValue("Title", el.Title);
                                // A null FullName gives just the prefix.
                                playlist_item_el.SetAttributeValue("MediaSource", local_file_prefix + el.FullName);
                                if (el.Position != null)
                                {
                                    // Stored as ticks; for example a 90-second position becomes
                                    // 900000000.
                                    playlist_item_el.SetAttributeValue("Position", el.Position.Value.Ticks);
                                }
                                playlist_el.Add(playlist_item_el);
                            }
                            playlist_el.Save(stream);
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Builds a player playlist from the given element indices. Entries with an empty path are
        /// skipped without being counted; missing or unsupported files are counted. The item whose
        /// index equals starting_index gets starting_position. A null starting_index becomes -1 and
        /// matches nothing, because indices are never negative. If no item is playable, the counts
        /// choose the message; with both counts zero, for example an empty index list, nothing is
        /// shown.
        /// </summary>
        private void PlayStart(IList<int> item_indexes, int? starting_index, TimeSpan? starting_position)
        {
            int not_exist = 0;
            int not_supported = 0;
            ObservableCollection<PlaylistItem> playlist = new ObservableCollection<PlaylistItem>();
            WSPlaylistItem start_item = null;
            foreach (int idx in item_indexes)
            {
                PlaylistItemElement pi = elements[idx];
                string fullname = pi.FullName;
                if (!string.IsNullOrEmpty(fullname))
                {
                    var fi = new FileInfo(fullname);
                    if (fi.Exists)
                    {
                        string la_url;
                        // CheckLaUrl both decides whether the file is playable and supplies the
                        // la_url value stored on the item.
                        if (PlayerTool.CheckLaUrl(out la_url, features, fullname))
                        {
                            var item = new WSPlaylistItem()
                            {
                                index = idx,
                                la_url = la_url,
                                MediaSource = new Uri(local_file_prefix + fi.FullName),
                                DeliveryMethod = DeliveryMethods.ProgressiveDownload,
                                Title = pi.Title
                            };
                            if (idx == (starting_index ?? -1))
                            {
                                item.StartPosition = starting_position;
                                start_item = item;
                            }
                            playlist.Add(item);
                        }
                        else
                        {
                            not_supported++;
                        }
                    }
                    else
                    {
                        not_exist++;
                    }
                }
            }
            if (playlist.Count() > 0)
            {
                // The current item is cleared before the playlist is replaced. It is set again
                // only when the resume target was playable; otherwise it stays null.
                player_page.Player.CurrentPlaylistItem = null;
                player_page.Player.Playlist = playlist;
                if (start_item != null)
                {
                    player_page.Player.CurrentPlaylistItem = start_item;
                }
                UserControlContainer.SwitchControl(player_page);

                // A missing or unparsable setting leaves fullscreen off. Holding Shift inverts the
                // setting: with the setting true and Shift held, playback stays windowed.
                bool fullscreen = false;
                try
                {
                    var sets = AppSettings.GetSettings();
                    fullscreen = bool.Parse(sets[AppSettings.keyPlayerFullScreen] as string);
                }
                catch
                {
                }
                if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                {
                    fullscreen = !fullscreen;
                }
                if (fullscreen)
                {
                    Application.Current.Host.Content.IsFullScreen = true;
                }
            }
            else
            {
                bool ui_culture_is_ja = AppDL.ui_culture_is_ja;
                string message = null;
                if (not_exist > 0 && not_supported > 0)
                {
                    message = ui_culture_is_ja ? "存在しないか再生できないファイルです" : "Not exist or not supported file.";
                }
                else if (not_exist > 0)
                {
                    message = ui_culture_is_ja ? "存在しないファイルです" : "Not exist file.";
                }
                else if (not_supported > 0)
                {
                    message = ui_culture_is_ja ? "再生できないファイルです" : "Not supported file.";
                }
                if (!string.IsNullOrEmpty(message))
                {
                    SmartDispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show(message, Application.Current.MainWindow.Title, MessageBoxButton.OK);
                    });
                }
            }
        }

        /// <summary>
        /// Plays only the selected row. With resume, that row's stored Position is the start; when
        /// it is null, playback starts from the beginning.
        /// </summary>
        private void PlayStartOne(bool resume)
        {
            int index = dgElement.SelectedIndex;
            if ((0 <= index) && (index <= (elements.Count() - 1)))
            {
                var item_indexes = new List<int> { index };
                PlayStart(item_indexes, resume ? index : (int?)null, resume ? elements[index].Position : (TimeSpan?)null);
            }
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            PlayStartOne(false);
        }

        private void btnPlayAll_Click(object sender, RoutedEventArgs e)
        {
            // Plays every entry from the beginning, ignoring both kinds of resume data.
            var item_indexes = Enumerable.Range(0, elements.Count()).ToList();
            PlayStart(item_indexes, null, null);
        }

        private void btnPlayResume_Click(object sender, RoutedEventArgs e)
        {
            PlayStartOne(true);
        }

        private void btnPlayAllResume_Click(object sender, RoutedEventArgs e)
        {
            var item_indexes = Enumerable.Range(0, elements.Count()).ToList();
            // When start_index is null no item gets a start position; the button is normally
            // disabled in that case by UpdateControls.
            PlayStart(item_indexes, start_index, start_position);
        }

        /// <summary>
        /// Play-all needs more than one entry. Resume-all also needs the button to be visible and a
        /// stored start_index. Single resume needs the selected entry to have a saved Position.
        /// </summary>
        private void UpdateControls()
        {
            btnPlayAll.IsEnabled = (elements.Count() > 1);
            btnPlayAllResume.IsEnabled = (btnPlayAllResume.Visibility == Visibility.Visible) && (elements.Count() > 1) && (start_index != null);
            int index = dgElement.SelectedIndex;
            if (index < 0)
            {
                btnPlay.IsEnabled = false;
                btnPlayResume.IsEnabled = false;
                btnUp.IsEnabled = false;
                btnDown.IsEnabled = false;
                btnDelete.IsEnabled = false;
            }
            else
            {
                btnPlay.IsEnabled = true;
                btnPlayResume.IsEnabled = elements[index].Position != null;
                btnUp.IsEnabled = (index > 0);
                btnDown.IsEnabled = (index < (elements.Count() - 1));
                btnDelete.IsEnabled = true;
            }
        }

        private void dgElement_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection change counts as a modification so that Selected is persisted.
            modified = true;
            UpdateControls();
        }

        /// <summary>
        /// Adds one entry titled with the file name. A .wmv file is renamed on disk to .wswmv only
        /// when both feature flags and the rename setting allow it. A missing setting makes
        /// bool.Parse throw, which means no rename; a failed move keeps the original name and path.
        /// </summary>
        private void AddFileInfo2Playlist(FileInfo fi)
        {
            bool rename_wmv = false;
            try
            {
                var sets = AppSettings.GetSettings();
                rename_wmv = features.AcceptWmvPyv && features.CanChangeWmvToWswmv && bool.Parse(sets[AppSettings.keyRenameWmv] as string);
            }
            catch
            {
            }
            string name = fi.Name;
            string fullname = fi.FullName;
            if (rename_wmv && fi.Extension.Equals(".wmv", StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    var newfilepath = System.IO.Path.ChangeExtension(fullname, ".wswmv");
                    File.Move(fullname, newfilepath);
                    name = System.IO.Path.GetFileName(newfilepath);
                    fullname = newfilepath;
                }
                catch
                {
                }
            }
            var new_elem = new PlaylistItemElement { Title = name, FullName = fullname };
            elements.Add(new_elem);
            modified = true;
        }

        /// <summary>
        /// Adds files that are not already listed by exact full path and that CheckLaUrl accepts,
        /// then selects the last row if anything was added. Skips are reported in one message. For
        /// example, with three dropped files, one already listed and two new, both new files are
        /// added and "Already in list" is shown.
        /// </summary>
        private void AddFiles2Playlist(IEnumerable<FileInfo> files)
        {
            int num_added = 0;
            int num_already = 0;
            int num_not_supported = 0;
            foreach (var fi in files)
            {
                if (elements.Any(e => e.FullName == fi.FullName))
                {
                    num_already++;
                    continue;
                }
                string la_url;
                if (!PlayerTool.CheckLaUrl(out la_url, features, fi.FullName))
                {
                    num_not_supported++;
                    continue;
                }
                AddFileInfo2Playlist(fi);
                num_added++;
            }
            if (num_added > 0)
            {
                dgElement.SelectedIndex = elements.Count() - 1;
            }

            bool ui_culture_is_ja = AppDL.ui_culture_is_ja;
            string message = null;
            if (num_already > 0 && num_not_supported > 0)
            {
                message = ui_culture_is_ja ? "すでにリストにあるか再生できないファイルです" : "Already in list or not supported file.";
            }
            else if (num_already > 0)
            {
                message = ui_culture_is_ja ? "すでにリストにあるファイルです" : "Already in list";
            }
            else if (num_not_supported > 0)
            {
                message = ui_culture_is_ja ? "再生できないファイルです" : "Not supported file.";
            }
            if (!string.IsNullOrEmpty(message))
            {
                SmartDispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show(message, Application.Current.MainWindow.Title, MessageBoxButton.OK);
                });
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            var ofd = new OpenFileDialog();
            ofd.Multiselect = true;
            if (ofd.ShowDialog() == true)
            {
                AddFiles2Playlist(ofd.Files);
            }
        }

        /// <summary>
        /// Removing a row shifts later indices, so the play-all resume point is cleared.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            int index = dgElement.SelectedIndex;
            if ((0 <= index) && (index <= (elements.Count() - 1)))
            {
                elements.RemoveAt(index);
                modified = true;
                ResetStart();
            }
        }

        /// <summary>
        /// Moves the selected row up one place and keeps it selected. Indices change, so the
        /// play-all resume point is cleared.
        /// </summary>
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            int index = dgElement.SelectedIndex;
            if ((0 < index) && (index <= (elements.Count() - 1)))
            {
                var item = elements[index];
                elements.RemoveAt(index);
                elements.Insert(index - 1, item);
                modified = true;
                dgElement.SelectedIndex = index - 1;
                ResetStart();
            }
        }

        /// <summary>
        /// Mirror of btnUp_Click: the last row cannot move down.
        /// </summary>
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            int index = dgElement.SelectedIndex;
            if ((0 <= index) && (index < (elements.Count() - 1)))
            {
                var item = elements[index];
                elements.RemoveAt(index);
                elements.Insert(index + 1, item);
                modified = true;
                dgElement.SelectedIndex = index + 1;
                ResetStart();
            }
        }

        /// <summary>
        /// Only committed edits mark the list modified; cancelled edits change nothing.
        /// </summary>
        private void dgElement_CellEditEnded(object sender, DataGridCellEditEndedEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Commit)
            {
                modified = true;
            }
        }

        /// <summary>
        /// Accepts only file drops that arrive as a FileInfo array; any other data is left
        /// unhandled.
        /// </summary>
        private void dgElement_Drop(object sender, DragEventArgs e)
        {
            if (e.Data != null)
            {
                var flist = e.Data.GetData(DataFormats.FileDrop) as FileInfo[];
                if (flist != null)
                {
                    AddFiles2Playlist(flist);
                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            }
        }

        /// <summary>
        /// Setting the player's playlist to null means later SavePosition or ClearPosition calls
        /// find no playlist and do nothing.
        /// </summary>
        private void BackToThis()
        {
            var player = player_page.Player;
            player.Stop();
            player.Playlist = null;
            UserControlContainer.SwitchControl(this);
        }

        /// <summary>
        /// Maps the player's current item back to its list entry through its stored index. When the
        /// player has more than one item, the position becomes the play-all resume point. With a
        /// single item, the position is stored on that entry instead. Items without an index are
        /// ignored.
        /// </summary>
        private void SavePosition()
        {
            var player = player_page.Player;
            if ((player.Playlist != null) && (player.CurrentPlaylistItem != null))
            {
                var cur_item = player.CurrentPlaylistItem as WSPlaylistItem;
                if (cur_item != null)
                {
                    if (cur_item.index != null)
                    {
                        if (player.Playlist.Count() > 1)
                        {
                            start_index = cur_item.index.Value;
                            start_position = player.PlaybackPosition;
                        }
                        else
                        {
                            elements[cur_item.index.Value].Position = player.PlaybackPosition;
                        }
                        modified = true;
                        UpdateControls();
                    }
                }
            }
        }

        /// <summary>
        /// Clears only the entry's own Position; the play-all resume point is left as it is.
        /// </summary>
        private void ClearPosition()
        {
            var player = player_page.Player;
            if ((player.Playlist != null) && (player.CurrentPlaylistItem != null))
            {
                var cur_item = player.CurrentPlaylistItem as WSPlaylistItem;
                if (cur_item != null)
                {
                    if (cur_item.index != null)
                    {
                        elements[cur_item.index.Value].Position = null;
                        modified = true;
                        UpdateControls();
                    }
                }
            }
        }

        private void Player_MediaEnded(object sender, EventArgs e)
        {
            // A finished item loses its saved position, so its next resume starts from the
            // beginning.
            ClearPosition();
        }

        private void Player_PlaylistReachedEnd(object sender, EventArgs e)
        {
            // Reaching the end of the playlist returns without saving a position.
            BackToThis();
        }

        private void Player_ReturnClick(object sender, RoutedEventArgs e)
        {
            // Must run before BackToThis, which empties the player's playlist and would make
            // SavePosition do nothing.
            SavePosition();
            BackToThis();
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            // Launcher sessions get CWPlayerSettings and other sessions get CWSettings; both close
            // into Settings_Closed, which does nothing.
            if (AppDL.is_from_launcher)
            {
                var settings = new CWPlayerSettings();
                settings.Closed += Settings_Closed;
                settings.Show();
            }
            else
            {
                var settings = new CWSettings();
                settings.Closed += Settings_Closed;
                settings.Show();
            }
        }

        private void Settings_Closed(object sender, EventArgs e)
        {
        }
    }
}
