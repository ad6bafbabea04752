using PilotsHubApp.ErrorHandling;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PilotsHubApp.ViewModel.Common
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Base class for all view models in the PilotsHubApp app. 
    /// Any class that implements this interface can be used as the view model 
    /// for a view.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when a bound property is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies clients that values have changed.
        /// </summary>
        /// <param name="propertyName">
        /// The name of the property whose value changes.
        /// </param>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot make it null.
            var eventHandler = this.PropertyChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// adds the elements between the begin and end indexes of a source collection to a destination collection,
        /// one at a time, and then notifies that the given property has changed.
        /// </summary>
        /// <typeparam name="T">the type of the collection items</typeparam>
        /// <param name="destination">the destination collection</param>
        /// <param name="source">the source collection</param>
        /// <param name="begin">begin index in the source collection to copy from</param>
        /// <param name="end">the end index in the source collection to copy from </param>
        /// <param name="propertyName">name of the property to notify as changed</param>
        public void FillCollectionProperty<T>(System.Collections.ObjectModel.ObservableCollection<T> destination, System.Collections.ObjectModel.ObservableCollection<T> source, int begin, int end, string propertyName)
        {
            if (destination != null && source != null)
            {
                // Both bounds are clamped to the source count, so begin=3, end=10 on a 5-item
                // source copies indexes 3 and 4; when begin >= end nothing is copied, yet the
                // change is still raised.
                for (var i = Math.Min(begin, source.Count); i < Math.Min(end, source.Count); i++)
                {
                    destination.Add(source[i]);
                }
                // The property is notified once after all the adds, not once per item.
                NotifyPropertyChanged(propertyName);
            }
        }
    }
}
