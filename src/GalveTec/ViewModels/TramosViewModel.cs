using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using GalveTec.Models;

namespace GalveTec.ViewModels
{
    /// <summary>
    /// ViewModel para manejar el estado y lógica de los tramos de pista
    /// </summary>
    public class TramosViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Each view model builds its own storage instance rather than sharing one.
        /// </summary>
        private readonly Bluetooth.TramoStorage _tramosService;
        private ObservableCollection<TramoItem> _tramos;
        private int _totalTramos;
        private int _totalCentimetros;
        private bool _isLoading;
        private string _pistaMAC = string.Empty;
        
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Colección de tramos de la pista actual
        /// </summary>
        public ObservableCollection<TramoItem> Tramos
        {
            get => _tramos;
            set
            {
                // Handlers move from the old collection and its items to the new ones, so edits to
                // replaced items are no longer saved or totalled.
                if (_tramos != value)
                {
                    // Desuscribirse de cambios en la colección antigua
                    if (_tramos is not null)
                    {
                        _tramos.CollectionChanged -= Tramos_CollectionChanged;
                        foreach (var tramo in _tramos)
                        {
                            tramo.PropertyChanged -= Tramo_PropertyChanged;
                        }
                    }

                    _tramos = value;
                    OnPropertyChanged(nameof(Tramos));

                    // Suscribirse a cambios en la nueva colección
                    if (_tramos is not null)
                    {
                        _tramos.CollectionChanged += Tramos_CollectionChanged;
                        foreach (var tramo in _tramos)
                        {
                            tramo.PropertyChanged += Tramo_PropertyChanged;
                        }
                    }

                    // Totals follow the newly assigned list even when it is null; the
                    // recalculation simply returns early in that case.
                    RecalcularTotales();
                }
            }
        }

        /// <summary>
        /// Maneja cambios en la colección de tramos
        /// </summary>
        private void Tramos_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Adding or removing items recalculates totals, as do edits to Cantidad
            // or Centimetros, a reload, or a reassignment.
            if (e.NewItems is not null)
            {
                foreach (TramoItem tramo in e.NewItems)
                {
                    tramo.PropertyChanged += Tramo_PropertyChanged;
                }
            }

            if (e.OldItems is not null)
            {
                foreach (TramoItem tramo in e.OldItems)
                {
                    tramo.PropertyChanged -= Tramo_PropertyChanged;
                }
            }

            RecalcularTotales();
        }

        /// <summary>
        /// MAC de la pista actual
        /// </summary>
        public string PistaMAC
        {
            get => _pistaMAC;
            set
            {
                if (_pistaMAC != value)
                {
                    _pistaMAC = value;
                    OnPropertyChanged(nameof(PistaMAC));
                }
                // Every assignment, also of the same MAC, reloads the segments from storage, so
                // sections added or deleted in the admin window show.
                CargarTramos();
            }
        }

        /// <summary>
        /// Cantidad total de tramos
        /// </summary>
        public int TotalTramos
        {
            get => _totalTramos;
            set
            {
                if (_totalTramos != value)
                {
                    _totalTramos = value;
                    OnPropertyChanged(nameof(TotalTramos));
                }
            }
        }

        /// <summary>
        /// Centímetros totales (suma de todos los tramos)
        /// </summary>
        public int TotalCentimetros
        {
            get => _totalCentimetros;
            set
            {
                if (_totalCentimetros != value)
                {
                    _totalCentimetros = value;
                    OnPropertyChanged(nameof(TotalCentimetros));
                }
            }
        }

        /// <summary>
        /// Indica si se están cargando los tramos
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                // Always raises the notification, even when the value is unchanged.
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// Constructor del ViewModel
        /// </summary>
        public TramosViewModel()
        {
            _tramosService = new Bluetooth.TramoStorage();
            _tramos = new ObservableCollection<TramoItem>();
            // The constructor wires up the initial collection directly, because the property
            // setter is not used for it.
            _tramos.CollectionChanged += Tramos_CollectionChanged;
        }

        /// <summary>
        /// Maneja cambios en las propiedades de un tramo
        /// </summary>
        private void Tramo_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Each edit to a quantity or length is saved immediately and individually;
            // GuardarTodosLosTramos is a separate bulk path.
            if (e.PropertyName == nameof(TramoItem.Cantidad) || e.PropertyName == nameof(TramoItem.Centimetros))
            {
                RecalcularTotales();
                // Guardar automáticamente el tramo modificado
                if (sender is TramoItem tramo)
                {
                    GuardarTramo(tramo);
                }
            }
            else if (e.PropertyName == nameof(TramoItem.Descripcion))
            {
                // Solo guardar cuando cambia la descripción
                if (sender is TramoItem tramo)
                {
                    GuardarTramo(tramo);
                }
            }
        }

        /// <summary>
        /// Carga los tramos de la pista actual
        /// </summary>
        public void CargarTramos()
        {
            // With no MAC, the list is cleared, but the totals are not recalculated and keep their
            // previous values.
            if (string.IsNullOrEmpty(PistaMAC))
            {
                Tramos.Clear();
                return;
            }

            // If loading fails partway, the list may be left cleared or partly filled, with no
            // error surfaced; IsLoading is always reset.
            try
            {
                IsLoading = true;
                var tramosList = _tramosService.GetTramosByMac(PistaMAC);
                Tramos.Clear();
                foreach (var tramo in tramosList)
                {
                    Tramos.Add(tramo);
                }
                RecalcularTotales();
            }
            catch (Exception)
            {
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Recalcula los totales (cantidad y centímetros)
        /// </summary>
        public void RecalcularTotales()
        {
            if (Tramos == null) return;

            // TotalTramos is the sum of the quantities, not the number of list entries.
            int totalCantidad = Tramos.Sum(t => t.Cantidad);
            // Sums each item's Total as the length in centimetres; for example, 250 and 150 give
            // 400.
            int totalCentimetros = Tramos.Sum(t => t.Total);

            TotalTramos = totalCantidad;
            TotalCentimetros = totalCentimetros;
        }

        /// <summary>
        /// Guarda un tramo individual
        /// </summary>
        public void GuardarTramo(TramoItem tramo)
        {
            // Saves made before a MAC is set are dropped silently.
            if (string.IsNullOrEmpty(PistaMAC) || tramo == null)
            {
                return;
            }

            try
            {
                _tramosService.SaveTramo(tramo);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Guarda todos los tramos
        /// </summary>
        public void GuardarTodosLosTramos()
        {
            if (string.IsNullOrEmpty(PistaMAC) || Tramos == null)
            {
                return;
            }

            try
            {
                // Saves the whole list for this MAC in one call, then updates the global length.
                _tramosService.SaveTramosForMac(PistaMAC, Tramos.ToList());
                
                // Actualizar variable global de longitud de pista
                GalveTec.Common.VarGlobal.LongitudPistaMetros = TotalCentimetros / 100.0;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Notifica cambios de propiedad
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
