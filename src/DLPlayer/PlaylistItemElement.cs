/*
 * A bindable playlist entry: only Title raises PropertyChanged, so the file path and the resume
 * position can change without notifying bindings.
 */
using System;
using System.ComponentModel;

namespace DLPlayer
{
    public class PlaylistItemElement : INotifyPropertyChanged
    {
        private string _Title;
        public string Title
        {
            get { return _Title; }
            set
            {
                // Assigning an equal title raises no event.
                if (_Title != value)
                {
                    _Title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        public string FullName { get; set; }
        public TimeSpan? Position { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
