// The Silverlight runtime's part, and no more: sets the page address, the browser mode and the
// launcher's file, creates the App, raises Startup, prints what the root visual shows, raises Exit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.SilverlightMediaFramework.Core;

class Program
{
    static void Main(string[] args)
    {
        var init_params = new Dictionary<string, string>();
        var source = "http://localhost/ClientBin/DLPlayer_zenvito.xap";
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--file") init_params["file"] = args[i + 1];
            if (args[i] == "--source") source = args[i + 1];
        }

        var app = new DLPlayer_zenvito.App();
        app.Host.Source = new Uri(source);
        app.MainWindow.Title = "DLPlayer";
        app.IsRunningOutOfBrowser = !args.Contains("--browser");
        app.RaiseStartup(init_params);
        app.RootVisual.Dispatcher.Run(TimeSpan.FromMilliseconds(200), () => false);
        Print(app.RootVisual, "");
        app.RaiseExit();
    }

    /// <summary>The visible elements, with their text, a list's rows and the player's item.</summary>
    static void Print(UIElement element, string indent)
    {
        if (element.Visibility == Visibility.Collapsed)
        {
            return;
        }
        string line = indent + element.GetType().Name + " " + (element as FrameworkElement)?.Name;
        if (element is TextBlock text) line += " \"" + text.Text + "\"";
        if (element is Button button) line += " \"" + button.Content + "\"" + (button.IsEnabled ? "" : " (disabled)");
        if (element is SMFPlayer player) line += " playing \"" + player.CurrentPlaylistItem?.Title + "\" from " + player.PlaybackPosition;
        Console.WriteLine(line.TrimEnd());
        if (element is DataGrid grid)
        {
            foreach (var row in grid.ItemsSource.Cast<DLPlayer.PlaylistItemElement>())
            {
                Console.WriteLine(indent + "  row \"" + row.Title + "\"" + (row == grid.SelectedItem ? " (selected)" : ""));
            }
        }
        var children = element is Panel panel ? panel.Children.ToList() : new List<UIElement>();
        if (element is UserControl control) children.Add((UIElement)control.Content);
        children.ForEach(child => Print(child, indent + "  "));
    }
}
