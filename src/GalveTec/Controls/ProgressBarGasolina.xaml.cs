/*
 * A WPF user control that shows a 0–100 level as ten coloured segments and a percentage label, and
 * makes the low segments blink. Setting Value clamps it to range, and OnValueChanged then repaints
 * every segment through ActualizarSegmentos. That repaint snapshots the new colours, starts or
 * stops a 500 ms DispatcherTimer through ControlarAnimacionBaja, and restyles the label. Timer
 * ticks swap segments between those snapshots and ColorAdvertencia, so the snapshots and
 * _animacionBajaActiva are the state that repaint and tick share. Size handling derives MinWidth
 * from MinHeight and keeps the width at least 2.5 times the height.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Localization;

namespace GalveTec.Controls
{
    public partial class ProgressBarGasolina : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// WPF coerces before it raises the change callback, so OnValueChanged only ever sees
        /// 0–100. A set that coerces to the current value, such as 150 while the value is already
        /// 100, raises no change callback and no repaint.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(int), typeof(ProgressBarGasolina),
            new PropertyMetadata(100, OnValueChanged, OnCoerceValue));

        /// <summary>
        /// The metadata default is a single brush instance shared by every control of this type.
        /// The constructor replaces it with a fresh DarkSlateGray brush for each instance.
        /// </summary>
        public static readonly DependencyProperty ColorFondoProperty = DependencyProperty.Register(
            nameof(ColorFondo), typeof(Brush), typeof(ProgressBarGasolina),
            new PropertyMetadata(new SolidColorBrush(Colors.DarkSlateGray)));

        /// <summary>
        /// None of the level-colour properties has a change callback. A brush assigned here only
        /// shows up after the next Value change makes ActualizarSegmentos read it again.
        /// </summary>
        public static readonly DependencyProperty ColorSegmentoLlenoProperty = DependencyProperty.Register(
            nameof(ColorSegmentoLleno), typeof(Brush), typeof(ProgressBarGasolina),
            new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty ColorSegmentoBajoProperty = DependencyProperty.Register(
            nameof(ColorSegmentoBajo), typeof(Brush), typeof(ProgressBarGasolina),
            new PropertyMetadata(Brushes.Red));

        public static readonly DependencyProperty ColorSegmentoVacioProperty = DependencyProperty.Register(
            nameof(ColorSegmentoVacio), typeof(Brush), typeof(ProgressBarGasolina),
            new PropertyMetadata(Brushes.Gray));

        /// <summary>
        /// The tick handler reads this brush each time it fires, so a new warning colour takes
        /// effect at the next blink without a repaint.
        /// </summary>
        public static readonly DependencyProperty ColorAdvertenciaProperty = DependencyProperty.Register(
            nameof(ColorAdvertencia), typeof(Brush), typeof(ProgressBarGasolina),
            new PropertyMetadata(Brushes.Red));

        /// <summary>
        /// These are the working brushes for the ten segments. Their metadata defaults are
        /// overwritten as soon as the constructor repaints, and while blinking is active the timer
        /// writes to these properties directly.
        /// </summary>
        public static readonly DependencyProperty Segment1ColorProperty = DependencyProperty.Register(
            nameof(Segment1Color), typeof(Brush), typeof(ProgressBarGasolina),
            new PropertyMetadata(Brushes.Red));

        public static readonly DependencyProperty Segment2ColorProperty = DependencyProperty.Register(
            nameof(Segment2Color), typeof(Brush), typeof(ProgressBarGasolina),
            new PropertyMetadata(Brushes.Red));

        public static readonly DependencyProperty Segment3ColorProperty = DependencyProperty.Register(
            nameof(Segment3Color), typeof(Brush), typeof(ProgressBarGasolina),
            new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty Segment4ColorProperty = DependencyProperty.Register(
            nameof(Segment4Color), typeof(Brush), typeof(ProgressBarGasolina),
            new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty Segment5ColorProperty = DependencyProperty.Register(
            nameof(Segment5Color), typeof(Brush), typeof(ProgressBarGasolina),
            new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty Segment6ColorProperty = DependencyProperty.Register(
            nameof(Segment6Color), typeof(Brush), typeof(ProgressBarGasolina),
            new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty Segment7ColorProperty = DependencyProperty.Register(
            nameof(Segment7Color), typeof(Brush), typeof(ProgressBarGasolina),
            new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty Segment8ColorProperty = DependencyProperty.Register(
            nameof(Segment8Color), typeof(Brush), typeof(ProgressBarGasolina),
            new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty Segment9ColorProperty = DependencyProperty.Register(
            nameof(Segment9Color), typeof(Brush), typeof(ProgressBarGasolina),
            new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty Segment10ColorProperty = DependencyProperty.Register(
            nameof(Segment10Color), typeof(Brush), typeof(ProgressBarGasolina),
            new PropertyMetadata(Brushes.White));

        /// <summary>
        /// ActualizarTextoPorcentaje sets this back to true on every label update. A false assigned
        /// from outside therefore lasts only until the next Value or EnRecarga change.
        /// </summary>
        public static readonly DependencyProperty MostrarPorcentajeProperty = DependencyProperty.Register(
            nameof(MostrarPorcentaje), typeof(bool), typeof(ProgressBarGasolina),
            new PropertyMetadata(true));

        /// <summary>
        /// This default is evaluated once, when the static field is initialised. Each instance
        /// replaces it during construction, when the first repaint writes the formatted percentage.
        /// </summary>
        public static readonly DependencyProperty TextoPorcentajeProperty = DependencyProperty.Register(
            nameof(TextoPorcentaje), typeof(string), typeof(ProgressBarGasolina),
            new PropertyMetadata(StringTable.CachedString34()));

        public static readonly DependencyProperty ColorTextoProperty = DependencyProperty.Register(
            nameof(ColorTexto), typeof(Brush), typeof(ProgressBarGasolina),
            new PropertyMetadata(Brushes.White));

        /// <summary>
        /// A change here only restyles the label; the segment colours and the blinking are
        /// untouched.
        /// </summary>
        public static readonly DependencyProperty EnRecargaProperty = DependencyProperty.Register(
            nameof(EnRecarga), typeof(bool), typeof(ProgressBarGasolina),
            new PropertyMetadata(false, OnEnRecargaChanged));

        /// <summary>
        /// Created in the constructor and set to null by ReleaseTimer. After that, the
        /// null-conditional Start and Stop calls do nothing, so blinking cannot resume.
        /// </summary>
        private DispatcherTimer? _timerParpadeo;
        /// <summary>
        /// True while Value is in the 0–20 blink range. Ticks do nothing while it is false, and it
        /// also decides whether leaving the range must stop the timer and restore colours.
        /// </summary>
        private bool _animacionBajaActiva = false;

        // Colores originales para restaurar después de la animación
        private Brush? _segment1ColorOriginal;
        private Brush? _segment2ColorOriginal;
        private Brush? _segment3ColorOriginal;
        private Brush? _segment4ColorOriginal;
        private Brush? _segment5ColorOriginal;
        private Brush? _segment6ColorOriginal;
        private Brush? _segment7ColorOriginal;
        private Brush? _segment8ColorOriginal;
        private Brush? _segment9ColorOriginal;
        private Brush? _segment10ColorOriginal;

        private const double TOTAL_SEGMENTOS = 10.0;

        /// <summary>
        /// Set only for the duration of UserControl_SizeChanged. It makes the handler return at
        /// once if it is entered again while it is assigning Width or Height.
        /// </summary>
        private bool _isUpdatingSize = false;

        public ProgressBarGasolina()
        {
            InitializeComponent();

            // These brushes are assigned before ActualizarSegmentos reads them, so the first
            // repaint uses these exact instances.
            this.ColorSegmentoLleno = Brushes.White;
            this.ColorSegmentoBajo = Brushes.Red;
            this.ColorSegmentoVacio = Brushes.Gray;
            this.ColorFondo = new SolidColorBrush(Colors.DarkSlateGray);
            this.ColorTexto = Brushes.White;

            // The timer has to exist before the first repaint, because ControlarAnimacionBaja may
            // start it. The repaint is called explicitly because the default Value of 100 never
            // raises OnValueChanged; with ceil(100/10) = 10, all ten segments are painted as full.
            InicializarTimerParpadeo();
            ActualizarSegmentos();

            // With the default MinHeight of 0, this sets MinWidth to 130.
            CalcularAnchoMinimo();
        }

        /// <summary>
        /// The timer is only created and wired here. ControlarAnimacionBaja starts it once Value
        /// enters the low range.
        /// </summary>
        private void InicializarTimerParpadeo()
        {
            _timerParpadeo = new DispatcherTimer();
            _timerParpadeo.Interval = TimeSpan.FromMilliseconds(500);
            _timerParpadeo.Tick += OnTimerParpadeoTick;
        }

        /// <summary>
        /// Each tick flips segments between their snapshot brush and ColorAdvertencia. The == test
        /// compares Brush references, so a segment that holds its snapshot changes to the warning
        /// brush, and any other brush goes back to the snapshot.
        /// </summary>
        private void OnTimerParpadeoTick(object? sender, EventArgs e)
        {
            if (_animacionBajaActiva)
            {
                Brush colorAlternativo = ColorAdvertencia;

                // At 0 every segment is empty, so all ten blink between the empty colour and the
                // warning colour.
                if (Value == 0)
                {
                    Segment1Color = (Segment1Color == _segment1ColorOriginal) ? colorAlternativo : _segment1ColorOriginal;
                    Segment2Color = (Segment2Color == _segment2ColorOriginal) ? colorAlternativo : _segment2ColorOriginal;
                    Segment3Color = (Segment3Color == _segment3ColorOriginal) ? colorAlternativo : _segment3ColorOriginal;
                    Segment4Color = (Segment4Color == _segment4ColorOriginal) ? colorAlternativo : _segment4ColorOriginal;
                    Segment5Color = (Segment5Color == _segment5ColorOriginal) ? colorAlternativo : _segment5ColorOriginal;
                    Segment6Color = (Segment6Color == _segment6ColorOriginal) ? colorAlternativo : _segment6ColorOriginal;
                    Segment7Color = (Segment7Color == _segment7ColorOriginal) ? colorAlternativo : _segment7ColorOriginal;
                    Segment8Color = (Segment8Color == _segment8ColorOriginal) ? colorAlternativo : _segment8ColorOriginal;
                    Segment9Color = (Segment9Color == _segment9ColorOriginal) ? colorAlternativo : _segment9ColorOriginal;
                    Segment10Color = (Segment10Color == _segment10ColorOriginal) ? colorAlternativo : _segment10ColorOriginal;
                }
                else if (Value >= 1 && Value <= 20)
                {
                    // For 1–20, only the first two segments blink. At Value 15, ceil(1.5) = 2
                    // lights both with ColorSegmentoBajo. At Value 5, only segment 1 is lit, and
                    // segment 2 blinks from its empty colour.
                    Segment1Color = (Segment1Color == _segment1ColorOriginal) ? colorAlternativo : _segment1ColorOriginal;
                    Segment2Color = (Segment2Color == _segment2ColorOriginal) ? colorAlternativo : _segment2ColorOriginal;
                }
            }
        }

        /// <summary>
        /// First raises Height or Width back to their minimums, then widens the control if it is
        /// narrower than 2.5 times its height.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_isUpdatingSize) return;

            try
            {
                _isUpdatingSize = true;

                // Assigning Height or Width does not change ActualHeight or ActualWidth until the
                // next layout pass. The later ratio check therefore still uses the size that
                // raised this event.
                if (this.ActualHeight < this.MinHeight || this.ActualWidth < this.MinWidth)
                {
                    // Si se redimensiona por debajo del mínimo, volver al mínimo
                    if (this.ActualHeight < this.MinHeight)
                    {
                        this.Height = this.MinHeight;
                    }
                    if (this.ActualWidth < this.MinWidth)
                    {
                        this.Width = this.MinWidth;
                    }
                }

                // Forzar proporción 2.5:1 (ancho:alto)
                var desiredWidth = this.ActualHeight * 2.5;
                // For example, an ActualHeight of 40 gives a desired width of 100. If ActualWidth
                // is 80 and MinWidth is 130, Width becomes max(130, 100) = 130. The control is
                // never made narrower here.
                if (this.ActualWidth < desiredWidth)
                {
                    this.Width = Math.Max(this.MinWidth, desiredWidth);
                }
            }
            finally
            {
                // Clearing the flag in finally keeps the handler usable even if one of the setters
                // throws.
                _isUpdatingSize = false;
            }
        }

        /// <summary>
        /// MinWidth = max(130, MinHeight × 10/3 + 50). A MinHeight of 30 gives 100 + 50 = 150, and
        /// a MinHeight of 0 gives 50, which is raised to 130. This class reruns the calculation
        /// only on construction, on Value changes and through RefreshMinWidth, not when MinHeight
        /// changes.
        /// </summary>
        private void CalcularAnchoMinimo()
        {
            double anchoBase = (this.MinHeight * (10.0 / 3.0)) + 50;
            this.MinWidth = Math.Max(130, anchoBase);
        }

        /// <summary>
        /// Setting this goes through SetValue, so the value is coerced and may trigger the repaint
        /// callback.
        /// </summary>
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Brush ColorFondo
        {
            get { return (Brush)GetValue(ColorFondoProperty); }
            set { SetValue(ColorFondoProperty, value); }
        }

        public Brush ColorSegmentoLleno
        {
            get { return (Brush)GetValue(ColorSegmentoLlenoProperty); }
            set { SetValue(ColorSegmentoLlenoProperty, value); }
        }

        public Brush ColorSegmentoBajo
        {
            get { return (Brush)GetValue(ColorSegmentoBajoProperty); }
            set { SetValue(ColorSegmentoBajoProperty, value); }
        }

        public Brush ColorSegmentoVacio
        {
            get { return (Brush)GetValue(ColorSegmentoVacioProperty); }
            set { SetValue(ColorSegmentoVacioProperty, value); }
        }

        public Brush ColorAdvertencia
        {
            get { return (Brush)GetValue(ColorAdvertenciaProperty); }
            set { SetValue(ColorAdvertenciaProperty, value); }
        }

        public Brush Segment1Color
        {
            get { return (Brush)GetValue(Segment1ColorProperty); }
            set { SetValue(Segment1ColorProperty, value); }
        }

        public Brush Segment2Color
        {
            get { return (Brush)GetValue(Segment2ColorProperty); }
            set { SetValue(Segment2ColorProperty, value); }
        }

        public Brush Segment3Color
        {
            get { return (Brush)GetValue(Segment3ColorProperty); }
            set { SetValue(Segment3ColorProperty, value); }
        }

        public Brush Segment4Color
        {
            get { return (Brush)GetValue(Segment4ColorProperty); }
            set { SetValue(Segment4ColorProperty, value); }
        }

        public Brush Segment5Color
        {
            get { return (Brush)GetValue(Segment5ColorProperty); }
            set { SetValue(Segment5ColorProperty, value); }
        }

        public Brush Segment6Color
        {
            get { return (Brush)GetValue(Segment6ColorProperty); }
            set { SetValue(Segment6ColorProperty, value); }
        }

        public Brush Segment7Color
        {
            get { return (Brush)GetValue(Segment7ColorProperty); }
            set { SetValue(Segment7ColorProperty, value); }
        }

        public Brush Segment8Color
        {
            get { return (Brush)GetValue(Segment8ColorProperty); }
            set { SetValue(Segment8ColorProperty, value); }
        }

        public Brush Segment9Color
        {
            get { return (Brush)GetValue(Segment9ColorProperty); }
            set { SetValue(Segment9ColorProperty, value); }
        }

        public Brush Segment10Color
        {
            get { return (Brush)GetValue(Segment10ColorProperty); }
            set { SetValue(Segment10ColorProperty, value); }
        }

        public bool MostrarPorcentaje
        {
            get { return (bool)GetValue(MostrarPorcentajeProperty); }
            set { SetValue(MostrarPorcentajeProperty, value); }
        }

        public string TextoPorcentaje
        {
            get { return (string)GetValue(TextoPorcentajeProperty); }
            set { SetValue(TextoPorcentajeProperty, value); }
        }

        public Brush ColorTexto
        {
            get { return (Brush)GetValue(ColorTextoProperty); }
            set { SetValue(ColorTextoProperty, value); }
        }

        public bool EnRecarga
        {
            get { return (bool)GetValue(EnRecargaProperty); }
            set { SetValue(EnRecargaProperty, value); }
        }

        /// <summary>
        /// Clamps the incoming value to 0–100, so −5 becomes 0 and 150 becomes 100.
        /// </summary>
        private static object OnCoerceValue(DependencyObject d, object baseValue)
        {
            int value = (int)baseValue;
            return Math.Max(0, Math.Min(100, value));
        }

        /// <summary>
        /// Repaints the segments and label, then recomputes MinWidth from the current MinHeight.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ProgressBarGasolina;
            if (control != null)
            {
                control.ActualizarSegmentos();
                control.CalcularAnchoMinimo();
            }
        }

        /// <summary>
        /// Only the label is refreshed, so switching EnRecarga on turns the text yellow without
        /// recolouring any segment.
        /// </summary>
        private static void OnEnRecargaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ProgressBarGasolina;
            if (control != null)
            {
                control.ActualizarTextoPorcentaje();
            }
        }

        /// <summary>
        /// Fully recomputes all ten brushes from Value. This also discards any half-finished blink
        /// state before the new snapshot is taken.
        /// </summary>
        private void ActualizarSegmentos()
        {
            int porcentajePorSegmento = 10;
            // Rounding up makes any partial tenth light a segment. For example, 1 → 1 segment, 10
            // → 1, 11 → 2, 95 → 10.
            int segmentosLlenos = (int)Math.Ceiling(this.Value / (double)porcentajePorSegmento);

            // Keeps the count within 0–10, so the comparisons below stay meaningful.
            if (segmentosLlenos > 10) segmentosLlenos = 10;
            if (segmentosLlenos < 0) segmentosLlenos = 0;

            Brush colorBajo = this.ColorSegmentoBajo;
            Brush colorLleno = this.ColorSegmentoLleno;
            Brush colorVacio = this.ColorSegmentoVacio;

            // Segments 1 and 2 always use the low colour when lit, and segments 3–10 use the full
            // colour.
            Segment1Color = segmentosLlenos >= 1 ? colorBajo : colorVacio;
            Segment2Color = segmentosLlenos >= 2 ? colorBajo : colorVacio;
            Segment3Color = segmentosLlenos >= 3 ? colorLleno : colorVacio;
            Segment4Color = segmentosLlenos >= 4 ? colorLleno : colorVacio;
            Segment5Color = segmentosLlenos >= 5 ? colorLleno : colorVacio;
            Segment6Color = segmentosLlenos >= 6 ? colorLleno : colorVacio;
            Segment7Color = segmentosLlenos >= 7 ? colorLleno : colorVacio;
            Segment8Color = segmentosLlenos >= 8 ? colorLleno : colorVacio;
            Segment9Color = segmentosLlenos >= 9 ? colorLleno : colorVacio;
            Segment10Color = segmentosLlenos >= 10 ? colorLleno : colorVacio;

            // Must run after all ten assignments, because ControlarAnimacionBaja snapshots
            // whatever brushes are current at this point.
            ControlarAnimacionBaja();
            ActualizarTextoPorcentaje();
        }

        /// <summary>
        /// The text is the same in every branch; only the text colour changes.
        /// </summary>
        private void ActualizarTextoPorcentaje()
        {
            MostrarPorcentaje = true;

            // Charging takes precedence over the thresholds. At Value 5, the text is yellow while
            // charging and red otherwise. Otherwise, 15 is orange and 21 is light green.
            if (EnRecarga)
            {
                TextoPorcentaje = $"{Value}{StringTable.PercentageSuffix()}";
                ColorTexto = Brushes.Yellow;
            }
            else if (Value <= 10)
            {
                TextoPorcentaje = $"{Value}{StringTable.PercentageSuffix()}";
                ColorTexto = Brushes.Red;
            }
            else if (Value <= 20)
            {
                TextoPorcentaje = $"{Value}{StringTable.PercentageSuffix()}";
                ColorTexto = Brushes.Orange;
            }
            else
            {
                TextoPorcentaje = $"{Value}{StringTable.PercentageSuffix()}";
                ColorTexto = Brushes.LightGreen;
            }
        }

        /// <summary>
        /// Starts blinking when Value enters 0–20 and stops it when Value leaves. Every change
        /// snapshots the freshly assigned colours, so ticks and the final restore use the current
        /// level.
        /// </summary>
        private void ControlarAnimacionBaja()
        {
            // Value is coerced to be at least 0, so this is true exactly when Value is 20 or less.
            bool debeAnimar = this.Value == 0 || (this.Value >= 1 && this.Value <= 20);

            _segment1ColorOriginal = Segment1Color;
            _segment2ColorOriginal = Segment2Color;
            _segment3ColorOriginal = Segment3Color;
            _segment4ColorOriginal = Segment4Color;
            _segment5ColorOriginal = Segment5Color;
            _segment6ColorOriginal = Segment6Color;
            _segment7ColorOriginal = Segment7Color;
            _segment8ColorOriginal = Segment8Color;
            _segment9ColorOriginal = Segment9Color;
            _segment10ColorOriginal = Segment10Color;

            if (debeAnimar)
            {
                _animacionBajaActiva = true;
                _timerParpadeo?.Start();
            }
            else if (!debeAnimar && _animacionBajaActiva)
            {
                // The timer is stopped before the colours are restored, so no pending tick can
                // overwrite them.
                _animacionBajaActiva = false;
                _timerParpadeo?.Stop();

                // The snapshots are non-null here because they were just taken from the fresh
                // colours above.
                Segment1Color = _segment1ColorOriginal!;
                Segment2Color = _segment2ColorOriginal!;
                Segment3Color = _segment3ColorOriginal!;
                Segment4Color = _segment4ColorOriginal!;
                Segment5Color = _segment5ColorOriginal!;
                Segment6Color = _segment6ColorOriginal!;
                Segment7Color = _segment7ColorOriginal!;
                Segment8Color = _segment8ColorOriginal!;
                Segment9Color = _segment9ColorOriginal!;
                Segment10Color = _segment10ColorOriginal!;
            }
        }

        /// <summary>
        /// Stops the timer and drops the reference. Blinking stays off for the rest of this
        /// instance's life, even if Value later drops into the low range again.
        /// </summary>
        public void ReleaseTimer()
        {
            _timerParpadeo?.Stop();
            _timerParpadeo = null;
        }

        /// <summary>
        /// Public hook for recomputing MinWidth, for example after MinHeight has been changed
        /// externally.
        /// </summary>
        public void RefreshMinWidth()
        {
            CalcularAnchoMinimo();
        }
    }
}
