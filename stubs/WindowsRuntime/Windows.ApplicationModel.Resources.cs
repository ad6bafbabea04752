// Stands in for the Windows Runtime: Windows.ApplicationModel.Resources.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace Windows.ApplicationModel.Resources
{
    /// <summary>
    /// The strings of Strings/&lt;culture&gt;/&lt;name&gt;.resw in the app's folder, for the current UI culture,
    /// falling back to Strings/en-US/.
    /// </summary>
    public sealed class ResourceLoader
    {
        private const string FallbackCulture = "en-US";

        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        private ResourceLoader(string name)
        {
            Load(CultureInfo.CurrentUICulture.Name, name);
            Load(FallbackCulture, name);
        }

        public static ResourceLoader GetForCurrentView()
        {
            return new ResourceLoader("Resources");
        }

        public static ResourceLoader GetForCurrentView(string name)
        {
            return new ResourceLoader(string.IsNullOrEmpty(name) ? "Resources" : name);
        }

        /// <summary>The string "A/B" is the entry named "A.B"; a missing one is "".</summary>
        public string GetString(string resource)
        {
            string value;
            return resource != null && strings.TryGetValue(resource.Replace('/', '.'), out value) ? value : string.Empty;
        }

        private void Load(string culture, string name)
        {
            if (string.IsNullOrEmpty(culture))
            {
                return;
            }
            var path = Path.Combine(Package.Current.InstalledLocation.Path, "Strings", culture, name + ".resw");
            if (!File.Exists(path))
            {
                return;
            }
            foreach (var data in XDocument.Load(path).Root.Elements("data"))
            {
                var key = (string)data.Attribute("name");
                if (key != null && !strings.ContainsKey(key))
                {
                    strings[key] = (string)data.Element("value") ?? string.Empty;
                }
            }
        }
    }
}
