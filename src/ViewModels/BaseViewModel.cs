/*
 * Raises PropertyChanged so that bound views refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SmartText.ViewModels
{
    /// <summary>
    /// Base of every view model: raises PropertyChanged for the bound views.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public so that code can raise the event for a computed property that has no setter.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Assigns the value and raises PropertyChanged only when it differs by the type's default
        /// equality. It returns whether it did, so a setter can run further work only on a change.
        /// The caller's member name fills propertyName, so a setter named Email raises "Email".
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
