using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GalveTec.ViewModels
{
    /// <summary>
    /// Base para todos los ViewModels que implementa INotifyPropertyChanged
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Método para notificar cambios en propiedades
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Método helper para establecer valor y notificar cambio
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            // Uses object.Equals, so equal values cause no notification and return false. Callers
            // rely on that false result to skip their side effects.
            if (Equals(field, value))
                return false;
            
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
