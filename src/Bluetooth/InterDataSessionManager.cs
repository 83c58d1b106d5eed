/*
 * Keeps one shared InterData session for the app. It reads the user record from an encrypted local
 * file, checks it against this machine's hardware id, confirms it with the server when the network
 * monitor reports online, and raises events that describe account and internet status.
 * InitializeAsync must run first: it prepares the hardware id and encryption, starts the network
 * monitor and two timers, then loads the user. After that, a 30-minute timer reloads and
 * revalidates, a 24-hour timer checks expiry, and network changes with forceCheck revalidate. All
 * these paths read and replace the shared _usuarioActual field.
 */
using GalveTec.Common;
using GalveTec.Helpers;
using GalveTec.Models;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace Bluetooth
{
    /// <summary>
    /// Manager que gestiona la sesión InterData
    /// Maneja autenticación, verificación de membresía y eventos
    /// </summary>
    public class InterDataSessionManager : IDisposable
    {
        /// <summary>
        /// Created on first access to Instance; _lock guards that creation.
        /// </summary>
        private static InterDataSessionManager? _instance;
        private static readonly object _lock = new object();

        private readonly AuthApiClient _apiClient;
        private readonly InterDataNetworkMonitor _networkMonitor;
        /// <summary>
        /// The current session; null means no valid login. It is replaced or cleared by loading,
        /// validation, login and logout, which can run from timer threads, network callbacks and UI
        /// calls.
        /// </summary>
        private UsuarioInterData? _usuarioActual;
        private bool _iniciado = false;

        // Timer para verificación diaria
        private System.Timers.Timer? _timerVerificacionDiaria;
        private System.Timers.Timer? _timerSincronizacion;

        // Eventos
        public event EventHandler<AppStatusEventArgs>? InterDataStatusChanged;
        public event EventHandler<OnlineStatusEventArgs>? InternetStatusChanged;
        /// <summary>
        /// Raised for every message passed to NotificarEstadoInterDataAsync, including login
        /// required, invalid session, deleted user and locked account, not only for demo accounts.
        /// </summary>
        public event EventHandler<MessageEventArgs>? ModoDemoActivado;
        public event EventHandler<UsuarioInterData>? SesionIniciada;
        public event EventHandler? SesionCerrada;
        /// <summary>
        /// Raised when encryption setup fails, when InitializeAsync throws, and with
        /// INTERDATA_EXPIRADA from the daily expiry check.
        /// </summary>
        public event EventHandler<Exception>? ErrorOcurrido;

        public static InterDataSessionManager Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists, so later reads cost no
                // locking.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        // The inner check stops a second thread that also saw null before the lock
                        // from creating another instance.
                        if (_instance == null)
                        {
                            _instance = new InterDataSessionManager();
                        }
                    }
                }
                return _instance;
            }
        }

        public UsuarioInterData? UsuarioActual => _usuarioActual;

        /// <summary>
        /// Returns false if the monitor is null.
        /// </summary>
        public bool IsOnline => _networkMonitor?.IsOnline ?? false;

        /// <summary>
        /// Depends only on the server's MembresiaActiva flag copied into the user record, not on
        /// FechaExpira or the remaining days.
        /// </summary>
        public bool IsInterDataActiva => _usuarioActual != null && _usuarioActual.MembresiaActiva;

        /// <summary>
        /// 0 when no user is loaded.
        /// </summary>
        public int DiasRestantes => _usuarioActual?.DiasRestantes() ?? 0;

        #region Constructor e Inicialización

        /// <summary>
        /// Private, so Instance is the only way to get an object. The network subscription is made
        /// here, before InitializeAsync, so network changes can reach OnNetworkStatusChangedAsync
        /// as soon as the singleton exists.
        /// </summary>
        private InterDataSessionManager()
        {
            _apiClient = new AuthApiClient();
            _networkMonitor = InterDataNetworkMonitor.Instance;

            // Suscribirse a eventos de red
            _networkMonitor.NetworkStatusChanged += OnNetworkStatusChangedAsync;
        }

        /// <summary>
        /// Inicializa el sistema InterData
        /// Llamar UNA VEZ al inicio de la aplicación
        /// </summary>
        public async Task<bool> InitializeAsync()
        {
            try
            {
                // Inicializar sistema de encriptación y hardware
                string hardwareId = InterDataHardwareHelper.GetHardwareId();
                // The hardware id must be stored in the config before CargarUsuarioAsync compares
                // it with the saved record and before any API call passes
                // InterDataConfig.HardwareId.
                InterDataConfig.InitializeHardwareId(hardwareId);
                
                // If encryption cannot be set up, the method stops here: the network monitor,
                // timers and user load never start.
                if (!InterDataEncryptionHelper.Initialize(hardwareId))
                {
                    ErrorOcurrido?.Invoke(this, 
                        new Exception("No se pudo inicializar el sistema de encriptación"));
                    return false;
                }

                // Iniciar monitoreo de red
                await _networkMonitor.StartAsync();

                // Configurar timers
                ConfigurarTimers();

                // Cargar usuario y verificar
                await CargarUsuarioAsync();

                // Set only after the user has been loaded without an exception.
                _iniciado = true;

                // Notificar estado inicial
                NotificarEstadoInternet();

                return true;
            }
            catch (Exception ex)
            {
                // Failures are reported through the event rather than thrown; the caller only sees
                // false.
                ErrorOcurrido?.Invoke(this, ex);
                return false;
            }
        }

        /// <summary>
        /// Configura los timers para verificaciones automáticas
        /// </summary>
        private void ConfigurarTimers()
        {
            // Timer de verificación diaria - cada 24 horas
            _timerVerificacionDiaria = new System.Timers.Timer(24 * 60 * 60 * 1000);
            // System.Timers.Timer raises Elapsed on a thread-pool thread and repeats by default;
            // 24 * 60 * 60 * 1000 = 86,400,000 ms.
            _timerVerificacionDiaria.Elapsed += TimerVerificacionDiaria_Elapsed;
            _timerVerificacionDiaria.Start();

            // Timer de sincronización - cada 30 minutos
            _timerSincronizacion = new System.Timers.Timer(30 * 60 * 1000);
            // 30 * 60 * 1000 = 1,800,000 ms, so the saved user is reloaded and revalidated every
            // half hour.
            _timerSincronizacion.Elapsed += TimerSincronizacion_Elapsed;
            _timerSincronizacion.Start();
        }
        #endregion

        #region Gestión de Usuario

        /// <summary>
        /// Carga el usuario guardado localmente y verifica con el servidor
        /// </summary>
        private async Task CargarUsuarioAsync()
        {
            // Load order: file exists, decrypts, has an Email, matches this hardware id; then it
            // is validated online or shown from the cached record offline. Every failed check
            // deletes the file and clears the user.
            string filePath = InterDataConfig.USUARIO_FILE_PATH;

            if (!File.Exists(filePath))
            {
                await NotificarEstadoInterDataAsync(InterDataConstants.LOGIN_REQUERIDO);
                return;
            }

            // Deserializar desde archivo encriptado
            try
            {
                // If this throws, the catch below deletes the unreadable file, so the next start
                // asks for login instead of failing again.
                _usuarioActual = await InterDataEncryptionHelper.DecryptAndLoadAsync<UsuarioInterData>(filePath);
            }
            catch (Exception ex)
            {
                // Archivo corrupto o no encriptado - eliminar y pedir login
                System.Diagnostics.Debug.WriteLine($"⚠️ Error decrypting user: {ex.Message}");
                InterDataEncryptionHelper.SecureDelete(filePath);
                _usuarioActual = null;
                await NotificarEstadoInterDataAsync(InterDataConstants.LOGIN_REQUERIDO);
                return;
            }

            // A record without an Email cannot be validated, so it is handled like a missing file.
            if (_usuarioActual == null || string.IsNullOrEmpty(_usuarioActual.Email))
            {
                InterDataEncryptionHelper.SecureDelete(filePath);
                _usuarioActual = null;
                await NotificarEstadoInterDataAsync(InterDataConstants.LOGIN_REQUERIDO);
                return;
            }

            // Validar que el HardwareId coincida
            if (_usuarioActual.HardwareId != InterDataConfig.HardwareId)
            {
                // A record saved on another machine is deleted and reported as USUARIO_ELIMINADO
                // instead of LOGIN_REQUERIDO.
                InterDataEncryptionHelper.SecureDelete(filePath);
                _usuarioActual = null;
                await NotificarEstadoInterDataAsync(InterDataConstants.USUARIO_ELIMINADO);
                return;
            }

            // Verificar con servidor si hay conexión
            if (_networkMonitor.IsOnline)
            {
                await ValidateSessionAsync();
            }
            else
            {
                // Offline, the cached record is trusted as is and only the status display is
                // refreshed.
                await RefrescarEstadoCuentaAsync();
            }
        }

        /// <summary>
        /// Vuelve a leer el usuario guardado localmente y lo verifica con el servidor
        /// </summary>
        private async Task RecargarUsuarioAsync()
        {
            // Internet status is reported first so the UI shows connectivity even if the user
            // checks below stop early.
            NotificarEstadoInternet();

            string filePath = InterDataConfig.USUARIO_FILE_PATH;

            if (!File.Exists(filePath))
            {
                _usuarioActual = null;
                await NotificarEstadoInterDataAsync(InterDataConstants.LOGIN_REQUERIDO);
                return;
            }

            try
            {
                _usuarioActual = await InterDataEncryptionHelper.DecryptAndLoadAsync<UsuarioInterData>(filePath);

                // Unlike CargarUsuarioAsync, this path deletes no file, and a record without an
                // Email stays in _usuarioActual.
                if (_usuarioActual == null || string.IsNullOrEmpty(_usuarioActual.Email))
                {
                    await NotificarEstadoInterDataAsync(InterDataConstants.LOGIN_REQUERIDO);
                    return;
                }

                if (_usuarioActual.HardwareId != InterDataConfig.HardwareId)
                {
                    // The mismatched record is dropped from memory but stays on disk, so every
                    // 30-minute run reaches this branch again.
                    _usuarioActual = null;
                    await NotificarEstadoInterDataAsync(InterDataConstants.USUARIO_ELIMINADO);
                    return;
                }

                if (_networkMonitor.IsOnline)
                {
                    await ValidateSessionAsync();
                }
                else
                {
                    await RefrescarEstadoCuentaAsync();
                }
            }
            catch (Exception)
            {
                // If DecryptAndLoadAsync throws, the assignment never happens and _usuarioActual
                // keeps its previous value while login required is still shown.
                await NotificarEstadoInterDataAsync(InterDataConstants.LOGIN_REQUERIDO);
            }
        }

        /// <summary>
        /// Verifica el usuario con el servidor
        /// </summary>
        public async Task<bool> ValidateSessionAsync()
        {
            // Returns false without raising any status event when offline or when no user with an
            // Email is loaded.
            if (!_networkMonitor.IsOnline)
                return false;

            if (_usuarioActual == null || string.IsNullOrEmpty(_usuarioActual.Email))
                return false;

            try
            {
                LoginResponse? verificacion;

                // A stored session token takes precedence; the saved password is used only when
                // there is no token.
                if (!string.IsNullOrEmpty(_usuarioActual.SessionToken))
                {
                    verificacion = await _apiClient.LoginWithReauthAsync(
                        _usuarioActual.SessionToken,
                        _usuarioActual.Email,
                        InterDataConfig.HardwareId
                    );

                    // Si requiere reautenticación
                    if (verificacion != null && verificacion.ReauthRequired)
                    {
                        // The server rejected the token and asked for a new login, so the saved
                        // record is removed and the session is marked invalid.
                        InterDataEncryptionHelper.SecureDelete(InterDataConfig.USUARIO_FILE_PATH);
                        _usuarioActual = null;
                        await NotificarEstadoInterDataAsync(InterDataConstants.SESION_INVALIDA);
                        return false;
                    }
                }
                else if (!string.IsNullOrEmpty(_usuarioActual.Password))
                {
                    // Sin token de sesión: login con las credenciales guardadas
                    verificacion = await _apiClient.LoginAsync(
                        _usuarioActual.Email,
                        _usuarioActual.Password,
                        InterDataConfig.HardwareId
                    );
                }
                else
                {
                    // With neither token nor password there is nothing to validate with, so the
                    // record is dropped.
                    InterDataEncryptionHelper.SecureDelete(InterDataConfig.USUARIO_FILE_PATH);
                    _usuarioActual = null;
                    await NotificarEstadoInterDataAsync(InterDataConstants.SESION_INVALIDA);
                    return false;
                }

                if (verificacion != null && verificacion.Success)
                {
                    // The server response overwrites the local fields before the expiry rule below
                    // is applied.
                    _usuarioActual.ActualizarDesdeServidor(verificacion);

                    // Sin InterData activa en servidor: limpiar fecha de expiración
                    if (string.IsNullOrEmpty(verificacion.FechaExpira) || verificacion.DiasRestantes == 0)
                    {
                        // Clearing the date sends NotificarEstadoInterData to the demo branch.
                        // Example: the server returns a FechaExpira but DiasRestantes 0, the date
                        // is cleared, and the status becomes CUENTA_DEMO instead of expired.
                        _usuarioActual.FechaExpira = null;
                        _usuarioActual.DiasRestantesServidor = 0;
                    }

                    // The updated record is saved before notifying, so the file matches what the
                    // UI shows.
                    await InterDataEncryptionHelper.EncryptAndSaveAsync(_usuarioActual, InterDataConfig.USUARIO_FILE_PATH);
                    NotificarEstadoInterData();
                    return true;
                }

                // Locked is checked only when Success is false.
                if (verificacion != null && verificacion.Locked)
                {
                    InterDataEncryptionHelper.SecureDelete(InterDataConfig.USUARIO_FILE_PATH);
                    _usuarioActual = null;
                    // The server message is appended directly to the CUENTA_BLOQUEADA text.
                    await NotificarEstadoInterDataAsync(InterDataConstants.CUENTA_BLOQUEADA + verificacion.Message);
                    return false;
                }

                // Any other failure, including a null response, keeps the file and the user and
                // redisplays the cached state.
                await RefrescarEstadoCuentaAsync();
                return false;
            }
            catch (Exception)
            {
                // Network or server exceptions are treated like an ordinary failure: the cached
                // session stays.
                await RefrescarEstadoCuentaAsync();
                return false;
            }
        }

        /// <summary>
        /// Refresca el estado de la cuenta en la interfaz
        /// </summary>
        private async Task RefrescarEstadoCuentaAsync()
        {
            // Raises the status event on the UI thread, which matters when this runs from a timer
            // or network callback.
            await Application.Current.Dispatcher.InvokeAsync(() => NotificarEstadoInterData());
        }

        /// <summary>
        /// Comprueba si la InterData ha expirado y lo notifica
        /// </summary>
        private async Task VerificarExpiracionAsync()
        {
            // Revalidation runs first so the expiry check below uses fresh server data when
            // online.
            if (_networkMonitor.IsOnline && _usuarioActual != null && !string.IsNullOrEmpty(_usuarioActual.Email))
            {
                await ValidateSessionAsync();
            }

            // Requires a FechaExpira, so demo accounts with no date never raise the expiry error.
            // Example: a dated account whose DiasRestantes() returns 0 raises ErrorOcurrido with
            // INTERDATA_EXPIRADA once per daily tick.
            if (_usuarioActual != null && _usuarioActual.DiasRestantes() <= 0 && !string.IsNullOrEmpty(_usuarioActual.FechaExpira))
            {
                await Application.Current.Dispatcher.InvokeAsync(() =>
                    ErrorOcurrido?.Invoke(this, new Exception(InterDataConstants.INTERDATA_EXPIRADA)));
            }
        }

        #endregion

        #region Métodos Públicos - Autenticación

        /// <summary>
        /// Hace login con email y password
        /// </summary>
        public async Task<(bool success, string message)> LoginAsync(string email, string password)
        {
            // Returns SIN_CONEXION without calling the server.
            if (!_networkMonitor.IsOnline)
                return (false, InterDataConstants.SIN_CONEXION);

            try
            {
                var response = await _apiClient.LoginAsync(email, password, InterDataConfig.HardwareId);

                // Here Locked is checked before Success, so a locked account always gets the
                // CUENTA_BLOQUEADA message.
                if (response != null && response.Locked)
                {
                    return (false, InterDataConstants.CUENTA_BLOQUEADA + response.Message);
                }

                if (response == null || !response.Success)
                {
                    // The server's message is preferred; LOGIN_FALLIDO is used only when there is
                    // no response or no message.
                    return (false, response?.Message ?? InterDataConstants.LOGIN_FALLIDO);
                }

                // Crear usuario local
                _usuarioActual = new UsuarioInterData
                {
                    Email = email,
                    Password = password, // Se guarda en el archivo encriptado
                    HardwareId = InterDataConfig.HardwareId,
                    InterDataTipo = response.InterDataTipo ?? "Básico",
                    FechaExpira = response.FechaExpira,
                    Estado = response.EstadoInterData,
                    NombreComputadora = response.NombreComputadora ?? Environment.MachineName,
                    UltimaConsulta = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    UltimaVerificacionOnline = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    UltimaVerificacionExitosa = true,
                    ModoOfflineActivo = false,
                    SessionToken = response.SessionToken,
                    MembresiaActiva = response.MembresiaActiva
                };

                // Guardar con encriptación
                await InterDataEncryptionHelper.EncryptAndSaveAsync(_usuarioActual, InterDataConfig.USUARIO_FILE_PATH);

                // Notificar eventos
                SesionIniciada?.Invoke(this, _usuarioActual);
                // SesionIniciada is raised before the status event, both on the caller's thread.
                NotificarEstadoInterData();

                return (true, response.Message);
            }
            catch (Exception ex)
            {
                // Exceptions become a failed result with their message, so callers never need a
                // try block.
                return (false, "Error de conexión: " + ex.Message);
            }
        }

        /// <summary>
        /// Cierra la sesión del usuario actual
        /// </summary>
        public async Task<bool> LogoutAsync()
        {
            // Logout is local only: no server call is made.
            try
            {
                // Eliminar archivo encriptado de forma segura
                InterDataEncryptionHelper.SecureDelete(InterDataConfig.USUARIO_FILE_PATH);

                _usuarioActual = null;

                await NotificarEstadoInterDataAsync(InterDataConstants.LOGIN_REQUERIDO);

                // SesionCerrada follows the LOGIN_REQUERIDO status, so listeners see the cleared
                // state first.
                SesionCerrada?.Invoke(this, EventArgs.Empty);
                return true;
            }
            catch (Exception)
            {
                // Reached only if SecureDelete or the status notification throws.
                return false;
            }
        }

        /// <summary>
        /// Obtiene un token de sesión con las credenciales guardadas
        /// </summary>
        public async Task<string?> GetSessionTokenAsync()
        {
            // Returns null without a server call when there is no user or no saved password, since
            // the token is always requested with both.
            if (_usuarioActual == null || string.IsNullOrEmpty(_usuarioActual.Email))
                return null;

            // Sin password guardado no se puede regenerar el token
            if (string.IsNullOrEmpty(_usuarioActual.Password))
                return null;

            // Exceptions from ValidateLicenseAsync are not caught here and reach the caller.
            return await _apiClient.ValidateLicenseAsync(
                _usuarioActual.Email,
                _usuarioActual.Password,
                InterDataConfig.HardwareId
            );
        }

        /// <summary>
        /// Dirección base del portal InterData (registro y recuperación de contraseña)
        /// </summary>
        public string GetDefaultStatusText()
        {
            // Returns the configured API base address unchanged.
            return InterDataConfig.ApiBaseUrl;
        }

        #endregion

        #region Métodos Privados - Helpers

        /// <summary>
        /// Raised by the network monitor; forceCheck decides whether the change also triggers a
        /// server validation.
        /// </summary>
        private async Task OnNetworkStatusChangedAsync(bool forceCheck)
        {
            // Notificar cambio de estado de internet
            await Application.Current.Dispatcher.InvokeAsync(() => NotificarEstadoInternet());

            // Validation runs only for a loaded user with an Email.
            if (forceCheck && _usuarioActual != null && !string.IsNullOrEmpty(_usuarioActual.Email))
            {
                await ValidateSessionAsync();
            }
        }

        /// <summary>
        /// Errors are caught and written to debug output because an exception escaping an async
        /// void handler would be rethrown on the thread pool and could end the process.
        /// </summary>
        private async void TimerVerificacionDiaria_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                await VerificarExpiracionAsync();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error verificación: {ex.Message}");
            }
        }

        /// <summary>
        /// Same catch-all as the daily handler, for the 30-minute reload.
        /// </summary>
        private async void TimerSincronizacion_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                await RecargarUsuarioAsync();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error sincronización: {ex.Message}");
            }
        }

        /// <summary>
        /// Each message raises ModoDemoActivado and also becomes the status text, always in the
        /// offline color and without days or account type.
        /// </summary>
        private async Task NotificarEstadoInterDataAsync(string mensaje)
        {
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                ModoDemoActivado?.Invoke(this, new MessageEventArgs
                {
                    Mensaje = mensaje
                });

                EmitirEstadoInterData(mensaje, InterDataConstants.COLOR_OFFLINE);
            });
        }

        /// <summary>
        /// Builds text and color from the monitor's IsOnline, choosing the online or offline
        /// constants.
        /// </summary>
        private void NotificarEstadoInternet()
        {
            var args = new OnlineStatusEventArgs
            {
                IsOnline = _networkMonitor.IsOnline,
                StatusText = _networkMonitor.IsOnline ? InterDataConstants.INTERNET_ONLINE : InterDataConstants.INTERNET_OFFLINE,
                StatusColor = _networkMonitor.IsOnline ? InterDataConstants.COLOR_ONLINE : InterDataConstants.COLOR_OFFLINE
            };

            InternetStatusChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Chooses one of four states: no user gives login required; a date with days &gt; 0 gives
        /// active; a date with days &lt;= 0 gives expired; no date gives demo. Example: a dated
        /// user whose DiasRestantes() returns 3 shows "● INTERDATA - ◷ 3 Meses" in the online
        /// color.
        /// </summary>
        private void NotificarEstadoInterData()
        {
            if (_usuarioActual == null)
            {
                EmitirEstadoInterData(InterDataConstants.LOGIN_REQUERIDO, InterDataConstants.COLOR_OFFLINE);
                return;
            }

            int diasRestantes = _usuarioActual.DiasRestantes();
            bool hasDate = !string.IsNullOrEmpty(_usuarioActual.FechaExpira);

            if (hasDate && diasRestantes > 0)
            {
                // InterData activa - días disponibles
                EmitirEstadoInterData(
                    $"● INTERDATA - ◷ {diasRestantes} Meses",
                    InterDataConstants.COLOR_ONLINE,
                    diasRestantes,
                    _usuarioActual.InterDataTipo);
                return;
            }

            if (hasDate && diasRestantes <= 0)
            {
                // InterData expirada - sin días
                EmitirEstadoInterData(
                    InterDataConstants.INTERDATA_EXPIRADA,
                    InterDataConstants.COLOR_OFFLINE,
                    0,
                    _usuarioActual.InterDataTipo);
                return;
            }

            // Usuario sin fecha de expiración = Modo DEMO
            EmitirEstadoInterData(
                InterDataConstants.CUENTA_DEMO,
                InterDataConstants.COLOR_OFFLINE,
                0,
                _usuarioActual.InterDataTipo);
        }

        /// <summary>
        /// Every status event also carries IsOnline and IsInterDataActiva as read at the moment it
        /// is raised, so listeners get connectivity and membership with each update.
        /// </summary>
        private void EmitirEstadoInterData(string statusText, string statusColor, int? diasRestantes = null, string? interDataTipo = null)
        {
            InterDataStatusChanged?.Invoke(this, new AppStatusEventArgs
            {
                StatusText = statusText,
                StatusColor = statusColor,
                DiasRestantes = diasRestantes,
                InterDataTipo = interDataTipo,
                IsOnline = _networkMonitor.IsOnline,
                IsInterDataActiva = IsInterDataActiva
            });
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Stops both timers before disposing them so no further ticks start, then releases the API
        /// client.
        /// </summary>
        public void Dispose()
        {
            _timerVerificacionDiaria?.Stop();
            _timerVerificacionDiaria?.Dispose();
            _timerSincronizacion?.Stop();
            _timerSincronizacion?.Dispose();
            _apiClient?.Dispose();

            if (_networkMonitor != null)
            {
                // The network monitor is a shared singleton, so unsubscribing removes its
                // reference to this manager and stops later network changes from calling back into
                // a disposed object.
                _networkMonitor.NetworkStatusChanged -= OnNetworkStatusChangedAsync;
            }
        }

        #endregion
    }
}
