/*
 * Runs the window that starts a session with a bridge over an already open bluetooth link. The
 * connect button checks the link, subscribes popup and bridge notification handlers, shows a
 * connecting popup, sets the global state to EMPA_SI and sends an OK command. Bridge notifications
 * then drive the popup. A begin notice shows a popup with a 120 value, a reset notice updates it
 * with a 30 value, and an update notice ends with a 5-value popup whose timeout closes the window
 * with a true result. The cancel, error and close paths send an abort command where the link is up
 * and return the global state to MCP_Listado. The desuscribirSesion field lets a later click or
 * OnClosed detach a session's handlers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Bluetooth;
using Localization;
using GalveTec.Common;
using GalveTec.Controls;

namespace GalveTec
{
    public partial class Vincular : Window
    {
        /// <summary>
        /// Set by the constructor; every send to the bridge and every notification subscription
        /// goes through this link.
        /// </summary>
        private BluetoothConnection? bluetoothLink;
        private DataFileStore? dataRepository;
        private MandosCochesPilotos mandos;
        /// <summary>
        /// Holds the unsubscribe routine of the latest connect click, so the next click can first
        /// detach the previous session's handlers and OnClosed can detach the last one; null when
        /// no session is attached.
        /// </summary>
        private Action? desuscribirSesion;
        /// <summary>
        /// Stores the caller's controls window, data store and link, then registers the embedded
        /// popup control with PopupManager for this window. ButtonVincular registers it again if
        /// PopupManager no longer has it.
        /// </summary>
        public Vincular(MandosCochesPilotos ventanaMandos, DataFileStore dataStore, BluetoothConnection bluetooth)
        {
            InitializeComponent();
            mandos = ventanaMandos;
            dataRepository = dataStore;
            bluetoothLink = bluetooth;

            // Setup del control incrustado de PopupPersonalizado
            PopupManager.Register(this, customPopup);
        }
        /// <summary>
        /// Attaches the window's two empty popup handlers to the global popup events; OnClosed
        /// removes the same pair.
        /// </summary>
        private void PopupTimeoutAccion()
        {
            PopupManager.PopupTimeout += TimeoutPopupActions;
            PopupManager.PopupCerrado += PopupCerradoActions;
        }
        

        /// <summary>
        /// Re-enables both buttons, as HabilitarBotones does. PopupCerrado handlers take a sender
        /// and PopupEventArgs, so the += in PopupTimeoutAccion binds the two-argument overload, not
        /// this one.
        /// </summary>
        private void PopupCerradoActions()
        {
            connectButton.IsEnabled = true;
            cancelButton.IsEnabled = true;
        }
        
        /// <summary>
        /// Returns the input unchanged when it is null, empty or contains either EMPA placeholder.
        /// Otherwise it prepends the prefix for the first placeholder found, checked in the order
        /// PDI, LAP, BOS, CAS, PC. For example, a string holding both the LAP and BOS placeholders
        /// gets only the LAP prefix.
        /// </summary>
        private string ValidadorIPs(string cadena)
        {
            // Validar si está vacía
            if (string.IsNullOrEmpty(cadena))
                return cadena;

            // 0. LLLxxEMPA
            if (cadena.Contains(StringTable.PlaceholderEMPA()))
                return cadena;

            // 0. LLLxxEMPA
            if (cadena.Contains(StringTable.PlaceholderEMPAId()))
                return cadena;

            // 1. Sustituir PDIxx
            if (cadena.Contains(StringTable.PlaceholderPDI()))
                return StringTable.PdiIp() + cadena;

            // 2. Sustituir LAPxx
            if (cadena.Contains(StringTable.PlaceholderLAP()))
                return StringTable.LapIpPrefix() + cadena;

            // 3. Sustituir BOSxx
            if (cadena.Contains(StringTable.PlaceholderBOS()))
                return StringTable.BosIpPrefix() + cadena;

            // 4. Sustituir CASxx
            if (cadena.Contains(StringTable.PlaceholderCAS()))
                return StringTable.CasIpPrefix() + cadena;

            // 5. Sustituir PCxx
            if (cadena.Contains(StringTable.PlaceholderPC()))
                return StringTable.PdiIp() + cadena;

            // The placeholder text is kept in every prefixed result; only a prefix is added in
            // front.
            return cadena; // No es ni PDI, LAP, BOS, CAS, PC
        }
        /// <summary>
        /// Each click builds its own set of closures that share the flags below. The bridge
        /// notification handlers, the popup event handlers and the window's closing all act on
        /// those same flags and delegates.
        /// </summary>
        private async void ButtonVincular(object sender, RoutedEventArgs e)
        {
            if (!PopupManager.HasPopup(this)) PopupManager.Register(this, customPopup);

            // Declared before the local functions so that UnsubscribePopups can capture them; they
            // are assigned just before subscribing.
            EventHandler<PopupEventArgs>? popupTimeoutHandler = null;
            EventHandler<PopupEventArgs>? popupClosedHandler = null;
            Action? empaBeginHandler = null;
            Action? empaResetHandler = null;
            Action? pareUpdateHandler = null;
            // Once isFinished is set, by CloseWithError or ShowAsync, later notifications and
            // popup events from this session do nothing.
            bool isFinished = false;
            // While isOpening is true, OnOwnerPopupClosed ignores close notices caused by
            // OpenPopup replacing the popup.
            bool isOpening = false;

            // Detaches this click's five handlers. Errors are swallowed so that cleanup never
            // stops a closing path partway.
            void UnsubscribePopups()
            {
                try
                {
                    PopupManager.PopupTimeout -= popupTimeoutHandler;
                    PopupManager.PopupCerrado -= popupClosedHandler;
                    if (bluetoothLink != null)
                    {
                        bluetoothLink.NotificacionEMPA_Begin -= empaBeginHandler;
                        bluetoothLink.NotificacionEMPA_Reset -= empaResetHandler;
                        bluetoothLink.NotificacionPARE_Update -= pareUpdateHandler;
                    }
                }
                catch (Exception)
                {
                }
            }

            // Runs when the popup is closed or the begin popup's callback fires. It aborts the
            // bridge, resets the state and hides the popup, but it does not set isFinished or
            // close the window.
            void CloseOwner()
            {
                try
                {
                    if (isFinished) return;
                    UnsubscribePopups();
                    if (bluetoothLink != null && bluetoothLink.IsConnected)
                    {
                        try
                        {
                            // Wait(2000) blocks the caller for at most two seconds; if the send
                            // takes longer it keeps running and the method moves on.
                            bluetoothLink.SendWithTimeoutAsync(StringTable.AbortEMPA(), 0).Wait(2000);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    EstadoGlobal.EstadoActual = EstadoAT.MCP_Listado;
                    if (PopupManager.IsVisible(this)) PopupManager.Hide(this);
                }
                catch (Exception)
                {
                }
            }

            // Sets isFinished before dispatching, so only the first error or update ends the
            // session. The UI work goes through Dispatcher.Invoke so it also runs when called from
            // another thread.
            void CloseWithError(string message)
            {
                void ShowErrorAndClose()
                {
                    UnsubscribePopups();
                    if (bluetoothLink != null && bluetoothLink.IsConnected)
                    {
                        try
                        {
                            bluetoothLink.SendWithTimeoutAsync(StringTable.AbortEMPA(), 0).Wait(2000);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    EstadoGlobal.EstadoActual = EstadoAT.MCP_Listado;
                    if (PopupManager.IsVisible(this)) PopupManager.Hide(this);
                    HandleConnectionError(message);
                    // The state is already MCP_Listado at this point, so Close passes through
                    // OnClosing without the confirmation prompt.
                    DialogResult = false;
                    Close();
                }

                try
                {
                    if (isFinished) return;
                    isFinished = true;
                    Dispatcher.Invoke(new Action(ShowErrorAndClose));
                }
                catch (Exception)
                {
                }
            }

            // Popup events are global to PopupManager; args.Ventana keeps only those raised for
            // this window.
            void OnOwnerPopupTimeout(object? senderPopup, PopupEventArgs args)
            {
                if (args.Ventana != this || isFinished) return;
                CloseWithError(StringTable.PopupTimeoutError());
            }

            void OnOwnerPopupClosed(object? senderPopup, PopupEventArgs args)
            {
                if (args.Ventana != this || isFinished || isOpening) return;
                CloseOwner();
            }

            // Passed as the callback to the begin popup's ShowWithOptions call.
            void OnTimeout()
            {
                if (!isFinished) CloseOwner();
            }

            void OpenPopup()
            {
                try
                {
                    // While this flag is set, close notices for this window are ignored, so
                    // hiding and replacing the current popup does not end the session.
                    isOpening = true;
                    if (PopupManager.IsVisible(this)) PopupManager.Hide(this);
                    PopupManager.ShowWithOptions(this,
                        StringTable.EmpaBeginMessage(),
                        true,
                        true,
                        120,
                        StringTable.EmpaBeginCaption(),
                        OnTimeout,
                        true,
                        "Monitor EMPA Bloqueado",
                        true,
                        true,
                        null,
                        StringTable.PopupActivityText(),
                        true);
                    // Reset on both the normal and the failing path, so a failed show cannot leave
                    // close notices suppressed.
                    isOpening = false;
                }
                catch (Exception)
                {
                    isOpening = false;
                    CloseWithError(StringTable.EmpaBeginError());
                }
            }

            // Handler for the bridge's begin notification; it replaces the popup on the UI thread.
            void ShowOpenPopup()
            {
                if (isFinished) return;
                Dispatcher.Invoke(new Action(OpenPopup));
            }

            // Changes the current popup's message and sets the 30 value, passing null for the
            // remaining options.
            void OpenTimedPopup()
            {
                try
                {
                    PopupManager.UpdatePopup(this,
                        StringTable.EmpaResetMessage(),
                        null,
                        30,
                        null,
                        false,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null);
                }
                catch (Exception)
                {
                }
            }

            // Handler for the bridge's reset notification.
            void ShowTimedPopup()
            {
                if (isFinished) return;
                Dispatcher.Invoke(new Action(OpenTimedPopup));
            }

            // Final step of a session. It unsubscribes first, so the restarted popup's close or
            // timeout cannot reach CloseOwner or the error path. It then sets MCP_Listado so the
            // later Close skips the prompt. After that it attaches a one-shot timeout handler that
            // closes the window with a true result.
            async Task ShowAsyncTask()
            {
                try
                {
                    EventHandler<PopupEventArgs>? timeoutHandler = null;

                    void OnOwnerTimeout(object? s, PopupEventArgs args)
                    {
                        if (args.Ventana == this)
                        {
                            // The handler removes itself through the captured variable, which is
                            // why it is assigned only after it is declared.
                            PopupManager.PopupTimeout -= timeoutHandler;
                            DialogResult = true;
                            Close();
                        }
                    }

                    UnsubscribePopups();
                    PopupManager.Restart(this,
                        StringTable.PareMessage(),
                        true,
                        false,
                        5,
                        StringTable.PareCaption(),
                        null,
                        true,
                        null,
                        true,
                        true,
                        null,
                        StringTable.PareActivityText(),
                        true);
                    EstadoGlobal.EstadoActual = EstadoAT.MCP_Listado;

                    timeoutHandler = OnOwnerTimeout;
                    PopupManager.PopupTimeout += timeoutHandler;
                }
                catch (Exception)
                {
                    // A failure while restarting the popup still closes the window with a true
                    // result.
                    DialogResult = true;
                    Close();
                }
            }

            // Handler for the bridge's update notification. The task that ShowAsyncTask returns
            // from Dispatcher.Invoke is not awaited.
            void ShowAsync()
            {
                if (isFinished) return;
                isFinished = true;
                Dispatcher.Invoke(new Func<Task>(ShowAsyncTask));
            }

            try
            {
                // ============================================================
                // VALIDACION
                // ============================================================
                if (bluetoothLink?.IsConnected != true)
                {
                    // Without a connected link nothing is subscribed or sent; the user only gets a
                    // warning.
                    MessageBox.Show("Falta VINCULAR el Puente EMPA ", StringTable.CachedString220(), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // ============================================================
                // SUSCRIPCION CALLBACKS
                // ============================================================
                popupTimeoutHandler = OnOwnerPopupTimeout;
                popupClosedHandler = OnOwnerPopupClosed;
                empaBeginHandler = ShowOpenPopup;
                empaResetHandler = ShowTimedPopup;
                pareUpdateHandler = ShowAsync;

                // This first call removes nothing new. The previous click's closures are different
                // delegate instances, so only invoking the stored desuscribirSesion detaches them
                // before the new handlers are added.
                UnsubscribePopups();
                desuscribirSesion?.Invoke();
                desuscribirSesion = UnsubscribePopups;
                PopupManager.PopupTimeout += popupTimeoutHandler;
                PopupManager.PopupCerrado += popupClosedHandler;
                bluetoothLink.NotificacionEMPA_Begin += empaBeginHandler;
                bluetoothLink.NotificacionEMPA_Reset += empaResetHandler;
                bluetoothLink.NotificacionPARE_Update += pareUpdateHandler;

                // ============================================================
                // ARRANCAR PUENTE
                // ============================================================
                PopupManager.ShowWithOptions(this,
                    "Estableciendo conexión para el control EMPA...",
                    true,
                    false,
                    5,
                    StringTable.ConnectCaption(),
                    null,
                    true,
                    null,
                    true,
                    true,
                    null,
                    StringTable.PopupActivityText(),
                    true);
                // While the state is EMPA_SI, OnClosing asks for confirmation before letting the
                // window close.
                EstadoGlobal.EstadoActual = EstadoAT.EMPA_SI;

                // A send failure, or any exception above, goes to CloseWithError with the sync
                // error prefix and the exception text.
                await bluetoothLink.SendWithTimeoutAsync(StringTable.CmdOk(), 0);
            }
            catch (Exception ex)
            {
                // ============================================================
                // ERROR SINCRONIZACION
                // ============================================================
                CloseWithError(StringTable.SyncErrorPrefix() + ex.Message);
            }
        }

        // Método auxiliar para mostrar el error de conexión
        private void HandleConnectionError(string userMsgError)
        {
            // Modal error box shown by CloseWithError before the window closes.
            MessageBox.Show(userMsgError, StringTable.CachedString19(), MessageBoxButton.OK, MessageBoxImage.Error);
        }
        // Evento para el Botón Cancelar del Xaml
        private void ButtonCancelar(object sender, RoutedEventArgs e)
        {
            // 1. Verificamos si hay alguna conexión activa ahora mismo
            if (bluetoothLink != null && bluetoothLink.IsConnected)
            {
                // Wait(2000) bounds how long the UI thread blocks on the abort send.
                try
                {
                    // 2. Mandamos la cancelación
                    bluetoothLink.SendWithTimeoutAsync(StringTable.AbortEMPA(), 0).Wait(2000);
                }
                catch (Exception)
                {
                    // Si la conexión ya estaba muerta o dio error al mandar el dato,
                    // no dejamos la interfaz colgada.
                }
            }

            // 3. Independientemente de si el bus estaba vivo o no, cerramos esta ventana pendiente
            EstadoGlobal.EstadoActual = EstadoAT.MCP_Listado;
            // The state was reset just before, so OnClosing lets this close go through without
            // asking.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Empty handler, attached by PopupTimeoutAccion and detached in OnClosed.
        /// </summary>
        private void TimeoutPopupActions(object? sender, PopupEventArgs e)
        {
        }

        private void PopupCerradoActions(object? sender, PopupEventArgs e)
        {
        }

        /// <summary>
        /// Turns off both buttons so a second connect or cancel cannot start while a popup is up.
        /// </summary>
        private void DeshabilitarBotones()
        {
            connectButton.IsEnabled = false;
            cancelButton.IsEnabled = false;
        }

        private void HabilitarBotones()
        {
            connectButton.IsEnabled = true;
            cancelButton.IsEnabled = true;
        }

        /// <summary>
        /// Prompts only while the state is EMPA_SI, that is, after a connect started and before a
        /// path reset it. On Yes it resets the state and sends the abort; on No it cancels the
        /// close.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // --- RECETA "DIÁLOGO VETADO": CONSULTA ÚNICA BLINDADA ---
            if (EstadoGlobal.EstadoActual == EstadoAT.EMPA_SI)
            {
                    // Interceptamos la X del sistema UNA SOLA VEZ sin re-mostrar la ventana en el medio
                if (MessageBox.Show("Cancelar el EMPA?", "Monitor EMPA Bloqueado",
                                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                        // User decided to really close it
                        EstadoGlobal.EstadoActual = EstadoAT.MCP_Listado;
                        // The send is not awaited, so the window closes without waiting for the
                        // bridge.
                        bluetoothLink.SendWithTimeoutAsync(StringTable.AbortEMPA(), 0);

                        EstadoGlobal.EstadoActual = EstadoAT.MCP_Listado;
                }
                else
                {
                    // El usuario dejó de tocarse la cara, cancelamos el cierre
                    e.Cancel = true; 
                }
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// Detaches the window handlers and the last session's handlers, clears desuscribirSesion
        /// so it cannot run twice, and then closes this window's popup in PopupManager.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // Backup removal in case it was closed programmatically
            PopupManager.PopupTimeout -= TimeoutPopupActions;
            PopupManager.PopupCerrado -= PopupCerradoActions;
            desuscribirSesion?.Invoke();
            desuscribirSesion = null;
            PopupManager.Close(this);
            base.OnClosed(e);
        }
    }
}
