// Stand-in for Silverlight's IsolatedStorageSettings (not the real one): a key-value store kept in
// the application's isolated storage (.NET's own) across runs. A missing key throws
// KeyNotFoundException.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string file_name = "__LocalSettings";
        private static IsolatedStorageSettings application_settings;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        private IsolatedStorageSettings()
        {
            using (var isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isf.FileExists(file_name))
                {
                    using (var stream = isf.OpenFile(file_name, FileMode.Open))
                    {
                        foreach (var el in XElement.Load(stream).Elements("Setting"))
                        {
                            // Only values of base types such as string, number or bool load back
                            // in this stub, as Convert.ChangeType and a type name without its
                            // assembly allow; Silverlight's store keeps any serializable type.
                            values[(string)el.Attribute("Key")] = Convert.ChangeType(el.Value, Type.GetType((string)el.Attribute("Type")), CultureInfo.InvariantCulture);
                        }
                    }
                }
            }
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return application_settings ?? (application_settings = new IsolatedStorageSettings()); }
        }

        internal static void Reset()
        {
            application_settings = null;
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public void Save()
        {
            using (var isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var stream = new IsolatedStorageFileStream(file_name, FileMode.Create, isf))
                {
                    new XElement("Settings", values.Select(kv => new XElement("Setting",
                        new XAttribute("Key", kv.Key), new XAttribute("Type", kv.Value.GetType().FullName),
                        Convert.ToString(kv.Value, CultureInfo.InvariantCulture)))).Save(stream);
                }
            }
        }
    }
}
