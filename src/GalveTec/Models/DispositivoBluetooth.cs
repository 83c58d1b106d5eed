using System;
using System.ComponentModel;

namespace GalveTec.Models
{
    /// <summary>
    /// Modelo para representar un dispositivo Bluetooth detectado
    /// Incluye propiedad RSSI para mostrar la intensidad de la señal
    /// </summary>
    public class DispositivoBluetooth : INotifyPropertyChanged
    {
        private string _nombre = string.Empty;
        private string _mac = string.Empty;
        private string _estado = string.Empty;
        private short _rssi;
        private int _signalPercentage;
        public string Nombre
        {
            get => _nombre;
            set { _nombre = value; OnPropertyChanged(nameof(Nombre)); }
        }
        public string MAC
        {
            get => _mac;
            set { _mac = value; OnPropertyChanged(nameof(MAC)); }
        }
        public string Estado
        {
            get => _estado;
            set { _estado = value; OnPropertyChanged(nameof(Estado)); }
        }
        /// <summary>
        /// Valor RSSI (Received Signal Strength Indicator) en dBm
        /// Valores típicos: -30 (excelente) a -90 (muy débil)
        /// </summary>
        public short RSSI
        {
            get => _rssi;
            set 
            { 
                _rssi = value; 
                OnPropertyChanged(nameof(RSSI));
                // RSSIDisplay has no setter, so listeners are told about it here whenever RSSI
                // changes.
                OnPropertyChanged(nameof(RSSIDisplay));
                // Actualizar porcentaje automáticamente
                SignalPercentage = ConvertRssiToPercentage(value);
            }
        }
        /// <summary>
        /// Porcentaje de señal calculado automáticamente desde RSSI
        /// </summary>
        public int SignalPercentage
        {
            get => _signalPercentage;
            set { _signalPercentage = value; OnPropertyChanged(nameof(SignalPercentage)); }
        }
        /// <summary>
        /// Propiedad calculada que muestra RSSI formateado
        /// </summary>
        public string RSSIDisplay => $"{RSSI} dBm";
        /// <summary>
        /// Evento para notificar cambios en las propiedades
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Método para notificar cambios en propiedades
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Convierte RSSI (dBm) a porcentaje de señal (0-100%)
        /// </summary>
        private int ConvertRssiToPercentage(short rssi)
        {
            // Rango típico RSSI: -90 dBm (0%) a -50 dBm (100%)
            const int minRssi = -90; // Señal muy débil (0%)
            const int maxRssi = -50; // Señal excelente (100%)
            
            // Clamping happens first, so only values strictly between -90 and -50 reach the linear
            // formula.
            if (rssi >= maxRssi)
                return 100;
            if (rssi <= minRssi)
                return 0;
                
            // Linear over a 40 dBm span: -70 dBm gives (20 / 40) * 100 = 50%, and -61 dBm gives
            // 72.5, which rounds to 72 because Math.Round defaults to banker's rounding.
            double percentage = ((rssi - minRssi) / (double)(maxRssi - minRssi)) * 100;
            return (int)Math.Round(Math.Max(0, Math.Min(100, percentage)));
        }
    }
}
