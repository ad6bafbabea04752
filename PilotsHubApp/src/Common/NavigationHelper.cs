namespace PilotsHubApp.Common
{
    using System;
    using Windows.Phone.UI.Input;
    using Windows.UI.Xaml.Controls;
    using Windows.UI.Xaml.Navigation;

    /// <summary>
    /// Raises a page's LoadState and SaveState as it is navigated to and from, and, while the page
    /// is shown, takes the phone's back button back through the page's frame.
    /// </summary>
    public class NavigationHelper
    {
        private Page page;

        public NavigationHelper(Page page)
        {
            this.page = page;
        }

        public event LoadStateEventHandler LoadState;

        public event SaveStateEventHandler SaveState;

        public void OnNavigatedTo(NavigationEventArgs e)
        {
            HardwareButtons.BackPressed += this.HardwareButtons_BackPressed;

            var handler = this.LoadState;
            if (handler != null)
            {
                handler(this, new LoadStateEventArgs(e.Parameter));
            }
        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
            HardwareButtons.BackPressed -= this.HardwareButtons_BackPressed;

            var handler = this.SaveState;
            if (handler != null)
            {
                handler(this, new SaveStateEventArgs());
            }
        }

        private void HardwareButtons_BackPressed(object sender, BackPressedEventArgs e)
        {
            // Unhandled on the first page, so the phone closes the app.
            if (this.page.Frame != null && this.page.Frame.CanGoBack)
            {
                e.Handled = true;
                this.page.Frame.GoBack();
            }
        }
    }

    public class LoadStateEventArgs : EventArgs
    {
        public LoadStateEventArgs(object navigationParameter)
        {
            this.NavigationParameter = navigationParameter;
        }

        /// <summary>
        /// The parameter passed to Frame.Navigate when the page was requested.
        /// </summary>
        public object NavigationParameter { get; private set; }
    }

    public class SaveStateEventArgs : EventArgs
    {
    }
}
