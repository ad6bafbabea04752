/*
 * A user control exposing three string dependency properties, Text, NavigateUri and Description,
 * so XAML can bind a resource's label, link target and description. It also exposes a read-only
 * flag derived from NavigateUri. Each value lives in the dependency property store and defaults to
 * null.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using PilotsHubApp.Helpers;
using Windows.UI.Xaml.Media;

namespace PilotsHubApp.Controls
{
    public sealed partial class ResourceControl : UserControl
    {
        public ResourceControl()
        {
            InitializeComponent();
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Registration ties the name "Text", the string value type and this owner type together;
        /// the null default means an unset property reads back as null.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ResourceControl), new PropertyMetadata(null));

        public string NavigateUri
        {
            get { return (string)GetValue(NavigateUriProperty); }
            set { SetValue(NavigateUriProperty, value); }
        }

        /// <summary>
        /// Registered as "NavigateUri", the CLR property's name, which bindings must use.
        /// </summary>
        public static readonly DependencyProperty NavigateUriProperty = DependencyProperty.Register("NavigateUri", typeof(string), typeof(ResourceControl), new PropertyMetadata(null));

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(ResourceControl), new PropertyMetadata(null));

        /// <summary>
        /// Computed on each read rather than stored: an unset NavigateUri (null) or an empty string
        /// both give true, while any non-empty value gives false.
        /// </summary>
        public bool CommingSoon
        {
            get { return string.IsNullOrEmpty(NavigateUri); }
        }


    }
}
