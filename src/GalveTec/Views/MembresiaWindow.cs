using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Bluetooth;
using GalveTec.Models;

namespace GalveTec.Views;

public partial class MembresiaWindow
{
    public event EventHandler? InterDataActualizada;

    #region Constructor

    public MembresiaWindow()
    {
        InitializeComponent();
        
        // The session manager is a shared singleton that outlives this window. Both subscriptions
        // below must be removed in OnClosed, or the service keeps the closed window alive and
        // keeps calling into it.
        _whatsAppService = InterDataSessionManager.Instance;
        _whatsAppService.InterDataStatusChanged += OnInterDataStatusChanged;
        _whatsAppService.InternetStatusChanged += OnInternetStatusChanged;
        
        // Suscribirse al evento Loaded para cargar el estado inicial
        Loaded += OnWindowLoaded;
        
        // Timer para actualizar el estado periódicamente
        _statusTimer = new Timer(1800000); // 30 minutos
        // System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread, so every
        // UI change reached from this handler must go through the Dispatcher. 1800000 ms is 30 ×
        // 60 × 1000, so the first check runs 30 minutes after the window opens; the Loaded handler
        // covers the initial state.
        _statusTimer.Elapsed += OnStatusTimerElapsed;
        _statusTimer.Start();
    }

    #endregion

    #region Métodos de inicialización

    /// <summary>
    /// Maneja el evento Loaded de la ventana para cargar el estado inicial
    /// </summary>
    private async void OnWindowLoaded(object? sender, RoutedEventArgs e)
    {
        await RefreshAllAsync();
    }

    /// <summary>
    /// Actualiza el banner de conexión y vuelve a cargar la cuenta actual
    /// </summary>
    private async Task RefreshAllAsync()
    {
        // The connectivity banner is refreshed first and synchronously, so it is current before
        // the account panel is rebuilt from the same service state.
        RefreshConnectivityOnUiThread();
        await ReloadAccountAsync();
    }

    /// <summary>
    /// Carga la cuenta actual en el hilo de la UI
    /// </summary>
    private async Task ReloadAccountAsync()
    {
        // InvokeAsync lets this run from service events or timer threads; LoadSavedCredentials
        // touches controls and must execute on the UI thread.
        await Dispatcher.InvokeAsync(LoadSavedCredentials);
    }

    /// <summary>
    /// Carga la cuenta actual del servicio y muestra el panel correspondiente
    /// </summary>
    private void LoadSavedCredentials()
    {
        // Obtener la cuenta desde el servicio (desde memoria)
        UsuarioInterData? user = _whatsAppService.UsuarioActual;
        // Si hay email guardado, mostrar panel de usuario
        if (user is not null && !string.IsNullOrEmpty(user.Email))
        {
            // Mostrar panel de usuario (ocultar login)
            ShowUserPanel();
            
            // Mostrar información del usuario
            RefreshAccountStatus(user);
        }
        else
        {
            // Sin credenciales guardadas, mostrar panel de login
            ShowLoginPanel();
            // Besides hiding the message, this empties the email and password boxes, so a
            // signed-out state never shows the previous credentials.
            HideLoginError();
        }
    }

    #endregion

    #region Métodos de visibilidad de paneles

    /// <summary>
    /// Muestra el panel de login y oculta el panel de usuario
    /// </summary>
    private void ShowLoginPanel()
    {
        loginPanel.Visibility = Visibility.Visible;
        membershipPanel.Visibility = Visibility.Collapsed;
        doneButton.Content = Properties.Resources.MemWindow_btnIniciarSesion_Content;
    }

    /// <summary>
    /// Muestra el panel de usuario y oculta el panel de login
    /// </summary>
    private void ShowUserPanel()
    {
        loginPanel.Visibility = Visibility.Collapsed;
        membershipPanel.Visibility = Visibility.Visible;
        doneButton.Content = Properties.Resources.MemWindow_btnPortalMembresia_Content;
    }

    #endregion

    #region Métodos de actualización de estado

    /// <summary>
    /// Actualiza el status de InterData en esta ventana
    /// </summary>
    private void RefreshAccountStatus(UsuarioInterData? user)
    {
        // The service's active flag decides the branch. Days left are shown only when the
        // membership is active.
        int diasRestantes = _whatsAppService.DiasRestantes;
        
        if (_whatsAppService.IsInterDataActiva)
        {
            string interDataTipo = Properties.Resources.frmBĺoqueo_InterDataActiva;

            // InterData activa - mostrar información detallada en esta ventana
            statusTitleText.Text = $"{Properties.Resources.frmBĺoqueo_VigenciaInterdata}{diasRestantes}{Properties.Resources.frmBĺoqueo_DiasPlural}";
            statusDetailText.Text = interDataTipo;
            
            statusDetailText.Visibility = Visibility.Visible;
            statusBorder.Background = new SolidColorBrush(Colors.LightGreen);
        }
        else if (!string.IsNullOrEmpty(user?.FechaExpira))
        {
            // Recargo venció pero tiene membresía válida
            statusTitleText.Text = Properties.Resources.frmBĺoqueo_VenceRecargo;
            statusDetailText.Text = user?.InterDataTipo;
            statusDetailText.Visibility = Visibility.Visible;
            statusBorder.Background = new SolidColorBrush(Colors.LightCoral);
        }
        else
        {
            // Sin recargo
            statusTitleText.Text = Properties.Resources.frmBĺoqueo_CuentaGrataticaVencida;
            statusDetailText.Text = Properties.Resources.frmBĺoqueo_SinRecargo;
            statusDetailText.Visibility = Visibility.Visible;
            statusBorder.Background = new SolidColorBrush(Color.FromRgb(255, 193, 7));
        }
        
        // Información del usuario
        emailText.Text = Properties.Resources.frmBĺoqueo_UsuarioLabel + user?.Email;
        computerNameText.Text = Properties.Resources.frmBĺoqueo_EquipoLabel + user?.NombreComputadora;
        
        // The details panel starts collapsed in XAML and is shown only once an account has been
        // rendered.
        detailsPanel.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Actualiza el banner de estado de conexión
    /// </summary>
    private void RefreshConnectivityBanner()
    {
        // Both branches set the banner visible; only colours and text differ between online and
        // offline.
        if (_whatsAppService.IsOnline)
        {
            connectionBorder.Background = new SolidColorBrush(Color.FromRgb(232, 245, 233));
            connectionText.Text = Properties.Resources.frmBĺoqueo_statusOnline;
            connectionText.Foreground = new SolidColorBrush(Color.FromRgb(46, 125, 50));
            connectionBorder.Visibility = Visibility.Visible;
        }
        else
        {
            connectionBorder.Background = new SolidColorBrush(Colors.LightGray);
            connectionText.Text = Properties.Resources.frmBĺoqueo_statusOffline;
            connectionText.Foreground = new SolidColorBrush(Colors.Gray);
            connectionBorder.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Actualiza el banner de conexión en el hilo de la UI
    /// </summary>
    private void RefreshConnectivityOnUiThread()
    {
        Dispatcher.Invoke(RefreshConnectivityBanner);
    }

    /// <summary>
    /// Valida la sesión en el servidor si hay conexión y una cuenta, y actualiza el banner de conexión
    /// </summary>
    private async Task RequestSync()
    {
        // Solo validar si hay una cuenta activa
        if (_whatsAppService.IsOnline && _whatsAppService.UsuarioActual is not null)
        {
            // The server is contacted only when online and signed in. The banner is refreshed
            // after the await either way, so a connectivity change during validation is still
            // reflected.
            await _whatsAppService.ValidateSessionAsync();
        }
        
        RefreshConnectivityOnUiThread();
    }

    /// <summary>
    /// Revisa periódicamente el estado de la sesión
    /// </summary>
    private async void OnStatusTimerElapsed(object? sender, ElapsedEventArgs e)
    {
        await RequestSync();
    }

    #endregion
    
    /// <summary>
    /// Limpiar el formulario de login y ocultar el mensaje
    /// </summary>
    private void HideLoginError()
    {
        emailTextBox.Text = string.Empty;
        passwordBox.Clear();
        messageText.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Ocultar el mensaje de login
    /// </summary>
    private void HideLoginMessage()
    {
        messageText.Visibility = Visibility.Collapsed;
    }
    
    /// <summary>
    /// Mostrar el mensaje de login con el texto dado
    /// </summary>
    /// <param name="mensaje"></param>
    /// <param name="isError"></param>
    private void ShowLoginMessage(string mensaje, bool isError)
    {
        messageText.Text = mensaje;
        messageText.Foreground = isError ? new SolidColorBrush(Colors.Red) : new SolidColorBrush(Colors.Green);
        messageText.Visibility = Visibility.Visible;

        // Si NO es un error, ocultar el mensaje después de 3 segundos
        if (!isError)
        {
            // This is a one-shot timer for success messages only. It stops and disposes itself in
            // its handler, and it hides the message through the Dispatcher because Elapsed runs
            // off the UI thread.
            var hideTimer = new Timer(3000);
            hideTimer.Elapsed += (s, e) =>
            {
                Dispatcher.Invoke(HideLoginMessage);
                hideTimer.Stop();
                hideTimer.Dispose();
            };
            hideTimer.Start();
        }
    }
    
    private void OnRegisterClick(object sender, MouseButtonEventArgs e)
    {
        try
        {
            // The link is the service's base text plus a resource suffix, opened with the shell's
            // default handler. Any failure to launch is shown to the user rather than thrown.
            var registerFileName = _whatsAppService.GetDefaultStatusText() + Properties.Resources.frmBĺoqueo_RegisterSuffix;
            Process.Start(new ProcessStartInfo { FileName = registerFileName, UseShellExecute = true });
        }
        catch (Exception ex)
        {
            MessageBox.Show($"{Properties.Resources.frmBĺoqueo_ErrorOpenPortal}{ex.Message}", Properties.Resources.frmBĺoqueo_errorOpenLink, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void OnLoginClick(object sender, MouseButtonEventArgs e)
    {
        try
        {
            // Same base-plus-suffix scheme as the register link, using the forgot-password suffix.
            var forgotYourPassword = _whatsAppService.GetDefaultStatusText() + Properties.Resources.frmBĺoqueo_ForgotYourPasswordSuffix;
            Process.Start(new ProcessStartInfo { FileName = forgotYourPassword, UseShellExecute = true });
        }
        catch (Exception ex)
        {
            MessageBox.Show($"{Properties.Resources.frmBĺoqueo_ErrorOpenPortal}{ex.Message}", Properties.Resources.frmBĺoqueo_errorOpenLink, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async void BtnLogin_Click(object sender, RoutedEventArgs e)
    {
        // Obtener email y contraseña del formulario
        var email = emailTextBox.Text.Trim();
        // The email is trimmed but the password is taken exactly as typed, so surrounding spaces
        // in a password are kept.
        var pass = passwordBox.Password;
        
        if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(pass))
        {
            ShowLoginMessage(Properties.Resources.frmBĺoqueo_FillFields, true);
            return;
        }
        
        // Deshabilitar durante la consulta y cambiar texto para efecto visual de login
        loginButton.IsEnabled = false;
        loginButton.Content = Properties.Resources.frmBĺoqueo_Logging;

        try
        {
            // Intentar login usando el servicio
            var (success, message) = await _whatsAppService.LoginAsync(email, pass);
            
            if (success)
            {
                // Login exitoso - mostrar mensaje
                ShowLoginMessage($"{Properties.Resources.frmBĺoqueo_BienvenidoMessage}{message}", false);
                
                // Esperar un poco para que el usuario vea el mensaje
                await Task.Delay(500);
                
                // Recargar la cuenta
                await ReloadAccountAsync();
            }
            else
            {
                // Login fallido - mensaje específico o genérico de la API
                ShowLoginMessage($"{Properties.Resources.frmBĺoqueo_ErrorLogin}{message}", true);
            }
        }
        catch (Exception ex)
        {
            ShowLoginMessage($"{Properties.Resources.frmBĺoqueo_ErrorOccurred}{ex.Message}", true);
        }
        finally
        {
            // Restaurar botón
            loginButton.IsEnabled = true;
            loginButton.Content = Properties.Resources.frmBĺoqueo_btnIngresar;
        }
    }

    private async void BtnUserPortal_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            UsuarioInterData? user = _whatsAppService.UsuarioActual;
            // Without a signed-in email there is nothing to authenticate the portal with, so the
            // method returns before any network call.
            if (user is null || string.IsNullOrEmpty(user.Email))
            {
                MessageBox.Show(Properties.Resources.frmBĺoqueo_NoUserAccess, Properties.Resources.frmBĺoqueo_NoUserTitle, 
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            
            // Sin conexión no se puede abrir el portal
            if (!_whatsAppService.IsOnline)
            {
                MessageBox.Show(Properties.Resources.frmBĺoqueo_OfflineMembership, Properties.Resources.frmBĺoqueo_OfflineLimitTitle, 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The button is disabled only while the token is fetched. It is restored before the
            // browser launch, and the catch restores it if the fetch throws.
            paymentButton.IsEnabled = false;
            paymentButton.Content = Properties.Resources.MembershipWindow_portalWeb_loading;
            
            // Obtener el token de sesión
            var secretKey = await _whatsAppService.GetSessionTokenAsync();

            paymentButton.IsEnabled = true;
            paymentButton.Content = Properties.Resources.MembershipWindow_portalWeb;
            
            // Abrir el portal con autenticación por URL parameters
            var url = Properties.Resources.frmBĺoqueo_AccessDirect + Uri.EscapeDataString(user.Email) + Properties.Resources.frmBĺoqueo_AccessPassword + secretKey;
            
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }
        catch (Exception ex)
        {
            paymentButton.IsEnabled = true;
            paymentButton.Content = Properties.Resources.MembershipWindow_portalWeb;
            
            MessageBox.Show($"{Properties.Resources.frmBĺoqueo_ErrorOpenPortalPost}{ex.Message}", Properties.Resources.frmBĺoqueo_errorOpenLink, 
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Maneja el evento InterDataStatusChanged del servicio para actualizar la UI
    /// </summary>
    private async void OnInterDataStatusChanged(object? sender, AppStatusEventArgs e)
    {
        // Actualizar este cuadro
        await ReloadAccountAsync();
    }

    /// <summary>
    /// Maneja el cambio de estado de conexión
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnInternetStatusChanged(object? sender, OnlineStatusEventArgs e)
    {
        RefreshConnectivityOnUiThread();
    }

    #region Overrides
    
    /// <summary>
    /// Quitar las suscripciones y liberar el timer al cerrar la ventana
    /// </summary>
    /// <param name="e"></param>
    protected override void OnClosed(EventArgs e)
    {
        // After the base close, the service handlers and the periodic timer are released so no
        // callback reaches a closed window.
        base.OnClosed(e);

        // Quitar las suscripciones a eventos
        _whatsAppService.InterDataStatusChanged -= OnInterDataStatusChanged;
        _whatsAppService.InternetStatusChanged -= OnInternetStatusChanged;

        // Detener y liberar el timer para evitar fugas
        _statusTimer?.Stop();
        _statusTimer?.Dispose();
    }

    #endregion
    
    #region Cerrar Session
    /// <summary>
    /// Método para cerrar la sesión
    /// </summary>
    private async void BtnLogout_Click(object sender, RoutedEventArgs e)
    {
        // Any answer other than Yes, including closing the box, leaves the session untouched.
        if (MessageBox.Show(Properties.Resources.frmBĺoqueo_LogoutConfirm, Properties.Resources.frmBĺoqueo_LogoutTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;

        // Cerrar sesión
        await _whatsAppService.LogoutAsync();

        // Actualizar UI
        await ReloadAccountAsync();
    }
    #endregion

    #region Botón Aceptar y Cancelar
    
    private void BtnAceptar_Click(object sender, RoutedEventArgs e)
    {
        // Avisar si hay una cuenta y cerrar la ventana
        if (_whatsAppService.UsuarioActual is not null)
        {
            // Callers are notified only when an account is present; closing while signed out
            // raises nothing.
            InterDataActualizada?.Invoke(this, EventArgs.Empty);
        }
        
        Close();
    }

    private void BtnCancelar_Click(object sender, RoutedEventArgs e)
    {
        // Cancel clears the typed credentials and closes without raising InterDataActualizada.
        HideLoginError();
        Close();  // Solo cerrar - NO invocar InterDataActualizada
    }

    #endregion
}
