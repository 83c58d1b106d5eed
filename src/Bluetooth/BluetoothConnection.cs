/*
 * Holds the state of one Bluetooth LE link: the advertisement watcher, device, GATT service and
 * characteristic handles, along with connection, search, retry and calibration flags. It exposes
 * that state through read-only properties and many public events. Each property has a private
 * setter, so only this class changes the values. Each event's add and remove accessor goes through
 * SubscribeHandler or UnsubscribeHandler. Those helpers swap the backing delegate field with a
 * compare-and-swap loop, so subscribers can be added or removed from several threads at once
 * without losing an update.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using GalveTec;
using GalveTec.Common;
using GalveTec.Models;

#nullable enable

namespace Bluetooth
{
    public partial class BluetoothConnection : IDisposable
    {
        /// <summary>
        /// Backs IsCalibrating; outside code can read it but only this class can change it.
        /// </summary>
        private bool calibrating;
        private Action<string, int>? calibrationProgressHandlers;
        private Action<int>? calibrationCompletedHandlers;
        private StatusMessageEventArgs lastConnectionState;

        /// <summary>
        /// Assigned by the constructor that takes the window. It has no initialiser, so the part
        /// of the constructor that does not need the window never loads a window type.
        /// </summary>
        private MainWindow mainWindow;

        /// <summary>
        /// The null! initialiser only silences the nullable warning. Reading either field before a
        /// real value is stored still yields null at run time, despite the non-nullable type.
        /// </summary>
        private TrackDataStore trackStore = null!;
        private DataFileStore dataRepository = null!;

        /// <summary>
        /// These follow the usual Windows BLE chain: the watcher finds advertisements, a device is
        /// opened, a GATT service is taken from it, and a characteristic is taken from the service.
        /// They are nullable, so every use must allow for a missing link.
        /// </summary>
        private BluetoothLEAdvertisementWatcher? advertisementWatcher;
        private BluetoothLEDevice? bluetoothDevice;
        private GattDeviceService? deviceService;
        private GattCharacteristic? characteristic;

        private bool searching;
        private bool connected;

        /// <summary>
        /// Backing delegate lists for the events below. Null means no subscriber, so any raise must
        /// check for null or use ?.Invoke.
        /// </summary>
        private Action<bool>? searchStateChanged;
        private EventHandler<StatusMessageEventArgs>? connectionStateChanged;
        private Action? resetBeginHandlers;
        private Action? resetEndHandlers;
        private Action<int, int>? queueProgressHandlers;
        private Action? pareOkHandlers;
        private Action? elimOkHandlers;
        private Action<bool>? empaStep1Handlers;
        private Action<bool>? empaStep2Handlers;
        private Action<bool>? linkingCompletedHandlers;
        private Action<EstadoAT>? sendErrorHandlers;
        private Action? memoHandlers;
        private Action? memoBeginHandlers;
        private Action? memoResetOkHandlers;
        private Action? empaBeginHandlers;
        private Action? empaResetHandlers;
        private Action? pareUpdateHandlers;
        private Action<List<int>>? linkConflictHandlers;
        private Action<int>? gasoOkHandlers;
        private Action<int>? reduOkHandlers;
        private Action<int>? frenoOkHandlers;
        private Action<int>? lucesOkHandlers;
        private Action<int>? stopOkHandlers;
        private EventHandler<string>? connectionStatusHandlers;
        private EventHandler<string>? connectionErrorHandlers;
        private EventHandler<int>? dataUpdated;
        private Action<string>? deviceDataHandler;
        private Action<string>? versionChangedHandlers;
        private Action<string>? pitLaneChangedHandlers;
        private Action<int>? indexHandlers;
        private Action<int>? levelHandlers;
        private EventHandler<DatosCocheSensor>? lapSensorHandler;

        /// <summary>
        /// DispatcherTimer raises Tick on the thread of the dispatcher it was created on.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer retryTimer;

        private bool retryPending = false;

        private GalveTec.Models.DispositivoBluetooth? selectedDevice = null;

        private int retryCount = 0;
        /// <summary>
        /// As a const, 5 is fixed at compile time and is the same for every instance.
        /// </summary>
        private const int maxRetries = 5;

        /// <summary>
        /// Readonly, so it can only be set in a constructor or initialiser and stays the same for
        /// the object's lifetime.
        /// </summary>
        private readonly Dispatcher dispatcher;

        private CancellationTokenSource? connectCancel;

        private bool disposed = false;

        /// <summary>
        /// Same null! pattern as the store fields: non-nullable in type only until a value is
        /// stored.
        /// </summary>
        private ITextChannel currentState = null!;

        private bool notifying = false;
        private bool endSeen = false;

        private bool initialConnectionPending = false;
        private bool awaitingAck = false;
        private int attemptCount = 0;
        private bool calibrationRunning = false;
        private Action? pareDuplicatesHandler;
        private Action? finishHandler;
        private bool ready = false;
        private bool aborted = false;

        private bool cancelled = false;
        private CancellationTokenSource? scanCancellation;

        private DateTime lastEventTime = DateTime.MinValue;
        private bool validated;

        /// <summary>
        /// Starts at 2, unlike the other counters, which start at 0.
        /// </summary>
        private int pendingCount = 2;
        private CancellationTokenSource? delayCancellation = null;
        private bool delaying = false;
        private int delayMs = 0;

        /// <summary>
        /// The private setter lets only this class change the calibration state.
        /// </summary>
        public bool IsCalibrating { get { return calibrating; } private set { calibrating = value; } }
        /// <summary>
        /// Both accessors read and write bufferLimit directly; delayMs is not involved.
        /// </summary>
        public int OptimizedDelay { get { return bufferLimit; } private set { bufferLimit = value; } }

        /// <summary>
        /// Custom accessors replace the default field-like event code, so every add and remove goes
        /// through the atomic helpers below.
        /// </summary>
        public event Action<string, int>? CalibrationProgress { add { SubscribeHandler(ref calibrationProgressHandlers, value); } remove { UnsubscribeHandler(ref calibrationProgressHandlers, value); } }
        public event Action<int>? CalibrationCompleted { add { SubscribeHandler(ref calibrationCompletedHandlers, value); } remove { UnsubscribeHandler(ref calibrationCompletedHandlers, value); } }

        /// <summary>
        /// Public read, private write; it returns whatever lastConnectionState holds, including
        /// before any connection attempt.
        /// </summary>
        public StatusMessageEventArgs UltimoEstadoConexion { get { return lastConnectionState; } private set { lastConnectionState = value; } }

        public bool IsSearching { get { return searching; } private set { searching = value; } }
        public bool IsConnected { get { return connected; } private set { connected = value; } }

        public event Action<bool>? SearchingStateChanged { add { SubscribeHandler(ref searchStateChanged, value); } remove { UnsubscribeHandler(ref searchStateChanged, value); } }
        public event EventHandler<StatusMessageEventArgs>? ConnectionStateChanged { add { SubscribeHandler(ref connectionStateChanged, value); } remove { UnsubscribeHandler(ref connectionStateChanged, value); } }

        public event Action? NotifyResetBegin { add { SubscribeHandler(ref resetBeginHandlers, value); } remove { UnsubscribeHandler(ref resetBeginHandlers, value); } }
        public event Action? NotifyResetEnd { add { SubscribeHandler(ref resetEndHandlers, value); } remove { UnsubscribeHandler(ref resetEndHandlers, value); } }

        /// <summary>
        /// Subscribers receive two int arguments, passed in the order the raising code supplies
        /// them.
        /// </summary>
        public event Action<int, int>? ProgresoCola { add { SubscribeHandler(ref queueProgressHandlers, value); } remove { UnsubscribeHandler(ref queueProgressHandlers, value); } }

        public event Action? NotificacionPARE_OK { add { SubscribeHandler(ref pareOkHandlers, value); } remove { UnsubscribeHandler(ref pareOkHandlers, value); } }
        public event Action? NotificacionELIM_OK { add { SubscribeHandler(ref elimOkHandlers, value); } remove { UnsubscribeHandler(ref elimOkHandlers, value); } }
        public event Action<bool>? NotificacionEMPA_Paso1 { add { SubscribeHandler(ref empaStep1Handlers, value); } remove { UnsubscribeHandler(ref empaStep1Handlers, value); } }
        public event Action<bool>? NotificacionEMPA_Paso2 { add { SubscribeHandler(ref empaStep2Handlers, value); } remove { UnsubscribeHandler(ref empaStep2Handlers, value); } }
        public event Action<bool>? VinculacionCompletada { add { SubscribeHandler(ref linkingCompletedHandlers, value); } remove { UnsubscribeHandler(ref linkingCompletedHandlers, value); } }
        public event Action<EstadoAT>? NotificacionErrorEnvioComando { add { SubscribeHandler(ref sendErrorHandlers, value); } remove { UnsubscribeHandler(ref sendErrorHandlers, value); } }

        public event Action? NotificacionMEMO { add { SubscribeHandler(ref memoHandlers, value); } remove { UnsubscribeHandler(ref memoHandlers, value); } }
        public event Action? NotificacionMEMOBegin { add { SubscribeHandler(ref memoBeginHandlers, value); } remove { UnsubscribeHandler(ref memoBeginHandlers, value); } }
        public event Action? NotificacionMEMOResetOk { add { SubscribeHandler(ref memoResetOkHandlers, value); } remove { UnsubscribeHandler(ref memoResetOkHandlers, value); } }
        public event Action? NotificacionEMPA_Begin { add { SubscribeHandler(ref empaBeginHandlers, value); } remove { UnsubscribeHandler(ref empaBeginHandlers, value); } }
        public event Action? NotificacionEMPA_Reset { add { SubscribeHandler(ref empaResetHandlers, value); } remove { UnsubscribeHandler(ref empaResetHandlers, value); } }
        public event Action? NotificacionPARE_Update { add { SubscribeHandler(ref pareUpdateHandlers, value); } remove { UnsubscribeHandler(ref pareUpdateHandlers, value); } }

        /// <summary>
        /// The list is passed to handlers by reference, so a handler that changes it changes what
        /// the remaining handlers see.
        /// </summary>
        public event Action<List<int>>? NotificacionConflictoVinculacion { add { SubscribeHandler(ref linkConflictHandlers, value); } remove { UnsubscribeHandler(ref linkConflictHandlers, value); } }

        public event Action<int>? NotificacionGASO_OK { add { SubscribeHandler(ref gasoOkHandlers, value); } remove { UnsubscribeHandler(ref gasoOkHandlers, value); } }
        public event Action<int>? NotificacionREDU_OK { add { SubscribeHandler(ref reduOkHandlers, value); } remove { UnsubscribeHandler(ref reduOkHandlers, value); } }
        public event Action<int>? NotificacionFRENO_OK { add { SubscribeHandler(ref frenoOkHandlers, value); } remove { UnsubscribeHandler(ref frenoOkHandlers, value); } }
        public event Action<int>? NotificacionLUCES_OK { add { SubscribeHandler(ref lucesOkHandlers, value); } remove { UnsubscribeHandler(ref lucesOkHandlers, value); } }
        public event Action<int>? NotificacionSTOP_OK { add { SubscribeHandler(ref stopOkHandlers, value); } remove { UnsubscribeHandler(ref stopOkHandlers, value); } }

        /// <summary>
        /// Unlike the Action events, these use EventHandler, so handlers receive a sender as well
        /// as the string.
        /// </summary>
        public event EventHandler<string>? EstadoConexionCambiado { add { SubscribeHandler(ref connectionStatusHandlers, value); } remove { UnsubscribeHandler(ref connectionStatusHandlers, value); } }
        public event EventHandler<string>? ErrorConexion { add { SubscribeHandler(ref connectionErrorHandlers, value); } remove { UnsubscribeHandler(ref connectionErrorHandlers, value); } }

        /// <summary>
        /// Adds value to the delegate field without a lock. It builds a new combined delegate from
        /// a snapshot and stores it only if the field still holds that snapshot. For example,
        /// thread A reads X while thread B stores X+h2. A's exchange then returns X+h2, which is
        /// not X, so A loops and combines h1 with X+h2. Neither handler is lost. If value is null,
        /// Combine returns the snapshot unchanged and the loop ends after one pass.
        /// </summary>
        private static void SubscribeHandler<T>(ref T? handlers, T? value) where T : Delegate
        {
            T? current = handlers;
            T? expected;
            do
            {
                expected = current;
                // Delegate.Combine returns a new Delegate and never modifies the existing one, so
                // the cast back to T is needed. Combining null with value gives value itself.
                T? combined = (T?)Delegate.Combine(expected, value);
                // CompareExchange writes combined only if handlers still equals expected, and it
                // always returns the value it found. A different reference means another thread
                // changed the field, and the loop retries with that newer value.
                current = Interlocked.CompareExchange(ref handlers, combined, expected);
            }
            while (!ReferenceEquals(current, expected));
        }

        /// <summary>
        /// Mirrors SubscribeHandler but removes value. Delegate.Remove drops the last occurrence of
        /// value's invocation list. If a handler was added twice, one remove leaves one copy. If
        /// value is not present, the field is written back unchanged.
        /// </summary>
        private static void UnsubscribeHandler<T>(ref T? handlers, T? value) where T : Delegate
        {
            T? current = handlers;
            T? expected;
            do
            {
                expected = current;
                // Removing the only remaining handler makes Remove return null, which returns the
                // field to the no-subscriber state.
                T? remaining = (T?)Delegate.Remove(expected, value);
                current = Interlocked.CompareExchange(ref handlers, remaining, expected);
            }
            while (!ReferenceEquals(current, expected));
        }
    }
}
