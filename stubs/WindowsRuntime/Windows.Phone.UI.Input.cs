// Stands in for the Windows Runtime: Windows.Phone.UI.Input. The host presses the back button.
using System;

namespace Windows.Phone.UI.Input
{
    public static class HardwareButtons
    {
        public static event EventHandler<BackPressedEventArgs> BackPressed;

        /// <summary>Presses the back button; true when a handler handled it.</summary>
        internal static bool PressBack()
        {
            var args = new BackPressedEventArgs();
            BackPressed?.Invoke(null, args);
            return args.Handled;
        }
    }

    public sealed class BackPressedEventArgs
    {
        internal BackPressedEventArgs()
        {
        }

        public bool Handled { get; set; }
    }
}
