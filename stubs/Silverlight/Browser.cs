// Stand-in for Silverlight's HTML bridge (not a browser): the page's document keeps its elements,
// their styles and attributes; there is no script engine, so Eval only records the script and
// returns null. Out of browser the bridge is not enabled.
using System;
using System.Collections.Generic;

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static bool IsEnabled
        {
            get { return !Application.Current.IsRunningOutOfBrowser; }
        }

        public static HtmlWindow Window { get; private set; }
        public static HtmlDocument Document { get; private set; }
        public static HtmlElement Plugin { get; private set; }

        internal static void Reset()
        {
            Window = new HtmlWindow();
            Document = new HtmlDocument();
            Plugin = Document.CreateElement("object");
            Plugin.Id = "";
            Document.Body.AppendChild(Plugin);
        }
    }

    public class HtmlEventArgs : EventArgs
    {
    }

    public class ScriptObject
    {
        internal readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public object GetProperty(string name)
        {
            object value;
            return properties.TryGetValue(name, out value) ? value : null;
        }
    }

    public class HtmlWindow : ScriptObject
    {
        /// <summary>The scripts given to Eval, for the host part to read.</summary>
        public List<string> Evaluated { get; private set; } = new List<string>();

        /// <summary>
        /// No script runs in this stub: the code is only added to Evaluated and null is returned,
        /// whereas Silverlight runs it in the page and returns its result.
        /// </summary>
        public object Eval(string code)
        {
            Evaluated.Add(code);
            return null;
        }
    }

    public class HtmlDocument : ScriptObject
    {
        public HtmlDocument()
        {
            Body = CreateElement("body");
        }

        public HtmlElement Body { get; private set; }

        public HtmlElement CreateElement(string tagName)
        {
            return new HtmlElement(tagName);
        }
    }

    public class HtmlElement : ScriptObject
    {
        private readonly Dictionary<string, string> styles = new Dictionary<string, string>();
        private readonly Dictionary<string, string> attributes = new Dictionary<string, string>();
        private readonly Dictionary<string, EventHandler<HtmlEventArgs>> events = new Dictionary<string, EventHandler<HtmlEventArgs>>();

        internal HtmlElement(string tagName)
        {
            TagName = tagName;
            Children = new List<HtmlElement>();
        }

        public string TagName { get; private set; }
        public List<HtmlElement> Children { get; private set; }

        public string Id
        {
            get { return GetProperty("id") as string; }
            set { properties["id"] = value; }
        }

        public void SetStyleAttribute(string name, string value)
        {
            styles[name] = value;
        }

        public string GetStyleAttribute(string name)
        {
            string value;
            return styles.TryGetValue(name, out value) ? value : null;
        }

        public void SetAttribute(string name, string value)
        {
            attributes[name] = value;
        }

        public string GetAttribute(string name)
        {
            string value;
            return attributes.TryGetValue(name, out value) ? value : null;
        }

        public void AppendChild(HtmlElement element)
        {
            Children.Add(element);
        }

        public void RemoveChild(HtmlElement element)
        {
            Children.Remove(element);
        }

        /// <summary>
        /// The handler is only stored and nothing here ever calls it, unlike Silverlight, where the
        /// browser's event raises it.
        /// </summary>
        public bool AttachEvent(string eventName, EventHandler<HtmlEventArgs> handler)
        {
            EventHandler<HtmlEventArgs> old;
            events.TryGetValue(eventName, out old);
            events[eventName] = old + handler;
            return true;
        }
    }
}
