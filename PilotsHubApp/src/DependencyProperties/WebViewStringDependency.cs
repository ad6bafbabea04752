/*
 * Lets XAML bind an HTML string to a WebView through the attached property HtmlString. Each change
 * of the value runs OnHtmlStringChanged, which renders the new value with NavigateToString. Set on
 * any element that is not a WebView, the value is stored but shows nothing.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace PilotsHubApp.DependencyProperties
{
    public class WebViewStringDependency
    {
        public static readonly DependencyProperty HtmlStringProperty =
            DependencyProperty.RegisterAttached("HtmlString", typeof(string), typeof(WebViewStringDependency),
            new PropertyMetadata(null, OnHtmlStringChanged));

        public static string GetHtmlString(DependencyObject dependencyObject)
        {
            return dependencyObject.GetValue(HtmlStringProperty) as string;
        }

        public static void SetHtmlString(DependencyObject dependencyObject, string value)
        {
            dependencyObject.SetValue(HtmlStringProperty, value);
        }

        private static void OnHtmlStringChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            var view = dependencyObject as WebView;
            if (view == null) return;
            // A null new value becomes an empty string, so clearing the property empties the page
            // instead of passing null to NavigateToString.
            var contentStr = eventArgs.NewValue == null ? string.Empty : eventArgs.NewValue.ToString();
            view.NavigateToString(contentStr);
        }
    }
}
