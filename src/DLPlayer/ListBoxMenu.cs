/*
 * Shows a simple context menu of text items in a Popup at a given point. The popup holds a
 * transparent layer the size of the whole content, so a click outside the list closes the menu.
 * Each item's click closes the menu first and then runs its action. Close relies on a popup that
 * Open has already created.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Collections.Generic;

namespace DLPlayer
{
    public class ListBoxMenu
    {
        /// <summary>
        /// Item1 is the shown label and Item2 is the action run when that label is clicked.
        /// </summary>
        private List<Tuple<string, Action>> _items;
        private Popup _popup;

        public ListBoxMenu(List<Tuple<string, Action>> items)
        {
            _items = items;
        }

        public void Open(Point point)
        {
            // context Open
            ShowPopup(point);
        }

        public void Close()
        {
            HidePopup();
        }

        /// <summary>
        /// Any popup already shown is closed first, so only one menu is open at a time.
        /// </summary>
        private void ShowPopup(Point point)
        {
            if (_popup != null) {
                _popup.IsOpen = false;
                _popup = null;
            }
            _popup = CreateContextMenu(point);
            _popup.IsOpen = true;
        }

        private void HidePopup()
        {
            _popup.IsOpen = false;
        }

        private Popup CreateContextMenu(Point point)
        {
            var popup = new Popup();
            var root  = new Grid();
            var rect  = new Canvas();

            popup.Child = root;

            // The transparent full-size canvas catches clicks that miss the list; the left or
            // right button closes the menu.
            rect.MouseLeftButtonDown += (sender, e) =>
            {
                HidePopup();
            };
            rect.MouseRightButtonDown += (sender, e) =>
            {
                // The right click is marked handled so it does not go on to whatever is under the
                // menu.
                e.Handled = true;
                HidePopup();
            };
            rect.Background = new SolidColorBrush(Colors.Transparent);

            root.Children.Add(rect);
            root.Children.Add(CreateContextMenuItems(point));

            root.Width  = Application.Current.Host.Content.ActualWidth;
            root.Height = Application.Current.Host.Content.ActualHeight;
            rect.Width  = root.Width;
            rect.Height = root.Height;

            return popup;
        }

        private FrameworkElement CreateContextMenuItems(Point point)
        {
            var root = new ListBox();

            foreach (var item in _items)
            {
                var tb = new TextBlock() { Text = item.Item1 };
                // The popup is hidden before the action runs, so an action that opens another menu
                // or dialog is not covered by this one.
                tb.MouseLeftButtonUp += (sender, e) =>
                {
                    HidePopup();
                    item.Item2();
                };

                root.Items.Add(tb);
            }

            // The right and bottom margins place the list's bottom-right corner at the point. For
            // an 800×600 content area and a point at (300, 200), the margins are 500 on the right
            // and 400 at the bottom.
            var grid = new Grid()
            {
                HorizontalAlignment   = HorizontalAlignment.Right,
                VerticalAlignment     = VerticalAlignment.Bottom,
                Margin = new Thickness(0, 0,
                                       Application.Current.Host.Content.ActualWidth  - point.X,
                                       Application.Current.Host.Content.ActualHeight - point.Y
                                      )
            };
            grid.Children.Add(root);

            return grid;           
        }
    }
}
