// Stands in for the Windows Runtime: what the stand-in XAML compiler's InitializeComponent records of a
// page's markup, so the host can find the named and wired elements (the real platform keeps a visual tree).
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Windows.UI.Xaml.Markup
{
    public static class XamlMarkup
    {
        private static readonly ConditionalWeakTable<object, Component> components = new ConditionalWeakTable<object, Component>();

        /// <summary>An element with an x:Name.</summary>
        public static void Name(object root, string name, object element)
        {
            Of(root).Named.Add(new KeyValuePair<string, object>(name, element));
        }

        /// <summary>An element whose markup wires a code-behind handler of that name, or binds its Command to that path.</summary>
        public static void Wire(object root, string name, object element)
        {
            Of(root).Wired.Add(new KeyValuePair<string, object>(name, element));
        }

        /// <summary>A {Binding path} on one of the element's properties (Command, ItemsSource).</summary>
        public static void Bind(object root, object element, string property, string path)
        {
            Of(root).Bindings[(element, property)] = path;
        }

        internal static Component Of(object root)
        {
            return components.GetValue(root, r => new Component());
        }

        internal class Component
        {
            public readonly List<KeyValuePair<string, object>> Named = new List<KeyValuePair<string, object>>();
            public readonly List<KeyValuePair<string, object>> Wired = new List<KeyValuePair<string, object>>();
            public readonly Dictionary<(object, string), string> Bindings = new Dictionary<(object, string), string>();

            public string BindingPath(object element, string property)
            {
                return Bindings.TryGetValue((element, property), out var path) ? path : null;
            }
        }
    }
}
