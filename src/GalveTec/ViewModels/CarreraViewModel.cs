using System;
using System.Runtime.CompilerServices;
using System.Windows;
using Bluetooth;

namespace GalveTec.ViewModels
{
    /// <summary>
    /// ViewModel para manejar el estado y lógica de la carrera
    /// </summary>
    public class CarreraViewModel : ViewModelBase
    {

        // Propiedades privadas
        private string _pistaTituloValor = string.Empty;
        /// <summary>
        /// Compared verbatim against the accented mode names, so casing and accents matter.
        /// </summary>
        private string _modoValor = string.Empty;
        private string _vueltaValor = string.Empty;
        private bool _pitlaneHabilitado = false;

        // Dependencies
        private readonly VoiceSynth? _speechManager;
        private readonly PlaylistPlayer? _musicService;

        // Backing fields for knobs
        private int _knobMusicaValue;
        private int _knobFxsValue;
        private int _knobLocutorValue;

        // Propiedades públicas para binding
        /// <summary>
        /// Propiedad para el título de la pista
        /// </summary>
        public string PistaTituloValor
        {
            get => _pistaTituloValor;
            set => SetProperty(ref _pistaTituloValor, value);
        }

        /// <summary>
        /// Propiedad para el modo de carrera - con visibilidad calculada
        /// </summary>
        public string ModoValor
        {
            get => _modoValor;
            set
            {
                // The derived mode flags have no setters of their own, so they are only refreshed
                // here, and only when the value really changes.
                if (SetProperty(ref _modoValor, value))
                {
                    // Actualizar propiedades de visibilidad cuando cambie el modo
                    OnPropertyChanged(nameof(EsModoPracticas));
                    OnPropertyChanged(nameof(EsModoClasificacion));
                    OnPropertyChanged(nameof(EsModoCompetencia));
                    OnPropertyChanged(nameof(EsModoNinguno));
                    OnPropertyChanged(nameof(EsModoConPosicion));
                    OnPropertyChanged(nameof(EsModoConVueltas));
                    OnPropertyChanged(nameof(EsModoConTiempos));
                    OnPropertyChanged(nameof(EsModoCompetitivo));
                }
            }
        }

        /// <summary>
        /// Propiedad para el mensaje de vueltas
        /// </summary>
        public string VUELTAValor
        {
            get => _vueltaValor;
            set => SetProperty(ref _vueltaValor, value);
        }

        #region Propiedades de Visibilidad por Modo

        /// <summary>
        /// Indica si el modo actual es PRÁCTICAS
        /// </summary>
        public bool EsModoPracticas => ModoValor == "PRÁCTICAS";

        /// <summary>
        /// Indica si el modo actual es CLASIFICACIÓN
        /// </summary>
        public bool EsModoClasificacion => ModoValor == "CLASIFICACIÓN";

        /// <summary>
        /// Indica si el modo actual es COMPETENCIA
        /// </summary>
        public bool EsModoCompetencia => ModoValor == "COMPETENCIA";


        /// <summary>
        /// Indica si el modo actual es NINGUNO (selección inicial)
        /// </summary>
        public bool EsModoNinguno => ModoValor == "SELECCIONE UNA OPCIÓN";

        /// <summary>
        /// Indica si la posición se debe mostrar
        /// Solo visible en modos con posición (Prácticas, Clasificación, Competencia)
        /// </summary>
        public bool EsModoConPosicion => EsModoPracticas || EsModoClasificacion || EsModoCompetencia;

        /// <summary>
        /// Indica si las "Vueltas X/Y" se deben mostrar
        /// Visible en Prácticas, Clasificación, Competencia
        /// </summary>
        public bool EsModoConVueltas => EsModoPracticas || EsModoClasificacion || EsModoCompetencia;

        /// <summary>
        /// Habilitación del pitlane (independiente de modo)
        /// </summary>
        public bool PitlaneHabilitado
        {
            get => _pitlaneHabilitado;
            set => SetProperty(ref _pitlaneHabilitado, value);
        }

        /// <summary>
        /// Indica si se muestra la sección de tiempos (Mejor / Global)
        /// En modos Prácticas, Clasificación y Competencia se muestra
        /// </summary>
        public bool EsModoConTiempos => EsModoPracticas || EsModoClasificacion || EsModoCompetencia;

        /// <summary>
        /// Indica si es modo competitivo (Clasificación o Competencia)
        /// Para mostrar columnas de tiempos en pilotos
        /// </summary>
        public bool EsModoCompetitivo => EsModoClasificacion || EsModoCompetencia;

        #endregion

        #region Knobs (MIXER) - sincronizadas con servicios

        /// <summary>
        /// Música de Fondo (Música)
        /// </summary>
        public int KnobMusicaValue
        {
            get => _knobMusicaValue;
            set
            {
                // The mixed-in value is pushed to the service only when it differs from the stored
                // one; a null service still keeps the knob value.
                if (SetProperty(ref _knobMusicaValue, value) && _musicService != null)
                {
                    _musicService.Volume = value;
                }
            }
        }

        /// <summary>
        /// FXs, Semaforo (FXs)
        /// </summary>
        public int KnobFxsValue
        {
            get => _knobFxsValue;
            set
            {
                // The semaphore singleton is read at each change rather than stored, so it may be
                // unavailable during construction.
                if (SetProperty(ref _knobFxsValue, value) && SemaphoreManager.Instance != null)
                {
                    SemaphoreManager.Instance.VolumenSemaforo = value;
                }
            }
        }

        /// <summary>
        /// Voz de alertas (Locutor)
        /// </summary>
        public int KnobLocutorValue
        {
            get => _knobLocutorValue;
            set
            {
                if (SetProperty(ref _knobLocutorValue, value) && _speechManager != null)
                {
                    _speechManager.SetVolume(value);
                }
            }
        }
        #endregion

        
        // Constructor
        /// <summary>
        /// Constructor del ViewModel
        /// </summary>

        
        public CarreraViewModel(PlaylistPlayer musicService)
        {
            // The music service must be assigned before the knob values are set below, or the
            // initial volume never reaches it.
            _musicService = musicService;
            _speechManager = VoiceSynth.Instance;
            // Valores iniciales de los knobs
            KnobFxsValue = 50;
            KnobMusicaValue = 50;
            KnobLocutorValue = 50;
            // Valores iniciales
            PistaTituloValor = "Pista Principal";
            // This is the sentinel that EsModoNinguno checks for, so the two strings must stay
            // identical.
            ModoValor = "SELECCIONE UNA OPCIÓN";
            VUELTAValor = "";
            
        }

        // Métodos auxiliares
        /// <summary>
        /// Actualiza el volumen del semáforo
        /// </summary>
        private void UpdateSemaforoVolume(int value)
        {
            try
            {
                if (SemaphoreManager.Instance != null)
                {
                    SemaphoreManager.Instance.VolumenSemaforo = value;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Actualiza el volumen del locutor
        /// </summary>
        private void UpdateLocutorVolume(int value)
        {
            try
            {
                // No null check here, unlike the knob setter; any resulting exception is swallowed
                // by the catch.
                _speechManager.SetVolume(value);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Prueba el locutor con un mensaje de prueba
        /// </summary>
        public void TestLocutor()
        {
            // Calls speech directly; if the voice singleton was null at construction, this throws.
            _speechManager.Speak("Prueba de volumen del locutor");
        }

        /// <summary>
        /// Detiene el locutor
        /// </summary>
        public void StopLocutor()
        {
            _speechManager.StopSpeaking();
        }

        /// <summary>
        /// Cambia el modo de carrera y actualiza la propiedad
        /// </summary>
        public void CambiarModoCarrera(string? modo)
        {
            // Cambiar modo de carrera
            string modoNormalizado = modo?.ToUpper() switch
            {
                "PRACTICAS" => "PRÁCTICAS",
                "CLASIFICACION" => "CLASIFICACIÓN", 
                "COMPETENCIA" => "COMPETENCIA",
                "CALENTAMIENTO" => "CALENTAMIENTO",
                _ => modo ?? "SELECCIONE UNA OPCIÓN"
            };

            // Actualizar ModoValor
            ModoValor = modoNormalizado;
            
            // Actualizar título de la pista en el panel izquierdo
            PistaTituloValor = "Pista Principal";
            
        }

        /// <summary>
        /// Actualiza el mensaje de vueltas en el panel
        /// </summary>
        public void ActualizarVueltas(int? vueltaActual = null, int? vueltasTotales = null, string? mensaje = null)
        {
            // An explicit message takes priority over the counts, so an empty string falls back to
            // the numeric forms.
            if (!string.IsNullOrEmpty(mensaje))
            {
                VUELTAValor = mensaje;
            }
            else if (vueltaActual.HasValue && vueltasTotales.HasValue)
            {
                // For example 3 of 10 shows "3/10"; a current lap without a total falls through to
                // "Sin límite".
                VUELTAValor = $"{vueltaActual}/{vueltasTotales}";
            }
            else if (vueltasTotales.HasValue)
            {
                VUELTAValor = $"0/{vueltasTotales}";
            }
            else
            {
                VUELTAValor = "Sin límite";
            }
        }

        /// <summary>
        /// Establece el título de la pista
        /// </summary>
        public void EstablecerPista(string? nombrePista)
        {
            // Only null falls back to the default name; an empty string is kept as given.
            PistaTituloValor = nombrePista ?? "Pista Principal";
        }
    }
}
