// Stand-in for Silverlight's XAML parser (not the real one): builds the element tree of an
// embedded .xaml onto its x:Class object. Tags become types, attributes properties, event
// attributes the class's own handlers, x:Name the element's Name (found by FindName).
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        const string presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        const string xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] presentation_namespaces = { "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows" };

        /// <summary>The address has the form "/Assembly;component/File.xaml".</summary>
        public static void Load(object component, Uri resourceLocator)
        {
            string[] parts = resourceLocator.OriginalString.TrimStart('/').Split(new[] { ";component/" }, StringSplitOptions.None);
            var assembly = Assembly.Load(parts[0]);
            using (var stream = assembly.GetManifestResourceStream(parts[1]))
            {
                Fill(component, component, XElement.Load(stream));
            }
        }

        static void Fill(object component, object target, XElement element)
        {
            var type = target.GetType();
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name.NamespaceName == xaml)
                {
                    if (name == "Name")
                    {
                        ((FrameworkElement)target).Name = attribute.Value;
                    }
                    continue;
                }
                // Designer attributes (d:, mc:) and attached properties such as Grid.Row are not
                // acted on.
                if (attribute.Name.NamespaceName != "" || name.Contains("."))
                {
                    continue;
                }
                var event_info = type.GetEvent(name);
                if (event_info != null)
                {
                    var handler = component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    event_info.AddEventHandler(target, Delegate.CreateDelegate(event_info.EventHandlerType, component, handler));
                    continue;
                }
                var property = type.GetProperty(name);
                if (property == null)
                {
                    // An unknown attribute throws InvalidOperationException here, whereas
                    // Silverlight's parser reports a XamlParseException.
                    throw new InvalidOperationException("XAML: " + type.Name + " has no member " + name);
                }
                property.SetValue(target, Convert(attribute.Value, property.PropertyType));
            }

            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName.Contains("."))
                {
                    // A property element: its items are added to the property's collection.
                    var property = type.GetProperty(child.Name.LocalName.Split('.')[1]);
                    foreach (var item in child.Elements())
                    {
                        ((IList)property.GetValue(target)).Add(Create(component, item));
                    }
                    continue;
                }
                var created = Create(component, child);
                var children = type.GetProperty("Children");
                if (children != null)
                {
                    ((IList)children.GetValue(target)).Add(created);
                }
                else
                {
                    type.GetProperty("Content").SetValue(target, created);
                }
            }
        }

        static object Create(object component, XElement element)
        {
            var created = Activator.CreateInstance(ResolveType(element.Name));
            Fill(component, created, element);
            return created;
        }

        static Type ResolveType(XName name)
        {
            var full_names = name.NamespaceName == presentation
                ? presentation_namespaces.Select(ns => ns + "." + name.LocalName)
                : new[] { name.NamespaceName.Substring("clr-namespace:".Length).Split(';')[0] + "." + name.LocalName };
            var found = full_names.SelectMany(full => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(full)))
                .FirstOrDefault(t => t != null);
            if (found == null)
            {
                throw new InvalidOperationException("XAML: unknown type " + name);
            }
            return found;
        }

        static object Convert(string text, Type type)
        {
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type == typeof(Thickness))
            {
                var v = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return v.Length == 1 ? new Thickness(v[0]) : new Thickness(v[0], v[1], v[2], v[3]);
            }
            if (type == typeof(Brush))
            {
                // Only a color name that is a property of Colors is read here. A hex value such as
                // #FF000000, which Silverlight accepts for a brush, finds no property.
                return new SolidColorBrush((Color)typeof(Colors).GetProperty(text).GetValue(null));
            }
            return System.Convert.ChangeType(text, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }
    }
}
