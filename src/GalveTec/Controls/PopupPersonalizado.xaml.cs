/*
 * Drives a WPF popup overlay that shows a message, a title, an optional cancel button, a progress
 * bar and a countdown. ShowPopup builds the display from scratch through MostrarPopupCompleto when
 * the popup is hidden, or refreshes it in place through ActualizarContenidoYPropiedades when it is
 * already visible. Both paths store the settings in private fields, fill the text and bar through
 * Mostrar, and start two DispatcherTimers when a positive time is given. A one-shot timeout timer
 * ends the countdown and may call HidePopup, while a one-second counter advances the elapsed
 * seconds, the bar percentage and the remaining-time label. Dependency-property callbacks push new
 * values into the named XAML elements.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Brushes = System.Windows.Media.Brushes;
using RelativeSource = System.Windows.Data.RelativeSource;
using RelativeSourceMode = System.Windows.Data.RelativeSourceMode;

namespace GalveTec.Controls
{
    public partial class PopupPersonalizado : UserControl, INotifyPropertyChanged
    {
        // ============ DEPENDENCY PROPERTIES ============
        public static readonly DependencyProperty CancelButtonTextProperty =
            DependencyProperty.Register("TextoBotonCancelar", typeof(string), typeof(PopupPersonalizado),
                new PropertyMetadata("Cancelar", OnContentChanged));

        /// <summary>
        /// Registered names such as "MostrarBotonCancelar" are what the string-path bindings in
        /// ConfigurarBindingsBoton resolve against, so the registration name must stay equal to the
        /// CLR property name even though the field name differs. The default is false, and the
        /// callback sets the button's Visibility directly.
        /// </summary>
        public static readonly DependencyProperty ShowCancelButtonProperty =
            DependencyProperty.Register("MostrarBotonCancelar", typeof(bool), typeof(PopupPersonalizado),
                new PropertyMetadata(false, OnMostrarBotonCancelarChanged));

        /// <summary>
        /// Defaults to "Información". The callback writes into titleTextBlock whether or not the
        /// popup is visible. SetTitle writes the text block without touching this property, so the
        /// two can hold different values.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Titulo", typeof(string), typeof(PopupPersonalizado),
                new PropertyMetadata("Información", OnTituloChanged));

        /// <summary>
        /// Defaults to true. The change callback only toggles the bar while EstaVisible is true;
        /// when the popup is hidden, the next Mostrar call applies the stored value.
        /// </summary>
        public static readonly DependencyProperty ShowProgressBarProperty =
            DependencyProperty.Register("MostrarBarra", typeof(bool), typeof(PopupPersonalizado),
                new PropertyMetadata(true, OnMostrarBarraChanged));

        /// <summary>
        /// Defaults to true, so the countdown percentage only appears on the bar after this is set
        /// to false, for example through ConfigureProgressBar.
        /// </summary>
        public static readonly DependencyProperty IndeterminateProgressProperty =
            DependencyProperty.Register("BarraIndeterminada", typeof(bool), typeof(PopupPersonalizado),
                new PropertyMetadata(true, OnBarraIndeterminadaChanged));

        /// <summary>
        /// The value is applied as progressBar.Height, both on show and through the callback while
        /// visible.
        /// </summary>
        public static readonly DependencyProperty ProgressBarHeightProperty =
            DependencyProperty.Register("HeightBarra", typeof(int), typeof(PopupPersonalizado),
                new PropertyMetadata(20, OnHeightBarraChanged));

        /// <summary>
        /// Kept as text and parsed with ColorConverter each time it is applied, so named colours
        /// such as "Blue" and hex forms are accepted. Text that fails to parse falls back to
        /// Brushes.Blue.
        /// </summary>
        public static readonly DependencyProperty ProgressBarColorProperty =
            DependencyProperty.Register("ColorBarra", typeof(string), typeof(PopupPersonalizado),
                new PropertyMetadata("Blue", OnColorBarraChanged));

        /// <summary>
        /// Defaults to true. The label also needs MostrarBarra and a positive _tiempoTotal before
        /// it becomes visible.
        /// </summary>
        public static readonly DependencyProperty ShowTimeRemainingProperty =
            DependencyProperty.Register("MostrarTiempoRestante", typeof(bool), typeof(PopupPersonalizado),
                new PropertyMetadata(true, OnMostrarTiempoRestanteChanged));

        // ============ PROPIEDADES PÚBLICAS ============
        public string TextoBotonCancelar
        {
            get => (string)GetValue(CancelButtonTextProperty);
            set => SetValue(CancelButtonTextProperty, value);
        }

        public bool MostrarBotonCancelar
        {
            get => (bool)GetValue(ShowCancelButtonProperty);
            set => SetValue(ShowCancelButtonProperty, value);
        }

        public string Titulo
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public bool MostrarBarra
        {
            get => (bool)GetValue(ShowProgressBarProperty);
            set => SetValue(ShowProgressBarProperty, value);
        }

        public bool BarraIndeterminada
        {
            get => (bool)GetValue(IndeterminateProgressProperty);
            set => SetValue(IndeterminateProgressProperty, value);
        }

        public int HeightBarra
        {
            get => (int)GetValue(ProgressBarHeightProperty);
            set => SetValue(ProgressBarHeightProperty, value);
        }

        public string ColorBarra
        {
            get => (string)GetValue(ProgressBarColorProperty);
            set => SetValue(ProgressBarColorProperty, value);
        }

        public bool MostrarTiempoRestante
        {
            get => (bool)GetValue(ShowTimeRemainingProperty);
            set => SetValue(ShowTimeRemainingProperty, value);
        }

        // ============ VARIABLES PRIVADAS ============
        private DispatcherTimer _timerTimeout;
        /// <summary>
        /// Counter timer that ticks once per second. It is null whenever it is stopped, because
        /// both stop helpers null the field after calling Stop.
        /// </summary>
        private DispatcherTimer _timerContador;
        private bool _estaVisible = false;
        /// <summary>
        /// Countdown length in seconds. Zero means there is no countdown, and zero gates the
        /// timers, the label and every percentage calculation, which also avoids dividing by zero.
        /// </summary>
        private int _tiempoTotal;
        /// <summary>
        /// Seconds counted by TimerContador_Tick since the last start or restart. It is reset to 0
        /// by Mostrar, StartCountdown and the reset path.
        /// </summary>
        private int _tiempoTranscurrido;
        /// <summary>
        /// Captured with Window.GetWindow on each full show. HidePopup sets its IsEnabled to true
        /// when it is not null.
        /// </summary>
        private Window _ventanaPadre;
        /// <summary>
        /// Run by the cancel click before PopupCancelado is raised. Each ShowPopup replaces it with
        /// its argument, and hiding or resetting clears it.
        /// </summary>
        private Action _callbackCancelado;
        /// <summary>
        /// Read only when the timeout fires, so it decides whether Timer_Tick ends in HidePopup.
        /// </summary>
        private bool _cerrarseAutomaticamente = true;
        private bool _permitirOperacionDeFondo = true;

        // ============ EVENTOS PÚBLICOS ============
        public event EventHandler PopupCancelado;
        /// <summary>
        /// PopupTimeout is raised before any automatic hide, so its handlers still see EstaVisible
        /// as true.
        /// </summary>
        public event EventHandler PopupTimeout;
        public event EventHandler PopupCerrado;
        /// <summary>
        /// Raised only when HidePopup gets false for both flags. That includes the hide inside
        /// ShowPopupDelayed, as long as the popup was visible.
        /// </summary>
        public event EventHandler PopupCerradoConExito;
        public event EventHandler PopupMostrado;
        /// <summary>
        /// Carries the message text and is raised by both SetMessage and the in-place refresh path.
        /// </summary>
        public event EventHandler<string> PopupActualizado;
        public event EventHandler PopupReiniciado;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The private setter raises PropertyChanged only on a real change. The value chooses
        /// between the show and update branches of ShowPopup and gates most property callbacks.
        /// </summary>
        public bool EstaVisible
        {
            get => _estaVisible;
            private set
            {
                if (_estaVisible != value)
                {
                    _estaVisible = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EstaVisible)));
                }
            }
        }

        /// <summary>
        /// Clamped at zero. For example, a total of 30 with 12 elapsed gives 18, and an elapsed
        /// count past the total gives 0 rather than a negative value.
        /// </summary>
        public int TiempoRestante => Math.Max(0, _tiempoTotal - _tiempoTranscurrido);

        // ============ CONSTRUCTOR ============
        public PopupPersonalizado()
        {
            // InitializeComponent has to run first because InicializarComponentes subscribes to
            // cancelButton, which the XAML creates.
            InitializeComponent();
            InicializarComponentes();
        }

        /// <summary>
        /// Reapplies the cancel-button defaults every time the control loads, and watches IsEnabled
        /// so the button can be re-enabled when something disables it.
        /// </summary>
        private void InicializarComponentes()
        {
            // Manejar la carga del control
            Loaded += (s, e) => ApplyCancelButtonDefaultsOnUiThread();

            // Manejar cambios en IsEnabled del botón
            cancelButton.IsEnabledChanged += OnBotonCancelarIsEnabledChanged;
        }

        // ============ MÉTODOS PRINCIPALES ============

        public void ShowPopup(string texto, bool permitirOperacionDeFondo = true, bool mostrarBoton = false,
                           int tiempoSegundos = 0, string titulo = "Información", Action callbackCancelado = null,
                           bool cerrarseAutomaticamente = true)
        {
            // Because of the branch on EstaVisible, a second call while the popup is open keeps
            // the parent-window reference from the first call and restarts the timers from zero.
            // It also raises PopupActualizado instead of PopupMostrado. A tiempoSegundos of 0
            // shows the popup with no countdown.
            try
            {
                ApplyCancelButtonDefaultsOnUiThread();

                if (EstaVisible)
                {
                    // Si ya está visible, actualizar contenido y reiniciar el temporizador
                    ActualizarContenidoYPropiedades(texto, permitirOperacionDeFondo, mostrarBoton,
                                                   tiempoSegundos, titulo, callbackCancelado,
                                                   cerrarseAutomaticamente);
                }
                else
                {
                    // Si no está visible, mostrar normalmente
                    MostrarPopupCompleto(texto, permitirOperacionDeFondo, mostrarBoton,
                                        tiempoSegundos, titulo, callbackCancelado,
                                        cerrarseAutomaticamente);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns early when the popup is not visible, so a repeated hide raises no events.
        /// PopupCerrado is always raised on a real hide. The two flags only decide whether
        /// PopupCerradoConExito follows: Timer_Tick passes (false, true) and the cancel click
        /// passes (true, false), so only calls with both flags false reach it.
        /// </summary>
        public void HidePopup(bool cancelado = false, bool porTimeout = false)
        {
            try
            {
                if (!EstaVisible) return;

                // Ocultar popup
                DetenerTemporizadores();
                contentBorder.Visibility = Visibility.Collapsed;
                overlayBorder.Visibility = Visibility.Collapsed;
                EstaVisible = false;

                // Limpiar referencias
                _callbackCancelado = null;

                // Restablecer el botón de cancelar
                ApplyCancelButtonDefaultsOnUiThread();

                // Null when the control was not inside a Window at show time, in which case there
                // is nothing to re-enable.
                if (_ventanaPadre != null)
                {
                    _ventanaPadre.IsEnabled = true;
                }

                // Disparar evento de cerrado
                PopupCerrado?.Invoke(this, EventArgs.Empty);

                // Si no se cerró por cancelación ni por tiempo agotado
                if (!cancelado && !porTimeout)
                {
                    PopupCerradoConExito?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns before the popup appears. The hide runs first, then after about 50 ms the show
        /// goes through ShowPopup. By then EstaVisible is false, so the full-show path runs and
        /// PopupMostrado is raised again.
        /// </summary>
        public void ShowPopupDelayed(string texto, bool permitirOperacionDeFondo = true, bool mostrarBoton = false,
                           int tiempoSegundos = 0, string titulo = "Información", Action callbackCancelado = null,
                           bool cerrarseAutomaticamente = true)
        {
            try
            {
                ApplyCancelButtonDefaultsOnUiThread();
                HidePopup(false, false);

                // Mostrar de nuevo tras una breve espera
                Task.Delay(50).ContinueWith(_ =>
                {
                    // The Task.Delay continuation runs off the UI thread, so the show has to be
                    // marshalled through the application dispatcher. Invoke blocks that worker
                    // until ShowPopup finishes.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ShowPopup(texto, permitirOperacionDeFondo, mostrarBoton,
                                  tiempoSegundos, titulo, callbackCancelado,
                                  cerrarseAutomaticamente);
                    });
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Invokes synchronously at Background priority, so the caller waits until the reset is
        /// done. It does not change EstaVisible or hide the panels; it only restores texts, the bar
        /// and the timer state.
        /// </summary>
        public void ResetOnUiThread()
        {
            Dispatcher.Invoke(() =>
            {
                ActualizarMensajeEsperarInternal();
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// Runs ConfigurarBotonCancelar through Dispatcher.Invoke at Render priority and waits for
        /// it. The Loaded handler, ShowPopup, HidePopup, the reset path and the in-place refresh
        /// all call it, so the button style is rebuilt each time.
        /// </summary>
        public void ApplyCancelButtonDefaultsOnUiThread()
        {
            Dispatcher.Invoke(() =>
            {
                ConfigurarBotonCancelar();
            }, DispatcherPriority.Render);
        }

        // ============ MÉTODOS INTERNOS ============

        private void ActualizarMensajeEsperarInternal()
        {
            // Stopping the timers and zeroing both counters makes TiempoRestante 0, so later label
            // updates hide the label. The title is written to the text block only, so the Titulo
            // property keeps its old value.
            ApplyCancelButtonDefaultsOnUiThread();

            // Actualizar textos
            messageTextBlock.Text = "Espere un momento";
            titleTextBlock.Text = "Información";

            // Ocultar barra de progreso y tiempo restante
            progressBar.Visibility = Visibility.Collapsed;
            timeRemainingTextBlock.Visibility = Visibility.Collapsed;

            // Reiniciar timers
            DetenerTemporizadores();
            _tiempoTotal = 0;
            _tiempoTranscurrido = 0;
            _callbackCancelado = null;

            // Configurar barra de progreso (indeterminada por defecto)
            progressBar.Value = 0;
            progressBar.IsIndeterminate = true;
        }

        /// <summary>
        /// Unlike the Set methods that use Dispatcher.Invoke, this one touches the text block
        /// directly. A call from another thread therefore throws inside the try, the text stays
        /// unchanged and no event is raised.
        /// </summary>
        public void SetMessage(string texto)
        {
            try
            {
                // Siempre actualizar, incluso si no está visible
                messageTextBlock.Text = texto;

                // Invocar evento de actualización
                PopupActualizado?.Invoke(this, texto);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes only the text block, not the Titulo property, and has the same thread behaviour
        /// as SetMessage.
        /// </summary>
        public void SetTitle(string titulo)
        {
            try
            {
                // Siempre actualizar, incluso si no está visible
                titleTextBlock.Text = titulo;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Goes through the dependency property, so OnMostrarBotonCancelarChanged performs the
        /// actual Visibility change. Invoke lets this be called from any thread.
        /// </summary>
        public void SetShowCancelButton(bool mostrar)
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    MostrarBotonCancelar = mostrar;
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// OnContentChanged applies the new text to the button's Content, and a null value there
        /// becomes "Cancelar".
        /// </summary>
        public void SetCancelButtonText(string textoBoton)
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    TextoBotonCancelar = textoBoton;
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Affects a countdown that is already running, because the flag is read only when the
        /// timeout fires. The next ShowPopup overwrites it with its own argument, which defaults to
        /// true.
        /// </summary>
        public void SetCloseOnTimeout(bool cerrarse)
        {
            _cerrarseAutomaticamente = cerrarse;
        }

        /// <summary>
        /// The next ShowPopup replaces this callback with its argument, which defaults to null.
        /// HidePopup and the reset path also clear it.
        /// </summary>
        public void SetCancelCallback(Action callback)
        {
            _callbackCancelado = callback;
        }

        /// <summary>
        /// Setting the property triggers its callback, which acts only while the popup is visible.
        /// The code below then applies the label visibility itself whether or not the popup is
        /// visible.
        /// </summary>
        public void SetShowTimeRemaining(bool mostrar)
        {
            Dispatcher.Invoke(() =>
            {
                MostrarTiempoRestante = mostrar;
                if (MostrarTiempoRestante && MostrarBarra && _tiempoTotal > 0)
                {
                    timeRemainingTextBlock.Visibility = Visibility.Visible;
                    ActualizarTextoTiempoRestante();
                }
                else
                {
                    timeRemainingTextBlock.Visibility = Visibility.Collapsed;
                }
            });
        }

        /// <summary>
        /// Changes only the display; _tiempoTranscurrido is not changed. The next counter tick
        /// therefore rewrites the label and the bar from the internal counters.
        /// </summary>
        public void SetTimeRemaining(int segundos)
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    if (segundos > 0 && MostrarTiempoRestante && MostrarBarra)
                    {
                        timeRemainingTextBlock.Text = $"{segundos}s";
                        timeRemainingTextBlock.Visibility = Visibility.Visible;
                    }
                    else if (timeRemainingTextBlock.Visibility == Visibility.Visible)
                    {
                        timeRemainingTextBlock.Visibility = Visibility.Collapsed;
                    }

                    // Ajustar la barra según el tiempo que queda
                    if (MostrarBarra && !BarraIndeterminada && _tiempoTotal > 0)
                    {
                        // The percentage is computed from the seconds passed in. For example, a
                        // total of 60 with segundos 15 gives 100 - 25 = 75. A value above the
                        // total goes negative and is clamped to 0.
                        double porcentaje = 100 - (double)segundos / _tiempoTotal * 100;
                        progressBar.Value = Math.Max(0, porcentaje);
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The four property setters fire callbacks that only act while the popup is visible. The
        /// block below then applies the same values to the bar directly, so they take effect
        /// immediately even while the popup is hidden.
        /// </summary>
        public void ConfigureProgressBar(bool mostrarBarra, bool barraIndeterminada = true, int alturaBarra = 20, string colorBarra = "Blue")
        {
            Dispatcher.Invoke(() =>
            {
                MostrarBarra = mostrarBarra;
                BarraIndeterminada = barraIndeterminada;
                HeightBarra = alturaBarra;
                ColorBarra = colorBarra;

                // Actualiza las propiedades visuales inmediatamente
                if (MostrarBarra)
                {
                    progressBar.Visibility = Visibility.Visible;
                    progressBar.IsIndeterminate = BarraIndeterminada;
                    progressBar.Height = HeightBarra;

                    // Cambiar color
                    try
                    {
                        // The parse can throw on text that is not a colour, and the catch turns
                        // that into the blue default.
                        var color = (Color)ColorConverter.ConvertFromString(ColorBarra);
                        progressBar.Foreground = new SolidColorBrush(color);
                    }
                    catch
                    {
                        progressBar.Foreground = Brushes.Blue; // Color por defecto
                    }

                    // Ajustar valor si no es indeterminada
                    if (!BarraIndeterminada && _tiempoTotal > 0)
                    {
                        progressBar.Maximum = 100;
                        progressBar.Minimum = 0;
                        // This shows the progress already made. For example, 5 of 20 seconds
                        // elapsed gives 25.
                        progressBar.Value = (double)_tiempoTranscurrido / _tiempoTotal * 100;
                    }
                }
                else
                {
                    progressBar.Visibility = Visibility.Collapsed;
                }
            });
        }

        /// <summary>
        /// A value of 0 or less keeps the previous _tiempoTotal, so calling with no argument
        /// restarts the same countdown. With a total of 0 no timer starts, but PopupReiniciado is
        /// still raised. The method does not check whether the popup is visible.
        /// </summary>
        public void StartCountdown(int nuevoTiempoSegundos = 0)
        {
            try
            {
                // 1. Detener temporizadores actuales
                DetenerTemporizadores();

                // 2. Si se especifica nuevo tiempo, actualizar
                if (nuevoTiempoSegundos > 0)
                {
                    _tiempoTotal = nuevoTiempoSegundos;
                }

                _tiempoTranscurrido = 0;

                // 3. Restablecer barra de progreso (si no está indeterminada)
                if (MostrarBarra && !BarraIndeterminada)
                {
                    progressBar.Value = 0;
                }

                // 4. Iniciar nuevo temporizador si aplica
                ActualizarTextoTiempoRestante();
                // Calling ActualizarTextoTiempoRestante before the timers start shows the full
                // total right away, for example "30s", because elapsed was just reset.
                if (_tiempoTotal > 0)
                {
                    IniciarTemporizadorTimeout(_tiempoTotal);
                    IniciarTemporizadorContador();
                }

                PopupReiniciado?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception)
            {
            }
        }

        public void ExtendCountdown(int segundosAdicionales)
        {
            try
            {
                // Extending only works on a running countdown. The one-shot timer is restarted
                // with the remaining time, so the timeout moves along with the new total.
                if (_tiempoTotal > 0 && segundosAdicionales > 0)
                {
                    // For example, a total of 30 with 12 elapsed and 10 added becomes 40. The
                    // timeout restarts with 28 seconds left while the counter keeps ticking. If
                    // the timeout already fired, _timerTimeout is null and only the total grows.
                    _tiempoTotal += segundosAdicionales;

                    if (_timerTimeout != null)
                    {
                        IniciarTemporizadorTimeout(TiempoRestante);
                    }

                    // La barra trabaja en porcentaje
                    if (!BarraIndeterminada && MostrarBarra)
                    {
                        // The percentage is recomputed against the new total on the next tick, so
                        // the bar steps back. For example, 12 of 30 (40%) becomes 13 of 40
                        // (32.5%).
                        progressBar.Maximum = 100;
                    }

                    ActualizarTextoTiempoRestante();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Detiene todos los temporizadores activos
        /// </summary>
        private void DetenerTemporizadores()
        {
            // Nulling the fields after Stop is what the null checks in ExtendCountdown and the
            // stop helpers rely on. Elapsed and total seconds are left as they are.
            if (_timerTimeout != null)
            {
                _timerTimeout.Stop();
                _timerTimeout = null;
            }

            if (_timerContador != null)
            {
                _timerContador.Stop();
                _timerContador = null;
            }
        }

        // ============ MÉTODOS PRIVADOS ============

        private void ConfigurarBotonEsperar()
        {
            // Builds a new red Style with its own ControlTemplate on every call, so any look
            // defined for the button in XAML is replaced. If any step throws, the
            // BotonCancelarStyle resource is used instead.
            try
            {
                // 1. Crear estilo completamente nuevo e independiente
                var nuevoStyle = new Style(typeof(Button));

                // 2. Establecer todas las propiedades explícitamente
                nuevoStyle.Setters.Add(new Setter(Button.BackgroundProperty,
                    new SolidColorBrush(Color.FromRgb(231, 76, 60)))); // Rojo
                nuevoStyle.Setters.Add(new Setter(Button.ForegroundProperty, Brushes.White));
                nuevoStyle.Setters.Add(new Setter(Button.BorderThicknessProperty, new Thickness(0)));
                nuevoStyle.Setters.Add(new Setter(Button.PaddingProperty, new Thickness(20, 8, 20, 8)));
                nuevoStyle.Setters.Add(new Setter(Button.CursorProperty, Cursors.Hand));
                nuevoStyle.Setters.Add(new Setter(Button.FontSizeProperty, 12.0));
                nuevoStyle.Setters.Add(new Setter(Button.FontWeightProperty, FontWeights.SemiBold));
                nuevoStyle.Setters.Add(new Setter(Button.MinWidthProperty, 120.0));
                nuevoStyle.Setters.Add(new Setter(Button.HeightProperty, 35.0));
                nuevoStyle.Setters.Add(new Setter(Button.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
                nuevoStyle.Setters.Add(new Setter(Button.VerticalContentAlignmentProperty, VerticalAlignment.Center));

                // IMPORTANTE: Establecer explícitamente estas propiedades
                nuevoStyle.Setters.Add(new Setter(Button.IsEnabledProperty, true));
                // Style setters rank below local values in WPF, so the local IsEnabled,
                // IsHitTestVisible and Focusable values set in ConfigurarBotonCancelar take
                // precedence over these.
                nuevoStyle.Setters.Add(new Setter(Button.IsHitTestVisibleProperty, true));
                nuevoStyle.Setters.Add(new Setter(Button.FocusableProperty, true));

                // 3. Crear plantilla vacía (no heredada)
                var nuevaPlantilla = new ControlTemplate(typeof(Button));

                // The template root is named "Border" so the trigger setters can target it with
                // TargetName. Its background is a TemplateBinding, so the style's Background
                // setter is what gets drawn.
                var border = new FrameworkElementFactory(typeof(Border));
                border.Name = "Border";
                border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Button.BackgroundProperty));
                border.SetValue(Border.CornerRadiusProperty, new CornerRadius(5));

                var contentPresenter = new FrameworkElementFactory(typeof(ContentPresenter));
                contentPresenter.SetValue(ContentPresenter.MarginProperty, new Thickness(5, 0, 5, 0));
                contentPresenter.SetValue(ContentPresenter.HorizontalAlignmentProperty, HorizontalAlignment.Center);
                contentPresenter.SetValue(ContentPresenter.VerticalAlignmentProperty, VerticalAlignment.Center);

                border.AppendChild(contentPresenter);
                nuevaPlantilla.VisualTree = border;

                // 4. Agregar triggers para efectos hover/pressed
                var triggerMouseOver = new Trigger
                {
                    Property = Button.IsMouseOverProperty,
                    Value = true
                };
                // The opacity is set on the Border, so the content presenter inside it fades along
                // with it.
                triggerMouseOver.Setters.Add(new Setter(Button.OpacityProperty, 0.85, "Border"));

                var triggerPressed = new Trigger
                {
                    Property = Button.IsPressedProperty,
                    Value = true
                };
                triggerPressed.Setters.Add(new Setter(Button.OpacityProperty, 0.7, "Border"));
                // Shifting the border down one unit while pressed gives the button a pushed-in
                // look.
                triggerPressed.Setters.Add(new Setter(Button.MarginProperty, new Thickness(0, 1, 0, 0), "Border"));

                nuevaPlantilla.Triggers.Add(triggerMouseOver);
                nuevaPlantilla.Triggers.Add(triggerPressed);

                // 5. Aplicar plantilla al estilo
                nuevoStyle.Setters.Add(new Setter(Button.TemplateProperty, nuevaPlantilla));

                // 6. Aplicar el estilo completamente nuevo
                cancelButton.Style = nuevoStyle;
            }
            catch (Exception)
            {
                // Usar el estilo de los recursos del control
                cancelButton.Style = Resources["BotonCancelarStyle"] as Style;
            }
        }

        /// <summary>
        /// The order matters here. Clearing any IsEnabled binding lets the local true stick, the
        /// style is rebuilt next, and the bindings are attached last. Setting the binding replaces
        /// the local Visible set above, so the final visibility follows MostrarBotonCancelar.
        /// </summary>
        private void ConfigurarBotonCancelar()
        {
            try
            {
                // Si el botón tiene un IsEnabled enlazado, limpiarlo:
                BindingOperations.ClearBinding(cancelButton, Button.IsEnabledProperty);

                // Establecer valor normal
                cancelButton.IsEnabled = true;
                cancelButton.IsHitTestVisible = true;
                cancelButton.Focusable = true;
                cancelButton.Opacity = 1.0;
                cancelButton.Visibility = Visibility.Visible;

                cancelButton.ToolTip = "Cancelar operación";

                // Configuración visual del botón
                ConfigurarBotonEsperar();

                // Configurar bindings de texto y visibilidad
                ConfigurarBindingsBoton();

                // Forces a redraw and a layout pass right away, so the new template and bindings
                // show without waiting for the next layout cycle.
                cancelButton.InvalidateVisual();
                cancelButton.UpdateLayout();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// FindAncestor at level 1 for PopupPersonalizado reaches this control, because the button
        /// sits in its visual tree. Both bindings are OneWay, so the button never writes back to
        /// the properties.
        /// </summary>
        private void ConfigurarBindingsBoton()
        {
            // Configurar binding del texto
            var bindingTexto = new Binding("TextoBotonCancelar")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(PopupPersonalizado), 1),
                Mode = BindingMode.OneWay
            };
            BindingOperations.SetBinding(cancelButton, ContentControl.ContentProperty, bindingTexto);

            // Configurar binding de visibilidad
            var bindingVisibilidad = new Binding("MostrarBotonCancelar")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(PopupPersonalizado), 1),
                Converter = new BooleanToVisibilityConverter(),
                Mode = BindingMode.OneWay
            };
            BindingOperations.SetBinding(cancelButton, Button.VisibilityProperty, bindingVisibilidad);
        }

        /// <summary>
        /// Fills in the texts, the button and the bar from the current dependency-property values.
        /// The bar is reset to 0 only when it is determinate and a countdown is given. The method
        /// then records the new total.
        /// </summary>
        private void Mostrar(string texto, string titulo, bool mostrarBoton, int tiempoEnSegundos)
        {
            messageTextBlock.Text = texto;
            titleTextBlock.Text = titulo;
            MostrarBotonCancelar = mostrarBoton;

            cancelButton.IsEnabled = true;
            cancelButton.IsHitTestVisible = true;
            cancelButton.Opacity = 1.0;

            // Visibilidad del botón
            cancelButton.Visibility = mostrarBoton ? Visibility.Visible : Visibility.Collapsed;

            // Configurar barra de progreso
            if (MostrarBarra)
            {
                progressBar.Visibility = Visibility.Visible;
                progressBar.IsIndeterminate = BarraIndeterminada;
                progressBar.Height = HeightBarra;

                // Configurar color
                try
                {
                    var color = (Color)ColorConverter.ConvertFromString(ColorBarra);
                    progressBar.Foreground = new SolidColorBrush(color);
                }
                catch
                {
                    progressBar.Foreground = Brushes.Blue;
                }

                // Configurar barra determinada
                if (!BarraIndeterminada && tiempoEnSegundos > 0)
                {
                    progressBar.Maximum = 100;
                    progressBar.Minimum = 0;
                    progressBar.Value = 0;
                }
            }
            else
            {
                progressBar.Visibility = Visibility.Collapsed;
            }

            // These have to be set before the label update below, because
            // ActualizarTextoTiempoRestante reads _tiempoTotal and TiempoRestante. The stored
            // total is also what ShowPopup's tiempoSegundos of 0 turns into "no countdown".
            _tiempoTotal = tiempoEnSegundos;
            _tiempoTranscurrido = 0;

            // Mostrar/ocultar texto de tiempo restante
            if (MostrarTiempoRestante && MostrarBarra && tiempoEnSegundos > 0)
            {
                timeRemainingTextBlock.Visibility = Visibility.Visible;
                ActualizarTextoTiempoRestante();
            }
            else if (MostrarBarra && tiempoEnSegundos > 0)
            {
                timeRemainingTextBlock.Visibility = Visibility.Collapsed;
            }
            else
            {
                timeRemainingTextBlock.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// When true, the overlay border is shown and takes mouse input. When false, it is
        /// collapsed and stops hit-testing. The content panel and this control are forced to be
        /// enabled in both cases.
        /// </summary>
        private void Mostrar(bool mostrarFondo)
        {
            // Panel de fondo
            overlayBorder.Visibility = mostrarFondo ? Visibility.Visible : Visibility.Collapsed;
            overlayBorder.IsHitTestVisible = mostrarFondo;

            // Asegurar que el contenido esté accesible
            contentBorder.IsEnabled = true;
            contentBorder.IsHitTestVisible = true;

            // Asegurar que el UserControl mismo esté accesible
            this.IsEnabled = true;
            this.IsHitTestVisible = true;
        }

        /// <summary>
        /// Iniciar contador de 1 segundo para la etiqueta de tiempo
        /// </summary>
        private void IniciarTemporizadorContador()
        {
            // Stops any earlier counter so two timers cannot both increment the elapsed count.
            DetenerTemporizadorContador();

            // A DispatcherTimer raises Tick on the dispatcher thread, so the tick handler can
            // touch controls without marshalling.
            _timerContador = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _timerContador.Tick += TimerContador_Tick;
            _timerContador.Start();
        }

        /// <summary>
        /// Iniciar el timer con tiempo específico
        /// </summary>
        private void IniciarTemporizadorTimeout(int tiempoSegundos)
        {
            // Replaces any earlier timeout timer, which is how ExtendCountdown shortens or
            // lengthens the wait.
            DetenerTemporizadorTimeout();

            // The interval is the whole remaining time. The timer fires only once because
            // Timer_Tick stops both timers first.
            _timerTimeout = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(tiempoSegundos)
            };

            _timerTimeout.Tick += Timer_Tick;
            _timerTimeout.Start();
        }

        private void DetenerTemporizadorTimeout()
        {
            if (_timerTimeout != null)
            {
                _timerTimeout.Stop();
                _timerTimeout = null;
            }
        }

        private void DetenerTemporizadorContador()
        {
            if (_timerContador != null)
            {
                _timerContador.Stop();
                _timerContador = null;
            }
        }

        /// <summary>
        /// Handler del timer del contador (1 segundo)
        /// </summary>
        private void TimerContador_Tick(object sender, EventArgs e)
        {
            // One tick equals one second. For example, with a total of 10, after 4 ticks the bar
            // shows 40 and the label shows "6s".
            _tiempoTranscurrido++;

            ActualizarProgreso();

            ActualizarTextoTiempoRestante();
        }

        private void ActualizarProgreso()
        {
            if (MostrarBarra && !BarraIndeterminada && _tiempoTotal > 0)
            {
                double porcentaje = (double)_tiempoTranscurrido / _tiempoTotal * 100;
                // Capped at 100 in case the counter ticks again before the independent timeout
                // timer fires.
                progressBar.Value = Math.Min(porcentaje, 100);
            }
        }

        private void ActualizarTextoTiempoRestante()
        {
            // The label is shown only when there is a countdown and both the label and the bar are
            // enabled. Otherwise it is collapsed, but only when it is currently visible.
            if (_tiempoTotal > 0 && MostrarTiempoRestante && MostrarBarra)
            {
                int restante = TiempoRestante;

                timeRemainingTextBlock.Text = $"{restante}s";

                timeRemainingTextBlock.Visibility = Visibility.Visible;
            }
            else if (timeRemainingTextBlock.Visibility == Visibility.Visible)
            {
                timeRemainingTextBlock.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Stores the settings, fills the content and overlay, marks the popup visible, then starts
        /// the timers. PopupMostrado comes last, so its handlers see EstaVisible as true and the
        /// timers already running. Window.GetWindow returns null when the control is not hosted in
        /// a Window.
        /// </summary>
        private void MostrarPopupCompleto(string texto, bool permitirOperacionDeFondo, bool mostrarBoton,
                                    int tiempoSegundos, string titulo, Action callbackCancelado,
                                    bool cerrarseAutomaticamente)
        {
            // Obtener ventana padre
            _ventanaPadre = Window.GetWindow(this);

            // Recordar toda la configuración
            _cerrarseAutomaticamente = cerrarseAutomaticamente;
            _permitirOperacionDeFondo = permitirOperacionDeFondo;
            _callbackCancelado = callbackCancelado;

            // Actualizar contenido
            Mostrar(texto, titulo, mostrarBoton, tiempoSegundos);

            Mostrar(permitirOperacionDeFondo);

            // Configurar UI
            contentBorder.Visibility = Visibility.Visible;
            EstaVisible = true;

            if (tiempoSegundos > 0)
            {
                IniciarTemporizadorTimeout(tiempoSegundos);
                IniciarTemporizadorContador();
            }

            // Disparar evento
            PopupMostrado?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stops the old timers first so they cannot fire with stale state. After Mostrar, the
        /// button defaults are reapplied, which rebinds the button's Content and Visibility. A
        /// tiempoSegundos of 0 leaves the popup with no running countdown.
        /// </summary>
        private void ActualizarContenidoYPropiedades(string texto, bool permitirOperacionDeFondo, bool mostrarBoton,
                                                     int tiempoSegundos, string titulo, Action callbackCancelado,
                                                     bool cerrarseAutomaticamente)
        {
            try
            {
                DetenerTemporizadores();

                // Recordar la configuración
                _cerrarseAutomaticamente = cerrarseAutomaticamente;
                _permitirOperacionDeFondo = permitirOperacionDeFondo;
                _callbackCancelado = callbackCancelado;

                // Actualizar contenido
                Mostrar(texto, titulo, mostrarBoton, tiempoSegundos);
                Mostrar(permitirOperacionDeFondo);
                ApplyCancelButtonDefaultsOnUiThread();

                // Reiniciar el temporizador desde cero
                if (tiempoSegundos > 0)
                {
                    _tiempoTotal = tiempoSegundos;
                    _tiempoTranscurrido = 0;
                    // The bar is zeroed here even when it is indeterminate. Mostrar zeroes it only
                    // in the determinate case.
                    progressBar.Value = 0;
                    IniciarTemporizadorTimeout(tiempoSegundos);
                    IniciarTemporizadorContador();
                }

                PopupActualizado?.Invoke(this, texto);
            }
            catch (Exception)
            {
            }
        }

        // ============ MANEJADORES DE EVENTOS ============

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Both timers are stopped so the counter cannot keep ticking past the total. The bar
            // is then set to 100 because the last counter tick may not have reached it. When
            // auto-close is off, the popup stays open with its timers stopped.
            DetenerTemporizadores();

            // Actualizar barra si no es indeterminada
            if (MostrarBarra && !BarraIndeterminada)
            {
                progressBar.Value = 100;
            }

            // Invocar evento de timeout
            PopupTimeout?.Invoke(this, EventArgs.Empty);

            // Cerrar automáticamente si está configurado
            if (_cerrarseAutomaticamente)
            {
                HidePopup(false, true);
            }
        }

        /// <summary>
        /// Stopping the timers first keeps the timeout from firing while the callback runs. If the
        /// callback throws, PopupCancelado is skipped, but the finally block still hides the popup
        /// with cancelado set to true.
        /// </summary>
        private void OnBotonCancelarClick(object sender, RoutedEventArgs e)
        {
            DetenerTemporizadores();

            try
            {
                _callbackCancelado?.Invoke();
                PopupCancelado?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception)
            {
            }
            finally
            {
                HidePopup(true, false);
            }
        }

        /// <summary>
        /// When the button is disabled while it should be shown, it is re-enabled later through
        /// BeginInvoke at Input priority rather than inside the change notification. The lambda is
        /// a Func&lt;bool&gt; because the assignment expression returns the assigned bool.
        /// </summary>
        private void OnBotonCancelarIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!cancelButton.IsEnabled && MostrarBotonCancelar)
            {
                // Diferir la actualización para evitar conflictos de binding
                Dispatcher.BeginInvoke(new Func<bool>(() =>
                    cancelButton.IsEnabled = true),
                    DispatcherPriority.Input);
            }
        }

        // ============ MANEJADORES DE CAMBIOS DE PROPIEDADES ============

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Writes the new text straight into the button's Content, and a null value falls back
            // to "Cancelar".
            if (d is PopupPersonalizado popup)
            {
                popup.Dispatcher.Invoke(() =>
                {
                    popup.cancelButton.Content = e.NewValue?.ToString() ?? "Cancelar";
                });
            }
        }

        /// <summary>
        /// Sets the button's Visibility directly whether or not the popup is visible.
        /// </summary>
        private static void OnMostrarBotonCancelarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PopupPersonalizado popup)
            {
                popup.Dispatcher.Invoke(() =>
                {
                    bool mostrar = (bool)e.NewValue;
                    popup.cancelButton.Visibility = mostrar ? Visibility.Visible : Visibility.Collapsed;
                });
            }
        }

        /// <summary>
        /// Updates the title text block whether or not the popup is visible.
        /// </summary>
        private static void OnTituloChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PopupPersonalizado popup)
            {
                popup.Dispatcher.Invoke(() =>
                {
                    popup.titleTextBlock.Text = e.NewValue?.ToString();
                });
            }
        }

        /// <summary>
        /// Acts only while the popup is visible; otherwise Mostrar applies the value on the next
        /// show.
        /// </summary>
        private static void OnMostrarBarraChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PopupPersonalizado popup)
            {
                popup.Dispatcher.Invoke(() =>
                {
                    bool mostrar = (bool)e.NewValue;

                    if (popup.EstaVisible)
                    {
                        popup.progressBar.Visibility = mostrar ? Visibility.Visible : Visibility.Collapsed;
                    }
                });
            }
        }

        /// <summary>
        /// Switching to determinate shows the progress already made. For example, 6 of 24 seconds
        /// elapsed sets the bar to 25.
        /// </summary>
        private static void OnBarraIndeterminadaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PopupPersonalizado popup)
            {
                popup.Dispatcher.Invoke(() =>
                {
                    bool indeterminada = (bool)e.NewValue;

                    if (popup.EstaVisible && popup.MostrarBarra)
                    {
                        popup.progressBar.IsIndeterminate = indeterminada;

                        // Si ya no es indeterminada y hay tiempo, actualizar valor
                        if (!indeterminada && popup._tiempoTotal > 0)
                        {
                            popup.progressBar.Maximum = 100;
                            popup.progressBar.Value = (double)popup._tiempoTranscurrido / popup._tiempoTotal * 100;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Applied only while the popup is visible and its bar is shown; otherwise the next Mostrar
        /// or ConfigureProgressBar call uses the stored height.
        /// </summary>
        private static void OnHeightBarraChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PopupPersonalizado popup)
            {
                popup.Dispatcher.Invoke(() =>
                {
                    int altura = (int)e.NewValue;

                    if (popup.EstaVisible && popup.MostrarBarra)
                    {
                        popup.progressBar.Height = altura;
                    }
                });
            }
        }

        /// <summary>
        /// Uses the same parse-or-blue rule as Mostrar, and only while the popup is visible and its
        /// bar is shown.
        /// </summary>
        private static void OnColorBarraChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PopupPersonalizado popup)
            {
                popup.Dispatcher.Invoke(() =>
                {
                    string color = (string)e.NewValue;

                    if (popup.EstaVisible && popup.MostrarBarra)
                    {
                        try
                        {
                            var colorConvertido = (Color)ColorConverter.ConvertFromString(color);
                            popup.progressBar.Foreground = new SolidColorBrush(colorConvertido);
                        }
                        catch
                        {
                            popup.progressBar.Foreground = Brushes.Blue;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// The visibility changes only while the popup is visible, the bar is shown and a countdown
        /// exists. Turning the label on also refreshes its text so it does not show a stale number.
        /// </summary>
        private static void OnMostrarTiempoRestanteChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PopupPersonalizado popup)
            {
                popup.Dispatcher.Invoke(() =>
                {
                    bool mostrar = (bool)e.NewValue;

                    if (popup.EstaVisible && popup.MostrarBarra && popup._tiempoTotal > 0)
                    {
                        popup.timeRemainingTextBlock.Visibility = mostrar ? Visibility.Visible : Visibility.Collapsed;

                        if (mostrar)
                        {
                            popup.ActualizarTextoTiempoRestante();
                        }
                    }
                });
            }
        }
    }
}
