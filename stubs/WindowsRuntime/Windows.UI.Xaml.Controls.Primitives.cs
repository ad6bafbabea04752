// Stands in for the Windows Runtime: Windows.UI.Xaml.Controls.Primitives.
using System.Windows.Input;
using Windows.UI.Xaml.Controls;

namespace Windows.UI.Xaml.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        public ICommand Command { get; set; }

        internal void RaiseClick(RoutedEventArgs e)
        {
            // Only Click is raised here; unlike Windows, Command is not run.
            Click?.Invoke(this, e);
        }
    }
}
