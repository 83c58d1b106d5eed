using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Localization;
using GalveTec.Common;
using GalveTec.Models;

namespace Bluetooth
{

    public partial class BluetoothConnection : IDisposable
    {
        #region Funciones BlueTooth

        #region Conexion

#if false // repeat of ConnectDeviceAsync in BluetoothConnection.Connect.cs, which is the one built
        public async Task<bool> ConnectDeviceAsync(DispositivoBluetooth dispositivo)
        {
            try
            {
                // The MAC is parsed as hexadecimal into the 64-bit Bluetooth address, so it must
                // hold hex digits only; a malformed value throws and the catch turns it into a
                // false result.
                this.bluetoothDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(Convert.ToUInt64(dispositivo.MAC, 16));

                if (this.bluetoothDevice == null)
                    return false;

                this.bluetoothDevice.ConnectionStatusChanged += this.OnConnectionStatusChanged;

                // Gives the device a second to settle before services are queried.
                await Task.Delay(1000);

                var result = await this.bluetoothDevice.GetGattServicesAsync();
                if (result.Status != GattCommunicationStatus.Success)
                    return false;

                this.deviceService = result.Services.FirstOrDefault(x => x.Uuid == Guid.Parse(VarGlobal.BlueToothConfiguracion.ModelService.BaseServicio));
                if (this.deviceService == null)
                    return false;

                var result2 = await this.deviceService.GetCharacteristicsAsync();
                if (result2.Status != GattCommunicationStatus.Success)
                    return false;

                this.characteristic = result2.Characteristics.FirstOrDefault(x => x.Uuid == Guid.Parse(VarGlobal.BlueToothConfiguracion.ModelService.BaseServicioNotificacion));
                if (this.characteristic == null)
                    return false;

                // Notifications must be enabled on the descriptor before ValueChanged fires; a
                // failed write leaves the characteristic found but silent, reported as false.
                var statusNotify = await this.characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);

                if (statusNotify != GattCommunicationStatus.Success)
                    return false;

                this.characteristic.ValueChanged += this.OnCharacteristicValueChanged;
                // ResetSession is async void and is not awaited, so its work runs on after this
                // method continues and its exceptions never reach this catch.
                this.ResetSession();

                this.NombrePistaConectada = dispositivo.Nombre;
                this.MacPistaConectada = dispositivo.MAC;
                this.IsConnected = true;

                var mensaje = string.Concat(StringTable.CachedString302(), this.NombrePistaConectada);
                this.RaiseConnectionStatusChanged(new StatusMessageEventArgs(mensaje, Brushes.Blue, StringTable.ConnectionCategory()));

                await this.ReconnectAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
#endif

        private async void ResetSession()
        {
            try
            {
                // Cancels any earlier session's token before replacing it, so only one session
                // token is live at a time.
                this.connectCancel?.Cancel();
                this.connectCancel = new CancellationTokenSource();

                this.connectionStatusHandlers?.Invoke(this, $"{StringTable.ChunkResetPrefix()}{VarGlobal.contChunckReset}{StringTable.ChunkResetSuffix()}");

                await this.ProcessSlotAsync(5000);
            }
            catch (Exception)
            { }
        }

        private async void OnRetryTimerTick(object sender, EventArgs e)
        {
            // The timer is stopped first so a slow reconnect attempt cannot overlap the next tick;
            // it is restarted only when another retry is scheduled.
            this.retryTimer.Stop();

            try
            {
                if (this.selectedDevice == null)
                {
                    this.Disconnect(false);
                    return;
                }

                if (await this.SelectDeviceAsync(this.selectedDevice))
                {
                    this.retryCount = 0;
                    this.retryPending = false;
                    return;
                }

                // Retries stop once retryCount reaches maxRetries, after which the connection is
                // dropped; the delay for each attempt comes from ComputeRetryDelay with the next
                // attempt number.
                if (this.retryCount < maxRetries)
                {
                    var miliSec = this.ComputeRetryDelay(++this.retryCount);
                    this.retryTimer.Interval = TimeSpan.FromMilliseconds(miliSec);
                    this.retryTimer.Start();
                    return;
                }

                this.Disconnect(false);
            }
            catch (Exception)
            {
                this.Disconnect(false);
            }
        }

        #endregion

        #region Encolar Comandos en Dicitivos Bluetooth

        public async Task SendQueuedCommandsAsync(CancellationToken token)
        {
            try
            {
                // Sends commands strictly one after another in arrival order; the loop ends when
                // the token is cancelled or the channel is completed.
                await foreach (var stringReceived in this.receivedLines.Reader.ReadAllAsync(token))
                    await this.SendCommandAsync(stringReceived);

            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
        }


        #endregion

        #region Enviar Comandos en Dispositivos Bluetooth/Serial

        private async Task ProcesarColaAsync()
        {
            while (true)
            {
                QueuedCommand comandoGalveTec = null;
                await this.queueLock.WaitAsync();

                try
                {
                    if (this.pendingCommands.Count == 0)
                    {
                        // Clearing validated when the queue drains marks that no processing loop
                        // is running, so the next enqueue can start one.
                        this.validated = false;
                        return;
                    }

                    comandoGalveTec = this.pendingCommands.Dequeue();
                }
                finally
                {
                    this.queueLock.Release();
                }

                if (comandoGalveTec == null)
                    continue;

                int tiempoEspera = VarGlobal.intTiempoRespuestaBT;

                // Enforces the minimum spacing since the last completed send; for example with a
                // 100 ms spacing and 30 ms elapsed, it waits 70 ms.
                var tiempoTranscurrido = DateTime.Now - this.lastActivity;
                if (tiempoTranscurrido.TotalMilliseconds < tiempoEspera)
                    await Task.Delay(tiempoEspera - (int)tiempoTranscurrido.TotalMilliseconds);


                // commandLock serializes the actual device writes, separately from queueLock,
                // which only guards the queue itself.
                await this.commandLock.WaitAsync();

                try
                {
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));

                    try
                    {
                        var result = await this.SendCommandAsync(comandoGalveTec.Comando);

                       
                        comandoGalveTec.Completion.TrySetResult(result);
                        // lastActivity is updated only after a send returns normally, so failed
                        // sends do not push back the next command's spacing.
                        this.lastActivity = DateTime.Now;
                    }
                    catch (OperationCanceledException)
                    {
                        comandoGalveTec.Completion.TrySetResult(false);
                    }
                }
                catch (Exception ex)
                {
                    comandoGalveTec.Completion.TrySetResult(false);
                }
                finally
                {
                    this.commandLock.Release();
                }

                comandoGalveTec = null;

                
            }
        }

        private async Task ProcesarColaPorDefectoAsync()
        {
            while (true)
            {
                QueuedCommand comandoGalveTec = null;
                await this.queueLock.WaitAsync();

                try
                {
                    if (this.pendingCommands.Count == 0)
                    {
                        this.validated = false;
                        return;
                    }

                    comandoGalveTec = this.pendingCommands.Dequeue();
                }
                finally
                {
                    this.queueLock.Release();
                }

                if (comandoGalveTec == null)
                    continue;

                // Falls back to 100 ms spacing when the configured value is zero or negative,
                // unlike ProcesarColaAsync, which uses the configured value as is.
                int tiempoEspera = VarGlobal.intTiempoRespuestaBT > 0 ? VarGlobal.intTiempoRespuestaBT : 100;

                var tiempoTranscurrido = DateTime.Now - this.lastActivity;
                if (tiempoTranscurrido.TotalMilliseconds < tiempoEspera)
                    await Task.Delay(tiempoEspera - (int)tiempoTranscurrido.TotalMilliseconds);


                await this.commandLock.WaitAsync();

                try
                {
                    var result = await this.SendCommandAsync(comandoGalveTec.Comando);

                    comandoGalveTec.Completion.TrySetResult(result);
                    this.lastActivity = DateTime.Now;
                }
                catch (Exception)
                {
                    // Every dequeued command gets a completion, false on failure, so awaiting
                    // callers are never left waiting.
                    comandoGalveTec.Completion.TrySetResult(false);
                }
                finally
                {
                    this.commandLock.Release();
                }

                comandoGalveTec = null;
            }
        }

        #endregion

        #endregion

    }
}
