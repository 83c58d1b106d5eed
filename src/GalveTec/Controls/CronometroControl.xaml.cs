/*
 * Implements a WPF stopwatch and countdown control: a Stopwatch measures elapsed time while a
 * DispatcherTimer reads it at each tick, writes it into TimeText and ends the run once the time
 * limit is reached. Run state lives in the _isRunning, _isPaused and _isFinished flags. Start,
 * Pause, Stop, Reset and FinalizarCronometro move between them, and each transition refreshes the
 * state text and colors through ActualizarEstilo. The count direction and the limit set by
 * SetTimeFromString together decide what ObtenerTiempoActual returns. Only an instance whose
 * EsEspejo is false raises the public events and reacts to clicks, so the other instances can be
 * driven from it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Diagnostics;
using Bluetooth;
using GalveTec.Domain;
namespace GalveTec.Controls
{
    public partial class CronometroControl : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty ShowStatusProperty =
            DependencyProperty.Register(nameof(MostrarEstado), typeof(bool), typeof(CronometroControl),
                new PropertyMetadata(true));

        public static readonly DependencyProperty AspectRatioProperty =
            DependencyProperty.Register(nameof(RelacionAspecto), typeof(double), typeof(CronometroControl),
                new PropertyMetadata(3.0, OnRelacionAspectoChanged));

        public static readonly DependencyProperty CountDirectionProperty =
            DependencyProperty.Register(nameof(DireccionConteo), typeof(ToggleState), typeof(CronometroControl),
                new PropertyMetadata(ToggleState.Ascendente, OnDireccionConteoChanged));

        public static readonly DependencyProperty ClickEnabledProperty =
            DependencyProperty.Register(nameof(PermiteClick), typeof(bool), typeof(CronometroControl),
                new PropertyMetadata(true, OnPermiteClickChanged));

        public static readonly DependencyProperty IsMirroredProperty =
            DependencyProperty.Register(nameof(EsEspejo), typeof(bool), typeof(CronometroControl),
                new PropertyMetadata(false, OnEsEspejoChanged));

        /// <summary>
        /// Lower and upper bounds that CoerceIntervaloActualizacion clamps the tick interval to.
        /// </summary>
        private static readonly TimeSpan MinimoIntervaloActualizacion = TimeSpan.FromMilliseconds(1);
        private static readonly TimeSpan MaximoIntervaloActualizacion = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Tick interval of the DispatcherTimer, 10 ms by default; every value passes through
        /// CoerceIntervaloActualizacion before OnIntervaloActualizacionChanged applies it to
        /// _timer.
        /// </summary>
        public static readonly DependencyProperty IntervalProperty =
            DependencyProperty.Register(
                nameof(IntervaloActualizacion),
                typeof(TimeSpan),
                typeof(CronometroControl),
                new PropertyMetadata(
                    TimeSpan.FromMilliseconds(10),
                    OnIntervaloActualizacionChanged,
                    CoerceIntervaloActualizacion));

        public TimeSpan IntervaloActualizacion
        {
            get => (TimeSpan)GetValue(IntervalProperty);
            set => SetValue(IntervalProperty, value);
        }

        /// <summary>
        /// Clamps the requested interval into the range from 1 ms to 5 s. For example, -3 ms and 0
        /// both become 1 ms, 10 s becomes 5 s and 250 ms is kept as is.
        /// </summary>
        private static object CoerceIntervaloActualizacion(DependencyObject d, object value)
        {
            var intervalo = (TimeSpan)value;

            if (intervalo < TimeSpan.Zero)
                return MinimoIntervaloActualizacion;

            if (intervalo < MinimoIntervaloActualizacion)
                return MinimoIntervaloActualizacion;

            if (intervalo > MaximoIntervaloActualizacion)
                return MaximoIntervaloActualizacion;

            return intervalo;
        }

        /// <summary>
        /// Copies the coerced interval into _timer. A running timer is stopped and started again
        /// around the assignment so that the next tick is scheduled with the new interval.
        /// </summary>
        private static void OnIntervaloActualizacionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not CronometroControl cronometro)
                return;

            if (e.NewValue is not TimeSpan intervalo)
                return;

            // Remember whether the timer was ticking so that an idle control is not started by a
            // change of interval.
            var estabaCorriendo = cronometro._timer.IsEnabled;

            if (estabaCorriendo)
            {
                cronometro._timer.Stop();
            }

            cronometro._timer.Interval = intervalo;

            if (estabaCorriendo)
            {
                cronometro._timer.Start();
            }

            // Raise INotifyPropertyChanged for both views of the interval, since a change to the
            // dependency property alone does not notify INotifyPropertyChanged listeners.
            cronometro.OnPropertyChanged(nameof(IntervaloActualizacion));
            cronometro.OnPropertyChanged(nameof(IntervaloActualizacionMs));
        }

        /// <summary>
        /// Millisecond view of IntervaloActualizacion for bindings. A set goes through the same
        /// coercion, so 0.5 becomes 1 ms and 8000 becomes 5000 ms.
        /// </summary>
        public double IntervaloActualizacionMs
        {
            get => IntervaloActualizacion.TotalMilliseconds;
            set => IntervaloActualizacion = TimeSpan.FromMilliseconds(value);
        }

        public event EventHandler? BeginCronometro;
        public event EventHandler? ResetCronometro;
        public event EventHandler? PauseCronometro;
        public event EventHandler? StopCronometro;
        public event EventHandler? EndCronometro;
        public event EventHandler<ToggleState>? ChangeDireccionConteo;
        public event EventHandler<TimeSpan>? ChangeTimeCronometro;
        public event EventHandler<string>? SetTime;

        /// <summary>
        /// Drives the periodic Timer_Tick refresh; the elapsed time itself comes from _stopwatch.
        /// </summary>
        private readonly DispatcherTimer _timer;
        private readonly Stopwatch _stopwatch;
        /// <summary>
        /// Limit parsed by SetTimeFromString. Zero means there is no limit: an ascending count then
        /// runs without end and a descending count is refused.
        /// </summary>
        private TimeSpan _tiempoLimite = TimeSpan.Zero;
        private bool _isRunning = false;
        private bool _isPaused = false;
        private bool _isFinished = false;
        /// <summary>
        /// Snapshot of the stopwatch's elapsed time at Pause; ObtenerTiempoActual reads it instead
        /// of the stopwatch while paused.
        /// </summary>
        private TimeSpan _tiempoAPausar = TimeSpan.Zero;

        public CronometroControl()
        {
            // The timer is created before InitializeComponent so that an interval set in markup,
            // which reaches OnIntervaloActualizacionChanged, finds _timer already in place.
            _timer = new DispatcherTimer();
            _timer.Interval = IntervaloActualizacion;
            _timer.Tick += Timer_Tick;

            _stopwatch = new Stopwatch();

            InitializeComponent();
            ConfigurarColoresInicial();
            AjustarTamaño();
            ActualizarEstiloSegunDireccion();

            // Tooltip, click state and colors are applied again once the visual tree has loaded.
            Loaded += CronometroControl_Loaded;
        }

        /// <summary>
        /// Reapplies the tooltip, click state, state text and colors after load. Any failure is
        /// swallowed so that the control still shows.
        /// </summary>
        private void CronometroControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ActualizarTooltipModo();
                ActualizarEstadoClick();
                ActualizarEstilo();
                ActualizarColores();
            }
            catch (Exception)
            {
                // Ignorar errores de inicialización visual
            }
        }

        public bool MostrarEstado
        {
            get => (bool)GetValue(ShowStatusProperty);
            set => SetValue(ShowStatusProperty, value);
        }

        public double RelacionAspecto
        {
            get => (double)GetValue(AspectRatioProperty);
            set => SetValue(AspectRatioProperty, value);
        }

        public ToggleState DireccionConteo
        {
            get => (ToggleState)GetValue(CountDirectionProperty);
            set => SetValue(CountDirectionProperty, value);
        }

        public bool PermiteClick
        {
            get => (bool)GetValue(ClickEnabledProperty);
            set => SetValue(ClickEnabledProperty, value);
        }

        public bool EsEspejo
        {
            get => (bool)GetValue(IsMirroredProperty);
            set => SetValue(IsMirroredProperty, value);
        }

        /// <summary>
        /// Falls back to the default display text from the resources while TimeText has not been
        /// created yet.
        /// </summary>
        public string TiempoDisplay => TimeText?.Text ?? Recursos.Cronometro_DisplayDefault;
        public TimeSpan TiempoActual => ObtenerTiempoActual();
        public bool EstaEnEjecucion => _isRunning;
        public bool EstaPausado => _isPaused;
        public bool EstaFinalizado => _isFinished;
        public TimeSpan TiempoLimite => _tiempoLimite;

        /// <summary>
        /// Builds the tooltip from an instruction prefix, which differs between the mirror and the
        /// main instance, followed by the mode text for the current direction.
        /// </summary>
        public string ToolTipModoTexto
        {
            get
            {
                var modo = DireccionConteo == ToggleState.Descendente
                    ? Recursos.Cronometro_Tooltip_Regresivo
                    : Recursos.Cronometro_Tooltip_Ascendente;
                return EsEspejo ? Recursos.Cronometro_Tooltip_Instruccion_Espejo + modo : Recursos.Cronometro_Tooltip_Instruccion_Principal + modo;
            }
        }

        /// <summary>
        /// Parses the time as four fields separated by ':' or '.': hours, minutes, seconds and
        /// milliseconds. For example, "00:01:30.0500" gives 1 min 30 s 500 ms, because
        /// int.Parse("0500") is 500. Input with fewer than four fields is ignored, and a field that
        /// fails to parse leaves the limit at zero.
        /// </summary>
        public void SetTimeFromString(string time)
        {
            try
            {
                var parts = time.Split(':', '.');
                if (parts.Length >= 4)
                {
                    // TimeSpan normalizes fields that overflow their unit, so "00:00:90.0000"
                    // becomes 1 min 30 s.
                    _tiempoLimite = new TimeSpan(
                        0,
                        int.Parse(parts[0]),
                        int.Parse(parts[1]),
                        int.Parse(parts[2]),
                        int.Parse(parts[3]) // Mantener exactamente como se introduce
                    );

                    // Si el tiempo límite es 0, cambiar a conteo ascendente
                    if (_tiempoLimite == TimeSpan.Zero && DireccionConteo == ToggleState.Descendente)
                    {
                        // A descending count needs a positive limit, so a zero limit falls back to
                        // counting up; the direction callback then refreshes the display.
                        DireccionConteo = ToggleState.Ascendente;
                    }

                    // El cronómetro principal expande el evento para sincronizar las demás instancias.
                    if (!EsEspejo)
                    {
                        // Only the main instance re-broadcasts the raw string, so the mirror
                        // instances receive the same limit.
                        SetTime?.Invoke(this, time);
                    }

                    // Si el cronómetro está corriendo o pausado, reiniciar para aplicar los cambios
                    if (_isRunning || _isPaused)
                    {
                        bool estabaEnEjecucion = _isRunning;
                        bool estabaPausado = _isPaused;

                        // Stop clears the run state and shows the new rest value; a run that was
                        // ticking is then started again from zero with the new limit, while a
                        // paused run stays stopped.
                        Stop();

                        // Si estaba en ejecución, continuar automáticamente
                        if (estabaEnEjecucion && !estabaPausado)
                        {
                            Start();
                        }
                    }
                    else
                    {
                        // Actualizar display solo si el cronómetro está parado
                        ActualizarDisplayParado();
                    }
                }
            }
            catch (Exception)
            {
                // Mantener tiempo límite en 0 si el formato es incorrecto
                _tiempoLimite = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Formats the parts into the string that SetTimeFromString expects. For example, (0, 2, 5,
        /// 30) becomes "00:02:05.0030", which parses to 2 min 5 s 30 ms.
        /// </summary>
        public void SetTimeFromParts(int horas, int minutos, int segundos, int milesimas)
        {
            SetTimeFromString($"{horas:D2}:{minutos:D2}:{segundos:D2}.{milesimas:D4}");
        }

        /// <summary>
        /// Does nothing while running or finished; a finished run must go through Stop or Reset
        /// before it can start again. Coming from idle it restarts the stopwatch from zero, and
        /// coming from a pause it resumes so that the accumulated elapsed time is kept.
        /// </summary>
        public void Start()
        {
            if (!_isRunning && !_isFinished)
            {
                if (!_isPaused)
                {
                    _stopwatch.Restart();
                    _tiempoAPausar = TimeSpan.Zero;
                }
                else
                {
                    // Reanudar desde donde se pausó
                    _stopwatch.Start();
                    // Clear the pause flag so that ObtenerTiempoActual reads the live stopwatch
                    // again instead of _tiempoAPausar.
                    _isPaused = false;
                }

                _timer.Start();
                _isRunning = true;
                _isFinished = false;
                ActualizarEstilo();
                if (!EsEspejo)
                {
                    BeginCronometro?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Only a running, unpaused run can pause. The stopwatch and the ticks both stop, and the
        /// elapsed time is frozen into _tiempoAPausar.
        /// </summary>
        public void Pause()
        {
            if (_isRunning && !_isPaused)
            {
                _stopwatch.Stop();
                _timer.Stop();
                _tiempoAPausar = _stopwatch.Elapsed;
                _isPaused = true;
                _isRunning = false;
                ActualizarEstilo();
                if (!EsEspejo)
                {
                    PauseCronometro?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Acts only when the control is running, paused or finished, and returns it to the idle
        /// Ready state. The display goes back to the rest value, which is the limit for a
        /// descending count and zero otherwise. The stopwatch is stopped but not zeroed; the next
        /// Start restarts it.
        /// </summary>
        public void Stop()
        {
            if (_isRunning || _isPaused || _isFinished)
            {
                _stopwatch.Stop();
                _timer.Stop();

                _isRunning = false;
                _isPaused = false;
                _isFinished = false;
                _tiempoAPausar = TimeSpan.Zero;

                ActualizarEstilo();
                ActualizarDisplayParado();
                if (!EsEspejo)
                {
                    StopCronometro?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Stop does nothing when already idle, so style and display are applied again here so that
        /// an idle control refreshes too. The stopwatch is zeroed. An active main instance raises
        /// StopCronometro and then ResetCronometro.
        /// </summary>
        public void Reset()
        {
            Stop();
            _stopwatch.Reset();
            ActualizarEstilo();
            ActualizarDisplayParado();
            if (!EsEspejo)
            {
                ResetCronometro?.Invoke(this, EventArgs.Empty);
            }
        }

        public string GetTimeText()
        {
            // Formats the current time with the same resource format as the display.
            return ObtenerTiempoActual().ToString(Recursos.Cronometro_Formato);
        }

        public bool HasTimeLimit()
        {
            return _tiempoLimite > TimeSpan.Zero;
        }

        /// <summary>
        /// Elapsed time comes from the pause snapshot or the live stopwatch. Counting down, it
        /// returns the limit minus the elapsed time, clamped at zero: with a 60 s limit, 45 s
        /// elapsed gives 15 s and 70 s elapsed gives 0. Counting down without a limit gives zero;
        /// counting up returns the elapsed time as is.
        /// </summary>
        private TimeSpan ObtenerTiempoActual()
        {
            var tiempoTranscurrido = _isPaused ? _tiempoAPausar : _stopwatch.Elapsed;

            if (DireccionConteo == ToggleState.Descendente)
            {
                if (_tiempoLimite > TimeSpan.Zero)
                {
                    var tiempoRestante = _tiempoLimite - tiempoTranscurrido;
                    return tiempoRestante < TimeSpan.Zero ? TimeSpan.Zero : tiempoRestante;
                }
                return TimeSpan.Zero;
            }

            return tiempoTranscurrido;
        }

        /// <summary>
        /// Value shown while not running: the full limit for a descending count with a limit, zero
        /// in every other case.
        /// </summary>
        private void ActualizarDisplayParado()
        {
            var tiempoParado = DireccionConteo == ToggleState.Descendente && _tiempoLimite > TimeSpan.Zero
                ? _tiempoLimite
                : TimeSpan.Zero;
            ActualizarDisplay(tiempoParado);
        }

        /// <summary>
        /// Runs at each DispatcherTimer tick on the UI thread. It shows the current time before
        /// checking the limit, so the finishing tick is still drawn. Counting up with a 10 s limit
        /// and 10 ms ticks, a tick at 10.004 s shows 10.004 and then finishes.
        /// </summary>
        private void Timer_Tick(object? sender, EventArgs e)
        {
            try
            {
                var tiempoActual = ObtenerTiempoActual();
                ActualizarDisplay(tiempoActual);

                // Verificar si se ha alcanzado el tiempo límite
                if (_tiempoLimite > TimeSpan.Zero)
                {
                    if (DireccionConteo == ToggleState.Ascendente)
                    {
                        // Conteo ascendente: finalizar cuando se alcance el tiempo límite
                        if (tiempoActual >= _tiempoLimite)
                        {
                            FinalizarCronometro();
                        }
                    }
                    else // Descendente
                    {
                        // Conteo descendente: finalizar cuando llegue a cero
                        if (tiempoActual <= TimeSpan.Zero)
                        {
                            FinalizarCronometro();
                        }
                    }
                }

                // Raised after the limit check, so on the finishing tick the main instance raises
                // EndCronometro before this final time update.
                if (!EsEspejo)
                {
                    ChangeTimeCronometro?.Invoke(this, tiempoActual);
                }
            }
            catch (Exception)
            {
                // Ignorar errores de actualización del temporizador
            }
        }

        /// <summary>
        /// Stops both the stopwatch and the ticks and marks the run finished. That flag blocks
        /// Start and turns the colors red until Stop or Reset clears it.
        /// </summary>
        private void FinalizarCronometro()
        {
            _stopwatch.Stop();
            _timer.Stop();

            _isRunning = false;
            _isPaused = false;
            _isFinished = true;

            ActualizarEstilo();

            if (!EsEspejo)
            {
                EndCronometro?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// State text priority is Finished, then Paused, then Running, then Ready. In design mode
        /// the text is always Ready. The mode title and colors are refreshed afterwards.
        /// </summary>
        private void ActualizarEstilo()
        {
            try
            {
                if (StateText != null)
                {
                    string textoEstado;

                    if (_isFinished)
                    {
                        textoEstado = Recursos.Cronometro_Estado_Finalizado;
                    }
                    else if (_isPaused)
                    {
                        textoEstado = Recursos.Cronometro_Estado_Pausa;
                    }
                    else if (_isRunning)
                    {
                        textoEstado = Recursos.Cronometro_Estado_Corriendo;
                    }
                    else
                    {
                        textoEstado = Recursos.Cronometro_Estado_Listo;
                    }


                    StateText.Text = textoEstado;


                    if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                    {
                        StateText.Text = Recursos.Cronometro_Estado_Listo;
                    }
                }

                ActualizarEstiloSegunDireccion();
                ActualizarColores();
            }
            catch (Exception)
            {
                // Ignorar errores de actualización de estilo
            }
        }

        /// <summary>
        /// Toggles the direction on a click from the main instance. Switching from ascending to
        /// descending needs a positive limit; without one the click does nothing.
        /// </summary>
        private void AlternarDireccionConteo()
        {
            if (EsEspejo)
            {
                return;
            }

            if (DireccionConteo == ToggleState.Ascendente && _tiempoLimite == TimeSpan.Zero)
            {
                return;
            }

            DireccionConteo = DireccionConteo == ToggleState.Ascendente
                ? ToggleState.Descendente
                : ToggleState.Ascendente;
        }

        /// <summary>
        /// Renders a TimeSpan into TimeText with the resource format and skips the update before
        /// TimeText exists.
        /// </summary>
        private void ActualizarDisplay(TimeSpan tiempo)
        {
            try
            {
                if (TimeText != null)
                {
                    var displayText = tiempo.ToString(Recursos.Cronometro_Formato);
                    TimeText.Text = displayText;
                }
            }
            catch (Exception)
            {
                // Ignorar errores de actualización de display
            }
        }

        // Settear estilos/configuracion a los elementos
        private void ConfigurarColoresInicial()
        {
            try
            {
                // The designer keeps its own colors from ActualizarColores, so the fixed
                // backgrounds are only set at run time.
                if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                {
                    return;
                }

                if (OuterBorder != null)
                {
                    OuterBorder.Background = new SolidColorBrush(Color.FromRgb(10, 10, 10));
                }

                if (InnerBorder != null)
                {
                    InnerBorder.Background = new SolidColorBrush(Color.FromRgb(0, 40, 0));
                }

                ActualizarColores();
            }
            catch (Exception)
            {
                // Ignorar errores de configuración de colores
            }
        }

        private void ActualizarTooltipModo()
        {
            ToolTip = ToolTipModoTexto;
        }

        /// <summary>
        /// With no usable width it falls back to 300 by 100; otherwise it derives the height from
        /// the ratio, so a width of 450 with a ratio of 3 gives a height of 150.
        /// </summary>
        private void AjustarTamaño()
        {
            if (double.IsNaN(Width) || Width <= 0)
            {
                Width = 300;
                Height = 100;
                return;
            }

            Height = Width / RelacionAspecto;
        }

        /// <summary>
        /// Scales the padding and border relative to a 300 by 100 reference size, using the smaller
        /// axis. At 600 by 200 the factor is 2, which gives a padding of 6 and a border of 3. At 60
        /// by 20 the factor of 0.2 is held at the minimum padding of 1 and the minimum border of
        /// 0.5.
        /// </summary>
        private void AjustarEscala()
        {
            try
            {
                if (OuterBorder == null) return;

                if (ActualWidth > 0 && ActualHeight > 0)
                {
                    double factor = Math.Min(ActualWidth / 300, ActualHeight / 100);
                    double border = Math.Max(1, 3 * factor);

                    OuterBorder.Padding = new Thickness(border);
                    OuterBorder.BorderThickness = new Thickness(Math.Max(0.5, 1.5 * factor));
                }
            }
            catch (Exception)
            {
                // Ignorar errores de ajuste de escala
            }
        }

        /// <summary>
        /// One brush is shared by both borders and both texts. Red means finished, gold means
        /// paused and gray means idle. Orange (counting down) or green (counting up) is therefore
        /// seen only while running. In design mode everything is green.
        /// </summary>
        private void ActualizarColores()
        {
            try
            {
                var diseño = System.ComponentModel.DesignerProperties.GetIsInDesignMode(this);
                Color colorFinal;

                if (diseño)
                {
                    var brushDiseño = new SolidColorBrush(Color.FromRgb(0, 255, 65));
                    if (OuterBorder != null) OuterBorder.BorderBrush = brushDiseño;
                    if (InnerBorder != null) InnerBorder.BorderBrush = brushDiseño;
                    if (TimeText != null) TimeText.Foreground = brushDiseño;
                    if (StateText != null) StateText.Foreground = brushDiseño;
                    return;
                }

                // Outside the designer, colors are applied only when all four named elements
                // exist, so the elements never end up with mixed colors.
                if (OuterBorder == null || TimeText == null || StateText == null || InnerBorder == null)
                    return;

                colorFinal = DireccionConteo == ToggleState.Descendente ? Color.FromRgb(255, 165, 0) : Color.FromRgb(0, 255, 65);

                if (_isFinished) colorFinal = Color.FromRgb(255, 0, 0);
                else if (_isPaused) colorFinal = Color.FromRgb(255, 215, 0);
                else if (!_isRunning && !_isFinished) colorFinal = Color.FromRgb(128, 128, 128);

                var brush = new SolidColorBrush(colorFinal);
                OuterBorder.BorderBrush = brush;
                InnerBorder.BorderBrush = brush;
                TimeText.Foreground = brush;
                StateText.Foreground = brush;
            }
            catch (Exception)
            {
                // Ignorar errores de actualización de estilo
            }
        }

        /// <summary>
        /// Vuelve a aplicar los colores, el tiempo mostrado y el estado del cronómetro
        /// y fuerza el re-renderizado.
        /// </summary>
        public void Refresh()
        {
            try
            {
                ConfigurarColoresInicial();
                ActualizarDisplay(ObtenerTiempoActual());
                ActualizarEstilo();
                ActualizarColores();

                // Forzar el re-renderizado visual
                InvalidateVisual();
                UpdateLayout();
            }
            catch (Exception)
            {
                // Ignorar errores al forzar la actualización
            }
        }

        /// <summary>
        /// Clicks are enabled only on the main instance with PermiteClick set. Turning off hit
        /// testing on the border keeps mouse input off it, and the cursor shows whether a click is
        /// possible.
        /// </summary>
        private void ActualizarEstadoClick()
        {
            try
            {
                if (OuterBorder == null) return;
                bool habilitado = PermiteClick && !EsEspejo;
                Cursor = habilitado ? Cursors.Hand : Cursors.Arrow;
                OuterBorder.IsHitTestVisible = habilitado;
            }
            catch (Exception)
            {
                // Ignorar errores de actualización de clic
            }
        }

        /// <summary>
        /// Briefly flashes the border brush from white to the color of the current direction and
        /// back, 0.2 s each way. Only a SolidColorBrush is animated.
        /// </summary>
        private void IniciarAnimacionClick()
        {
            if (!PermiteClick || EsEspejo) return;
            if (OuterBorder == null || OuterBorder.BorderBrush == null) return;

            // Read after AlternarDireccionConteo has run, so the flash ends on the color of the
            // new direction.
            var to = DireccionConteo == ToggleState.Descendente ? Color.FromRgb(255, 165, 0) : Color.FromRgb(0, 255, 65);

            var animacion = new System.Windows.Media.Animation.ColorAnimation
            {
                From = Colors.White,
                To = to,
                Duration = new Duration(TimeSpan.FromSeconds(0.2)),
                AutoReverse = true
            };
            (OuterBorder.BorderBrush as SolidColorBrush)?.BeginAnimation(SolidColorBrush.ColorProperty, animacion);
        }

        /// <summary>
        /// On a click from the main instance, toggles the direction and then flashes the border;
        /// exceptions are swallowed.
        /// </summary>
        private void ContenedorPrincipal_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!PermiteClick || EsEspejo || OuterBorder == null) return;
                AlternarDireccionConteo();
                IniciarAnimacionClick();
            }
            catch (Exception)
            {
                // Ignorar errores de clic
            }
        }

        /// <summary>
        /// When only the width changes, the height is set from RelacionAspecto to keep the shape. A
        /// change that includes the height is left as it is. The border scale is then recomputed.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (sizeInfo.WidthChanged && !sizeInfo.HeightChanged)
            {
                Height = sizeInfo.NewSize.Width / RelacionAspecto;
            }
            AjustarEscala();
        }

        private static void OnRelacionAspectoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CronometroControl control)
            {
                control.AjustarTamaño();
            }
        }

        /// <summary>
        /// A switch to descending while the limit is zero is reverted. Setting the old value again
        /// re-enters this callback with that value as the new one, and that second pass does the
        /// refresh. Otherwise the stopped display, mode title, tooltip and colors follow the new
        /// direction, and the main instance reports it.
        /// </summary>
        private static void OnDireccionConteoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not CronometroControl control || e.NewValue == e.OldValue)
            {
                return;
            }

            var nuevaDireccion = (ToggleState)e.NewValue;
            var direccionAnterior = (ToggleState)e.OldValue;

            if (nuevaDireccion == ToggleState.Descendente && control._tiempoLimite == TimeSpan.Zero)
            {
                control.DireccionConteo = direccionAnterior;
                return;
            }

            // A running or paused control picks up the new direction at its next
            // ObtenerTiempoActual call, so only an idle display is redrawn here.
            if (!control._isRunning && !control._isPaused)
            {
                control.ActualizarDisplayParado();
            }

            control.ActualizarEstiloSegunDireccion();
            control.OnPropertyChanged(nameof(ToolTipModoTexto));
            control.ActualizarTooltipModo();
            control.ActualizarColores();

            if (!control.EsEspejo)
            {
                control.ChangeDireccionConteo?.Invoke(control, nuevaDireccion);
            }
        }

        private static void OnPermiteClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CronometroControl control)
            {
                control.ActualizarEstadoClick();
            }
        }

        /// <summary>
        /// Whether an instance is the mirror changes both whether it accepts clicks and which
        /// tooltip instruction it shows.
        /// </summary>
        private static void OnEsEspejoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (d is CronometroControl control)
                {
                    control.ActualizarEstadoClick();
                    control.OnPropertyChanged(nameof(ToolTipModoTexto));
                    control.ActualizarTooltipModo();
                }
            }
            catch (Exception)
            {
                // Ignorar errores de cambio de espejo
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stops the run, zeroes the stopwatch, detaches the tick handler and the Loaded handler
        /// and drops every subscriber of the public events. After this, Start still runs the
        /// stopwatch but no tick refreshes the display or checks the limit.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Stop();
                _stopwatch.Reset();

                if (_timer != null)
                {
                    _timer.Tick -= Timer_Tick;
                    _timer.Stop();
                }

                Loaded -= CronometroControl_Loaded;

                BeginCronometro = null;
                ResetCronometro = null;
                PauseCronometro = null;
                StopCronometro = null;
                EndCronometro = null;
                ChangeDireccionConteo = null;
                ChangeTimeCronometro = null;
                SetTime = null;
            }
            catch (Exception)
            {
                // Ignorar errores de limpieza de recursos
            }
        }


        /// <summary>
        /// Sets the mode title in ModeText from the current direction; it does nothing before the
        /// element exists.
        /// </summary>
        private void ActualizarEstiloSegunDireccion()
        {
            try
            {
                if (ModeText == null)
                {
                    return;
                }

                var texto = DireccionConteo == ToggleState.Descendente
                    ? Recursos.Cronometro_Titulo_Descendente
                    : Recursos.Cronometro_Titulo_Ascendente;

                ModeText.Text = texto;
            }
            catch (Exception)
            {
                // Ignorar errores de actualización de estilo
            }
        }

        /// <summary>
        /// Releases the timer and the event subscribers through Dispose when the control is
        /// unloaded.
        /// </summary>
        private void CronometroControl_Unloaded(object sender, RoutedEventArgs e)
            => Dispose();
    }
}
