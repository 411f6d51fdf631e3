/*
 * Base for view models that raise PropertyChanged by property name through
 * RaisePropertyChangedEvent.
 */
using System.ComponentModel;

namespace Jalsalix.Setup
{
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChangedEvent(string propertyName)
        {
            // Copied to a local first, so the null check and the call use the same delegate.
            PropertyChangedEventHandler handler = this.PropertyChanged;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
