// Stand-in for Silverlight's controls (not the real ones): the members that DLPlayer and its XAML
// use. A DataGrid follows its ItemsSource's changes; a ChildWindow opens in a popup; a click, a
// row edit or a file choice comes from the host part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement owner;

        internal UIElementCollection(UIElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            UIElement.Attach(owner, item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            UIElement.Detach(item);
        }

        protected override void ClearItems()
        {
            var items = this.ToList();
            base.ClearItems();
            items.ForEach(UIElement.Detach);
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return Children; }
        }
    }

    public class Grid : Panel
    {
        public Grid()
        {
            RowDefinitions = new List<RowDefinition>();
        }

        public List<RowDefinition> RowDefinitions { get; private set; }
    }

    public class RowDefinition
    {
        /// <summary>
        /// Heights are plain strings in this stub, as written in XAML; Silverlight's
        /// RowDefinition.Height is a GridLength.
        /// </summary>
        public string Height { get; set; }
    }

    public class StackPanel : Panel
    {
    }

    public class Canvas : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public double FontSize { get; set; }
        public Brush Foreground { get; set; }
        public TextWrapping TextWrapping { get; set; }
    }

    public class Control : FrameworkElement
    {
        public Control()
        {
            IsEnabled = true;
        }

        public bool IsEnabled { get; set; }
    }

    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get { return content; }
            set
            {
                var old_element = content as UIElement;
                content = value;
                if (old_element != null)
                {
                    UIElement.Detach(old_element);
                }
                var element = value as UIElement;
                if (element != null)
                {
                    UIElement.Attach(this, element);
                }
            }
        }

        /// <summary>
        /// Content that is not a UIElement, such as a button's text, gives no visual child in this
        /// stub; Silverlight shows it through the control's template.
        /// </summary>
        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return (content as UIElement) != null ? new[] { (UIElement)content } : Enumerable.Empty<UIElement>(); }
        }
    }

    public class UserControl : ContentControl
    {
    }

    public class Button : ButtonBase
    {
    }

    public class CheckBox : ToggleButton
    {
    }

    public class WebBrowser : FrameworkElement
    {
    }

    public class ListBox : Control
    {
        public ListBox()
        {
            Items = new Collection<object>();
        }

        public Collection<object> Items { get; private set; }
    }

    public class ChildWindow : ContentControl
    {
        private Popup popup;
        private bool? dialog_result;

        public string Title { get; set; }

        public bool? DialogResult
        {
            get { return dialog_result; }
            set
            {
                dialog_result = value;
                Close();
            }
        }

        public event EventHandler Closed;

        public void Show()
        {
            popup = new Popup { Child = this };
            popup.IsOpen = true;
        }

        public void Close()
        {
            if (popup != null)
            {
                popup.IsOpen = false;
                popup = null;
                if (Closed != null)
                {
                    Closed(this, EventArgs.Empty);
                }
            }
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public enum DataGridEditAction { Cancel, Commit }

    public class DataGridCellEditEndedEventArgs : EventArgs
    {
        public DataGridEditAction EditAction { get; internal set; }
    }

    /// <summary>
    /// The selection is the selected item: it follows the item through the collection's changes
    /// and clears, raising SelectionChanged, when the item is removed.
    /// </summary>
    public class DataGrid : Control
    {
        private IEnumerable items_source;
        private object selected_item;

        public IEnumerable ItemsSource
        {
            get { return items_source; }
            set
            {
                var old_notify = items_source as INotifyCollectionChanged;
                if (old_notify != null)
                {
                    old_notify.CollectionChanged -= ItemsSource_CollectionChanged;
                }
                items_source = value;
                var notify = value as INotifyCollectionChanged;
                if (notify != null)
                {
                    notify.CollectionChanged += ItemsSource_CollectionChanged;
                }
                SelectedItem = null;
            }
        }

        public object SelectedItem
        {
            get { return selected_item; }
            set
            {
                if (!Equals(selected_item, value))
                {
                    selected_item = value;
                    if (SelectionChanged != null)
                    {
                        SelectionChanged(this, new SelectionChangedEventArgs());
                    }
                }
            }
        }

        public int SelectedIndex
        {
            get { return Items.IndexOf(selected_item); }
            set
            {
                var items = Items;
                SelectedItem = (0 <= value && value < items.Count) ? items[value] : null;
            }
        }

        public event SelectionChangedEventHandler SelectionChanged;
        public event EventHandler<DataGridCellEditEndedEventArgs> CellEditEnded;

        private List<object> Items
        {
            get { return items_source == null ? new List<object>() : items_source.Cast<object>().ToList(); }
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (selected_item != null && !Items.Contains(selected_item))
            {
                SelectedItem = null;
            }
        }

        /// <summary>The host part: the user ends editing a cell of the selected row.</summary>
        public void RaiseCellEditEnded(DataGridEditAction action)
        {
            if (CellEditEnded != null)
            {
                CellEditEnded(this, new DataGridCellEditEndedEventArgs { EditAction = action });
            }
        }
    }

    public class OpenFileDialog
    {
        /// <summary>Set by the host part: the files that the user chooses, or null to cancel.</summary>
        public static FileInfo[] Chosen { get; set; }

        public bool Multiselect { get; set; }
        public IEnumerable<FileInfo> Files { get; private set; }

        /// <summary>
        /// No dialog is shown here: the files come from the host part's Chosen, and null or no
        /// files gives false. Silverlight opens the dialog only from a user-initiated event, such
        /// as a click, and throws otherwise; this stub makes no such check.
        /// </summary>
        public bool? ShowDialog()
        {
            Files = Multiselect ? Chosen : Chosen?.Take(1).ToArray();
            return Files != null && Files.Any();
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>The host part: a click, which a disabled button does not take.</summary>
        public void RaiseClick()
        {
            if (IsEnabled)
            {
                OnClick();
            }
        }

        protected virtual void OnClick()
        {
            if (Click != null)
            {
                Click(this, new RoutedEventArgs());
            }
        }
    }

    public class ToggleButton : ButtonBase
    {
        public bool? IsChecked { get; set; }

        protected override void OnClick()
        {
            IsChecked = !(IsChecked == true);
            base.OnClick();
        }
    }

    /// <summary>An open popup is part of the live tree.</summary>
    public class Popup : FrameworkElement
    {
        private UIElement child;

        public UIElement Child
        {
            get { return child; }
            set
            {
                child = value;
                child.parent = this;
            }
        }

        public bool IsOpen
        {
            get { return live; }
            set
            {
                VisualTreeHelper.open_popups.Remove(this);
                if (value)
                {
                    VisualTreeHelper.open_popups.Add(this);
                }
                SetLive(value);
            }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return child != null ? new[] { child } : Enumerable.Empty<UIElement>(); }
        }
    }
}
