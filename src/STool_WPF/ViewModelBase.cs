using System.ComponentModel;

namespace STool_WPF
{
    /// <summary>
    /// base of the bound classes: tells the view which property changed
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers nothing is raised. The name must match the bound property, or
            // the view will not refresh.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
