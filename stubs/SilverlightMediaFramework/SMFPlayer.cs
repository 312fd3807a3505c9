// Stand-in for the Silverlight Media Framework's player (not the real one): no media is decoded
// and no licence is fetched. It keeps the playlist and the current item, opens an item when it
// becomes current, and moves on when the host part brings an item to its end, raising MediaEnded,
// then opening the next item, and PlaylistReachedEnd after the last.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Microsoft.SilverlightMediaFramework.Core.Media;

namespace Microsoft.SilverlightMediaFramework.Core.Media
{
    public enum DeliveryMethods { ProgressiveDownload, AdaptiveStreaming }

    public class PlaylistItem
    {
        public Uri MediaSource { get; set; }
        public DeliveryMethods DeliveryMethod { get; set; }
        public string Title { get; set; }
    }
}

namespace Microsoft.SilverlightMediaFramework.Core
{
    public class SMFPlayer : ContentControl
    {
        private PlaylistItem current_item;
        private ObservableCollection<PlaylistItem> playlist;
        private double volume_level = 0.5;
        private bool is_muted;

        public SMFPlayer()
        {
            LicenseAcquirer = new LicenseAcquirer();
            Loaded += SMFPlayer_Loaded;
        }

        public bool AutoPlay { get; set; }
        public LicenseAcquirer LicenseAcquirer { get; private set; }
        public TimeSpan PlaybackPosition { get; private set; }

        public ObservableCollection<PlaylistItem> Playlist
        {
            get { return playlist; }
            set
            {
                playlist = value;
                if (value == null)
                {
                    current_item = null;
                }
            }
        }

        /// <summary>An item that becomes current is opened from its start.</summary>
        public PlaylistItem CurrentPlaylistItem
        {
            get { return current_item; }
            set
            {
                current_item = value;
                PlaybackPosition = TimeSpan.Zero;
                if (value != null)
                {
                    Raise(PlaylistItemChanged);
                    Raise(MediaOpened);
                }
            }
        }

        public double VolumeLevel
        {
            get { return volume_level; }
            set
            {
                volume_level = value;
                Raise(VolumeLevelChanged);
            }
        }

        public bool IsMuted
        {
            get { return is_muted; }
            set
            {
                is_muted = value;
                Raise(IsMutedChanged);
            }
        }

        public event EventHandler PlaylistItemChanged;
        public event EventHandler MediaOpened;
        public event EventHandler MediaEnded;
        public event EventHandler PlaylistReachedEnd;
        public event EventHandler VolumeLevelChanged;
        public event EventHandler IsMutedChanged;

        public void SeekToPosition(TimeSpan position)
        {
            PlaybackPosition = position;
        }

        public void Stop()
        {
            PlaybackPosition = TimeSpan.Zero;
        }

        /// <summary>The host part: the current item plays to its end.</summary>
        public void PlayToEnd()
        {
            Raise(MediaEnded);
            int index = playlist.IndexOf(current_item);
            if (index + 1 < playlist.Count)
            {
                CurrentPlaylistItem = playlist[index + 1];
            }
            else
            {
                Raise(PlaylistReachedEnd);
            }
        }

        private void SMFPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            if (AutoPlay && current_item == null && playlist != null && playlist.Count > 0)
            {
                CurrentPlaylistItem = playlist[0];
            }
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}

namespace Microsoft.SilverlightMediaFramework.Plugins.Metadata
{
    internal static class Placeholder
    {
    }
}

namespace Microsoft.SilverlightMediaFramework.Plugins.Primitives.Extended
{
    internal static class Placeholder
    {
    }
}
