/*
 * Runs a modal login dialog that checks both fields are filled, awaits LoginAsync on the shared
 * InterDataSessionManager and closes with DialogResult true after a brief green message. Failures
 * and exceptions show in red in ErrorTextBlock, and the button is restored so the user can retry.
 * Two labels open registration and password-recovery pages in the default browser, building their
 * addresses from the manager's GetDefaultStatusText.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Bluetooth;

namespace GalveTec.Views
{
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Shared instance taken in the constructor; both the login call and the browser addresses
        /// go through it.
        /// </summary>
        private readonly InterDataSessionManager supabaseManager;
        private bool loginExitoso = false;

        public bool LoginExitoso => loginExitoso;

        public LoginWindow()
        {
            InitializeComponent();
            supabaseManager = InterDataSessionManager.Instance;
        }

        private async void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            // The email is trimmed but the password is passed exactly as typed.
            string email = UsernameTextBox.Text.Trim();
            string password = PasswordBox.Password;

            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                MostrarMensaje("Por favor, ingrese email y contraseña", true);
                return;
            }

            // Disabling the button keeps a second click from starting another login while the
            // first is awaited.
            LoginButton.IsEnabled = false;
            LoginButton.Content = "Verificando...";

            try
            {
                var (exitoso, mensaje) = await supabaseManager.LoginAsync(email, password);

                if (exitoso)
                {
                    loginExitoso = true;
                    MostrarMensaje("Login exitoso: " + mensaje, false);
                    // The half-second pause lets the success text show before closing; the finally
                    // block still resets the button afterwards.
                    await Task.Delay(500); // Pausa para que el usuario vea el mensaje
                    this.DialogResult = true;
                    this.Close();
                }
                else
                {
                    MostrarMensaje("Error de login: " + mensaje, true);
                }
            }
            catch (Exception ex)
            {
                MostrarMensaje("Error: " + ex.Message, true);
            }
            finally
            {
                LoginButton.IsEnabled = true;
                LoginButton.Content = "Login";
            }
        }

        /// <summary>
        /// Closing without setting DialogResult makes ShowDialog return false.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            loginExitoso = false;
            this.Close();
        }

        private void MostrarMensaje(string texto, bool esError)
        {
            ErrorTextBlock.Text = texto;
            ErrorTextBlock.Foreground = esError ? 
                new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red) : 
                new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
            ErrorTextBlock.Visibility = Visibility.Visible;

            // Auto-ocultar mensaje después de 3 segundos si no es error
            if (!esError)
            {
                // System.Timers.Timer fires on a thread-pool thread, so the hide is marshalled
                // back through Dispatcher.Invoke, and the timer stops and disposes itself after
                // its single tick. Errors get no timer and stay visible.
                var timer = new System.Timers.Timer(3000);
                timer.Elapsed += (s, e) =>
                {
                    this.Dispatcher.Invoke(() => OcultarMensajeError());
                    timer.Stop();
                    timer.Dispose();
                };
                timer.Start();
            }
        }

        private void OcultarMensajeError()
        {
            ErrorTextBlock.Visibility = Visibility.Collapsed;
        }

        private void LblRegistrarse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The address is GetDefaultStatusText followed by a page path; UseShellExecute is
            // needed so the shell hands it to the default browser.
            try
            {
                // Abrir página de registro en el navegador
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = supabaseManager.GetDefaultStatusText() + "/registrase.php?id=4",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al abrir el navegador: {ex.Message}", 
                               "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void LblOlvidarPassword_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Built the same way as the registration link, only with the recovery page path.
            try
            {
                // Abrir página de recuperación de contraseña en el navegador
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = supabaseManager.GetDefaultStatusText() + "/recuperar_password.php",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al abrir el navegador: {ex.Message}", 
                               "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
