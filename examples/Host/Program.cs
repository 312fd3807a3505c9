// The Silverlight runtime's part, and no more: sets the page address, the browser mode and the
// launcher's file, creates the App, raises Startup, prints what the root visual shows, raises Exit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

class Program
{
    static void Main(string[] args)
    {
        var init_params = new Dictionary<string, string>();
        var source = "http://localhost/ClientBin/DLPlayer_zenvito.xap";
        bool out_of_browser = !args.Contains("--browser");
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--file") init_params["file"] = args[i + 1];
            if (args[i] == "--source") source = args[i + 1];
        }

        var app = new DLPlayer_zenvito.App();
        app.Host.Source = new Uri(source);
        app.IsRunningOutOfBrowser = out_of_browser;
        app.RaiseStartup(init_params);
        app.RootVisual.Dispatcher.Run(TimeSpan.FromMilliseconds(200), () => false);
        Print(app.RootVisual, "");
        app.RaiseExit();
    }

    static void Print(object element, string indent)
    {
        string name = (element as FrameworkElement)?.Name;
        string text = element is TextBlock tb ? " \"" + tb.Text + "\""
            : element is ContentControl cc && cc.Content is string s ? " \"" + s + "\"" + (cc.IsEnabled ? "" : " (disabled)") : "";
        Console.WriteLine(indent + element.GetType().Name + (name != null ? " " + name : "") + text);
        if (element is DataGrid grid)
        {
            foreach (var item in grid.ItemsSource ?? new object[0])
            {
                var title = item.GetType().GetProperty("Title")?.GetValue(item);
                Console.WriteLine(indent + "  row: " + title + (ReferenceEquals(item, grid.SelectedItem) ? " (selected)" : ""));
            }
        }
        foreach (var child in element is Panel panel ? panel.Children.Cast<object>()
            : element is ContentControl c && c.Content is UIElement content ? new object[] { content } : new object[0])
        {
            Print(child, indent + "  ");
        }
    }
}
