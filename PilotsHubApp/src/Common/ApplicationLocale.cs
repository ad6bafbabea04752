/*
 * Provides locale-dependent UI settings through one lazily created shared instance. It offers a
 * font group built from the current UI culture's name, and a flow direction read from the app's
 * localized resources.
 */
using System;
using System.Globalization;
using Windows.ApplicationModel.Resources;
using Windows.Globalization.Fonts;
using Windows.UI.Xaml;

namespace PilotsHubApp.Common
{
    // http://dev.windows.com/en-us/learnwindowsphone/learn/app-globalization-how-to-create-an-app-that-supports-multiple-languages
    public class ApplicationLocale
    {
        private static readonly Lazy<ApplicationLocale> _instance = new Lazy<ApplicationLocale>(() => { return new ApplicationLocale(); }, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        public static ApplicationLocale Instance
        {
            get { return _instance.Value; }
        }
        public LanguageFontGroup PrimaryLanguageFontGroup
        {
            get
            {
                // A new font group is built on every read, so it follows whatever UI culture is in
                // effect at that moment.
                return new LanguageFontGroup(CultureInfo.CurrentUICulture.Name);
            }
        } 
        public FlowDirection ApplicationFlowDirection
        {
            get
            {
                FlowDirection direction;
                // Parsing ignores case; if the resource value is missing or not a FlowDirection
                // name, TryParse returns false and the direction falls back to left-to-right.
                if (!Enum.TryParse(ResourceLoader.GetForCurrentView().GetString("FlowDirection"), true, out direction))
                {
                    direction = FlowDirection.LeftToRight;
                }
                return direction;
            }
        }
    }
}
