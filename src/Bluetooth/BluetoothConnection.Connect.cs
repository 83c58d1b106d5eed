/*
 * Connects the app to a Bluetooth LE track device and finds nearby ones. Small private handler
 * classes each hold the state for one wait. They are hooked to data, advertisement, status or
 * value callbacks, settle a TaskCompletionSource when their text or value condition is met, and
 * several unsubscribe themselves. The scan handler filters advertisements by local name, drops
 * repeated addresses and passes each new device to the UI dispatcher, which adds it to two device
 * lists. Both connect methods follow the same chain (device by address, GATT service,
 * characteristic, notify descriptor) and return false at the first failure; on success they reset
 * the session, mark the link connected, start calibration and the pump in the background, and
 * await StartConnectionAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

using Localization;
using GalveTec.Common;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using GalveTec.Models;

namespace Bluetooth
{
    public partial class BluetoothConnection : IDisposable
    {
        private sealed partial class ResponseCollector
        {
            /// <summary>
            /// Every chunk is appended to Received before any check, so the full text survives
            /// whichever chunk settles a task. A chunk containing either marker settles
            /// MarkerCompletion once, and MarkerSeen keeps it from being re-set. After that, the
            /// first chunk that Owner.MatchSequenceEnd accepts settles DoneCompletion and detaches
            /// DataHandler. That chunk can be the same one that carried the marker.
            /// </summary>
            internal void OnDataReceived(string texto)
            {
                Received.Append(texto);
                if (texto.Contains(StringTable.gas()) || texto.Contains(StringTable.goi()))
                {
                    if (!MarkerSeen)
                    {
                        MarkerSeen = true;
                        MarkerCompletion.TrySetResult(true);
                    }
                }
                if (MarkerSeen && Owner.MatchSequenceEnd(texto))
                {
                    DoneCompletion.TrySetResult(true);
                    // Removal only detaches the handler if DataHandler equals the delegate that
                    // was subscribed to DatosDispositivoRecibidos.
                    Owner.DatosDispositivoRecibidos -= DataHandler;
                }
            }
        }

        private sealed class NameResponseHandler
        {
            public string Name;
            public TaskCompletionSource<string> NameCompletion;
            public BluetoothConnection Owner;
            public Action<string> DataHandler;

            /// <summary>
            /// Only a chunk that begins with the marker counts. Other chunks are ignored and the
            /// handler stays subscribed. Trim removes only surrounding whitespace, so the stored
            /// Name still includes the marker prefix.
            /// </summary>
            internal void OnNameReceived(string texto)
            {
                if (texto.StartsWith(StringTable.goj()))
                {
                    Name = texto.Trim();
                    NameCompletion.TrySetResult(Name);
                    Owner.DatosDispositivoRecibidos -= DataHandler;
                }
            }
        }

        private sealed class DeviceDataHandler
        {
            public bool Succeeded;
            public TaskCompletionSource<bool> ResultCompletion;
            public BluetoothConnection Owner;
            public Action<string> DataHandler;

            /// <summary>
            /// A chunk without the status marker is ignored. The first chunk that has it settles
            /// the result and unsubscribes. The result is false when that same chunk also contains
            /// the second marker, and true otherwise.
            /// </summary>
            internal void OnStatusReceived(string texto)
            {
                if (texto.Contains(StringTable.gok()))
                {
                    Succeeded = !texto.Contains(StringTable.gol());
                    ResultCompletion.TrySetResult(Succeeded);
                    Owner.DatosDispositivoRecibidos -= DataHandler;
                }
            }
        }

        private sealed class AdvertisementScanHandler
        {
            public BluetoothConnection Owner;
            public HashSet<string> SeenAddresses;

            /// <summary>
            /// Advertisements with no local name are dropped. So are names that contain neither
            /// filter substring. Only the first advertisement seen from an address is kept, so its
            /// RSSI is the one recorded and later advertisements do not update it.
            /// </summary>
            internal void OnAdvertisementReceived(BluetoothLEAdvertisementWatcher watcher, BluetoothLEAdvertisementReceivedEventArgs args)
            {
                DiscoveredDeviceBuilder builder = new DiscoveredDeviceBuilder();
                builder.Context = this;
                builder.DeviceName = args.Advertisement.LocalName;
                builder.Rssi = args.RawSignalStrengthInDBm;

                if (string.IsNullOrEmpty(builder.DeviceName))
                {
                    return;
                }

                if (builder.DeviceName.Contains(StringTable.gom()) || builder.DeviceName.Contains(StringTable.gon()))
                {
                    // The address is formatted only after the name filter passes, and this string
                    // becomes both the dedup key and the device MAC.
                    builder.Address = args.BluetoothAddress.ToString(StringTable.goo());

                    // Evitamos añadir dos veces el mismo dispositivo
                    lock (SeenAddresses)
                    {
                        if (SeenAddresses.Contains(builder.Address))
                        {
                            return;
                        }
                        SeenAddresses.Add(builder.Address);
                    }

                    // Invoke is synchronous, so the watcher callback blocks until AddDevice has
                    // run on the WPF dispatcher thread.
                    Application.Current.Dispatcher.Invoke(new Action(builder.AddDevice));
                }
            }
        }

        private sealed class DiscoveredDeviceBuilder
        {
            public string DeviceName;
            public short Rssi;
            public string Address;
            public AdvertisementScanHandler Context;

            /// <summary>
            /// The device starts with a fixed initial state. A known track found by MAC replaces
            /// the advertised name, but only when its stored name is non-empty. The same instance
            /// goes into both lists, so a change made through one list is seen in the other.
            /// </summary>
            internal void AddDevice()
            {
                DispositivoBluetooth dispositivo = new DispositivoBluetooth()
                {
                    Nombre = DeviceName,
                    MAC = Address,
                    Estado = StringTable.gop(),
                    RSSI = Rssi
                };

                // Si la pista ya es conocida usamos su nombre guardado
                Pista pista = Context.Owner.trackStore.FindTrackByMac(Address);
                if (pista != null && !string.IsNullOrEmpty(pista.Nombre))
                {
                    dispositivo.Nombre = pista.Nombre;
                }

                Context.Owner.foundDevices.Add(dispositivo);
                Context.Owner.observedDevices.Add(dispositivo);
            }
        }

        private sealed class SignalCompletion
        {
            public TaskCompletionSource<bool> Completion;

            /// <summary>
            /// TrySetResult makes repeated calls harmless; only the first one completes the task.
            /// </summary>
            internal void Complete()
            {
                Completion.TrySetResult(true);
            }
        }

        private sealed class DisconnectWatcher
        {
            public BluetoothLEDevice Device;
            public BluetoothConnection Owner;

            internal void DisconnectIfNeeded()
            {
                // A retry is scheduled only when the device reports Disconnected while the owner
                // still has IsConnected set. If IsConnected was cleared first, nothing happens.
                if (Device.ConnectionStatus == BluetoothConnectionStatus.Disconnected && Owner.IsConnected)
                {
                    Owner.ScheduleRetry();
                }
            }
        }

        private sealed class PatternMatcher
        {
            public string Prefix;

            internal bool MatchesPrefix(string patron)
            {
                // The test runs from Prefix toward the argument, checking whether patron is a
                // leading part of Prefix, with ordinal, case-sensitive comparison. With Prefix
                // "ABCD", "AB" matches and "ABCDE" does not. A null or empty patron always returns
                // false.
                return !string.IsNullOrEmpty(patron) && Prefix.StartsWith(patron, StringComparison.Ordinal);
            }
        }

        private sealed class ResponseHandler
        {
            public TaskCompletionSource<bool> Completion;

            /// <summary>
            /// All five tick handlers ignore the value and settle the same task, so the first tick
            /// from any source wins and the rest are no-ops.
            /// </summary>
            internal void OnTick1(int valor)
            {
                Completion.TrySetResult(true);
            }

            internal void OnTick2(int valor)
            {
                Completion.TrySetResult(true);
            }

            internal void OnTick3(int valor)
            {
                Completion.TrySetResult(true);
            }

            internal void OnTick4(int valor)
            {
                Completion.TrySetResult(true);
            }

            internal void OnTick5(int valor)
            {
                Completion.TrySetResult(true);
            }
        }

        private sealed class CountdownSignal
        {
            public int TargetValue;
            public int Count;
            public int Threshold;
            public TaskCompletionSource<bool> Completion;

            /// <summary>
            /// Only values equal to TargetValue count. Both handlers increment the shared Count, so
            /// hits from two sources add up. Example: TargetValue 3, Threshold 2, values 3, 5, 3
            /// give Count 1, then no change, then 2, which completes. With Threshold at 0 or below,
            /// the first match completes.
            /// </summary>
            internal void OnValue1(int valor)
            {
                if (valor == TargetValue)
                {
                    Interlocked.Increment(ref Count);
                    if (Count >= Threshold)
                    {
                        Completion.TrySetResult(true);
                    }
                }
            }

            internal void OnValue2(int valor)
            {
                if (valor == TargetValue)
                {
                    Interlocked.Increment(ref Count);
                    if (Count >= Threshold)
                    {
                        Completion.TrySetResult(true);
                    }
                }
            }
        }

        // Calibra el retardo entre comandos solo si no se hizo antes
        private async Task CalibrateDelayAsync()
        {
            // Calibration runs only once per installation. After the flag is saved, later
            // connections load the stored DelayEntreComandos.
            if (GalveTec.Properties.Settings.Default.CalibracionRealizada)
            {
                // The calibration flag is persisted, so this branch is taken on every connection
                // after the first successful calibration.
                LoadDelaySettings();
                return;
            }

            // If calibration throws, the flag is never saved, so the next connection tries again.
            // Callers start this method without awaiting it, so they do not see the exception.
            int timerCalculo = await CalibrarLatencia(1);

            OptimizedDelay = timerCalculo;
            // Interlocked.Exchange writes the shared global atomically, because the pump and other
            // threads may read it while this runs.
            Interlocked.Exchange(ref VarGlobal.intTiempoRespuestaBT, timerCalculo);
            // Guardar persistentemente por si el tablet no vuelve a calcularlo pronto
            GalveTec.Properties.Settings.Default.CalibracionRealizada = true;
            // The flag and the delay are saved together with one Save call, so a stored flag
            // always comes with the delay it produced.
            GalveTec.Properties.Settings.Default.DelayEntreComandos = timerCalculo;
            GalveTec.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Returns true only after the whole GATT chain succeeds and StartConnectionAsync finishes.
        /// Any thrown exception turns into false. The connected name and MAC are set before the
        /// link exists, so they name this device even if the connect fails.
        /// </summary>
        public async Task<bool> ConnectDeviceAsync(DispositivoBluetooth dispositivo)
        {
            try
            {
                this.selectedDevice = dispositivo;
                // Each explicit connect starts with retryCount at zero.
                this.retryCount = 0;

                this.NombrePistaConectada = dispositivo.Nombre;
                this.MacPistaConectada = dispositivo.MAC;

                // The MAC is parsed as base 16; for example "1A2B" becomes 6699. Separators or
                // non-hex characters throw FormatException, which the catch below turns into
                // false.
                this.bluetoothDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(Convert.ToUInt64(dispositivo.MAC, 16));

                if (this.bluetoothDevice == null)
                {
                    // Error al encontrar el dispositivo (está apagado o a mucha distancia)
                    return false;
                }

                // Nos suscribimos a los cambios de estado de la conexión
                this.bluetoothDevice.ConnectionStatusChanged += OnConnectionStatusChanged;

                // Espera defensiva antes de pedir los servicios
                await Task.Delay(1000);

                // Nos conetamos. Al parecer necesitamos los servicios en los que se publica la caracte y luego conectarnos a cacaracte
                GattDeviceServicesResult result = await this.bluetoothDevice.GetGattServicesAsync();
                // Any status other than Success, including an unreachable device, ends the connect
                // with false.
                if (result.Status != GattCommunicationStatus.Success)
                {
                    return false;
                }

                // The first service with the track's service UUID is taken. If none matches, the
                // connection fails with false.
                this.deviceService = result.Services.FirstOrDefault(s => s.Uuid == ServiceUuid);
                if (this.deviceService == null)
                {
                    return false;
                }

                // Recuperamos todas las caracteristicas del servicio
                GattCharacteristicsResult result2 = await this.deviceService.GetCharacteristicsAsync();
                if (result2.Status != GattCommunicationStatus.Success)
                {
                    return false;
                }

                // Only the first characteristic with CharacteristicUuid is used, even if the
                // service exposes more than one.
                this.characteristic = result2.Characteristics.FirstOrDefault(c => c.Uuid == CharacteristicUuid);
                if (this.characteristic == null)
                {
                    return false;
                }

                // Nos suscribimos a la caracteristica a nivel de cliente.
                GattCommunicationStatus notificationsStatus = await this.characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
                // Notifications must be enabled on the device before ValueChanged is hooked;
                // otherwise the handler would never fire.
                if (notificationsStatus != GattCommunicationStatus.Success)
                {
                    return false;
                }

                // Nos suscribimos al evento cuando cambia el valor de la caracteristica
                this.characteristic.ValueChanged += OnCharacteristicValueChanged;

                // The session is reset before IsConnected is set and the pump starts, so the pump
                // does not begin with state from an earlier link.
                ResetSession();

                // Nos mantenemos conectados
                this.IsConnected = true;

                // Calibration is started without being awaited, so the connection proceeds while
                // the latency is measured.
                _ = CalibrateDelayAsync();

                // The pump runs on the thread pool and is not awaited or tracked here.
                _ = Task.Run(RunPumpAsync);

                // Enviamos un saludo para que el usuario sepa que estamos ahí
                String mensaje = string.Concat(StringTable.goq(), dispositivo.Nombre);
                RaiseConnectionStatusChanged(new StatusMessageEventArgs(mensaje, Brushes.Blue, StringTable.gor()));

                // The greeting has already been raised by this point, so a failure in
                // StartConnectionAsync still returns false through the catch.
                await StartConnectionAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same sequence as ConnectDeviceAsync but cancellable. The token is checked after every await, and the Bluetooth handles are
        /// released on cancellation. Like ConnectDeviceAsync, it starts the calibration and
        /// RunPumpAsync, and it sets the connected name and MAC only once the link is fully ready.
        /// </summary>
        public async Task<bool> ConnectDeviceWithTokenAsync(DispositivoBluetooth dispositivo, CancellationToken token)
        {
            try
            {
                // Checked before any field is touched, so a token that is already cancelled leaves
                // the connection state unchanged.
                if (token.IsCancellationRequested)
                {
                    return false;
                }

                this.selectedDevice = dispositivo;
                this.retryCount = 0;

                this.bluetoothDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(Convert.ToUInt64(dispositivo.MAC, 16));

                // After each await that touches Bluetooth, cancellation releases the handles
                // acquired so far before returning false.
                if (token.IsCancellationRequested)
                {
                    ReleaseBluetoothHandles();
                    return false;
                }

                if (this.bluetoothDevice == null)
                {
                    // Error al encontrar el dispositivo (está apagado o a mucha distancia)
                    return false;
                }

                // Nos suscribimos a los cambios de estado de la conexión
                this.bluetoothDevice.ConnectionStatusChanged += OnConnectionStatusChanged;

                // Espera defensiva antes de pedir los servicios
                await Task.Delay(1000, token);

                // This GATT call takes no token, so cancellation during it is only noticed after
                // it returns.
                GattDeviceServicesResult result = await this.bluetoothDevice.GetGattServicesAsync();
                if (token.IsCancellationRequested)
                {
                    ReleaseBluetoothHandles();
                    return false;
                }
                if (result.Status != GattCommunicationStatus.Success)
                {
                    return false;
                }

                this.deviceService = result.Services.FirstOrDefault(s => s.Uuid == ServiceUuid);
                if (this.deviceService == null)
                {
                    return false;
                }

                // Recuperamos todas las caracteristicas del servicio
                GattCharacteristicsResult result2 = await this.deviceService.GetCharacteristicsAsync();
                if (token.IsCancellationRequested)
                {
                    ReleaseBluetoothHandles();
                    return false;
                }
                if (result2.Status != GattCommunicationStatus.Success)
                {
                    return false;
                }

                this.characteristic = result2.Characteristics.FirstOrDefault(c => c.Uuid == CharacteristicUuid);
                if (this.characteristic == null)
                {
                    return false;
                }

                // Nos suscribimos a la caracteristica a nivel de cliente.
                GattCommunicationStatus notificationsStatus = await this.characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
                if (token.IsCancellationRequested)
                {
                    ReleaseBluetoothHandles();
                    return false;
                }
                if (notificationsStatus != GattCommunicationStatus.Success)
                {
                    return false;
                }

                // Nos suscribimos al evento cuando cambia el valor de la caracteristica
                this.characteristic.ValueChanged += OnCharacteristicValueChanged;

                ResetSession();

                // Nos mantenemos conectados
                this.IsConnected = true;

                // The token is not passed to calibration or the pump, so cancelling after this
                // point does not stop them.
                _ = CalibrateDelayAsync();
                _ = Task.Run(RunPumpAsync);

                this.NombrePistaConectada = dispositivo.Nombre;
                this.MacPistaConectada = dispositivo.MAC;

                // Enviamos un saludo para que el usuario sepa que estamos ahí
                String mensaje = string.Concat(StringTable.goq(), dispositivo.Nombre);
                RaiseConnectionStatusChanged(new StatusMessageEventArgs(mensaje, Brushes.Blue, StringTable.gor()));

                // StartConnectionAsync gets no token; a cancel during it has no effect on this
                // method.
                await StartConnectionAsync();
                return true;
            }
            catch (OperationCanceledException)
            {
                // Task.Delay throws TaskCanceledException, which derives from
                // OperationCanceledException and lands here.
                ReleaseBluetoothHandles();
                return false;
            }
            catch (Exception)
            {
                // Any other thrown failure also releases the Bluetooth handles before returning
                // false.
                ReleaseBluetoothHandles();
                return false;
            }
        }
    }
}
