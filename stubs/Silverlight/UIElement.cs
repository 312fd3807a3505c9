// Stand-in for Silverlight's element tree (not the real one): parents and children, Loaded when an
// element enters the tree under RootVisual or an open popup and Unloaded when it leaves, a plain
// layout (an element's size is its Width and Height, its offset the sum of its ancestors'
// margins), and user input raised by the host part through the Raise... calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public enum HorizontalAlignment { Left, Right, Stretch }

    public enum VerticalAlignment { Top, Bottom, Stretch }

    public enum TextWrapping { NoWrap, Wrap }

    public record struct Point(double X, double Y);

    public record struct Size(double Width, double Height);

    public record struct Rect(double X, double Y, double Width, double Height)
    {
        public Rect(Point point, Size size) : this(point.X, point.Y, size.Width, size.Height)
        {
        }
    }

    public record struct Thickness(double Left, double Top, double Right, double Bottom)
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class SizeChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class DragEventArgs : RoutedEventArgs
    {
        public IDataObject Data { get; internal set; }
        public bool Handled { get; set; }
    }

    public delegate void DragEventHandler(object sender, DragEventArgs e);

    public class DependencyObject
    {
        public Dispatcher Dispatcher
        {
            get { return Deployment.Current.dispatcher; }
        }
    }

    public class UIElement : DependencyObject
    {
        internal UIElement parent;
        internal bool live;

        public Visibility Visibility { get; set; }
        public bool AllowDrop { get; set; }

        public event KeyEventHandler KeyDown;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseButtonEventHandler MouseRightButtonDown;
        public event DragEventHandler Drop;

        internal virtual IEnumerable<UIElement> VisualChildren
        {
            get { return Enumerable.Empty<UIElement>(); }
        }

        internal static void Attach(UIElement parent, UIElement child)
        {
            child.parent = parent;
            if (parent.live)
            {
                child.SetLive(true);
            }
        }

        internal static void Detach(UIElement child)
        {
            child.parent = null;
            child.SetLive(false);
        }

        /// <summary>
        /// A handler may change the tree: children that have left it, or whose parent has left,
        /// are passed over.
        /// </summary>
        internal void SetLive(bool value)
        {
            if (live == value)
            {
                return;
            }
            live = value;
            var element = this as FrameworkElement;
            if (element != null)
            {
                element.RaiseLoaded(value);
            }
            foreach (var child in VisualChildren.ToList())
            {
                if (child.parent == this && live == value)
                {
                    child.SetLive(value);
                }
            }
        }

        public GeneralTransform TransformToVisual(UIElement visual)
        {
            var offset = new Point(0, 0);
            for (var element = this; element != null && element != visual; element = element.parent)
            {
                var framework_element = element as FrameworkElement;
                if (framework_element != null)
                {
                    offset.X += framework_element.Margin.Left;
                    offset.Y += framework_element.Margin.Top;
                }
            }
            return new GeneralTransform(offset);
        }

        /// <summary>The host part: a key press. Returns whether a handler handled it.</summary>
        public bool RaiseKeyDown(Key key)
        {
            var e = new KeyEventArgs { Key = key };
            if (KeyDown != null)
            {
                KeyDown(this, e);
            }
            return e.Handled;
        }

        public bool RaiseMouseLeftButtonDown()
        {
            return RaiseMouse(MouseLeftButtonDown);
        }

        public bool RaiseMouseLeftButtonUp()
        {
            return RaiseMouse(MouseLeftButtonUp);
        }

        public bool RaiseMouseRightButtonDown()
        {
            return RaiseMouse(MouseRightButtonDown);
        }

        /// <summary>
        /// Only this element's handler runs. In Silverlight, these mouse events and KeyDown bubble
        /// up to the parents until one handles them, but here no parent's handler is called.
        /// </summary>
        private bool RaiseMouse(MouseButtonEventHandler handler)
        {
            var e = new MouseButtonEventArgs();
            if (handler != null)
            {
                handler(this, e);
            }
            return e.Handled;
        }

        /// <summary>The host part: a drop on an element that allows it.</summary>
        public bool RaiseDrop(IDataObject data)
        {
            var e = new DragEventArgs { Data = data };
            if (AllowDrop && Drop != null)
            {
                Drop(this, e);
            }
            return e.Handled;
        }
    }

    public class FrameworkElement : UIElement
    {
        public FrameworkElement()
        {
            Width = double.NaN;
            Height = double.NaN;
        }

        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double MinWidth { get; set; }
        public double MinHeight { get; set; }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }

        public Size RenderSize
        {
            // An unset (NaN) Width or Height gives 0 here, and MinWidth, Margin and alignment play
            // no part. In Silverlight, RenderSize is the size the layout pass arranged.
            get { return new Size(double.IsNaN(Width) ? 0 : Width, double.IsNaN(Height) ? 0 : Height); }
        }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
#pragma warning disable CS0067 // The plain layout has no layout pass to raise these.
        public event SizeChangedEventHandler SizeChanged;
        public event EventHandler LayoutUpdated;
#pragma warning restore CS0067

        internal void RaiseLoaded(bool loaded)
        {
            var handler = loaded ? Loaded : Unloaded;
            if (handler != null)
            {
                handler(this, new RoutedEventArgs());
            }
        }

        /// <summary>Searches this element and the elements under it, in document order.</summary>
        public object FindName(string name)
        {
            if (Name == name)
            {
                return this;
            }
            return VisualChildren.OfType<FrameworkElement>().Select(child => child.FindName(name)).FirstOrDefault(found => found != null);
        }
    }
}

namespace System.Windows.Media
{
    public record struct Color(byte A, byte R, byte G, byte B);

    public static class Colors
    {
        public static Color Transparent { get { return new Color(0, 255, 255, 255); } }
        public static Color Black { get { return new Color(255, 0, 0, 0); } }
        public static Color Gray { get { return new Color(255, 128, 128, 128); } }
    }

    public abstract class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class GeneralTransform
    {
        private readonly Point offset;

        internal GeneralTransform(Point offset)
        {
            this.offset = offset;
        }

        public Point Transform(Point point)
        {
            return new Point(point.X + offset.X, point.Y + offset.Y);
        }
    }

    /// <summary>The licence server itself is not stood in: no licence is ever fetched.</summary>
    public class LicenseAcquirer
    {
        public Uri LicenseServerUriOverride { get; set; }
    }

    public static class VisualTreeHelper
    {
        internal static readonly List<System.Windows.Controls.Primitives.Popup> open_popups = new List<System.Windows.Controls.Primitives.Popup>();

        public static IEnumerable<System.Windows.Controls.Primitives.Popup> GetOpenPopups()
        {
            return open_popups.ToList();
        }
    }

    namespace Animation
    {
        internal static class Placeholder
        {
        }
    }
}

namespace System.Windows.Input
{
    /// <summary>
    /// Only two keys exist here, while Silverlight's Key covers the whole keyboard.
    /// </summary>
    public enum Key { None, Escape }

    [Flags]
    public enum ModifierKeys { None = 0, Shift = 4 }

    public static class Keyboard
    {
        /// <summary>Set by the host part: the modifier keys held down.</summary>
        public static ModifierKeys Modifiers { get; set; }
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; internal set; }
        public bool Handled { get; set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class MouseButtonEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}

namespace System.Windows.Ink
{
    internal static class Placeholder
    {
    }
}

namespace System.Windows.Shapes
{
    internal static class Placeholder
    {
    }
}

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static bool GetIsInDesignMode(System.Windows.DependencyObject element)
        {
            return false;
        }
    }
}
