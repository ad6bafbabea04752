// Stands in for the Windows Runtime: Windows.UI.Xaml.Controls (plain objects: no layout or rendering).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;

namespace Windows.UI.Xaml.Controls
{
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class Control : FrameworkElement
    {
        public FontFamily FontFamily { get; set; }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : Control
    {
    }

    public class Page : UserControl
    {
        /// <summary>The frame that shows the page; set before OnNavigatedTo.</summary>
        public Frame Frame { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void NavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }
    }

    /// <summary>Shows one page at a time and keeps a back stack of the pages it showed (type and parameter).</summary>
    public class Frame : ContentControl
    {
        private readonly Stack<KeyValuePair<Type, object>> backStack = new Stack<KeyValuePair<Type, object>>();
        private Type currentType;
        private object currentParameter;

        public event NavigatedEventHandler Navigated;

        /// <summary>
        /// This value is stored but unused: no page is cached, and every navigation and GoBack
        /// creates a new page instance.
        /// </summary>
        public int CacheSize { get; set; }

        public TransitionCollection ContentTransitions { get; set; }

        public bool CanGoBack
        {
            get { return backStack.Count > 0; }
        }

        public bool Navigate(Type sourcePageType)
        {
            return Navigate(sourcePageType, null);
        }

        /// <summary>Creates a page of that type and shows it; the page shown so far goes on the back stack.</summary>
        public bool Navigate(Type sourcePageType, object parameter)
        {
            var content = Create(sourcePageType);
            if (currentType != null)
            {
                backStack.Push(new KeyValuePair<Type, object>(currentType, currentParameter));
            }
            Show(content, sourcePageType, parameter, NavigationMode.New);
            // This is always true here; the Windows frame returns false when a navigation is
            // cancelled.
            return true;
        }

        /// <summary>Shows a new page of the previous type, with its parameter.</summary>
        public void GoBack()
        {
            if (!CanGoBack)
            {
                throw new InvalidOperationException("The frame cannot go back.");
            }
            var previous = backStack.Peek();
            var content = Create(previous.Key);
            // The page being left is dropped rather than pushed onto a forward stack as on
            // Windows, so this frame can never go forward.
            backStack.Pop();
            Show(content, previous.Key, previous.Value, NavigationMode.Back);
        }

        private static object Create(Type sourcePageType)
        {
            try
            {
                return Activator.CreateInstance(sourcePageType);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private void Show(object content, Type sourcePageType, object parameter, NavigationMode mode)
        {
            var page = content as Page;
            if (page != null)
            {
                page.Frame = this;
            }
            var args = new NavigationEventArgs(content, parameter, sourcePageType, mode);
            (Content as Page)?.NavigatedFrom(args);
            Content = content;
            currentType = sourcePageType;
            currentParameter = parameter;
            Navigated?.Invoke(this, args);
            page?.NavigatedTo(args);
        }
    }

    public class Grid : FrameworkElement
    {
    }

    public class StackPanel : FrameworkElement
    {
    }

    public class ScrollViewer : ContentControl
    {
    }

    public sealed class Image : FrameworkElement
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }

        public FontFamily FontFamily { get; set; }
    }

    public class Button : ButtonBase
    {
    }

    public class HyperlinkButton : ButtonBase
    {
    }

    public class ListView : Control
    {
        public event ItemClickEventHandler ItemClick;

        public object ItemsSource { get; set; }

        public bool IsItemClickEnabled { get; set; }

        internal void RaiseItemClick(ItemClickEventArgs e)
        {
            ItemClick?.Invoke(this, e);
        }
    }

    public class ListViewItem : ContentControl
    {
    }

    public sealed class ItemClickEventArgs : RoutedEventArgs
    {
        public object ClickedItem { get; internal set; }
    }

    public class StyleSelector
    {
        public Style SelectStyle(object item, DependencyObject container)
        {
            return SelectStyleCore(item, container);
        }

        protected virtual Style SelectStyleCore(object item, DependencyObject container)
        {
            return null;
        }
    }

    /// <summary>
    /// Loads pages without showing them: Navigate fetches the uri and reports whether it answered below 400;
    /// NavigateToString keeps the html.
    /// </summary>
    public sealed class WebView : FrameworkElement
    {
        private static readonly HttpClient Http = new HttpClient();

        public event TypedEventHandler<WebView, WebViewNavigationStartingEventArgs> NavigationStarting;

        public event TypedEventHandler<WebView, WebViewNavigationCompletedEventArgs> NavigationCompleted;

        /// <summary>The html of the last NavigateToString (the stand-in's only, so it can be read).</summary>
        public string Html { get; private set; }

        public void NavigateToString(string text)
        {
            // No navigation events are raised here, whereas the Windows WebView raises
            // NavigationStarting and NavigationCompleted for loaded strings too.
            Html = text;
        }

        /// <summary>Raises NavigationStarting, then NavigationCompleted on the caller's thread (its SynchronizationContext) once fetched.</summary>
        public void Navigate(Uri source)
        {
            var context = SynchronizationContext.Current;
            NavigationStarting?.Invoke(this, new WebViewNavigationStartingEventArgs(source));
            Task.Run(async () =>
            {
                bool success;
                try
                {
                    using (var response = await Http.GetAsync(source))
                    {
                        success = (int)response.StatusCode < 400;
                    }
                }
                catch (Exception)
                {
                    success = false;
                }
                var args = new WebViewNavigationCompletedEventArgs(source, success);
                if (context != null)
                {
                    context.Post(state => NavigationCompleted?.Invoke(this, args), null);
                }
                else
                {
                    // With no SynchronizationContext, the event comes on a thread-pool thread,
                    // whereas Windows raises it on the UI thread.
                    NavigationCompleted?.Invoke(this, args);
                }
            });
        }
    }

    public sealed class WebViewNavigationStartingEventArgs
    {
        internal WebViewNavigationStartingEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; }
    }

    public sealed class WebViewNavigationCompletedEventArgs
    {
        internal WebViewNavigationCompletedEventArgs(Uri uri, bool isSuccess)
        {
            Uri = uri;
            IsSuccess = isSuccess;
        }

        public Uri Uri { get; }

        public bool IsSuccess { get; }
    }
}
