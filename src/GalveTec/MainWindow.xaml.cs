/*
 * Runs the application's main window: it starts a session through the InterDataSessionManager
 * singleton, shows totals for the track segments held by TramosViewModel, and drives a
 * BluetoothConnection through scanning, device selection, connecting and disconnecting. The
 * constructor subscribes to session events, builds the track and link stores and the Bluetooth
 * service, and leaves most buttons disabled. The Loaded handler then runs InicializarAsync, which
 * must bring the session up before the device list is bound and the adapter is checked. The
 * connect, search and button-state methods share _dispositivoSeleccionado, _isConnecting,
 * _conexionCancelada and the search cancellation source, and each Bluetooth event handler moves
 * onto the UI dispatcher before touching controls. Closing goes through a confirmation, saves
 * segments, closes child windows and disposes the connection.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Bluetooth;
using Localization;
using GalveTec.Common;
using GalveTec.Helpers;
using GalveTec.Models;
using GalveTec.ViewModels;
using GalveTec.Views;

namespace GalveTec
{
    public partial class MainWindow : Window
    {
        #region Variables privadas

        /// <summary>
        /// Segment view model, bound to tramosGrid. Its PistaMAC is set on device selection, on a
        /// confirmed connection and after the segments admin dialog closes, and its total changes
        /// reach the UI through ViewModel_PropertyChanged.
        /// </summary>
        private TramosViewModel _viewModel;
        /// <summary>
        /// Track file store over VarGlobal.RutaArchivoPistas. It looks up, renames and adds tracks
        /// and pit-lane records by MAC, and it is handed to the Bluetooth service when that is
        /// built.
        /// </summary>
        private TrackDataStore _trackStore;
        /// <summary>
        /// Link data store over VarGlobal.FullPatchGalveTecVinculos. It is seeded with an empty
        /// model when the file is missing and shared with the Bluetooth service and both child
        /// windows.
        /// </summary>
        private DataFileStore _vinculosStorageService;
        /// <summary>
        /// Created once in CargarPistasDesdeStorage, exposed through BluetoothService, and
        /// disconnected and disposed in CerrarConexiones during shutdown.
        /// </summary>
        private BluetoothConnection _bluetoothService;
        /// <summary>
        /// Singleton session manager. Its six events are subscribed in the constructor and removed
        /// in OnClosed.
        /// </summary>
        private readonly InterDataSessionManager _dataStore;
        /// <summary>
        /// Set while the controls window is open and cleared by the Closed handler added in
        /// ConfigurarYMostrarVentana, so a fresh instance is built the next time.
        /// </summary>
        private MandosCochesPilotos ventanaMandosCochesPilotos;
        /// <summary>
        /// Same lifetime rule as the controls window. VentanaCarreras_Closed also clears it,
        /// together with _abriendoCarreras.
        /// </summary>
        private Carreras ventanaCarreras;
        private Window _ventanaAbierta;
        /// <summary>
        /// Device picked in the list. BtnConectar_Click refuses to connect while it is null,
        /// ActualizarEstadoBotones enables connect only when it is set, and OnClosing and
        /// FinalizarAplicacion save segments only when it is set.
        /// </summary>
        private DispositivoBluetooth _dispositivoSeleccionado;
        /// <summary>
        /// Points at the same object as _dispositivoSeleccionado when a device is picked, and takes
        /// a new name when that device is renamed.
        /// </summary>
        private DispositivoBluetooth _pistaConectada;
        /// <summary>
        /// True only inside ConectarDispositivoAsync. Its finally clears it, and while it is true
        /// the search and connect buttons stay disabled.
        /// </summary>
        private bool _isConnecting = false;
        /// <summary>
        /// One source per scan. IniciarBusquedaAsync replaces it, while a stop, a restart or window
        /// close cancels it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSourceBuscando;
        private bool _searchCancel;
        private bool _usarPitlane;
        private bool _cargandoPitlane;
        private bool _inicialized = false;
        /// <summary>
        /// Set by the popup cancel handler and cleared at the start of each attempt. While it is
        /// set, ManejarErrorConexion only hides the popup and the generic catch in
        /// ConectarDispositivoAsync shows no message box.
        /// </summary>
        private bool _conexionCancelada;
        /// <summary>
        /// Re-entry guard for AbrirCarreras. It stays set while the races dialog is open and is
        /// cleared on close or when opening fails.
        /// </summary>
        private bool _abriendoCarreras;

        #endregion

        #region Propiedades públicas

        /// <summary>
        /// Set only after the user confirms the exit in CerrarAplicacion, so the second pass
        /// through OnClosing lets the close happen instead of asking again.
        /// </summary>
        public bool IsClosing { get; private set; }
        public BluetoothConnection BluetoothService => _bluetoothService;

        #endregion

        #region Constructor

        /// <summary>
        /// The order matters: the named controls exist only after InitializeComponent, and the
        /// Bluetooth service must exist before its events are subscribed inside InitializeServices.
        /// Everything that needs the loaded window or an active session is left to the Loaded
        /// handler.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            _dataStore = InterDataSessionManager.Instance;
            _dataStore.InterDataStatusChanged += DataStore_InterDataStatusChanged;
            _dataStore.InternetStatusChanged += DataStore_InternetStatusChanged;
            _dataStore.ModoDemoActivado += DataStore_ModoDemoActivado;
            _dataStore.ErrorOcurrido += DataStore_ErrorOcurrido;
            _dataStore.SesionIniciada += DataStore_SesionIniciada;
            _dataStore.SesionCerrada += DataStore_SesionCerrada;

            _viewModel = new TramosViewModel();
            tramosGrid.DataContext = _viewModel;
            // The handler is attached after the DataContext is set, so totals present at
            // construction are not reported here, and InicializarAsync writes them once instead.
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;

            // MainWindow_StateChanged keeps this state: any return to Normal is turned back into
            // Maximized.
            WindowState = WindowState.Maximized;
            InitializeServices();

            StateChanged += MainWindow_StateChanged;
            connectButton.IsEnabled = false;
            // All five feature buttons start disabled. InicializarAsync then enables statistics
            // and membership, and OnPitLaneChanged enables all five once a track reports its pit
            // lane.
            SetFeatureButtonsEnabled(false, false, false, false, false);
            this.Loaded += MainWindow_Loaded;
        }

        #endregion

        #region Eventos de ViewModel

        /// <summary>
        /// Only TotalTramos and TotalCentimetros are handled; other property names are ignored.
        /// </summary>
        private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TramosViewModel.TotalTramos))
            {
                totalTramosText.Text = _viewModel.TotalTramos.ToString();
            }
            else if (e.PropertyName == nameof(TramosViewModel.TotalCentimetros))
            {
                // TotalCentimetros is an int, but the divisions below use double literals, so 2550
                // cm gives 25.50 m instead of a value cut down to 25.
                int totalCm = _viewModel.TotalCentimetros;
                // Derived totals: with 2500 cm the texts read 2500, 25.00 and 0.025.
                // LongitudPistaMetros receives the metre figure, 25.
                double totalMetros = totalCm / 100.0;
                double totalKm = totalCm / 100000.0;

                totalCmText.Text = totalCm.ToString("0");
                totalMText.Text = totalMetros.ToString("0.00");
                totalKmText.Text = totalKm.ToString("0.000");

                // Shared global track length in metres. It is also written in InicializarAsync and
                // SeleccionarDispositivo.
                VarGlobal.LongitudPistaMetros = totalMetros;
            }
        }

        /// <summary>
        /// Only Normal is intercepted, so MinimizeButton_Click can still minimize the window, while
        /// a restore to Normal is forced back to Maximized.
        /// </summary>
        private void MainWindow_StateChanged(object? sender, EventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// Opens a path taken from the string table through the shell, so the operating system
        /// picks the program that handles it. Any failure is reported with the exception text.
        /// </summary>
        private void OnOasButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string rutaManual = StringTable.CachedString263();
                var psi = new ProcessStartInfo { FileName = rutaManual, UseShellExecute = true };
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    StringTable.CachedString264() + ex.Message,
                    StringTable.CachedString19(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        #endregion

        #region Inicialización

        /// <summary>
        /// Stores and the Bluetooth service are built first because the event subscription needs
        /// _bluetoothService. Any exception from the three steps produces one error box, and
        /// construction still goes on.
        /// </summary>
        private void InitializeServices()
        {
            try
            {
                CargarPistasDesdeStorage();
                SuscribirEventosBluetooth();
                AsegurarDirectorioPistas();
            }
            catch (Exception ex)
            {
                MostrarError(StringTable.CachedString265() + ex.Message);
            }
        }

        /// <summary>
        /// The empty link file is written before the Bluetooth service receives the store, so the
        /// service starts from an existing file.
        /// </summary>
        private void CargarPistasDesdeStorage()
        {
            _trackStore = new TrackDataStore(VarGlobal.RutaArchivoPistas);
            _vinculosStorageService = new DataFileStore(VarGlobal.FullPatchGalveTecVinculos);
            InicializarVinculosVacios();
            _bluetoothService = new BluetoothConnection(this,
                                        _trackStore,
                                        _vinculosStorageService);
        }

        private void InicializarVinculosVacios()
        {
            // An existing link file is left untouched; only a missing one gets a new empty
            // DataModelMandosChoches.
            if (!File.Exists(VarGlobal.FullPatchGalveTecVinculos))
            {
                var vinculos = new DataModelMandosChoches();
                var result = _vinculosStorageService.SaveData(vinculos);
            }
        }

        /// <summary>
        /// Seven events. Every handler below passes its work to the UI dispatcher before updating
        /// controls.
        /// </summary>
        private void SuscribirEventosBluetooth()
        {
            _bluetoothService.SearchingStateChanged += OnSearchingStateChanged;
            _bluetoothService.ConnectionStateChanged += OnConnectionStateChanged;
            _bluetoothService.OnVersionChanged += OnVersionChanged;
            _bluetoothService.OnPitLaneChanged += OnPitLaneChanged;
            _bluetoothService.EstadoConexionCambiado += OnEstadoConexionCambiado;
            _bluetoothService.ErrorConexion += OnErrorConexion;
            _bluetoothService.DatosRecibidosActualizados += OnDatosRecibidosActualizados;
        }

        /// <summary>
        /// Errors here are swallowed. For example, a path with no folder part gives an empty
        /// directory name, CreateDirectory throws, and nothing is reported.
        /// </summary>
        private void AsegurarDirectorioPistas()
        {
            try
            {
                string directorio = Path.GetDirectoryName(VarGlobal.RutaArchivoPistas);
                if (!Directory.Exists(directorio))
                {
                    Directory.CreateDirectory(directorio);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// An async void event handler: it starts the startup sequence once the window has loaded.
        /// </summary>
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            await InicializarAsync();
        }

        /// <summary>
        /// Session initialisation comes first. After it succeeds, the popup host is registered and
        /// the device list is bound, the current totals are written, only statistics and membership
        /// are enabled, and a log entry is added. The adapter check runs last.
        /// </summary>
        private async Task InicializarAsync()
        {
            // If session initialisation fails, an error is shown and the application shuts down
            // without going on.
            if (!await _dataStore.InitializeAsync())
            {
                MessageBox.Show(
                    StringTable.CachedString1026(),
                    StringTable.CachedString1027(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                Application.Current.Shutdown();
                // Shutdown does not stop this method, so the return keeps the rest of the setup
                // from running against a closing application.
                return;
            }

            try
            {
                // Must come before any PopupManager call that passes this window, because popups
                // are tracked per registered window.
                PopupManager.Register(this, popupControl);
                // The list view shows the service's own observedDevices collection, so clearing it
                // in IniciarBusquedaAsync empties the list at once.
                devicesListView.ItemsSource = _bluetoothService.observedDevices;
                tramosGrid.Visibility = Visibility.Visible;

                // Same arithmetic as ViewModel_PropertyChanged, done here because that handler
                // fires only on changes: 1234 cm shows 1234, 12.34 and 0.012.
                if (_viewModel != null)
                {
                    int totalCm = _viewModel.TotalCentimetros;
                    totalTramosText.Text = _viewModel.TotalTramos.ToString();
                    totalCmText.Text = totalCm.ToString("0");
                    totalMText.Text = (totalCm / 100.0).ToString("0.00");
                    totalKmText.Text = (totalCm / 100000.0).ToString("0.000");
                    VarGlobal.LongitudPistaMetros = totalCm / 100.0;
                }

                ActualizarEstadoBotones();
                ActualizarImagenBotones();
                // Controls, races and segments admin stay disabled until OnPitLaneChanged reports
                // a track.
                SetFeatureButtonsEnabled(false, false, true, true, false);
                vBitacora.Instance.AgregarEntrada(StringTable.CachedString1028());
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    StringTable.CachedString1029() + ex.Message,
                    StringTable.CachedString19(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }

            // Outside the try, so the adapter check still runs when the UI setup above threw and
            // was reported.
            await VerificarVersionBluetooth();
        }

        /// <summary>
        /// Comprueba el adaptador Bluetooth al arrancar y avisa si no es válido.
        /// No bloquea la ejecución, solo informa.
        /// </summary>
        private async Task VerificarVersionBluetooth()
        {
            try
            {
                var resultado = await BluetoothVersionChecker.VerificarAsync();

                // A valid adapter returns quietly; only the other states raise a warning.
                if (resultado.EsValido)
                {
                    return;
                }

                string titulo = StringTable.CachedString1030();
                string mensaje;

                // Each state has its own message: the disabled case names the adapter, the version
                // case adds the detected version and adapter name, and any other state gets a
                // generic text.
                switch (resultado.Estado)
                {
                    case BluetoothEstado.NoInstalado:
                        mensaje = StringTable.CachedString1031();
                        break;
                    case BluetoothEstado.Desactivado:
                        mensaje = StringTable.CachedString1032() + resultado.NombreAdaptador + StringTable.CachedString1033();
                        break;
                    case BluetoothEstado.VersionInsuficiente:
                        mensaje = $"{StringTable.CachedString1034()}{resultado.VersionDetectada}{StringTable.CachedString395()}{resultado.NombreAdaptador}{StringTable.CachedString1035()}"
                                  + StringTable.CachedString1036();
                        break;
                    default:
                        mensaje = StringTable.CachedString1037();
                        break;
                }

                MessageBox.Show(
                    mensaje,
                    titulo,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
            catch (Exception) { /* ignorar: la comprobación es auxiliar */ }
        }

        #endregion

        #region Eventos Bluetooth

        /// <summary>
        /// Already on the UI thread, the update runs inline. Otherwise BeginInvoke queues it and
        /// returns at once, so the caller is not blocked, unlike the Invoke used by the other
        /// Bluetooth handlers.
        /// </summary>
        private void OnConnectionStateChanged(object? sender, StatusMessageEventArgs e)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                OnConnectionStateChanged(e.Texto, e.Color);
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                OnConnectionStateChanged(e.Texto, e.Color)));
        }

        /// <summary>
        /// Refreshes the status text and indicator, then recomputes buttons. Once the service is
        /// connected with a device selected, it sets PistaMAC and starts draining pending messages
        /// without waiting for them.
        /// </summary>
        private void OnConnectionStateChanged(string mensaje, Brush color)
        {
            if (bluetoothStatusText != null)
            {
                bluetoothStatusText.Text = mensaje;
                bluetoothIndicator.Fill = color;
            }

            ActualizarEstadoBotones();
            ActualizarImagenBotones();

            // Both conditions are needed: status events also arrive while disconnected, and
            // PistaMAC needs a selected device's MAC.
            if (_bluetoothService.IsConnected && _dispositivoSeleccionado != null)
            {
                _viewModel.PistaMAC = _dispositivoSeleccionado.MAC;
                ProcesarMensajesPendientes();
            }
        }

        /// <summary>
        /// Fire-and-forget: reads all queued messages and, only when at least one exists, calls
        /// InitializeAsync on the service. Errors are ignored.
        /// </summary>
        private async void ProcesarMensajesPendientes()
        {
            try
            {
                var mensajes = await _bluetoothService.ReadAllMessagesAsync();
                if (mensajes.Count == 0)
                {
                    return;
                }

                await _bluetoothService.InitializeAsync();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Invoke blocks the raising thread until the label shows the new version.
        /// </summary>
        private void OnVersionChanged(string version)
        {
            Dispatcher.Invoke(() =>
            {
                deviceStatusLabel.Content = version;
            });
        }

        /// <summary>
        /// The pit-lane report is the point where the window treats the track as ready. The popup
        /// is hidden and all five feature buttons are enabled.
        /// </summary>
        private void OnPitLaneChanged(string pitLaneInfo)
        {
            Dispatcher.Invoke(() =>
            {
                pitLaneLabel.Content = pitLaneInfo;
                // PitLaneExiste is false exactly when the received text contains that string-table
                // entry, and true otherwise.
                VarGlobal.PitLaneExiste = !pitLaneInfo.Contains(StringTable.CachedString993());
                OcultarPopup();
                SetFeatureButtonsEnabled(true, true, true, true, true);
            });
        }

        /// <summary>
        /// An open popup only gets its message changed; with no popup, a new one is shown carrying
        /// this message.
        /// </summary>
        private async void OnEstadoConexionCambiado(object? sender, string mensaje)
        {
            await Dispatcher.InvokeAsync(() =>
            {
                if (PopupManager.IsVisible(this))
                {
                    PopupManager.UpdatePopup(this, mensaje, null, null, null, null, null, null, null, null, null, null, null, null);
                    return;
                }

                PopupManager.ShowWithOptions(this, mensaje, true, false, 0, StringTable.CachedString994(), null, false,
                    StringTable.CachedString995(), null, null, null, null, null);
            });
        }

        /// <summary>
        /// Runs the whole error handling synchronously on the UI thread.
        /// </summary>
        private void OnErrorConexion(object? sender, string errorMessage)
        {
            Dispatcher.Invoke(ManejarErrorConexion);
        }

        /// <summary>
        /// After a user cancel the popup is just hidden, so the disconnect the cancel triggers
        /// raises no error dialog. Otherwise the state is reset, the error list is shown and the
        /// connection is closed.
        /// </summary>
        private void ManejarErrorConexion()
        {
            if (_conexionCancelada)
            {
                PopupManager.Hide(this);
                return;
            }

            PopupManager.Hide(this);
            _inicialized = false;
            ActualizarImagenConectar(false);
            CustomMessageBox.ShowValidationErrors(new[]
            {
                StringTable.CachedString280(),
                StringTable.CachedString306(),
                StringTable.CachedString275(),
                StringTable.CachedString276(),
                StringTable.CachedString307(),
                StringTable.CachedString278()
            }, StringTable.CachedString282());
            // Desconectar also logs the disconnect and recomputes both button states.
            Desconectar();
        }

        /// <summary>
        /// Shows progress as the length of the received data, only while a popup is open; without
        /// one the event changes nothing.
        /// </summary>
        private void OnDatosRecibidosActualizados(object? sender, int longitudString)
        {
            Dispatcher.Invoke(() =>
            {
                if (PopupManager.IsVisible(this))
                {
                    string mensaje = $"{StringTable.CachedString996()}{longitudString}{StringTable.CachedString997()}";
                    PopupManager.UpdatePopup(this, mensaje, null, null, null, null, null, null, null, null, null, null, null, null);
                }
            });
        }

        /// <summary>
        /// Start of a search only logs. At the end, the popup, if open, reports the count of
        /// foundDevices or a none-found text, then the search flag and both button states are
        /// reset.
        /// </summary>
        private void OnSearchingStateChanged(bool buscando)
        {
            Dispatcher.Invoke(() =>
            {
                if (buscando)
                {
                    vBitacora.Instance.AgregarEntrada(StringTable.CachedString999());
                    return;
                }

                // The count comes from foundDevices, not from observedDevices, which feeds the
                // list view.
                int encontrados = _bluetoothService.foundDevices.Count;
                if (PopupManager.IsVisible(this) && !buscando)
                {
                    if (encontrados > 0)
                    {
                        string mensaje = $"{StringTable.CachedString1000()}{encontrados}{StringTable.CachedString1001()}";
                        PopupManager.UpdatePopup(this, mensaje, null, null, null, null, null, null, null, null, null, null, null, null);
                    }
                    else
                    {
                        PopupManager.UpdatePopup(this, StringTable.CachedString1002(), null, null, null, null, null, null, null, null, null, null, null, null);
                    }
                }

                _searchCancel = false;
                ActualizarEstadoBotones();
                ActualizarImagenBotones();
            });
        }

        #endregion

        #region Imágenes y estado de botones

        /// <summary>
        /// Looks up the image part in the button template by name and loads one of two relative
        /// image resources. A missing template part means no change, and load errors are ignored.
        /// </summary>
        private void ActualizarImagenConectar(bool conectado)
        {
            try
            {
                var imagen = connectButton.Template.FindName(StringTable.CachedString266(), connectButton) as Image;
                if (imagen != null)
                {
                    string archivo = conectado ? StringTable.CachedString268() : StringTable.CachedString267();
                    imagen.Source = new BitmapImage(new Uri(StringTable.CachedString269() + archivo, UriKind.Relative));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Call after ActualizarEstadoBotones, because it reads the IsEnabled values that method
        /// sets; every caller here does so. On the UI thread, Invoke runs the body inline.
        /// </summary>
        private void ActualizarImagenBotones()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Search has three images: scanning and idle when enabled, and a disabled one
                // otherwise.
                if (searchButton.IsEnabled)
                {
                    string imagenBuscar = _bluetoothService.IsSearching
                        ? StringTable.CachedString309()
                        : StringTable.CachedString308();
                    EstablecerImagenBoton(searchButton, imagenBuscar);
                }
                else
                {
                    EstablecerImagenBoton(searchButton, StringTable.CachedString310());
                }

                // The checks run in order: disabled, connected, connecting, then idle. Only the
                // idle case also resets the feature buttons, leaving statistics and membership as
                // the only ones enabled.
                if (!connectButton.IsEnabled)
                {
                    EstablecerImagenBoton(connectButton, StringTable.CachedString311());
                    return;
                }

                if (_bluetoothService.IsConnected)
                {
                    ActualizarImagenConectar(true);
                    return;
                }

                if (_isConnecting)
                {
                    EstablecerImagenBoton(connectButton, StringTable.CachedString311());
                    return;
                }

                ActualizarImagenConectar(false);
                SetFeatureButtonsEnabled(false, false, true, true, false);
            });
        }

        /// <summary>
        /// Builds an absolute image URI from a prefix, the name and a suffix. Template?. keeps a
        /// button without a template from throwing, and load errors are ignored.
        /// </summary>
        private void EstablecerImagenBoton(Button boton, string nombreImagen)
        {
            try
            {
                var imagen = boton.Template?.FindName(StringTable.CachedString270(), boton) as Image;
                if (imagen != null)
                {
                    var bitmap = new BitmapImage(new Uri(StringTable.CachedString271() + nombreImagen + StringTable.CachedString28()));
                    imagen.Source = bitmap;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Search is enabled only when neither connected nor connecting. Connect is enabled while
        /// connected, where it acts as disconnect, disabled while connecting, and otherwise enabled
        /// only when a device is selected.
        /// </summary>
        private void ActualizarEstadoBotones()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (_bluetoothService.IsConnected || _isConnecting)
                {
                    searchButton.IsEnabled = false;
                }
                else
                {
                    searchButton.IsEnabled = true;
                }

                if (_bluetoothService.IsConnected)
                {
                    connectButton.IsEnabled = true;
                    ActualizarImagenConectar(true);
                }
                else if (_isConnecting)
                {
                    connectButton.IsEnabled = false;
                    EstablecerImagenBoton(connectButton, StringTable.CachedString311());
                }
                else
                {
                    connectButton.IsEnabled = _dispositivoSeleccionado != null;
                    if (connectButton.IsEnabled)
                    {
                        ActualizarImagenConectar(false);
                    }
                    else
                    {
                        EstablecerImagenBoton(connectButton, StringTable.CachedString311());
                    }
                }

                // The segments grid is made visible on every refresh.
                tramosGrid.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// Positional flags: (false, false, true, true, false) enables statistics and membership
        /// only.
        /// </summary>
        private void SetFeatureButtonsEnabled(bool mandos, bool carreras, bool estadisticas, bool membresia, bool tramosAdmin)
        {
            mandosButton.IsEnabled = mandos;
            carrerasButton.IsEnabled = carreras;
            statisticsButton.IsEnabled = estadisticas;
            membershipButton.IsEnabled = membresia;
            tramosAdminButton.IsEnabled = tramosAdmin;
        }

        #endregion

        #region Conexión

        /// <summary>
        /// Works as a toggle: with no device it warns, when connected it disconnects, and otherwise
        /// it disables the button, stops any scan and connects. The two labels are reset first on
        /// every path.
        /// </summary>
        private async void BtnConectar_Click(object sender, RoutedEventArgs e)
        {
            deviceStatusLabel.Content = StringTable.CachedString34();
            pitLaneLabel.Content = StringTable.CachedString34();

            if (_dispositivoSeleccionado == null)
            {
                MessageBox.Show(
                    StringTable.CachedString1038(),
                    StringTable.CachedString220(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // Si ya está conectado, el botón desconecta
            if (_bluetoothService.IsConnected)
            {
                Desconectar();
                return;
            }

            connectButton.IsEnabled = false;

            if (_bluetoothService.IsSearching)
            {
                _bluetoothService.StopScan();
                // The half-second pause gives the scan time to stop before the connection attempt.
                await Task.Delay(500);
            }

            await ConectarDispositivoAsync();
        }

        /// <summary>
        /// One attempt per call, with its own cancellation source and popup handlers. The steps
        /// are: connect, check for cancel and failure, mark connected, then wait up to about ten
        /// seconds for EstadoGlobal.EstadoActual to return to its default before treating the
        /// connection as settled.
        /// </summary>
        private async Task ConectarDispositivoAsync()
        {
            // Disposed in finally, and only after the popup handlers that call Cancel on it are
            // removed, so no later popup event reaches a disposed source.
            var cancelacion = new CancellationTokenSource();
            // Set only on the success path. The handlers check it so that a timeout or cancel
            // already on its way after success does nothing.
            bool terminado = false;

            // Referencias para desuscribir después
            EventHandler<PopupEventArgs>? timeoutHandler = null;
            EventHandler<PopupEventArgs>? cancelHandler = null;

            try
            {
                if (_bluetoothService.IsSearching)
                {
                    _bluetoothService.StopScan();
                    await Task.Delay(500);
                }

                // While _isConnecting is true, ActualizarEstadoBotones disables both search
                // and connect and shows the disabled connect image.
                _isConnecting = true;
                _conexionCancelada = false;
                ActualizarEstadoBotones();

                // PopupTimeout is a static PopupManager event raised for any window's popup, so
                // the e.Ventana check limits it to this window. Both handler variables are
                // captured, so either handler can remove both.
                timeoutHandler = (sender, e) =>
                {
                    // Solo manejar el evento si es para este popup
                    if (ReferenceEquals(e.Ventana, this) && !terminado)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            DesuscribirEventosPopup(timeoutHandler, cancelHandler);
                            if (PopupManager.IsVisible(this))
                            {
                                PopupManager.Hide(this);
                            }

                            // On timeout the connection error list is shown before any live link
                            // is torn down.
                            MostrarErrorConexion();

                            if (_isConnecting || _bluetoothService.IsConnected)
                            {
                                Desconectar();
                            }

                            _inicialized = false;
                            ActualizarImagenConectar(false);
                            connectButton.IsEnabled = true;
                        });
                    }
                };

                // The flag is set before Cancel and Desconectar, so the error event raised by the
                // disconnect is reduced to hiding the popup. Cancel makes
                // ConnectDeviceWithTokenAsync end with the OperationCanceledException caught
                // below.
                cancelHandler = (sender, e) =>
                {
                    // Solo manejar el evento si es para este popup
                    if (ReferenceEquals(e.Ventana, this) && !terminado)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            _conexionCancelada = true;
                            cancelacion.Cancel();
                            DesuscribirEventosPopup(timeoutHandler, cancelHandler);

                            if (_isConnecting || _bluetoothService.IsConnected)
                            {
                                Desconectar();
                            }

                            if (PopupManager.IsVisible(this))
                            {
                                PopupManager.Hide(this);
                            }

                            _inicialized = false;
                            ActualizarImagenConectar(false);
                            connectButton.IsEnabled = true;
                            vBitacora.Instance.AgregarEntrada(StringTable.CachedString998());
                        });
                    }
                };

                // Subscribed before the popup is shown, so a timeout or cancel right after it
                // opens is not missed.
                PopupManager.PopupTimeout += timeoutHandler;
                PopupManager.PopupCancelado += cancelHandler;

                PopupManager.ShowWithOptions(
                    this,
                    StringTable.CachedString1009() + _dispositivoSeleccionado?.Nombre + StringTable.CachedString1010(),
                    true,
                    true,
                    12,
                    StringTable.CachedString1011(),
                    null,
                    true,
                    StringTable.CachedString1012(),
                    true,
                    true,
                    null,
                    StringTable.CachedString936(),
                    false);

                bool conectado = false;
                try
                {
                    // Cancellation comes back as an exception, handled just below; a plain failure
                    // comes back as false.
                    conectado = await _bluetoothService.ConnectDeviceWithTokenAsync(_dispositivoSeleccionado, cancelacion.Token);
                }
                catch (OperationCanceledException)
                {
                    DesuscribirEventosPopup(timeoutHandler, cancelHandler);
                    if (PopupManager.IsVisible(this))
                    {
                        PopupManager.Hide(this);
                    }
                    _inicialized = false;
                    ActualizarImagenConectar(false);
                    connectButton.IsEnabled = true;
                    return;
                }

                // Covers a cancel that was requested while the call ended without throwing.
                if (_conexionCancelada || cancelacion.IsCancellationRequested)
                {
                    DesuscribirEventosPopup(timeoutHandler, cancelHandler);
                    if (PopupManager.IsVisible(this))
                    {
                        PopupManager.Hide(this);
                    }
                    return;
                }

                if (!conectado)
                {
                    DesuscribirEventosPopup(timeoutHandler, cancelHandler);
                    if (PopupManager.IsVisible(this))
                    {
                        PopupManager.Hide(this);
                    }
                    MostrarErrorConexionFallida();
                    _inicialized = false;
                    ActualizarImagenConectar(false);
                    connectButton.IsEnabled = true;
                    return;
                }

                // From here on the device is linked, so each later cancel path must call
                // Desconectar, not just hide the popup.
                _inicialized = true;
                ActualizarImagenConectar(true);

                if (cancelacion.IsCancellationRequested)
                {
                    DesuscribirEventosPopup(timeoutHandler, cancelHandler);
                    if (PopupManager.IsVisible(this))
                    {
                        PopupManager.Hide(this);
                    }
                    Desconectar();
                    return;
                }

                // The popup moves to its second message, naming the device, while the wait below
                // runs.
                PopupManager.UpdatePopup(
                    this,
                    StringTable.CachedString1013() + _dispositivoSeleccionado?.Nombre + StringTable.CachedString1010(),
                    null, 10, null, null, null, null, null, null, null, null, null, false);

                if (cancelacion.IsCancellationRequested)
                {
                    DesuscribirEventosPopup(timeoutHandler, cancelHandler);
                    if (PopupManager.IsVisible(this))
                    {
                        PopupManager.Hide(this);
                    }
                    Desconectar();
                    return;
                }

                // Esperar a que el sistema quede en reposo (máximo 100 intentos de 100 ms)
                int intentos = 0;
                // Up to 100 rounds of 100 ms, about ten seconds, with cancellation checked after
                // each delay. When the state is already at its default, the loop is skipped.
                while (EstadoGlobal.EstadoActual != default && intentos < 100)
                {
                    await Task.Delay(100);
                    intentos++;

                    if (cancelacion.IsCancellationRequested)
                    {
                        DesuscribirEventosPopup(timeoutHandler, cancelHandler);
                        if (PopupManager.IsVisible(this))
                        {
                            PopupManager.Hide(this);
                        }
                        Desconectar();
                        return;
                    }
                }

                // Still busy after the wait: the validation list is shown, the service is
                // disconnected directly, and finally recomputes the buttons.
                if (EstadoGlobal.EstadoActual != default)
                {
                    if (PopupManager.IsVisible(this))
                    {
                        PopupManager.Hide(this);
                    }

                    CustomMessageBox.ShowValidationErrors(new[]
                    {
                        StringTable.CachedString1014(),
                        StringTable.CachedString34(),
                        StringTable.CachedString1015(),
                        StringTable.CachedString1016(),
                        StringTable.CachedString1017(),
                        StringTable.CachedString1018(),
                        StringTable.CachedString34(),
                        StringTable.CachedString1019()
                    }, StringTable.CachedString1020());

                    _bluetoothService.Disconnect(true);
                    DesuscribirEventosPopup(timeoutHandler, cancelHandler);
                    _inicialized = false;
                    ActualizarImagenConectar(false);
                    connectButton.IsEnabled = true;
                    return;
                }

                // Success: the popup closes and connect stays enabled, where it now acts as
                // disconnect.
                terminado = true;
                DesuscribirEventosPopup(timeoutHandler, cancelHandler);
                if (PopupManager.IsVisible(this))
                {
                    PopupManager.Hide(this);
                }
                connectButton.IsEnabled = true;
            }
            catch (OperationCanceledException)
            {
                connectButton.IsEnabled = true;
                ActualizarImagenConectar(false);
            }
            catch (Exception ex)
            {
                // Unexpected errors hide the popup and are shown only when the user has not
                // cancelled.
                OcultarPopup();
                if (!_conexionCancelada)
                {
                    MessageBox.Show(
                        StringTable.CachedString1021() + ex.Message,
                        StringTable.CachedString19(),
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
                connectButton.IsEnabled = true;
                ActualizarImagenConectar(false);
            }
            finally
            {
                // Runs on every exit, including each early return and both catch blocks.
                // The popup handlers are removed, _isConnecting is cleared and the button state is
                // recomputed, so the window never stays in the connecting state.
                DesuscribirEventosPopup(timeoutHandler, cancelHandler);
                _isConnecting = false;
                ActualizarEstadoBotones();
                // Dispose comes last, after the handlers that use the source are removed.
                cancelacion.Dispose();
            }
        }

        /// <summary>
        /// Called more than once for the same attempt, for example from a handler and again from
        /// finally. Either argument may be null.
        /// </summary>
        private void DesuscribirEventosPopup(EventHandler<PopupEventArgs>? timeoutHandler, EventHandler<PopupEventArgs>? cancelHandler)
        {
            try
            {
                if (timeoutHandler != null)
                {
                    PopupManager.PopupTimeout -= timeoutHandler;
                }
                if (cancelHandler != null)
                {
                    PopupManager.PopupCancelado -= cancelHandler;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Disconnects, resets the connected image, logs and recomputes both button states. An
        /// exception anywhere stops the remaining steps and is ignored.
        /// </summary>
        private void Desconectar()
        {
            try
            {
                _bluetoothService.Disconnect(true);
                _inicialized = false;
                ActualizarImagenConectar(false);
                vBitacora.Instance.AgregarEntrada(StringTable.CachedString272());
                ActualizarEstadoBotones();
                ActualizarImagenBotones();
            }
            catch (Exception)
            {
            }
        }

        private void ReactivarConexion()
        {
            Dispatcher.Invoke(() =>
            {
                _inicialized = false;
                ActualizarImagenConectar(false);
                connectButton.IsEnabled = true;
                ActualizarEstadoBotones();
                ActualizarImagenBotones();
                vBitacora.Instance.AgregarEntrada(StringTable.CachedString312());
            });
        }

        /// <summary>
        /// Error list shown by the popup timeout handler.
        /// </summary>
        private void MostrarErrorConexion()
        {
            CustomMessageBox.ShowValidationErrors(new[]
            {
                StringTable.CachedString273(),
                StringTable.CachedString274(),
                StringTable.CachedString275(),
                StringTable.CachedString276(),
                StringTable.CachedString277(),
                StringTable.CachedString278()
            }, StringTable.CachedString279());
        }

        /// <summary>
        /// Error list shown when ConnectDeviceWithTokenAsync returns false. It shares its title
        /// with ManejarErrorConexion.
        /// </summary>
        private void MostrarErrorConexionFallida()
        {
            CustomMessageBox.ShowValidationErrors(new[]
            {
                StringTable.CachedString280(),
                StringTable.CachedString281(),
                StringTable.CachedString275(),
                StringTable.CachedString276(),
                StringTable.CachedString277(),
                StringTable.CachedString278()
            }, StringTable.CachedString282());
        }

        /// <summary>
        /// Hides the popup only when one is visible; errors are ignored.
        /// </summary>
        private void OcultarPopup()
        {
            try
            {
                if (PopupManager.IsVisible(this))
                {
                    PopupManager.Hide(this);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Three outcomes: connected with a track name, connected without one, or disconnected. A
        /// null service counts as disconnected.
        /// </summary>
        public string GetConnectionStatusText()
        {
            if (_bluetoothService?.IsConnected ?? false)
            {
                if (!string.IsNullOrEmpty(_bluetoothService.NombrePistaConectada))
                {
                    return StringTable.CachedString302() + _bluetoothService.NombrePistaConectada;
                }
                return StringTable.CachedString303();
            }
            return StringTable.CachedString304();
        }

        #endregion

        #region Búsqueda

        /// <summary>
        /// Toggles the scan: while one is running the click stops it. Otherwise the restart runs on
        /// a thread-pool task, and the button is enabled again when that task ends.
        /// </summary>
        private async void BtnBuscarClick(object sender, RoutedEventArgs e)
        {
            if (_bluetoothService.IsSearching)
            {
                DetenerBusqueda();
                return;
            }

            // Botón deshabilitado durante la búsqueda (evita doble clic)
            searchButton.IsEnabled = false;
            try
            {
                await Task.Run(BuscarReiniciandoAsync);
            }
            finally
            {
                searchButton.IsEnabled = true;
            }
        }

        private async Task BuscarReiniciandoAsync()
        {
            await CerrarPopupBusquedaAsync();
            // Awaiting a DispatcherOperation<Task> yields the inner Task without awaiting it. This
            // returns once IniciarBusquedaAsync reaches its first pending await, while the scan
            // may still be running.
            await Dispatcher.InvokeAsync<Task>(ReiniciarBusquedaAsync);
        }

        private async Task ReiniciarBusquedaAsync()
        {
            await IniciarBusquedaAsync();
        }

        /// <summary>
        /// Runs on the UI thread. It hides any popup, replaces the cancellation source, empties
        /// both device collections, shows the search popup with a cancel callback, and starts the
        /// scan. Cancellation ends quietly; other errors appear in a popup.
        /// </summary>
        private async Task IniciarBusquedaAsync()
        {
            try
            {
                if (PopupManager.IsVisible(this))
                {
                    PopupManager.Hide(this);
                }

                // On the click path CerrarPopupBusquedaAsync has already cancelled this source, so
                // the old scan is stopped before its source is disposed.
                _cancellationTokenSourceBuscando?.Dispose();
                _cancellationTokenSourceBuscando = new CancellationTokenSource();

                _bluetoothService.observedDevices.Clear();
                _bluetoothService.foundDevices.Clear();

                PopupManager.ShowWithOptions(
                    this,
                    StringTable.CachedString1022(),
                    false,
                    true,
                    15,
                    StringTable.CachedString1023(),
                    CancelarBusquedaDesdePopup,
                    true,
                    StringTable.CachedString1024(),
                    true,
                    false,
                    20,
                    StringTable.CachedString936(),
                    true);

                await _bluetoothService.StartScanAsync(_cancellationTokenSourceBuscando.Token);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                PopupManager.ShowWithOptions(this, StringTable.CachedString1025() + ex.Message, true, true, 0,
                    StringTable.CachedString19(), null, false, null, null, null, null, null, null);
            }
        }

        /// <summary>
        /// Runs off the UI thread, so the popup is hidden through the dispatcher. The previous
        /// scan's token is then cancelled, with a 10 ms pause before the restart.
        /// </summary>
        private async Task CerrarPopupBusquedaAsync()
        {
            try
            {
                if (PopupManager.IsVisible(this))
                {
                    await Application.Current.Dispatcher.InvokeAsync(OcultarPopupBusqueda);
                }

                _cancellationTokenSourceBuscando?.Cancel();
                await Task.Delay(10);
            }
            catch (Exception)
            {
            }
        }

        private void OcultarPopupBusqueda()
        {
            PopupManager.Hide(this);
        }

        /// <summary>
        /// Callback handed to the search popup, so its cancel goes through the logging path.
        /// </summary>
        private void CancelarBusquedaDesdePopup()
        {
            CancelarBusqueda();
        }

        /// <summary>
        /// Button path: stops the scan with no extra log entry.
        /// </summary>
        private void DetenerBusqueda()
        {
            try
            {
                DetenerBusquedaInterna();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Popup path: same stop, plus an entry recording the user's cancel.
        /// </summary>
        private void CancelarBusqueda()
        {
            try
            {
                DetenerBusquedaInterna();
                vBitacora.Instance.AgregarEntrada(StringTable.CachedString283());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Cancels the token and stops the scan, hides the popup, recomputes buttons and logs. An
        /// exception stops the remaining steps and is ignored.
        /// </summary>
        private void DetenerBusquedaInterna()
        {
            try
            {
                _cancellationTokenSourceBuscando?.Cancel();
                _bluetoothService.StopScan();
                PopupManager.Hide(this);
                _searchCancel = false;
                ActualizarEstadoBotones();
                vBitacora.Instance.AgregarEntrada(StringTable.CachedString284());
                ActualizarImagenBotones();
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Lista de dispositivos

        /// <summary>
        /// Choosing a device while a scan runs ends the scan first. A null selection, such as after
        /// the list is cleared, leaves _dispositivoSeleccionado unchanged.
        /// </summary>
        private void DevicesListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (devicesListView.SelectedItem != null && _bluetoothService.IsSearching)
            {
                _searchCancel = true;
                DetenerBusquedaInterna();
                vBitacora.Instance.AgregarEntrada(StringTable.CachedString285());
                SeleccionarDispositivo();
                return;
            }

            if (devicesListView.SelectedItem != null)
            {
                SeleccionarDispositivo();
            }
        }

        /// <summary>
        /// If the item is not a DispositivoBluetooth, the cast gives null. Connect is enabled just
        /// below, but ActualizarEstadoBotones then disables it again, because with no device and no
        /// connection the idle rule applies.
        /// </summary>
        private void SeleccionarDispositivo()
        {
            _dispositivoSeleccionado = devicesListView.SelectedItem as DispositivoBluetooth;
            _pistaConectada = _dispositivoSeleccionado;
            connectButton.IsEnabled = true;
            ActualizarImagenConectar(false);
            ActualizarEstadoBotones();
            ActualizarImagenBotones();

            if (_dispositivoSeleccionado != null)
            {
                // Points the segment view model at the chosen track before its length is copied to
                // the global.
                _viewModel.PistaMAC = _dispositivoSeleccionado.MAC;
                // LongitudPistaMetros is recomputed from the view model after PistaMAC changes, in
                // metres, for example 2500 gives 25.
                VarGlobal.LongitudPistaMetros = _viewModel.TotalCentimetros / 100.0;
                CargarUsoPitlane(_dispositivoSeleccionado.MAC);
                vBitacora.Instance.AgregarEntrada(StringTable.CachedString286() + _dispositivoSeleccionado.Nombre + StringTable.CachedString189());
                VarGlobal.PistaNombre = _dispositivoSeleccionado.Nombre;
            }
        }

        /// <summary>
        /// Double-clicking a device opens the rename dialog for it.
        /// </summary>
        private void DevicesListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var dispositivo = devicesListView.SelectedItem as DispositivoBluetooth;
            if (dispositivo != null)
            {
                EditarNombreDispositivo(dispositivo);
            }
        }

        /// <summary>
        /// Changes the in-memory name first, then saves it: an existing track for the MAC is
        /// updated, otherwise a new track is added. If saving fails, the old name is restored.
        /// Cancel or a blank name changes nothing, and the new name is trimmed.
        /// </summary>
        private void EditarNombreDispositivo(DispositivoBluetooth dispositivo)
        {
            try
            {
                var editWindow = new EditWindow(dispositivo.Nombre);
                if (editWindow.ShowDialog() == true && !string.IsNullOrWhiteSpace(editWindow.NuevoNombre))
                {
                    string nombreAnterior = dispositivo.Nombre;
                    string nuevoNombre = editWindow.NuevoNombre.Trim();
                    dispositivo.Nombre = nuevoNombre;

                    // The MAC lookup decides between updating an existing track and adding a new
                    // one.
                    Pista pistaArchivo = _trackStore.FindTrackByMac(dispositivo.MAC);
                    if (pistaArchivo != null)
                    {
                        pistaArchivo.Nombre = nuevoNombre;
                        var updateResult = _trackStore.UpdateTrack(pistaArchivo);

                        if (!updateResult.Success)
                        {
                            MessageBox.Show(StringTable.CachedString287() + updateResult.Message);
                            dispositivo.Nombre = nombreAnterior; // Revertir RAM
                        }
                        else
                        {
                            vBitacora.Instance.AgregarEntrada(
                                $"{StringTable.CachedString288()}{nombreAnterior}{StringTable.CachedString289()}{nuevoNombre}{StringTable.CachedString290()}");
                            RefrescarListaDispositivos();
                            VarGlobal.PistaNombre = _dispositivoSeleccionado.Nombre;
                        }
                    }
                    else
                    {
                        var pistaNueva = new Pista { MAC = dispositivo.MAC, Nombre = nuevoNombre };
                        var addResult = _trackStore.AddTrack(pistaNueva);

                        if (!addResult.Success)
                        {
                            MessageBox.Show(StringTable.CachedString291() + addResult.Message);
                            dispositivo.Nombre = nombreAnterior; // Revertir RAM
                        }
                        else
                        {
                            // After a new track is stored, the pit-lane setting for its MAC is
                            // read again.
                            CargarUsoPitlane(dispositivo.MAC);
                            vBitacora.Instance.AgregarEntrada(StringTable.CachedString292() + nuevoNombre + StringTable.CachedString290());
                            RefrescarListaDispositivos();
                        }
                    }

                    // Sincronizar _pistaConectada si es la misma pista
                    if (_pistaConectada != null && _pistaConectada.MAC == dispositivo.MAC)
                    {
                        _pistaConectada.Nombre = nuevoNombre;
                        CargarUsoPitlane(dispositivo.MAC);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    StringTable.CachedString293() + ex.Message,
                    StringTable.CachedString19(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Setting ItemsSource to null and back makes the list rebuild its rows from the same
        /// collection, so edited names show.
        /// </summary>
        private void RefrescarListaDispositivos()
        {
            var itemsSource = devicesListView.ItemsSource;
            devicesListView.ItemsSource = null;
            devicesListView.ItemsSource = itemsSource;
        }

        /// <summary>
        /// An empty or null MAC is ignored and leaves the current pit-lane setting as it is.
        /// </summary>
        private void CargarUsoPitlane(string mac)
        {
            if (string.IsNullOrEmpty(mac))
            {
                return;
            }

            // _cargandoPitlane is true only while the pit-lane setting is being loaded. A
            // missing pit-lane record counts as false.
            _cargandoPitlane = true;
            Pitlane pitlane = _trackStore.FindPitlaneByMac(mac);
            if (pitlane != null)
            {
                _usarPitlane = pitlane.UsarPista;
            }
            else
            {
                _usarPitlane = false;
            }
            _cargandoPitlane = false;
        }

        #endregion

        #region Manejadores de eventos

        private void MandosCochesPilotosButton_Click(object sender, RoutedEventArgs e)
        {
            AbrirMandosCochesPilotos();
        }

        private void CarrerasButton_Click(object sender, RoutedEventArgs e)
        {
            AbrirCarreras();
        }

        /// <summary>
        /// Opens statistics as a modal dialog centred on this window; errors are shown with their
        /// message.
        /// </summary>
        private void EstadisticasButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new VentanaEstadisticas
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                }.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    StringTable.CachedString294() + ex.Message,
                    StringTable.CachedString19(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CerrarAplicacion();
        }

        /// <summary>
        /// StateChanged only reacts to Normal, so minimizing is kept.
        /// </summary>
        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// A new controls window is built only when none is visible. ShowDialog is modal and
        /// returns after it closes, when the Closed handler clears the field.
        /// </summary>
        private void AbrirMandosCochesPilotos()
        {
            try
            {
                if (ventanaMandosCochesPilotos == null || !ventanaMandosCochesPilotos.IsVisible)
                {
                    ventanaMandosCochesPilotos = new MandosCochesPilotos(_bluetoothService, _vinculosStorageService);
                    ConfigurarYMostrarVentana(ventanaMandosCochesPilotos);
                    ventanaMandosCochesPilotos.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MostrarError(StringTable.CachedString295() + ex.Message);
            }
        }

        /// <summary>
        /// Brings an open races window forward instead of building a second one. The flag stops
        /// re-entry while one is being opened and shown.
        /// </summary>
        private void AbrirCarreras()
        {
            if (_abriendoCarreras)
            {
                return;
            }

            try
            {
                if (ventanaCarreras != null && ventanaCarreras.IsVisible)
                {
                    if (ventanaCarreras.WindowState == WindowState.Minimized)
                    {
                        ventanaCarreras.WindowState = WindowState.Normal;
                    }
                    ventanaCarreras.Activate();
                    ventanaCarreras.Focus();
                    return;
                }

                _abriendoCarreras = true;
                ventanaCarreras = new Carreras(_bluetoothService, _vinculosStorageService);
                ConfigurarYMostrarVentana(ventanaCarreras);
                // Two Closed handlers clear the field: the one from ConfigurarYMostrarVentana, and
                // this one, which also clears _abriendoCarreras.
                ventanaCarreras.Closed += VentanaCarreras_Closed;
                ventanaCarreras.ShowDialog();
            }
            catch (Exception ex)
            {
                MostrarError(StringTable.CachedString296() + ex.Message);
                // On failure both the flag and the field are reset so a later click can try again.
                _abriendoCarreras = false;
                ventanaCarreras = null;
            }
        }

        private void VentanaCarreras_Closed(object? sender, EventArgs e)
        {
            ventanaCarreras = null;
            _abriendoCarreras = false;
        }

        /// <summary>
        /// After the modal admin dialog closes, PistaMAC is assigned the selected device's MAC
        /// again. With no device selected, nothing else happens.
        /// </summary>
        private void TramosAdminButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new TramosAdminWindow { Owner = this }.ShowDialog();
                if (_dispositivoSeleccionado != null && _viewModel != null)
                {
                    _viewModel.PistaMAC = _dispositivoSeleccionado.MAC;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    StringTable.CachedString297() + ex.Message,
                    StringTable.CachedString19(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Configura una ventana hija y limpia su referencia al cerrarse
        /// </summary>
        private void ConfigurarYMostrarVentana(Window window)
        {
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // At close time the closure compares this window with both fields and clears whichever
            // one refers to it.
            window.Closed += (s, e) =>
            {
                if (window == ventanaMandosCochesPilotos)
                {
                    ventanaMandosCochesPilotos = null;
                }
                else if (window == ventanaCarreras)
                {
                    ventanaCarreras = null;
                }
            };
        }

        /// <summary>
        /// Refused while offline. While the dialog is open the button is disabled with a temporary
        /// caption, and once it closes the session is validated again; finally restores the button
        /// on every path.
        /// </summary>
        private async void MembershipButton_Click(object sender, RoutedEventArgs e)
        {
            // No permitir abrir la membresía si no hay conexión
            if (!_dataStore.IsOnline)
            {
                MessageBox.Show(
                    StringTable.CachedString1004(),
                    StringTable.CachedString1005(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            membershipButton.IsEnabled = false;
            membershipButton.Content = StringTable.CachedString1006();

            try
            {
                var vincularWindow = new MembresiaWindow { Owner = this };

                // Suscribirse a actualizaciones en tiempo real
                vincularWindow.InterDataActualizada += OnInterDataActualizada;

                vincularWindow.ShowDialog();

                await _dataStore.ValidateSessionAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    StringTable.CachedString1007() + ex.Message,
                    StringTable.CachedString19(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            finally
            {
                membershipButton.IsEnabled = true;
                membershipButton.Content = StringTable.CachedString1008();
            }
        }

        /// <summary>
        /// Maneja el evento cuando MembresiaWindow se actualiza en tiempo real
        /// </summary>
        private async void OnInterDataActualizada(object? sender, EventArgs e)
        {
            await _dataStore.ValidateSessionAsync();
        }

        /// <summary>
        /// Opens the support target from the string table through the shell.
        /// </summary>
        private void SupportButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(StringTable.CachedString301()) { UseShellExecute = true });
        }

        /// <summary>
        /// Opens the link in the system handler and marks the event handled, so the window does not
        /// navigate itself.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        #endregion

        #region Cierre

        /// <summary>
        /// Only a Yes sets IsClosing and runs the shutdown sequence. If anything throws, the error
        /// is shown and the application shuts down anyway.
        /// </summary>
        private void CerrarAplicacion()
        {
            try
            {
                if (Preguntar(StringTable.CachedString298(), StringTable.CachedString299()))
                {
                    IsClosing = true;
                    FinalizarAplicacion();
                }
            }
            catch (Exception ex)
            {
                MostrarError(StringTable.CachedString300() + ex.Message);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// First pass: segments are saved when a device is selected, the close is cancelled and the
        /// user is asked. With Yes, Shutdown closes the window again and this override runs with
        /// IsClosing true, so base handling proceeds. With No, the window stays open, with its
        /// segments already saved.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Si ya estamos cerrando, permitir el cierre normal sin recursión
            if (IsClosing)
            {
                base.OnClosing(e);
                return;
            }

            // Guardar tramos antes de cerrar
            if (_viewModel != null && _dispositivoSeleccionado != null)
            {
                _viewModel.GuardarTodosLosTramos();
            }

            // The close is cancelled here; whether the application exits is decided in
            // CerrarAplicacion.
            e.Cancel = true;
            CerrarAplicacion();
        }

        /// <summary>
        /// Saves segments, closes child windows and the Bluetooth link, then shuts down. Shutdown
        /// is called in the catch too, so an error during cleanup does not keep the application
        /// running.
        /// </summary>
        private void FinalizarAplicacion()
        {
            try
            {
                // Guardar todos los tramos antes de cerrar
                if (_viewModel != null && _dispositivoSeleccionado != null)
                {
                    _viewModel.GuardarTodosLosTramos();
                }

                CerrarVentanasHijas();
                CerrarConexiones();

                Application.Current.Shutdown();
            }
            catch (Exception)
            {
                // Continuar con el cierre aun si hay error
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Cierra todas las ventanas secundarias
        /// </summary>
        private void CerrarVentanasHijas()
        {
            try
            {
                // Closing each child raises its Closed handlers, which clear the matching field.
                ventanaMandosCochesPilotos?.Close();
                ventanaCarreras?.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Cierra las conexiones Bluetooth
        /// </summary>
        private void CerrarConexiones()
        {
            try
            {
                // Disconnect comes before Dispose, and the null-conditional calls skip both when
                // the service was never built.
                _bluetoothService?.Disconnect(true);
                _bluetoothService?.Dispose();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closes this window's popup and cancels any scan, then detaches from the singleton
        /// session manager so it keeps no handlers pointing at the closed window.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            try
            {
                PopupManager.Close(this);
                _cancellationTokenSourceBuscando?.Cancel();
                _cancellationTokenSourceBuscando?.Dispose();
            }
            catch (Exception)
            {
            }

            base.OnClosed(e);

            // Desuscribirse de eventos del gestor de sesión
            _dataStore.InterDataStatusChanged -= DataStore_InterDataStatusChanged;
            _dataStore.InternetStatusChanged -= DataStore_InternetStatusChanged;
            _dataStore.ModoDemoActivado -= DataStore_ModoDemoActivado;
            _dataStore.ErrorOcurrido -= DataStore_ErrorOcurrido;
            _dataStore.SesionIniciada -= DataStore_SesionIniciada;
            _dataStore.SesionCerrada -= DataStore_SesionCerrada;
        }

        #endregion

        #region Métodos auxiliares

        private void MostrarError(string mensaje)
        {
            MessageBox.Show(mensaje, StringTable.CachedString19(), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void MostrarInformacion(string mensaje, string titulo = "Información")
        {
            MessageBox.Show(mensaje, titulo, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// True only when the user picks Yes.
        /// </summary>
        private bool Preguntar(string mensaje, string titulo = "Confirmar")
        {
            return MessageBox.Show(mensaje, titulo, MessageBoxButton.YesNo, MessageBoxImage.Question)
                   == MessageBoxResult.Yes;
        }

        #endregion

        #region Eventos del DataStore

        /// <summary>
        /// The colour name from the event is compared with three string-table entries in turn, and
        /// any other value gives gray. The active flag is copied to VarGlobal.
        /// </summary>
        private void DataStore_InterDataStatusChanged(object? sender, AppStatusEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                interDataStatusText.Text = e.StatusText;

                Color color;
                string estado = e.StatusColor;
                if (estado == StringTable.CachedString812())
                {
                    color = Colors.LightGreen;
                }
                else if (estado == StringTable.CachedString814())
                {
                    color = Colors.Orange;
                }
                else if (estado == StringTable.CachedString811())
                {
                    color = Colors.Red;
                }
                else
                {
                    color = Colors.Gray;
                }

                interDataIndicator.Fill = new SolidColorBrush(color);
                VarGlobal.IsInterDataActiva = e.IsInterDataActiva;
            });
        }

        /// <summary>
        /// Like the session indicator but with two recognised values; any other value gives gray.
        /// </summary>
        private void DataStore_InternetStatusChanged(object? sender, OnlineStatusEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                internetStatusText.Text = e.StatusText;

                Color color;
                string estado = e.StatusColor;
                if (estado == StringTable.CachedString812())
                {
                    color = Colors.LightGreen;
                }
                else if (estado == StringTable.CachedString811())
                {
                    color = Colors.Red;
                }
                else
                {
                    color = Colors.Gray;
                }

                internetIndicator.Fill = new SolidColorBrush(color);
            });
        }

        /// <summary>
        /// Demo mode replaces the session text with the event message and shows an orange
        /// indicator.
        /// </summary>
        private void DataStore_ModoDemoActivado(object? sender, MessageEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                interDataStatusText.Text = e.Mensaje;
                interDataIndicator.Fill = new SolidColorBrush(Colors.Orange);
            });
        }

        /// <summary>
        /// Session errors appear as a warning box carrying the exception message.
        /// </summary>
        private void DataStore_ErrorOcurrido(object? sender, Exception ex)
        {
            this.Dispatcher.Invoke(() =>
            {
                MessageBox.Show(
                    ex.Message,
                    StringTable.CachedString1003(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            });
        }

        private void DataStore_SesionIniciada(object? sender, UsuarioInterData e)
        {
            this.Dispatcher.Invoke(() =>
            {
            });
        }

        private void DataStore_SesionCerrada(object? sender, EventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
            });
        }

        #endregion
    }
}
