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
        /// Defaults to null, so the control shows no text until it is bound.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ResourceControl), new PropertyMetadata(null));

        public string NavigateUri
        {
            get { return (string)GetValue(NavigationUriProperty); }
            set { SetValue(NavigationUriProperty, value); }
        }

        /// <summary>
        /// The registered name "NavigateUri" matches the CLR property, not the field name. Bindings
        /// must use "NavigateUri".
        /// </summary>
        public static readonly DependencyProperty NavigationUriProperty = DependencyProperty.Register("NavigateUri", typeof(string), typeof(ResourceControl), new PropertyMetadata(null));

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(ResourceControl), new PropertyMetadata(null));

        /// <summary>
        /// A null or empty link marks the resource as not yet available. This value is computed on
        /// each read and raises no change notification.
        /// </summary>
        public bool CommingSoon
        {
            get { return string.IsNullOrEmpty(NavigateUri); }
        }


    }
}
