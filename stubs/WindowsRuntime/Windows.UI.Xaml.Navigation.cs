// Stands in for the Windows Runtime: Windows.UI.Xaml.Navigation.
using System;

namespace Windows.UI.Xaml.Navigation
{
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public enum NavigationMode
    {
        New,
        Back,
        /// <summary>
        /// This stub's Frame never reports Forward or Refresh.
        /// </summary>
        Forward,
        Refresh,
    }

    public sealed class NavigationEventArgs
    {
        internal NavigationEventArgs(object content, object parameter, Type sourcePageType, NavigationMode navigationMode)
        {
            Content = content;
            Parameter = parameter;
            SourcePageType = sourcePageType;
            NavigationMode = navigationMode;
        }

        /// <summary>The page navigated to.</summary>
        public object Content { get; }

        public object Parameter { get; }

        public Type SourcePageType { get; }

        public NavigationMode NavigationMode { get; }
    }
}
