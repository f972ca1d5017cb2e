/*
 * Implements INotifyPropertyChanged with a delegate field that add and remove update without
 * locks, using the same compare-and-swap retry loop so concurrent subscriptions don't overwrite
 * each other; RaisePropertyChanged reads that field once per call.
 */
using System.ComponentModel;
using System.Threading;

/// <summary>
/// Just makes INotifyPropertyChanged easy to work with.
/// </summary>
internal abstract class ObservableBase : INotifyPropertyChanged
{
    private PropertyChangedEventHandler propertyChanged;

    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            PropertyChangedEventHandler current = propertyChanged;
            PropertyChangedEventHandler previous;
            do
            {
                previous = current;
                PropertyChangedEventHandler combined = (PropertyChangedEventHandler)System.Delegate.Combine(previous, value);
                // Stores the new delegate only if the field still holds the snapshot; otherwise
                // CompareExchange returns the newer value and the loop retries from it.
                current = Interlocked.CompareExchange(ref propertyChanged, combined, previous);
            }
            while (!ReferenceEquals(current, previous));
        }
        remove
        {
            PropertyChangedEventHandler current = propertyChanged;
            PropertyChangedEventHandler previous;
            do
            {
                previous = current;
                // Removing a handler that was never added leaves the list unchanged; removing the
                // only handler leaves null.
                PropertyChangedEventHandler remaining = (PropertyChangedEventHandler)System.Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref propertyChanged, remaining, previous);
            }
            while (!ReferenceEquals(current, previous));
        }
    }

    /// <param name="propertyName">The name of the property that has changed</param>
    public void RaisePropertyChanged(string propertyName)
    {
        // The local copy keeps a concurrent removal from emptying the field between the null check
        // and the call.
        PropertyChangedEventHandler handler = propertyChanged;
        if (handler == null) return;

        handler(this, new PropertyChangedEventArgs(propertyName));
    }
}
