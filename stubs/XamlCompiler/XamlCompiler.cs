// Stands in for the Windows Runtime XAML compiler: generates the partial class part of each page
// (a field per x:Name and InitializeComponent, which builds the elements, wires their event handlers
// and records them in Windows.UI.Xaml.Markup.XamlMarkup), and Main for the app.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;

#pragma warning disable RS2008 // no analyzer release tracking for a stand-in

namespace XamlCompiler
{
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider
                .Where(file => file.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Combine(context.CompilationProvider);
            context.RegisterSourceOutput(files, (output, pair) => new XamlFile(output, pair.Right, pair.Left).Generate());
        }
    }

    /// <summary>One .xaml file being compiled to its class's generated part.</summary>
    internal sealed class XamlFile
    {
        private const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string BlendNs = "http://schemas.microsoft.com/expression/blend/2008";
        private const string CompatibilityNs = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        private const string Markup = "global::Windows.UI.Xaml.Markup.XamlMarkup";

        private static readonly string[] PresentationNamespaces =
        {
            "Windows.UI.Xaml.Controls",
            "Windows.UI.Xaml.Controls.Primitives",
            "Windows.UI.Xaml.Documents",
            "Windows.UI.Xaml.Shapes",
            "Windows.UI.Xaml.Media",
            "Windows.UI.Xaml",
        };

        private static readonly DiagnosticDescriptor UnknownType = new DiagnosticDescriptor(
            "XAML0001", "Unknown XAML type", "The type '{0}' was not found in the XAML namespace '{1}'",
            "XamlCompiler", DiagnosticSeverity.Error, isEnabledByDefault: true);

        private static readonly DiagnosticDescriptor InvalidMarkup = new DiagnosticDescriptor(
            "XAML0002", "Invalid XAML", "{0}", "XamlCompiler", DiagnosticSeverity.Error, isEnabledByDefault: true);

        private readonly SourceProductionContext output;
        private readonly Compilation compilation;
        private readonly AdditionalText file;
        private readonly HashSet<string> ignorable = new HashSet<string> { BlendNs, CompatibilityNs };
        private readonly List<string> fields = new List<string>();
        private readonly List<string> body = new List<string>();
        private SourceText text;
        private int count;

        public XamlFile(SourceProductionContext output, Compilation compilation, AdditionalText file)
        {
            this.output = output;
            this.compilation = compilation;
            this.file = file;
        }

        public void Generate()
        {
            text = file.GetText(output.CancellationToken);
            if (text == null)
            {
                return;
            }
            XElement root;
            try
            {
                root = XDocument.Parse(text.ToString(), LoadOptions.SetLineInfo).Root;
            }
            catch (XmlException e)
            {
                Report(InvalidMarkup, e.LineNumber, e.LinePosition, 1, e.Message);
                return;
            }
            var xClass = root.Attribute(XName.Get("Class", XamlNs));
            if (xClass == null)
            {
                return;
            }
            var className = xClass.Value.Trim();
            if (!className.Split('.').All(SyntaxFacts.IsValidIdentifier))
            {
                Report(InvalidMarkup, xClass, $"x:Class '{className}' is not a valid class name");
                return;
            }
            var ignorablePrefixes = root.Attribute(XName.Get("Ignorable", CompatibilityNs))?.Value ?? "";
            foreach (var prefix in ignorablePrefixes.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                var ns = root.GetNamespaceOfPrefix(prefix);
                if (ns != null)
                {
                    ignorable.Add(ns.NamespaceName);
                }
            }

            var members = new List<string>();
            if (root.Name.LocalName != "Application")
            {
                body.Add("if (_contentLoaded) return;");
                body.Add("_contentLoaded = true;");
                var rootType = Resolve(root);
                if (rootType != null)
                {
                    Attributes(root, rootType, "this");
                }
                Children(root);
                members.AddRange(fields);
                members.Add("private bool _contentLoaded;");
                members.Add("");
            }
            members.Add("public void InitializeComponent()");
            members.Add("{");
            members.AddRange(body.Select(Indent));
            members.Add("}");
            if (root.Name.LocalName == "Application")
            {
                members.Add("");
                members.Add("public static void Main(string[] args)");
                members.Add("{");
                members.Add($"    global::Windows.UI.Xaml.Application.Start(p => new global::{className}());");
                members.Add("}");
            }

            var dot = className.LastIndexOf('.');
            var lines = new List<string> { $"partial class {className.Substring(dot + 1)}", "{" };
            lines.AddRange(members.Select(Indent));
            lines.Add("}");
            if (dot > 0)
            {
                lines = new[] { $"namespace {className.Substring(0, dot)}", "{" }
                    .Concat(lines.Select(Indent)).Concat(new[] { "}" }).ToList();
            }
            var source = new StringBuilder();
            source.AppendLine("// <auto-generated/> by the stand-in XAML compiler");
            source.AppendLine("#pragma warning disable");
            foreach (var line in lines)
            {
                source.AppendLine(line.TrimEnd());
            }
            output.AddSource(className + ".g.cs", SourceText.From(source.ToString(), Encoding.UTF8));
        }

        /// <summary>Builds the element's children (but not property elements) and theirs.</summary>
        private void Children(XElement parent)
        {
            foreach (var element in parent.Elements())
            {
                var ns = element.Name.NamespaceName;
                if (element.Name.LocalName.Contains(".") || ignorable.Contains(ns))
                {
                    continue;
                }
                var type = Resolve(element);
                if (type != null)
                {
                    var local = "e" + ++count;
                    body.Add($"var {local} = new {TypeName(type)}();");
                    Attributes(element, type, local);
                }
                Children(element);
            }
        }

        /// <summary>The x:Name, event and Command/ItemsSource binding attributes of an element built into target.</summary>
        private void Attributes(XElement element, INamedTypeSymbol type, string target)
        {
            var name = element.Attribute(XName.Get("Name", XamlNs));
            if (name != null && Identifier(name))
            {
                fields.Add($"private {TypeName(type)} {name.Value};");
                body.Add($"this.{name.Value} = {target};");
                if (target != "this")
                {
                    body.Add($"{Markup}.Name(this, {Literal(name.Value)}, {target});");
                }
            }
            foreach (var attribute in element.Attributes())
            {
                var property = attribute.Name.LocalName;
                if (attribute.IsNamespaceDeclaration || attribute.Name.NamespaceName != "" || property.Contains("."))
                {
                    continue;
                }
                if (property == "Command" || property == "ItemsSource")
                {
                    var path = BindingPath(attribute.Value);
                    if (path != null)
                    {
                        body.Add($"{Markup}.Bind(this, {target}, {Literal(property)}, {Literal(path)});");
                        if (property == "Command" && path != "")
                        {
                            body.Add($"{Markup}.Wire(this, {Literal(path)}, {target});");
                        }
                    }
                }
                else if (FindEvent(type, property) && Identifier(attribute))
                {
                    body.Add($"{target}.{property} += this.{attribute.Value};");
                    body.Add($"{Markup}.Wire(this, {Literal(attribute.Value)}, {target});");
                }
            }
        }

        /// <summary>The type an element names, or null after reporting XAML0001.</summary>
        private INamedTypeSymbol Resolve(XElement element)
        {
            var ns = element.Name.NamespaceName;
            var candidates = ns == PresentationNs ? PresentationNamespaces
                : ns.StartsWith("using:", StringComparison.Ordinal) ? new[] { ns.Substring("using:".Length) }
                : new string[0];
            foreach (var candidate in candidates)
            {
                var type = compilation.GetTypeByMetadataName(candidate + "." + element.Name.LocalName);
                if (type != null)
                {
                    return type;
                }
            }
            Report(UnknownType, element, element.Name.LocalName, ns);
            return null;
        }

        private static bool FindEvent(INamedTypeSymbol type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                if (t.GetMembers(name).Any(member => member is IEventSymbol && !member.IsStatic))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The path of {Binding X} or {Binding Path=X, ...}; "" for {Binding}; null for anything else.</summary>
        private static string BindingPath(string value)
        {
            var match = Regex.Match(value.Trim(), @"^\{Binding(?:\s+(?:Path=)?([\w.]+))?\s*[,}]");
            return match.Success ? match.Groups[1].Value : null;
        }

        private bool Identifier(XAttribute attribute)
        {
            if (SyntaxFacts.IsValidIdentifier(attribute.Value))
            {
                return true;
            }
            Report(InvalidMarkup, attribute, $"'{attribute.Value}' in {attribute.Name.LocalName} is not a valid identifier");
            return false;
        }

        private void Report(DiagnosticDescriptor descriptor, XObject at, params object[] args)
        {
            var info = (IXmlLineInfo)at;
            var length = at is XElement element ? element.Name.LocalName.Length : ((XAttribute)at).Name.LocalName.Length;
            Report(descriptor, info.LineNumber, info.LinePosition, length, args);
        }

        /// <summary>Reports at a 1-based line and column of the .xaml file.</summary>
        private void Report(DiagnosticDescriptor descriptor, int line, int column, int length, params object[] args)
        {
            var start = new LinePosition(Math.Max(line - 1, 0), Math.Max(column - 1, 0));
            var end = new LinePosition(start.Line, start.Character + length);
            var offset = start.Line < text.Lines.Count ? Math.Min(text.Lines[start.Line].Start + start.Character, text.Length) : text.Length;
            var span = new TextSpan(offset, Math.Min(length, text.Length - offset));
            var location = Location.Create(file.Path, span, new LinePositionSpan(start, end));
            output.ReportDiagnostic(Diagnostic.Create(descriptor, location, args));
        }

        private static string TypeName(ITypeSymbol type)
        {
            return type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
        }

        private static string Literal(string value)
        {
            return SymbolDisplay.FormatLiteral(value, true);
        }

        private static string Indent(string line)
        {
            return "    " + line;
        }
    }
}
