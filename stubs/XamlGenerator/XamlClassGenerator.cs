// Stand-in for Silverlight's XAML build step (not the real one): for each .xaml with x:Class it
// generates, from the .xaml itself, InitializeComponent(), which loads the embedded .xaml through
// Application.LoadComponent, and one field per x:Name.
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;

namespace XamlGenerator
{
    [Generator]
    public class XamlClassGenerator : IIncrementalGenerator
    {
        const string presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        static readonly XNamespace xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] presentation_namespaces = { "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows" };

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider.Where(f => f.Path.EndsWith(".xaml"));
            context.RegisterSourceOutput(files.Combine(context.CompilationProvider), (spc, pair) =>
            {
                var root = XElement.Parse(pair.Left.GetText(spc.CancellationToken).ToString());
                var cls = (string)root.Attribute(xaml + "Class");
                if (cls == null)
                {
                    return;
                }
                int dot = cls.LastIndexOf('.');
                string file_name = System.IO.Path.GetFileName(pair.Left.Path);
                var named = root.Descendants().Where(e => e.Attribute(xaml + "Name") != null)
                    .Select(e => new { name = e.Attribute(xaml + "Name").Value, type = TypeName(pair.Right, e.Name) }).ToList();

                var sb = new StringBuilder();
                sb.Append("namespace " + cls.Substring(0, dot) + "\n{\n    partial class " + cls.Substring(dot + 1) + "\n    {\n");
                foreach (var n in named)
                {
                    sb.Append("        internal global::" + n.type + " " + n.name + ";\n");
                }
                sb.Append("        private bool _contentLoaded;\n\n        public void InitializeComponent()\n        {\n");
                sb.Append("            if (_contentLoaded)\n            {\n                return;\n            }\n            _contentLoaded = true;\n");
                // The address holds only the file name, not its folder. Silverlight's build puts
                // the project-relative path there.
                sb.Append("            global::System.Windows.Application.LoadComponent(this, new global::System.Uri(\"/" + pair.Right.AssemblyName + ";component/" + file_name + "\", global::System.UriKind.Relative));\n");
                foreach (var n in named)
                {
                    sb.Append("            this." + n.name + " = (global::" + n.type + ")this.FindName(\"" + n.name + "\");\n");
                }
                sb.Append("        }\n    }\n}\n");
                spc.AddSource(file_name + ".g.cs", sb.ToString());
            });
        }

        /// <summary>
        /// The presentation namespace stands for Silverlight's control namespaces; a clr-namespace
        /// names its own.
        /// </summary>
        static string TypeName(Compilation compilation, XName name)
        {
            if (name.NamespaceName != presentation)
            {
                string clr = name.NamespaceName.Substring("clr-namespace:".Length).Split(';')[0];
                return clr + "." + name.LocalName;
            }
            return presentation_namespaces.Select(ns => ns + "." + name.LocalName)
                .FirstOrDefault(full => compilation.GetTypeByMetadataName(full) != null) ?? name.LocalName;
        }
    }
}
