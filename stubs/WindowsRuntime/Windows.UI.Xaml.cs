// Stands in for the Windows Runtime: Windows.UI.Xaml, with the console host that Application.Start runs
// (one UI thread; commands from standard input stand for the user's taps and keys and the system's events).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows.Input;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.Phone.UI.Input;
using Windows.UI.Core;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Markup;

namespace Windows.UI.Xaml
{
    public delegate void ApplicationInitializationCallback(ApplicationInitializationCallbackParams p);

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public delegate void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs e);

    public delegate void SuspendingEventHandler(object sender, SuspendingEventArgs e);

    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public enum Visibility
    {
        Visible,
        Collapsed,
    }

    public enum FlowDirection
    {
        LeftToRight,
        RightToLeft,
    }

    public sealed class ApplicationInitializationCallbackParams
    {
        internal ApplicationInitializationCallbackParams()
        {
        }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public event UnhandledExceptionEventHandler UnhandledException;

        public event SuspendingEventHandler Suspending;

        public event EventHandler<object> Resuming;

        /// <summary>Runs the app: creates it on the UI thread, launches it and serves the host's commands until it closes.</summary>
        public static void Start(ApplicationInitializationCallback callback)
        {
            new ConsoleHost().Run(callback);
        }

        protected virtual void OnLaunched(LaunchActivatedEventArgs args)
        {
        }

        internal void Launch(LaunchActivatedEventArgs args)
        {
            OnLaunched(args);
        }

        internal void RaiseSuspending(SuspendingEventArgs args)
        {
            try
            {
                Suspending?.Invoke(this, args);
            }
            finally
            {
                args.SuspendingOperation.Release();
            }
        }

        internal void RaiseResuming()
        {
            Resuming?.Invoke(this, null);
        }

        /// <summary>True when a handler handled the exception; a handler that throws replaces it.</summary>
        internal bool RaiseUnhandledException(ref Exception exception)
        {
            var handler = UnhandledException;
            if (handler == null)
            {
                return false;
            }
            var args = new UnhandledExceptionEventArgs(exception);
            try
            {
                handler(this, args);
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
            return args.Handled;
        }
    }

    public sealed class UnhandledExceptionEventArgs
    {
        internal UnhandledExceptionEventArgs(Exception exception)
        {
            Exception = exception;
            Message = exception.Message;
        }

        public Exception Exception { get; }

        public string Message { get; }

        public bool Handled { get; set; }
    }

    public sealed class Window
    {
        internal Window(CoreDispatcher dispatcher)
        {
            Dispatcher = dispatcher;
            CoreWindow = new CoreWindow();
        }

        public static Window Current { get; internal set; }

        public UIElement Content { get; set; }

        public CoreDispatcher Dispatcher { get; }

        public CoreWindow CoreWindow { get; }

        /// <summary>
        /// This does nothing here; on Windows, the splash screen stays up until the app calls
        /// Activate.
        /// </summary>
        public void Activate()
        {
        }
    }

    /// <summary>An object with a store of dependency property values.</summary>
    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        /// <summary>Stores the value; calls the property's changed callback when it differs from the old one.</summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            var oldValue = GetValue(dp);
            values[dp] = value;
            if (!Equals(oldValue, value))
            {
                dp.Metadata?.PropertyChangedCallback?.Invoke(this, new DependencyPropertyChangedEventArgs(dp, oldValue, value));
            }
        }
    }

    public sealed class DependencyProperty
    {
        private DependencyProperty(string name, Type propertyType, PropertyMetadata metadata)
        {
            Name = name;
            PropertyType = propertyType;
            Metadata = metadata;
        }

        internal string Name { get; }

        internal Type PropertyType { get; }

        internal PropertyMetadata Metadata { get; }

        internal object DefaultValue
        {
            get
            {
                if (Metadata != null)
                {
                    return Metadata.DefaultValue;
                }
                return PropertyType != null && PropertyType.IsValueType ? Activator.CreateInstance(PropertyType) : null;
            }
        }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(name, propertyType, typeMetadata);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return new DependencyProperty(name, propertyType, defaultMetadata);
        }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        internal object DefaultValue { get; }

        internal PropertyChangedCallback PropertyChangedCallback { get; }
    }

    public sealed class DependencyPropertyChangedEventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; }

        public object OldValue { get; }

        public object NewValue { get; }
    }

    public class RoutedEventArgs
    {
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        public event TappedEventHandler Tapped;

#pragma warning disable CS0067 // raised by input the host does not make
        public event PointerEventHandler PointerEntered;

        public event PointerEventHandler PointerExited;

        public event RoutedEventHandler LostFocus;
#pragma warning restore CS0067

        internal void RaiseTapped(TappedRoutedEventArgs e)
        {
            Tapped?.Invoke(this, e);
        }
    }

    public class FrameworkElement : UIElement
    {
        public string Name { get; set; }

        public object DataContext { get; set; }

        public FlowDirection FlowDirection { get; set; }
    }

    public sealed class Style
    {
        public Style(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; }
    }

    /// <summary>
    /// The host: runs the app on the UI thread and takes commands from standard input, one a line, each run on
    /// the UI thread before the next is read: show, tap NAME [N], back, suspend, resume, quit.
    /// </summary>
    internal sealed class ConsoleHost
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
            ReferenceHandler = ReferenceHandler.IgnoreCycles,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            Converters = { new JsonStringEnumConverter() },
        };

        private UIThread ui;
        private volatile bool closing;

        public void Run(ApplicationInitializationCallback callback)
        {
            ui = new UIThread(Crash);
            ui.Invoke(() =>
            {
                Window.Current = new Window(new CoreDispatcher(ui));
                callback(new ApplicationInitializationCallbackParams());
                Application.Current?.Launch(new LaunchActivatedEventArgs(ApplicationExecutionState.NotRunning, string.Empty));
            });
            Console.Out.Flush();

            string line;
            while (!closing && (line = Console.In.ReadLine()) != null)
            {
                var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 1 && words[0] == "quit")
                {
                    break;
                }
                if (words.Length > 0)
                {
                    Command(words, line.Trim());
                    Console.Out.Flush();
                }
            }

            // A phone suspends an app before it ends.
            Suspend();
            Console.Out.Flush();
            Environment.Exit(0);
        }

        private void Command(string[] words, string line)
        {
            int index = 0;
            if (words.Length == 1 && words[0] == "show")
            {
                ui.Invoke(Show);
            }
            else if (words[0] == "tap" && (words.Length == 2 || (words.Length == 3 && int.TryParse(words[2], out index) && index >= 0)))
            {
                ui.Invoke(() => Tap(words[1], index));
            }
            else if (words.Length == 1 && words[0] == "back")
            {
                ui.Invoke(() => closing = !HardwareButtons.PressBack());
            }
            else if (words.Length == 1 && words[0] == "suspend")
            {
                Suspend();
            }
            else if (words.Length == 1 && words[0] == "resume")
            {
                ui.Invoke(() => Application.Current?.RaiseResuming());
            }
            else
            {
                Console.Out.WriteLine("unknown command: " + line);
            }
        }

        /// <summary>Raises Suspending and waits for the deferrals taken.</summary>
        private void Suspend()
        {
            var app = Application.Current;
            if (app == null)
            {
                return;
            }
            var args = new SuspendingEventArgs();
            ui.Invoke(() => app.RaiseSuspending(args));
            // This waits with no time limit, whereas Windows ends an app that has not completed
            // its deferrals before the suspending deadline.
            args.SuspendingOperation.Completion.Wait();
        }

        /// <summary>An exception escaped app code on the UI thread: the app's handler may handle it, else the process ends.</summary>
        private static void Crash(Exception exception)
        {
            var app = Application.Current;
            if (app != null && app.RaiseUnhandledException(ref exception))
            {
                return;
            }
            Console.Out.Flush();
            Console.Error.WriteLine(exception);
            Console.Error.Flush();
            Environment.Exit(1);
        }

        private static FrameworkElement CurrentPage()
        {
            return (Window.Current?.Content as Frame)?.Content as FrameworkElement;
        }

        private static void Show()
        {
            var page = CurrentPage();
            if (page == null)
            {
                Console.Out.WriteLine("no page");
                return;
            }
            Console.Out.WriteLine(page.GetType().Name);
            foreach (var named in XamlMarkup.Of(page).Named)
            {
                var text = TextOf(named.Value);
                if (!string.IsNullOrEmpty(text))
                {
                    Console.Out.WriteLine(named.Key + ": " + text);
                }
            }
            var dataContext = page.DataContext;
            string json;
            try
            {
                json = JsonSerializer.Serialize(dataContext, dataContext?.GetType() ?? typeof(object), JsonOptions);
            }
            catch (Exception e)
            {
                json = e.Message;
            }
            Console.Out.WriteLine(json);
        }

        private static string TextOf(object element)
        {
            var textBlock = element as TextBlock;
            if (textBlock != null)
            {
                return textBlock.Text;
            }
            var run = element as Run;
            if (run != null)
            {
                return run.Text;
            }
            var button = element as ButtonBase;
            return button?.Content as string;
        }

        /// <summary>Taps the first element whose markup wires that name (a handler, or its bound Command's path).</summary>
        private static void Tap(string name, int index)
        {
            var page = CurrentPage();
            var element = page == null ? null : XamlMarkup.Of(page).Wired.FirstOrDefault(wired => wired.Key == name).Value;
            if (element == null)
            {
                Console.Out.WriteLine("no element " + name);
                return;
            }
            var markup = XamlMarkup.Of(page);
            var dataContext = (element as FrameworkElement)?.DataContext ?? page.DataContext;

            var button = element as ButtonBase;
            var list = element as ListView;
            if (button != null)
            {
                // Click is raised even when the bound command cannot execute, whereas on Windows
                // such a button is disabled and raises nothing.
                button.RaiseClick(new RoutedEventArgs());
                var command = button.Command ?? Resolve(dataContext, markup.BindingPath(element, "Command")) as ICommand;
                if (command != null && command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }
            else if (list != null)
            {
                var items = (list.ItemsSource ?? Resolve(dataContext, markup.BindingPath(element, "ItemsSource"))) as IEnumerable;
                var item = items?.Cast<object>().Skip(index).Take(1).ToList();
                if (item == null || item.Count == 0)
                {
                    Console.Out.WriteLine("no item " + index);
                    return;
                }
                // This is raised whatever IsItemClickEnabled holds; Windows raises ItemClick only
                // when it is true.
                list.RaiseItemClick(new ItemClickEventArgs { ClickedItem = item[0] });
            }
            else
            {
                (element as UIElement)?.RaiseTapped(new TappedRoutedEventArgs());
            }
        }

        /// <summary>The value of a dotted property path (a binding's); null when the path is null or does not resolve.</summary>
        private static object Resolve(object source, string path)
        {
            if (path == null)
            {
                return null;
            }
            foreach (var part in path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var property = source?.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(p => p.Name == part && p.GetIndexParameters().Length == 0);
                if (property == null)
                {
                    return null;
                }
                try
                {
                    source = property.GetValue(source);
                }
                catch (TargetInvocationException)
                {
                    return null;
                }
            }
            return source;
        }
    }
}
