using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Threading;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;
using Buffers;
using Localization;
using GalveTec;
using GalveTec.Common;
using GalveTec.Models;

namespace Bluetooth
{
    /// <summary>
    /// Rest of BluetoothConnection: the constructor and the fields, events and methods that the
    /// other parts read and call.
    /// </summary>
    public partial class BluetoothConnection : IDisposable
    {
        private int bufferLimit = 100;
        private List<int> pendingPositions = new List<int>();
        private List<int> pendingSlots = new List<int>();
        private Queue<int> pendingSlotQueue = new Queue<int>();
        private string lastResponse = string.Empty;
        private DateTime lastActivity = DateTime.MinValue;

        // Trozos recibidos de la característica (los lee ReadLoopAsync)
        private readonly Channel<string> receivedChunks;
        // Líneas completas recibidas (las lee DispatchLoopAsync)
        private readonly Channel<string> receivedLines;
        private CancellationTokenSource readerCancel;
        private CancellationTokenSource dispatchCancel;

        private readonly SemaphoreSlim commandLock = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim commandLock2 = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim commandLock3 = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim queueLock = new SemaphoreSlim(1, 1);
        private readonly Queue<QueuedCommand> pendingCommands = new Queue<QueuedCommand>();
        private EstadoAT connectionState;

        /// <summary>
        /// Pistas encontradas en la búsqueda; MainWindow enlaza su lista a observedDevices.
        /// </summary>
        public readonly List<DispositivoBluetooth> foundDevices = new List<DispositivoBluetooth>();
        public readonly ObservableCollection<DispositivoBluetooth> observedDevices = new ObservableCollection<DispositivoBluetooth>();

        public string NombrePistaConectada { get; private set; } = string.Empty;
        public string MacPistaConectada { get; private set; } = string.Empty;

        /// <summary>
        /// Último listado PARE recibido, ya normalizado por ProcessResponseAsync.
        /// </summary>
        public string CadenaCompletaPARE { get { return lastResponse; } }

        public event Action<int> TiempoRespuestaActualizado;
        public event Action<string> DatosDispositivoRecibidos { add { SubscribeHandler(ref deviceDataHandler, value); } remove { UnsubscribeHandler(ref deviceDataHandler, value); } }
        public event EventHandler<int> DatosRecibidosActualizados { add { SubscribeHandler(ref dataUpdated, value); } remove { UnsubscribeHandler(ref dataUpdated, value); } }
        public event Action<string> OnVersionChanged { add { SubscribeHandler(ref versionChangedHandlers, value); } remove { UnsubscribeHandler(ref versionChangedHandlers, value); } }
        public event Action<string> OnPitLaneChanged { add { SubscribeHandler(ref pitLaneChangedHandlers, value); } remove { UnsubscribeHandler(ref pitLaneChangedHandlers, value); } }
        public event EventHandler<DatosCocheSensor> NotificacionPistaVUEL { add { SubscribeHandler(ref lapSensorHandler, value); } remove { UnsubscribeHandler(ref lapSensorHandler, value); } }
        public event Action<int> NotificacionPistaApagado { add { SubscribeHandler(ref indexHandlers, value); } remove { UnsubscribeHandler(ref indexHandlers, value); } }
        public event Action<int> NotificacionPistaPresento { add { SubscribeHandler(ref levelHandlers, value); } remove { UnsubscribeHandler(ref levelHandlers, value); } }
        public event Action NotificacionPARE_DuplicadosEncontrados { add { SubscribeHandler(ref pareDuplicatesHandler, value); } remove { UnsubscribeHandler(ref pareDuplicatesHandler, value); } }
        public event Action NotificacionPARE_LimpiezaCompletada { add { SubscribeHandler(ref finishHandler, value); } remove { UnsubscribeHandler(ref finishHandler, value); } }

        public BluetoothConnection(MainWindow ventana, TrackDataStore pistas, DataFileStore vinculos) : this(pistas, vinculos)
        {
            mainWindow = ventana;
            dispatcher = ventana.Dispatcher;
            // Los reintentos de reconexión corren en el hilo de la ventana
            retryTimer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher);
            retryTimer.Tick += OnRetryTimerTick;
        }

        // Parte del enlace que no depende de la ventana
        internal BluetoothConnection(TrackDataStore pistas, DataFileStore vinculos)
        {
            trackStore = pistas;
            dataRepository = vinculos;
            receivedChunks = Channel.CreateUnbounded<string>();
            receivedLines = Channel.CreateUnbounded<string>();
            readerCancel = new CancellationTokenSource();
            dispatchCancel = new CancellationTokenSource();
            connectionState = EstadoGlobal.EstadoActual;
            SetStateHandler(connectionState);
        }

        #region Recepción

        // Cada estado junta los mensajes de la pista a su manera
        private void SetStateHandler(EstadoAT estado)
        {
            switch (estado)
            {
                case EstadoAT.PARE:
                case EstadoAT.PARE_Paso2:
                    // El listado PARE llega en varias líneas y termina con la línea de OK
                    currentState = new SanitizingLineBuffer();
                    break;
                case EstadoAT.EMPA_OK:
                    // El mensaje &EMPA llega como bloque
                    currentState = new FramedBuffer();
                    break;
                default:
                    currentState = new LineBuffer();
                    break;
            }
        }

        private void OnCharacteristicValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            try
            {
                DataReader reader = DataReader.FromBuffer(args.CharacteristicValue);
                byte[] datos = new byte[reader.UnconsumedBufferLength];
                reader.ReadBytes(datos);
                string texto = Encoding.UTF8.GetString(datos);
                lastEventTime = DateTime.Now;
                dataUpdated?.Invoke(this, texto.Length);
                receivedChunks.Writer.TryWrite(texto);
            }
            catch (Exception)
            {
            }
        }

        private string NormalizeText(string texto)
        {
            return texto == null ? string.Empty : texto.Trim();
        }

        // Bombeo: lectura de trozos y reparto de líneas. Un bombeo anterior se corta antes.
        private async Task RestartPumpAsync()
        {
            readerCancel.Cancel();
            dispatchCancel.Cancel();
            readerCancel = new CancellationTokenSource();
            dispatchCancel = new CancellationTokenSource();
            await Task.WhenAll(RunReaderAsync(), RunWriterAsync());
        }

        private async Task DispatchLoopAsync(CancellationToken ct)
        {
            try
            {
                await foreach (string linea in receivedLines.Reader.ReadAllAsync(ct))
                {
                    try
                    {
                        await DispatchLineAsync(linea);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception) { }
        }

        // Línea suelta de la pista (al arrancar la conexión o un OK durante el paso 1 del PARE):
        // se muestra como estado de la conexión
        private Task ShowLineAsStatusAsync(string linea)
        {
            initialConnectionPending = false;
            connectionStatusHandlers?.Invoke(this, linea);
            return Task.CompletedTask;
        }

        // VersionSecuencia: la respuesta es la versión; sigue la secuencia del pit lane
        private async Task HandleVersionReplyAsync(string linea)
        {
            versionChangedHandlers?.Invoke(StringTable.gpj() + linea.Trim());
            await StartPitlaneSequenceAsync();
        }

        // PitlaneSecuencia: la respuesta dice si hay pit lane; fin de la secuencia de conexión
        private Task HandlePitLaneReplyAsync(string linea)
        {
            string d = linea.StartsWith(StringTable.fxv()) ? StringTable.gpm() : StringTable.gip();
            pitLaneChangedHandlers?.Invoke(StringTable.gpn() + d);
            EstadoGlobal.EstadoActual = EstadoAT.NADA;
            return Task.CompletedTask;
        }

        // MEMO: la marca de inicio abre el MEMO, la secuencia completa confirma el reset
        private Task HandleMemoLineAsync(string linea)
        {
            bool enSecuencia = notifying;
            if (MatchSequenceEnd(linea.Trim()))
            {
                memoResetOkHandlers?.Invoke();
            }
            else if (!enSecuencia && notifying)
            {
                memoBeginHandlers?.Invoke();
            }
            else
            {
                memoHandlers?.Invoke();
            }
            return Task.CompletedTask;
        }

        // EMPA_SI: la pista acepta el emparejamiento; se espera el mensaje &EMPA
        private Task BeginEmpaBlockAsync(string linea)
        {
            ChunkProcessor.ResetCadenaTemp();
            EstadoGlobal.EstadoActual = EstadoAT.EMPA_OK;
            connectionState = EstadoAT.EMPA_OK;
            SetStateHandler(EstadoAT.EMPA_OK);
            empaBeginHandlers?.Invoke();
            return Task.CompletedTask;
        }

        // EMPA_OK: ChunkProcessor junta el mensaje &EMPA con el coche y el mando
        private async Task CollectEmpaBlockAsync(string linea)
        {
            string empa = ChunkProcessor.CadenaOKEMPA(linea);
            if (ChunkProcessor.EsCadenaEMPACompleta(empa))
            {
                await HandlePairingReplyAsync(empa);
            }
        }

        #endregion

        #region Envío

        // Espera a que se escriba el comando y a la confirmación de su tipo (GASO, REDU, FRENO,
        // LUCES encendidas o apagadas, STOP), todo dentro del plazo
        private async Task<bool> WaitForReplyAsync(string comando, string palabraClave, int timeoutMs)
        {
            ResponseHandler respuesta = new ResponseHandler();
            respuesta.Completion = new TaskCompletionSource<bool>();
            Action<int> gasoHandler = respuesta.OnTick1;
            Action<int> reduHandler = respuesta.OnTick2;
            Action<int> frenoHandler = respuesta.OnTick3;
            Action<int> lucesHandler = respuesta.OnTick4;
            Action<int> stopHandler = respuesta.OnTick5;
            if (palabraClave == StringTable.gah()) NotificacionGASO_OK += gasoHandler;
            else if (palabraClave == StringTable.gai()) NotificacionREDU_OK += reduHandler;
            else if (palabraClave == StringTable.gaj()) NotificacionFRENO_OK += frenoHandler;
            else if (palabraClave == StringTable.gal() || palabraClave == StringTable.gam()) NotificacionLUCES_OK += lucesHandler;
            else if (palabraClave == StringTable.gbe()) NotificacionSTOP_OK += stopHandler;
            try
            {
                Task espera = Task.Delay(timeoutMs);
                if (!await SendWithTimeoutAsync(comando, timeoutMs))
                {
                    return false;
                }
                return await Task.WhenAny(respuesta.Completion.Task, espera) == respuesta.Completion.Task;
            }
            finally
            {
                NotificacionGASO_OK -= gasoHandler;
                NotificacionREDU_OK -= reduHandler;
                NotificacionFRENO_OK -= frenoHandler;
                NotificacionLUCES_OK -= lucesHandler;
                NotificacionSTOP_OK -= stopHandler;
            }
        }

        #endregion

        #region Búsqueda, conexión y reintentos

        public void StopScan()
        {
            try
            {
                scanCancellation?.Cancel();
                advertisementWatcher?.Stop();
            }
            catch (Exception)
            {
            }
        }

        private void RaiseConnectionStatusChanged(StatusMessageEventArgs e)
        {
            UltimoEstadoConexion = e;
            connectionStateChanged?.Invoke(this, e);
        }

        private void OnConnectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            DisconnectWatcher watcher = new DisconnectWatcher();
            watcher.Device = sender;
            watcher.Owner = this;
            // El temporizador de reintentos es de la ventana
            dispatcher.BeginInvoke(new Action(watcher.DisconnectIfNeeded));
        }

        private void ScheduleRetry()
        {
            if (retryPending)
            {
                return;
            }
            retryPending = true;
            retryTimer.Interval = TimeSpan.FromMilliseconds(ComputeRetryDelay(retryCount + 1));
            retryTimer.Start();
        }

        // 1 s, 2 s, 4 s, 8 s, 16 s
        private int ComputeRetryDelay(int intento)
        {
            return 1000 << Math.Min(Math.Max(intento, 1) - 1, 4);
        }

        // Reintento: vuelve a abrir la pista sin perder la cuenta de reintentos
        private async Task<bool> SelectDeviceAsync(DispositivoBluetooth dispositivo)
        {
            int intentos = retryCount;
            ReleaseBluetoothHandles();
            bool conectado = await ConnectDeviceAsync(dispositivo);
            retryCount = intentos;
            return conectado;
        }

        private void ReleaseBluetoothHandles()
        {
            try
            {
                if (characteristic != null)
                {
                    characteristic.ValueChanged -= OnCharacteristicValueChanged;
                }
                if (bluetoothDevice != null)
                {
                    bluetoothDevice.ConnectionStatusChanged -= OnConnectionStatusChanged;
                }
                deviceService?.Dispose();
                bluetoothDevice?.Dispose();
            }
            catch (Exception)
            {
            }
            characteristic = null;
            deviceService = null;
            bluetoothDevice = null;
        }

        /// <summary>
        /// porUsuario is false when the link is dropped after the retries run out; ErrorConexion
        /// then tells the window.
        /// </summary>
        public void Disconnect(bool porUsuario)
        {
            string pista = NombrePistaConectada;
            retryTimer?.Stop();
            retryPending = false;
            retryCount = 0;
            ReleaseBluetoothHandles();
            CloseSession();
            IsConnected = false;
            NombrePistaConectada = string.Empty;
            MacPistaConectada = string.Empty;
            // The status light goes back to how the main window starts: grey, no text
            RaiseConnectionStatusChanged(new StatusMessageEventArgs(string.Empty, Brushes.Gray));
            if (porUsuario)
            {
                selectedDevice = null;
            }
            else
            {
                connectionErrorHandlers?.Invoke(this, pista);
            }
        }

        // Cierra la sesión: esperas, buffer y comandos pendientes
        private void CloseSession()
        {
            try
            {
                connectCancel?.Cancel();
                currentState?.Flush();
                queueLock.Wait();
                try
                {
                    while (pendingCommands.Count > 0)
                    {
                        pendingCommands.Dequeue().Completion.TrySetResult(false);
                    }
                }
                finally
                {
                    queueLock.Release();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Version and pit-lane sequence after connecting; it ends with EstadoAT.NADA.
        /// </summary>
        public Task InitializeAsync()
        {
            return StartVersionSequenceAsync();
        }

        #endregion
    }
}
