using System.ComponentModel;

namespace GalveTec.Models
{
    public class TramoItem : INotifyPropertyChanged
    {
        private int _centimetros;
        private int _cantidad;
        private string _descripcion = string.Empty;
        private string _archivo = string.Empty;

        public int Id { get; set; }

        // ID de pista MAC al que pertenece este tramo (para aislamiento por pista)
        public string PistaMAC { get; set; } = string.Empty;

        // Ruta del archivo asociado
        public string Archivo
        {
            get => _archivo;
            set
            {
                _archivo = value;
                OnPropertyChanged(nameof(Archivo));
            }
        }

        // Descripción del tramo (no confundir con Archivo)
        public string Descripcion
        {
            get => _descripcion;
            set
            {
                if (value != _descripcion)
                {
                    _descripcion = value;
                    OnPropertyChanged(nameof(Descripcion));
                }
            }
        }

        // Centimetros: Valor X del formulario (0..999)
        public int Centimetros
        {
            get => _centimetros;
            set
            {
                // Values outside 0..999 are silently dropped and the previous value is kept, with
                // no exception raised and no notification sent.
                if (value != _centimetros && value >= 0 && value <= 999)
                {
                    _centimetros = value;
                    OnPropertyChanged(nameof(Centimetros));
                    // Total is derived from this value, so it has to be notified alongside it.
                    OnPropertyChanged(nameof(Total));
                }
            }
        }

        // Cantidad: Valor Y del formulario (0..99)
        public int Cantidad
        {
            get => _cantidad;
            set
            {
                // Values outside 0..99 are ignored in the same way, so Total never exceeds 999 ×
                // 99 = 98901.
                if (value != _cantidad && value >= 0 && value <= 99)
                {
                    _cantidad = value;
                    OnPropertyChanged(nameof(Cantidad));
                    OnPropertyChanged(nameof(Total));
                }
            }
        }

        // Total calculado: Centimetros * Cantidad
        public int Total => Centimetros * Cantidad;

        // Ruta de la imagen miniatura (3:1 aspect ratio)
        // Populada por MaintenanceController cuando carga el catálogo
        private string _imagePath = string.Empty;
        public string ImagePath
        {
            get => _imagePath;
            set
            {
                _imagePath = value;
                OnPropertyChanged(nameof(ImagePath));
            }
        }

        // Indica si este tramo está seleccionado visualmente en el componente
        // Se usa para alternar fondo verde (seleccionado) / negro (no seleccionado)
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
