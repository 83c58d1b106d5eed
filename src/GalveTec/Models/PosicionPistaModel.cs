using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalveTec.Common;
using GalveTec.Helpers;

namespace GalveTec.Models
{
    /// <summary>
    /// Bindable state for one racer row in the live timing display. Every setter raises
    /// PropertyChanged, and some also raise it for derived display properties, so the view
    /// refreshes without separate calls.
    /// </summary>
    public class PosicionPistaModel : System.ComponentModel.INotifyPropertyChanged
    {
        #region Campos Privados para Propiedades

        private double _tiempoVuelta;
        private double _mejorTiempo;
        private double _tiempoSensorAnterior;

        // Campos para display de tiempos formateados
        private string _tiempoVueltaDisplay = "00:00.000";
        private string _mejorTiempoDisplay = "00:00.000";

        private int _posMem;
        private string _imagenEscuderiaPath;
        private int _vueltas;
        private Brush _colorTextoPosicion = Brushes.White;

        private Brush _colorMandoBrush = Brushes.Gray;
        private string _imagenPilotoPath = "";
        private string _dorsalPiloto = "";
        private string _nombrePiloto = "";
        private string _imagenCochePath = "";
        private string _dorsalCoche = "";
        private string _nombreCoche = "";

        private int _gasolina = 100;
        private int _neumaticos = 100;

        private string _imagenStatusPath = "";
        private ImageSource _imagenStatusSource;  // ImageSource cacheado para evitar recargas
        private FlagStatus _statusRacer = FlagStatus.PracticesRacing;
        private double _tiempoActual;
        private double _ultimoTiempoGuardado;
        private Brush _vueltasBackground = Brushes.Black;
        private int _posicion; // Posición calculada y congelada al momento de la actualización
        private bool _estaEnClasificacion; // Controla el flasheo del contador de vueltas
        private Cursor _cursorNombrePiloto = Cursors.Arrow; // Cursor del nombre del piloto (mano o flecha)
        private string _toolTipNombrePiloto = ""; // ToolTip del nombre del piloto
        private double _velocidadMediaKmh; // Velocidad media en km/h
        private double _ultimoTiempoVuelta; // Último tiempo de vuelta (sesión actual)

        #endregion

        #region Propiedades Públicas

        // Propiedades públicas que usan los campos privados
        public Brush ColorTextoPosicion { get => _colorTextoPosicion; set { _colorTextoPosicion = value; OnPropertyChanged(nameof(ColorTextoPosicion)); } }

        // Posición en la carrera (calculada en RaceController.ActualizarTablaPosiciones)
        public int Posicion
        {
            get => _posicion;
            set
            {
                _posicion = value;
                OnPropertyChanged(nameof(Posicion));
                // PosicionDisplay has no field of its own and is derived from _posicion, so it
                // must be notified here or the view keeps showing the old value.
                OnPropertyChanged(nameof(PosicionDisplay)); // Notificar que el display cambió
            }
        }

        // Display de posición (17 -> "17", 0 o negativo -> "")
        public string PosicionDisplay
        {
            // Zero or a negative value is shown as an empty cell rather than "0", so a racer with
            // no position yet leaves the column blank.
            get => _posicion > 0 ? _posicion.ToString() : "";
        }

        // PosMem: Puesto en memoria (posición inicial al cargar la grilla)
        // Se usa para calcular cambios de posición desde el inicio de la carrera
        public int PosMem { get => _posMem; set { _posMem = value; OnPropertyChanged(nameof(PosMem)); } }

        // Color del icono según tipo de mando
        public Brush ColorMandoBrush { get => _colorMandoBrush; set { _colorMandoBrush = value; OnPropertyChanged(nameof(ColorMandoBrush)); } }

        // Piloto FS4 (Círculo izquierdo) - A nivel raíz
        public string ImagenPilotoPath { get => _imagenPilotoPath; set { _imagenPilotoPath = value; OnPropertyChanged(nameof(ImagenPilotoPath)); } }
        public string DorsalPiloto { get => _dorsalPiloto; set { _dorsalPiloto = value; OnPropertyChanged(nameof(DorsalPiloto)); } }
        public string NombrePiloto { get => _nombrePiloto; set { _nombrePiloto = value; OnPropertyChanged(nameof(NombrePiloto)); } }

        // Coche FS4 (Círculo derecho) - A nivel raíz
        public string ImagenCochePath { get => _imagenCochePath; set { _imagenCochePath = value; OnPropertyChanged(nameof(ImagenCochePath)); } }
        public string DorsalCoche { get => _dorsalCoche; set { _dorsalCoche = value; OnPropertyChanged(nameof(DorsalCoche)); } }
        public string NombreCoche { get => _nombreCoche; set { _nombreCoche = value; OnPropertyChanged(nameof(NombreCoche)); } }

        // Escudería FS4 (Rectángulo derecho)
        public string ImagenEscuderiaPath { get => _imagenEscuderiaPath; set { _imagenEscuderiaPath = string.IsNullOrWhiteSpace(value) ? null : value; OnPropertyChanged(nameof(ImagenEscuderiaPath)); } }

        // Gasolina y Neumáticos FS4
        public int Gasolina { get => _gasolina; set { _gasolina = value; OnPropertyChanged(nameof(Gasolina)); } }
        public int Neumaticos { get => _neumaticos; set { _neumaticos = value; OnPropertyChanged(nameof(Neumaticos)); } }

        // Estado actual de la bandera
        public string ImagenStatusPath
        {
            get => _imagenStatusPath;
            set
            {
                // Notifying only on a real change keeps the flag image from reloading when the
                // same path is set again on every tick.
                if (_imagenStatusPath != value)
                {
                    _imagenStatusPath = value;
                    OnPropertyChanged(nameof(ImagenStatusPath));
                }
            }
        }

        // ImageSource cacheado (evita pestañeo al actualizar)
        public ImageSource ImagenStatusSource
        {
            get => _imagenStatusSource;
            set
            {
                // This is a reference comparison, so assigning the same cached BitmapImage again
                // raises no event and the image does not flicker.
                if (_imagenStatusSource != value)
                {
                    _imagenStatusSource = value;
                    OnPropertyChanged(nameof(ImagenStatusSource));
                }
            }
        }

        public FlagStatus StatusRacer
        {
            get => _statusRacer;
            set
            {
                _statusRacer = value;
                OnPropertyChanged(nameof(StatusRacer));
                // EnPitLane is computed from StatusRacer, so it is notified here as well.
                OnPropertyChanged(nameof(EnPitLane)); // Notificar cambio para el ToolTip

                // Si cambia a QualifyOk -> detener flasheo

                if (value == FlagStatus.QualifyOk)
                {
                    // Reaching QualifyOk ends the lap-counter flashing and resets the background
                    // to black in the same step, so no green frame is left behind.
                    EstaEnClasificacion = false;
                    // Resetear apariencia
                    VueltasBackground = Brushes.Black;
                }
            }
        }

        // Tiempo actual (transcurriendo); también actualiza TiempoVueltaDisplay
        public double TiempoActual { get => _tiempoActual; set { _tiempoActual = value; TiempoVueltaDisplay = value > 0 ? $"{value:F2}s" : ""; OnPropertyChanged(nameof(TiempoActual)); } }
        public double UltimoTiempoGuardado { get => _ultimoTiempoGuardado; set { _ultimoTiempoGuardado = value; OnPropertyChanged(nameof(UltimoTiempoGuardado)); } }

        // Estado del contador de vueltas (para flasheo verde)
        public bool EstaEnClasificacion
        {
            get => _estaEnClasificacion;
            set
            {
                if (_estaEnClasificacion != value)
                {
                    _estaEnClasificacion = value;
                    OnPropertyChanged(nameof(EstaEnClasificacion));
                    // VueltasConFlasheo reads this flag, so the prefixed text has to be refreshed
                    // whenever the flag changes.
                    OnPropertyChanged(nameof(VueltasConFlasheo)); // Notificar cambio en la visualización
                }
            }
        }

        // Propiedad para el color de fondo de las vueltas (alterna Verde/Negro)
        public Brush VueltasBackground
        {
            get => _vueltasBackground;
            set
            {
                if (_vueltasBackground != value)
                {
                    _vueltasBackground = value;
                    OnPropertyChanged(nameof(VueltasBackground));
                }
            }
        }

        // Propiedad calculada: Agrega ⚡ al número de vueltas si estamos en clasificación
        public string VueltasConFlasheo
        {
            // For example, with Vueltas = 5 this reads "⚡ 5" during qualifying and "5" otherwise.
            get => EstaEnClasificacion ? $"⚡ {Vueltas}" : Vueltas.ToString();
        }

        // Cursor para el nombre del piloto: Mano en modo carrera, Flecha en otros modos
        public Cursor CursorNombrePiloto
        {
            get => _cursorNombrePiloto;
            set { _cursorNombrePiloto = value; OnPropertyChanged(nameof(CursorNombrePiloto)); }
        }

        // ToolTip para el nombre del piloto: Instrucción en modo carrera, aviso de no editable en otros modos
        public string ToolTipNombrePiloto
        {
            get => _toolTipNombrePiloto;
            set { _toolTipNombrePiloto = value; OnPropertyChanged(nameof(ToolTipNombrePiloto)); }
        }

        // Verifica si está en Pits
        public bool EnPitLane => StatusRacer == FlagStatus.PitLane;

        // Velocidad media en km/h
        public double VelocidadMediaKmh
        {
            get => _velocidadMediaKmh;
            set { _velocidadMediaKmh = value; OnPropertyChanged(nameof(VelocidadMediaKmh)); OnPropertyChanged(nameof(VelocidadDisplay)); }
        }

        // Display de velocidad con formato de 1 decimal
        public string VelocidadDisplay
        {
            // Not notified on its own: VelocidadMediaKmh's setter also raises this name, so
            // bindings to this property update whenever the speed changes.
            get => $"{VelocidadMediaKmh:F1}";
        }

        // Último Tiempo de vuelta (sesión actual)
        public double UltimoTiempoVuelta
        {
            get => _ultimoTiempoVuelta;
            set { _ultimoTiempoVuelta = value; OnPropertyChanged(nameof(UltimoTiempoVuelta)); }
        }

        #endregion

        // Control de visualizacion Click Nombre-Piloto según el modo actual
        public void ActualizarInteractividadSegunEstado()
        {
            // The cursor and tooltip depend on the global state at the moment of the call, so this
            // has to be called again whenever EstadoGlobal.EstadoActual changes.
            bool esModoCarrera = EstadoGlobal.EstadoActual == EstadoAT.ModoCarreraListado;
            CursorNombrePiloto = esModoCarrera ? Cursors.Hand : Cursors.Arrow;
            ToolTipNombrePiloto = esModoCarrera ? "Haz clic para cambiar piloto" : "No editable en modo carrera";
        }

        // Métodos para control del flasheo
        public void IniciarFlasheoClasificacion()
        {
            EstaEnClasificacion = true;
        }

        public void DetenerFlasheoClasificacion()
        {
            EstaEnClasificacion = false;
            VueltasBackground = Brushes.Black; // Resetear fondo al detener
        }

        private int _contadorFlasheo;

        /// <summary>
        /// One step of the lap-counter flashing: the background alternates green and black. After
        /// six steps, or once the flashing was stopped elsewhere, it ends and true is returned.
        /// </summary>
        public bool IncrementarFlasheoClasificacion()
        {
            if (EstaEnClasificacion && _contadorFlasheo < 6)
            {
                VueltasBackground = _contadorFlasheo++ % 2 == 0 ? Brushes.Green : Brushes.Black;
                return false;
            }
            _contadorFlasheo = 0;
            DetenerFlasheoClasificacion();
            return true;
        }

        /// <summary>
        /// Fuerza la actualización visual de Background y VueltasConFlasheo sin alterar el estado EstaEnClasificacion.
        /// Usado por el Timer del RaceController para mostrar el efecto de parpadeo.
        /// </summary>
        public void Refresh()
        {
            // This raises events without changing any values, so a timer can alternate the
            // background and the bindings re-read the current brush and text.
            OnPropertyChanged(nameof(VueltasBackground));
            OnPropertyChanged(nameof(VueltasConFlasheo));
            OnPropertyChanged(nameof(Vueltas));
        }

        // Método para cambiar la imagen según el estado de bandera
        // Si se proporciona imagenPrecargada, usa ImageSource directamente (sin recargar)
        // Esto evita el pestañeo cuando las imágenes ya están cacheadas
        public void CambiarBandera(FlagStatus nuevoStatus, BitmapImage imagenPrecargada = null)
        {
            // The status is set first, so the QualifyOk reset in the StatusRacer setter runs
            // before the image changes.
            StatusRacer = nuevoStatus;

            // Only one of the two image properties is updated, so the view has to bind to
            // whichever one was last set.
            if (imagenPrecargada != null)
            {
                // Usar imagen cacheada directamente - sin parpadeo
                ImagenStatusSource = imagenPrecargada;
            }
            else
            {
                // Usar FlagImageCache para obtener la ruta de la imagen según el estado
                ImagenStatusPath = FlagImageCache.GetPath(nuevoStatus);
            }
        }

        #region Inpc

        private bool _notificadoPitsAl10;
        
        // Control para evitar notificaciones duplicadas de PITS al llegar a vuelta 10
        public bool NotificadoPitsAl10
        {
            get => _notificadoPitsAl10;
            set { _notificadoPitsAl10 = value; OnPropertyChanged(nameof(NotificadoPitsAl10)); }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Calculatores

        // Tiempo de referencia inicial (si StatusRacer es Practice o QualifyOk al iniciar)
        public double TiempoReferenciaInicial { get; set; } = 0;

        public bool PrimeraVueltaCompletada { get; set; } = false;
        public double TiempoPrimeraVuelta { get; set; }

        public double AcumuladorGasolina { get; set; } = 0;
        public double AcumuladorNeumaticos { get; set; } = 0;

        // Acumuladores del historial de recargas (para el cálculo de consumo por ciclo)
        public double AcumuladorRecargaGasolina { get; set; } = 0;
        public double AcumuladorRecargaNeumaticos { get; set; } = 0;

        // Distancia total recorrida (solo cuando se completa una vuelta)
        public double DistanciaTotalRecorrida { get; set; } = 0;

        // Última velocidad registrada (en m/s)
        public double UltimaVelocidad { get; set; } = 0;

        #endregion

        #region Referencia Adaptativa

        // Mejor tiempo personal (solo vueltas válidas)
        public double MejorTiempoPersonal { get; set; } = 0;

        // Velocidad real calculada de esa mejor vuelta (en m/s)
        public double MejorVelocidadPersonalMs { get; set; } = 0;

        // Velocidad real calculada de esa mejor vuelta (en km/h) - para UI directa
        public double MejorVelocidadPersonalKmh { get; set; } = 0;

        // Referencia calculada para físicas (en m/s) - Solo mantiene (para compatibilidad)
        public double VelocidadReferenciaMs { get; set; } = 2.0; // valor por defecto

        // Referencia calculada para físicas (en km/h) - Solo mantiene (para compatibilidad)
        public double VelocidadReferenciaKmh { get; set; } = 7.2; // valor por defecto

        // Tiempo de vuelta asociado a la referencia (aproximadamente)
        public double TiempoReferenciaVuelta { get; set; } = 2.4; // valor por defecto

        // Info para debug
        public string FuenteReferencia { get; set; } = "Defecto";

        // Contador para rastrear vueltas en el promedio burbuja
        public int ContadorVueltasReferencia { get; set; } = 0;

        // Acumulador de tiempos para el promedio burbuja
        public double AcumuladorTiemposReferencia { get; set; } = 0;

        // Actualizar mejor tiempo personal
        public void ActualizarMejorTiempoPersonal(double tiempoVuelta, double distanciaPista)
        {
            // Zero or negative input is ignored, which also prevents a division by zero.
            if (tiempoVuelta <= 0 || distanciaPista <= 0) return;

            // Es mejor tiempo si: no hay registro previo O el nuevo tiempo es menor
            if (MejorTiempoPersonal == 0 || tiempoVuelta < MejorTiempoPersonal)
            {
                MejorTiempoPersonal = tiempoVuelta;
                // Worked example: 12 m / 4 s = 3 m/s, and 3 × 3.6 = 10.8 km/h.
                MejorVelocidadPersonalMs = distanciaPista / tiempoVuelta;
                MejorVelocidadPersonalKmh = MejorVelocidadPersonalMs * 3.6; // Convertir a km/h aquí
            }
        }

        // Actualización de referencia adaptativa
        public void ActualizarReferenciaAdaptativa(double tiempoVuelta, double distanciaPista)
        {
            // Validaciones iniciales
            if (tiempoVuelta <= 0 || distanciaPista <= 0)
                return;

            // 1. Calcular velocidad de ESTA vuelta
            double velocidadEstaVuelta = distanciaPista / tiempoVuelta;
            double velocidadEstaVueltaKmh = velocidadEstaVuelta * 3.6;

            // 2. Si ES LA PRIMERA VUELTA: inicializar con ella
            if (ContadorVueltasReferencia == 0)
            {
                VelocidadReferenciaMs = velocidadEstaVuelta;
                VelocidadReferenciaKmh = velocidadEstaVueltaKmh;
                TiempoReferenciaVuelta = tiempoVuelta;
                FuenteReferencia = "PrimeraVuelta";
                ContadorVueltasReferencia = 1;
                AcumuladorTiemposReferencia = tiempoVuelta;
                return;
            }

            // 3. PRIMERAS 3 VUELTAS: usar promedio
            if (ContadorVueltasReferencia < 3)
            {
                AcumuladorTiemposReferencia += tiempoVuelta;
                ContadorVueltasReferencia++;

                // Example: laps of 4.0 s and 5.0 s add up to 9.0 s over 2 laps, giving an average
                // of 4.5 s; on 12 m that is 2.667 m/s.
                double tiempoPromedio = AcumuladorTiemposReferencia / ContadorVueltasReferencia;
                double velocidadPromedio = distanciaPista / tiempoPromedio;

                VelocidadReferenciaMs = velocidadPromedio;
                VelocidadReferenciaKmh = velocidadPromedio * 3.6;
                TiempoReferenciaVuelta = tiempoPromedio;
                FuenteReferencia = $"Promedio{ContadorVueltasReferencia}V";
            }
            // 4. VUELTAS 4+: solo mejor tiempo
            else
            {
                // Si esta vuelta es MEJOR (más rápida) que la referencia actual, actualizar
                if (tiempoVuelta < TiempoReferenciaVuelta)
                {
                    VelocidadReferenciaMs = velocidadEstaVuelta;
                    VelocidadReferenciaKmh = velocidadEstaVueltaKmh;
                    TiempoReferenciaVuelta = tiempoVuelta;
                    FuenteReferencia = "MejorVuelta";
                }
                // Si es PEOR, mantener la referencia actual
            }
        }

        /// <summary>
        /// Fallback order: the personal best first, then the reference if it lies between 0 and 100
        /// s, and otherwise a fixed 3.0 s.
        /// </summary>
        public double ObtenerMejorTiempoDisponible()
        {
            if (MejorTiempoPersonal > 0) return MejorTiempoPersonal;
            if (TiempoReferenciaVuelta > 0 && TiempoReferenciaVuelta < 100) return TiempoReferenciaVuelta;
            return 3.0;
        }

        #endregion

        #region Scrambling
        public int Vueltas
        {
            get => _vueltas;
            set
            {
                _vueltas = value;
                OnPropertyChanged(nameof(Vueltas));
                // VueltasConFlasheo includes the lap count, so it must be refreshed on every lap
                // change.
                OnPropertyChanged(nameof(VueltasConFlasheo)); // Notificar para actualizar display
            }
        }

        public double TiempoVuelta
        {
            get => _tiempoVuelta;
            set
            {
                _tiempoVuelta = value;
                // Setting this also overwrites the text that TiempoActual last wrote to
                // TiempoVueltaDisplay.
                TiempoVueltaDisplay = TimeFormatter.FormatTime(value);
                OnPropertyChanged(nameof(TiempoVuelta));
            }
        }

        public double MejorTiempo
        {
            get => _mejorTiempo;
            set
            {
                _mejorTiempo = value;
                MejorTiempoDisplay = TimeFormatter.FormatTime(value);
                OnPropertyChanged(nameof(MejorTiempo));
            }
        }

        public double TiempoSensorAnterior
        {
            get => _tiempoSensorAnterior;
            set { _tiempoSensorAnterior = value; OnPropertyChanged(nameof(TiempoSensorAnterior)); }
        }

        public string TiempoVueltaDisplay
        {
            get => _tiempoVueltaDisplay;
            set { _tiempoVueltaDisplay = value; OnPropertyChanged(nameof(TiempoVueltaDisplay)); }
        }

        public string MejorTiempoDisplay
        {
            get => _mejorTiempoDisplay;
            set { _mejorTiempoDisplay = value; OnPropertyChanged(nameof(MejorTiempoDisplay)); }
        }

        #endregion
        public bool SecuenciaGasRedFrenLu { get; set; } = false;

        public bool SecuenciaGasRedu { get; set; } = false;
        public bool SeAcaboGasNeumaticos { get; set; } = false;

        public bool SeAcaboGasolinaNotificado { get; set; } = false;
        public bool SeAcaboNeumaticosNotificado { get; set; } = false;

        #region Variables Para calculos de consumo en el Editre Scrambling

        public double AcumuladorVueltas { get; set; } = 0;
        public double DecrementoActualGasolina { get; set; } = 0;
        public double DecrementoActualNeumaticos { get; set; } = 0;


        public double ConsumoBasePorVueltaGasolina { get; set; } = 0;
        public double ConsumoBasePorVueltaNeumaticos { get; set; } = 0;

        public double TiempoBaseReferencia { get; set; } = 0;

        public double UltimoTiempoVueltaRegistrado { get; set; } = 0;
        #endregion

        // Valores guardados por FLY3
        public int ValorPotencia { get; set; } = 100;
        public int ValorFrenado { get; set; } = 100;
        public bool ValorLuces { get; set; } = true;

        // Tiempo total de carrera: suma de las vueltas registradas
        public double TiempoTotal { get; set; } = 0;

        // Llegó a meta con una bandera de meta
        public bool completoMeta => StatusRacer == FlagStatus.Meta1 || StatusRacer == FlagStatus.Meta2 || StatusRacer == FlagStatus.Meta3 || StatusRacer == FlagStatus.Meta;

        // Encendido (sin estado Off) y no retirado ni descalificado: entra en la clasificación final
        public bool Activo => !FlagStatusHelper.EsEstadoOff(StatusRacer);
        public bool Habilitado => StatusRacer != FlagStatus.Retirado && StatusRacer != FlagStatus.JumpStart && StatusRacer != FlagStatus.Descalificado;
    }
}
