/*
 * Drives a vertical gauge of ten colored segments from an integer Value clamped to 0–100, plus a
 * percentage caption whose text color reflects the level or a recharge state. Every Value change
 * recomputes all ten segment brushes, then decides whether a 500 ms DispatcherTimer should blink
 * them, then refreshes the caption. The blink logic depends on a snapshot of segment brushes taken
 * at each recompute, which the tick handler toggles against ColorAdvertencia. Width is kept in
 * proportion to height through MinWidth and a size-changed handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Localization;

namespace GalveTec.Controls
{
    /// <summary>
    /// Barra de progreso vertical personalizada para mostrar el arrastre de rodado
    /// 10 segmentos verticales que se iluminan de abajo hacia arriba
    /// Segmentos inferiores: ColorSegmentoBajo cuando están encendidos
    /// Parpadeo con ColorAdvertencia cuando value == 0 o value >= 1 && value <= 20
    /// </summary>
    public partial class ProgressBarLlantas : UserControl
    {

        #region Dependency Properties

        /// <summary>
        /// Default 100 lights all ten segments. CoerceValue runs before OnValuePropertyChanged, so
        /// the callback and every reader of Value only ever see 0–100.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(StringTable.ValueName(), typeof(int), typeof(ProgressBarLlantas),
                new PropertyMetadata(100, OnValuePropertyChanged, CoerceValue));

        public static readonly DependencyProperty ColorFondoProperty =
            DependencyProperty.Register(StringTable.ColorFondoName(), typeof(Brush), typeof(ProgressBarLlantas),
                new PropertyMetadata(new SolidColorBrush(Colors.DarkSlateGray)));

        public static readonly DependencyProperty ColorSegmentoLlenoProperty =
            DependencyProperty.Register(StringTable.ColorSegmentoLlenoName(), typeof(Brush), typeof(ProgressBarLlantas),
                new PropertyMetadata(Brushes.White));

        /// <summary>
        /// Applied only to segments 1 and 2 when lit; segments 3–10 use ColorSegmentoLleno instead.
        /// </summary>
        public static readonly DependencyProperty ColorSegmentoBajoProperty =
            DependencyProperty.Register(StringTable.ColorSegmentoBajoName(), typeof(Brush), typeof(ProgressBarLlantas),
                new PropertyMetadata(Brushes.Red));

        public static readonly DependencyProperty ColorSegmentoVacioProperty =
            DependencyProperty.Register(StringTable.ColorSegmentoVacioName(), typeof(Brush), typeof(ProgressBarLlantas),
                new PropertyMetadata(Brushes.Gray));

        /// <summary>
        /// Read fresh on each timer tick, so a new warning brush shows from the next tick without
        /// recomputing the segments.
        /// </summary>
        public static readonly DependencyProperty ColorAdvertenciaProperty =
            DependencyProperty.Register(StringTable.ColorAdvertenciaName(), typeof(Brush), typeof(ProgressBarLlantas),
                new PropertyMetadata(Brushes.Red));

        // Dependency Properties para cada segmento
        public static readonly DependencyProperty Segment1ColorProperty =
            DependencyProperty.Register(StringTable.Segment1ColorName(), typeof(Brush), typeof(ProgressBarLlantas), new PropertyMetadata(Brushes.Red));

        public static readonly DependencyProperty Segment2ColorProperty =
            DependencyProperty.Register(StringTable.Segment2ColorName(), typeof(Brush), typeof(ProgressBarLlantas), new PropertyMetadata(Brushes.Red));

        public static readonly DependencyProperty Segment3ColorProperty =
            DependencyProperty.Register(StringTable.Segment3ColorName(), typeof(Brush), typeof(ProgressBarLlantas), new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty Segment4ColorProperty =
            DependencyProperty.Register(StringTable.Segment4ColorName(), typeof(Brush), typeof(ProgressBarLlantas), new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty Segment5ColorProperty =
            DependencyProperty.Register(StringTable.Segment5ColorName(), typeof(Brush), typeof(ProgressBarLlantas), new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty Segment6ColorProperty =
            DependencyProperty.Register(StringTable.Segment6ColorName(), typeof(Brush), typeof(ProgressBarLlantas), new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty Segment7ColorProperty =
            DependencyProperty.Register(StringTable.Segment7ColorName(), typeof(Brush), typeof(ProgressBarLlantas), new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty Segment8ColorProperty =
            DependencyProperty.Register(StringTable.Segment8ColorName(), typeof(Brush), typeof(ProgressBarLlantas), new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty Segment9ColorProperty =
            DependencyProperty.Register(StringTable.Segment9ColorName(), typeof(Brush), typeof(ProgressBarLlantas), new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty Segment10ColorProperty =
            DependencyProperty.Register(StringTable.Segment10ColorName(), typeof(Brush), typeof(ProgressBarLlantas), new PropertyMetadata(Brushes.White));

        /// <summary>
        /// ActualizarTextoPorcentaje forces this to true on every update, so a false set from
        /// outside lasts only until the next Value or EnRecarga change.
        /// </summary>
        public static readonly DependencyProperty MostrarPorcentajeProperty =
            DependencyProperty.Register(StringTable.MostrarPorcentajeName(), typeof(bool), typeof(ProgressBarLlantas), new PropertyMetadata(true));

        public static readonly DependencyProperty TextoPorcentajeProperty =
            DependencyProperty.Register(StringTable.TextoPorcentajeName(), typeof(string), typeof(ProgressBarLlantas), new PropertyMetadata(StringTable.CachedString34()));

        public static readonly DependencyProperty ColorTextoProperty =
            DependencyProperty.Register(StringTable.ColorTextoName(), typeof(Brush), typeof(ProgressBarLlantas), new PropertyMetadata(Brushes.White));

        /// <summary>
        /// Its callback refreshes only the caption; segment colors and blinking depend on Value
        /// alone.
        /// </summary>
        public static readonly DependencyProperty EnRecargaProperty =
            DependencyProperty.Register(StringTable.EnRecargaName(), typeof(bool), typeof(ProgressBarLlantas),
                new PropertyMetadata(false, OnEnRecargaChanged));

        #endregion


        #region Private Fields/Colores para parpadeo
        /// <summary>
        /// Becomes null after StopTimer, after which every start or stop through the
        /// null-conditional calls is skipped.
        /// </summary>
        private DispatcherTimer parpadeoTimer;
        /// <summary>
        /// Tracks whether the timer was started, so repeated in-range updates do not call Start
        /// again and out-of-range updates stop it only once.
        /// </summary>
        private bool parpadeando = false;

        // Colores de cada segmento guardados al evaluar el parpadeo
        private Brush color1Original, color2Original, color3Original, color4Original, color5Original;
        /// <summary>
        /// Snapshot written by GestionarParpadeo right after the segments are recomputed; the tick
        /// handler compares the current brush to it by reference to decide which phase of the blink
        /// it is in.
        /// </summary>
        private Brush color6Original, color7Original, color8Original, color9Original, color10Original;

        // Constante para el cálculo de altura: 10% por segmento
        private const double PORCENTAJE_POR_SEGMENTO = 10.0;

        // Flag para evitar re-entrancia durante el ajuste de tamaño
        private bool _ajustandoTamano = false;
        #endregion


        #region Constructor
        /// <summary>
        /// The explicit color assignments are local values, so they take precedence over style
        /// setters for these properties and equal the metadata defaults here.
        /// </summary>
        public ProgressBarLlantas()
        {
            InitializeComponent();

            // Inicializar colores por defecto
            ColorSegmentoLleno = Brushes.White;
            ColorSegmentoBajo = Brushes.Red;
            ColorSegmentoVacio = Brushes.Gray;
            ColorFondo = new SolidColorBrush(Colors.DarkSlateGray);
            ColorTexto = Brushes.White;

            // Inicializar timer de parpadeo
            InicializarTimerParpadeo();

            // Actualizar valores iniciales
            ActualizarSegmentos();

            // Asegurar dimensiones mínimas antes de dibujar
            AsegurarDimensionesMinimas();
        }

        /// <summary>
        /// Must run before ActualizarSegmentos: with a null timer GestionarParpadeo could set
        /// parpadeando to true without starting anything, and later in-range updates would then
        /// never start it. DispatcherTimer ticks on the UI dispatcher, so the tick handler can set
        /// dependency properties directly.
        /// </summary>
        private void InicializarTimerParpadeo()
        {
            parpadeoTimer = new DispatcherTimer();
            parpadeoTimer.Interval = TimeSpan.FromMilliseconds(500); // Parpadeo cada 500ms
            parpadeoTimer.Tick += ParpadeoTimer_Tick;
        }
        #endregion


        #region Properties
        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public Brush ColorFondo
        {
            get => (Brush)GetValue(ColorFondoProperty);
            set => SetValue(ColorFondoProperty, value);
        }

        public Brush ColorSegmentoLleno
        {
            get => (Brush)GetValue(ColorSegmentoLlenoProperty);
            set => SetValue(ColorSegmentoLlenoProperty, value);
        }

        public Brush ColorSegmentoBajo
        {
            get => (Brush)GetValue(ColorSegmentoBajoProperty);
            set => SetValue(ColorSegmentoBajoProperty, value);
        }

        public Brush ColorSegmentoVacio
        {
            get => (Brush)GetValue(ColorSegmentoVacioProperty);
            set => SetValue(ColorSegmentoVacioProperty, value);
        }

        public Brush ColorAdvertencia
        {
            get => (Brush)GetValue(ColorAdvertenciaProperty);
            set => SetValue(ColorAdvertenciaProperty, value);
        }

        // Getters/Setters para los segmentos individuales
        public Brush Segment1Color
        {
            get => (Brush)GetValue(Segment1ColorProperty);
            set => SetValue(Segment1ColorProperty, value);
        }

        public Brush Segment2Color
        {
            get => (Brush)GetValue(Segment2ColorProperty);
            set => SetValue(Segment2ColorProperty, value);
        }

        public Brush Segment3Color
        {
            get => (Brush)GetValue(Segment3ColorProperty);
            set => SetValue(Segment3ColorProperty, value);
        }

        public Brush Segment4Color
        {
            get => (Brush)GetValue(Segment4ColorProperty);
            set => SetValue(Segment4ColorProperty, value);
        }

        public Brush Segment5Color
        {
            get => (Brush)GetValue(Segment5ColorProperty);
            set => SetValue(Segment5ColorProperty, value);
        }

        public Brush Segment6Color
        {
            get => (Brush)GetValue(Segment6ColorProperty);
            set => SetValue(Segment6ColorProperty, value);
        }

        public Brush Segment7Color
        {
            get => (Brush)GetValue(Segment7ColorProperty);
            set => SetValue(Segment7ColorProperty, value);
        }

        public Brush Segment8Color
        {
            get => (Brush)GetValue(Segment8ColorProperty);
            set => SetValue(Segment8ColorProperty, value);
        }

        public Brush Segment9Color
        {
            get => (Brush)GetValue(Segment9ColorProperty);
            set => SetValue(Segment9ColorProperty, value);
        }

        public Brush Segment10Color
        {
            get => (Brush)GetValue(Segment10ColorProperty);
            set => SetValue(Segment10ColorProperty, value);
        }

        public bool MostrarPorcentaje
        {
            get => (bool)GetValue(MostrarPorcentajeProperty);
            set => SetValue(MostrarPorcentajeProperty, value);
        }

        public string TextoPorcentaje
        {
            get => (string)GetValue(TextoPorcentajeProperty);
            set => SetValue(TextoPorcentajeProperty, value);
        }

        public Brush ColorTexto
        {
            get => (Brush)GetValue(ColorTextoProperty);
            set => SetValue(ColorTextoProperty, value);
        }

        public bool EnRecarga
        {
            get => (bool)GetValue(EnRecargaProperty);
            set => SetValue(EnRecargaProperty, value);
        }
        #endregion


        #region DPCallbacks
        /// <summary>
        /// Clamps instead of rejecting: 150 becomes 100 and -5 becomes 0.
        /// </summary>
        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            int value = (int)baseValue;
            return Math.Max(0, Math.Min(100, value));
        }

        /// <summary>
        /// Recomputes segments, blink state and caption, then MinWidth, on every accepted change.
        /// </summary>
        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProgressBarLlantas control = d as ProgressBarLlantas;
            if (control != null)
            {
                control.ActualizarSegmentos();
                control.AsegurarDimensionesMinimas();
            }
        }

        private static void OnEnRecargaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProgressBarLlantas control = d as ProgressBarLlantas;
            if (control != null)
            {
                control.ActualizarTextoPorcentaje();
            }
        }
        #endregion


        #region Methods para actualizar segmentos
        /// <summary>
        /// Lights ceil(Value/10) segments from the bottom. Example: Value 35 gives ceil(3.5)=4, so
        /// segments 1–2 get ColorSegmentoBajo, 3–4 ColorSegmentoLleno and 5–10 ColorSegmentoVacio;
        /// Value 1 already lights one segment and Value 0 lights none. Brushes are read once into
        /// locals so all ten segments use the same instances.
        /// </summary>
        private void ActualizarSegmentos()
        {
            int valor = Value;

            // Calcular cuántos segmentos mostrar (siempre mínimo 1 cuando value != 0)
            int segmentosEncendidos = (int)Math.Ceiling(valor / PORCENTAJE_POR_SEGMENTO);

            // Asegurar límites
            if (segmentosEncendidos > 10) segmentosEncendidos = 10;
            if (segmentosEncendidos < 0) segmentosEncendidos = 0;

            // Actualizar colores de cada segmento
            Brush colorBajo = ColorSegmentoBajo;
            Brush colorLleno = ColorSegmentoLleno;
            Brush colorVacio = ColorSegmentoVacio;

            // Segmentos inferiores
            Segment1Color = segmentosEncendidos >= 1 ? colorBajo : colorVacio;
            // Example: Value 5 gives one lit segment, so segment 2 stays ColorSegmentoVacio while
            // segment 1 is ColorSegmentoBajo.
            Segment2Color = segmentosEncendidos >= 2 ? colorBajo : colorVacio;

            // Segmentos superiores
            Segment3Color = segmentosEncendidos >= 3 ? colorLleno : colorVacio;
            Segment4Color = segmentosEncendidos >= 4 ? colorLleno : colorVacio;
            Segment5Color = segmentosEncendidos >= 5 ? colorLleno : colorVacio;
            Segment6Color = segmentosEncendidos >= 6 ? colorLleno : colorVacio;
            Segment7Color = segmentosEncendidos >= 7 ? colorLleno : colorVacio;
            Segment8Color = segmentosEncendidos >= 8 ? colorLleno : colorVacio;
            Segment9Color = segmentosEncendidos >= 9 ? colorLleno : colorVacio;
            Segment10Color = segmentosEncendidos >= 10 ? colorLleno : colorVacio;

            // Iniciar o detener parpadeo
            GestionarParpadeo();

            // Runs after the blink decision; the caption does not depend on it.
            ActualizarTextoPorcentaje();
        }

        /// <summary>
        /// The text is always Value plus the suffix; only the color varies: yellow while EnRecarga,
        /// otherwise red at 0–10, orange at 11–20 and light green at 21–100.
        /// </summary>
        private void ActualizarTextoPorcentaje()
        {
            MostrarPorcentaje = true;

            if (EnRecarga)
            {
                TextoPorcentaje = $"{Value}{StringTable.PercentSuffix()}";
                ColorTexto = Brushes.Yellow;
                return;
            }

            // Includes Value 0, so an empty gauge shows a red caption.
            if (Value <= 10)
            {
                TextoPorcentaje = $"{Value}{StringTable.PercentSuffix()}";
                ColorTexto = Brushes.Red;
            }
            else if (Value <= 20)
            {
                TextoPorcentaje = $"{Value}{StringTable.PercentSuffix()}";
                ColorTexto = Brushes.Orange;
            }
            else
            {
                TextoPorcentaje = $"{Value}{StringTable.PercentSuffix()}";
                ColorTexto = Brushes.LightGreen;
            }
        }

        /// <summary>
        /// Called after the ten segment brushes have just been recomputed, so the snapshot holds
        /// the computed colors rather than a warning phase left over from a previous tick. Values
        /// 0–20 blink and 21–100 do not.
        /// </summary>
        private void GestionarParpadeo()
        {
            // Iniciar parpadeo si:
            // - value == 0
            // - value >= 1 && value <= 20 (advertencia de llantas bajas)
            if (Value == 0 || (Value >= 1 && Value <= 20))
            {
                // Guardar colores actuales de todos los segmentos
                color1Original = Segment1Color;
                color2Original = Segment2Color;
                color3Original = Segment3Color;
                color4Original = Segment4Color;
                color5Original = Segment5Color;
                color6Original = Segment6Color;
                color7Original = Segment7Color;
                color8Original = Segment8Color;
                color9Original = Segment9Color;
                color10Original = Segment10Color;

                // When already blinking, only the snapshot is refreshed and the running timer
                // keeps its phase.
                if (!parpadeando)
                {
                    parpadeando = true;
                    parpadeoTimer?.Start();
                }
            }
            else
            {
                // Detener parpadeo si está fuera del rango y está activo
                if (parpadeando)
                {
                    // Stopping needs no color restore, because ActualizarSegmentos has just
                    // reassigned every segment before this call.
                    parpadeando = false;
                    parpadeoTimer?.Stop();
                }
            }
        }
        #endregion


        #region Methods: parpadeo
        /// <summary>
        /// Each tick flips a segment to ColorAdvertencia if it still holds its snapshot brush, and
        /// back to the snapshot otherwise, giving a 1 s cycle. If the snapshot brush is the same
        /// instance as ColorAdvertencia, both phases set the same brush.
        /// </summary>
        private void ParpadeoTimer_Tick(object sender, EventArgs e)
        {
            if (parpadeando)
            {
                Brush colorAdvertencia = ColorAdvertencia;

                // At 0 no segment is lit, so all ten alternate between ColorSegmentoVacio and the
                // warning brush.
                if (Value == 0)
                {
                    // Caso 1: value == 0 - parpadean los 10 segmentos
                    Segment1Color = (Segment1Color == color1Original) ? colorAdvertencia : color1Original;
                    Segment2Color = (Segment2Color == color2Original) ? colorAdvertencia : color2Original;
                    Segment3Color = (Segment3Color == color3Original) ? colorAdvertencia : color3Original;
                    Segment4Color = (Segment4Color == color4Original) ? colorAdvertencia : color4Original;
                    Segment5Color = (Segment5Color == color5Original) ? colorAdvertencia : color5Original;
                    Segment6Color = (Segment6Color == color6Original) ? colorAdvertencia : color6Original;
                    Segment7Color = (Segment7Color == color7Original) ? colorAdvertencia : color7Original;
                    Segment8Color = (Segment8Color == color8Original) ? colorAdvertencia : color8Original;
                    Segment9Color = (Segment9Color == color9Original) ? colorAdvertencia : color9Original;
                    Segment10Color = (Segment10Color == color10Original) ? colorAdvertencia : color10Original;
                }
                else if (Value >= 1 && Value <= 20)
                {
                    // Caso 2: value >= 1 && value <= 20 - parpadean los primeros 2 segmentos
                    Segment1Color = (Segment1Color == color1Original) ? colorAdvertencia : color1Original;
                    // At 1–20 only segments 1 and 2 alternate, each against its own snapshot; at
                    // Value 5 segment 2 is unlit, so it alternates between ColorSegmentoVacio and
                    // the warning brush.
                    Segment2Color = (Segment2Color == color2Original) ? colorAdvertencia : color2Original;
                    // Los demás segmentos mantienen sus colores
                }
            }
        }
        #endregion


        #region Methods: Dimensiones
        /// <summary>
        /// First raises Height or Width to MinHeight or MinWidth, then widens the control to at
        /// least 2.5 times its current height. The flag stops a nested call from running while this
        /// handler is assigning Width or Height.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_ajustandoTamano) return;
            try
            {
                _ajustandoTamano = true;

                // Mantener dimensiones mínimas
                if (ActualHeight < MinHeight || ActualWidth < MinWidth)
                {
                    if (ActualHeight < MinHeight) Height = MinHeight;
                    if (ActualWidth < MinWidth) Width = MinWidth;
                }

                // Precalcular el ancho mínimo necesario para la forma basado en la altura actual
                double anchoSegunAltura = ActualHeight * 2.5;
                // Example: ActualHeight 60 gives 150, so a control 120 wide is set to
                // max(MinWidth, 150).
                if (ActualWidth < anchoSegunAltura)
                {
                    Width = Math.Max(MinWidth, anchoSegunAltura);
                }
            }
            finally
            {
                _ajustandoTamano = false;
            }
        }

        /// <summary>
        /// Example: MinHeight 30 gives 30·10/3+50 = 150, so MinWidth becomes 150; MinHeight 0 gives
        /// 50, so the 130 floor applies.
        /// </summary>
        private void AsegurarDimensionesMinimas()
        {
            // Calcular el ancho mínimo a partir de la altura mínima y un margen de 50px
            double anchoCalculado = MinHeight * (10.0 / 3.0) + 50;

            // Asegurar un ancho mínimo de 130px
            MinWidth = Math.Max(130, anchoCalculado);
        }
        #endregion


        #region Methods: public
        /// <summary>
        /// Setting the field to null makes the stop permanent for this instance: later in-range
        /// values update colors but no longer blink.
        /// </summary>
        public void StopTimer()
        {
            parpadeoTimer?.Stop();
            parpadeoTimer = null;
        }

        /// <summary>
        /// Only recomputes MinWidth from MinHeight; segment colors and the caption are not touched.
        /// </summary>
        public void RefreshLayout()
        {
            AsegurarDimensionesMinimas();
        }
        #endregion
    }
}
