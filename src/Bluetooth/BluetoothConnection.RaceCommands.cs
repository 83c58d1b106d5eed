using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Localization;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace Bluetooth
{
    public partial class BluetoothConnection : IDisposable
    {
        /// <summary>
        /// Sends one car its power, braking and lights as four commands through
        /// SendAwaitingAcksAsync, with 1500 and 50 passed as its timing arguments.
        /// </summary>
        private async Task<bool> SendCarSettingsAsync(int slot, int power, int braking, bool lightsOn)
        {
            string lightsCommand = lightsOn ? StringTable.gal() : StringTable.gam();
            List<string> commands = new List<string>
            {
                StringTable.gib(),
                StringTable.gic() + power,
                StringTable.gpo() + braking,
                lightsCommand
            };
            return await SendAwaitingAcksAsync(slot, commands, 1500, 50);
        }

        /// <summary>
        /// Resets cars concurrently. The dictionary key is the car's slot and the value is (power,
        /// braking, lights on). A null or empty map counts as success.
        /// </summary>
        public async Task<bool> ResetCarsAsync(Dictionary<int, (int, int, bool)> pairs)
        {
            if (pairs == null || pairs.Count == 0)
            {
                return true;
            }

            List<Task<bool>> tasks = new List<Task<bool>>();
            foreach (KeyValuePair<int, (int, int, bool)> pair in pairs)
            {
                (int power, int braking, bool lightsOn) = pair.Value;
                tasks.Add(SendCarSettingsAsync(pair.Key, power, braking, lightsOn));
            }

            // All sends run in parallel. The result is true only when every car reported success,
            // so one failure makes the whole reset fail.
            bool[] results = await Task.WhenAll(tasks);
            return results.All(ok => ok);
        }

        /// <summary>
        /// Sends each item with a shared prefix and returns how many fuel or light acknowledgements
        /// arrived. The count can fall short of items.Count if the final 2 s wait runs out.
        /// </summary>
        private async Task<int> SendBatchAsync(int baseIndex, List<string> items, int delayMs)
        {
            CountdownSignal signal = new CountdownSignal();
            signal.TargetValue = baseIndex;
            signal.Completion = new TaskCompletionSource<bool>();
            signal.Count = 0;
            signal.Threshold = items.Count;
            // The handlers are kept in locals so that exactly the same delegates are unsubscribed
            // in the finally block.
            Action<int> gasoHandler = signal.OnValue1;
            Action<int> lucesHandler = signal.OnValue2;
            // Subscribing before the first send ensures an acknowledgement that arrives quickly is
            // still counted.
            NotificacionGASO_OK += gasoHandler;
            NotificacionLUCES_OK += lucesHandler;
            try
            {
                string prefix = StringTable.CachedString169() + signal.TargetValue.ToString(StringTable.fva()) + StringTable.fyb();
                foreach (string item in items)
                {
                    // Items go out one at a time. Each one waits up to 10000 ms for a response and
                    // then pauses delayMs before the next.
                    await SendWithTimeoutAsync(prefix + item, 10000);
                    await Task.Delay(delayMs);
                }

                Task timeoutTask = Task.Delay(2000);
                // A late acknowledgement gets a grace period of 2 s. On timeout, the partial count
                // is returned instead of an error.
                await Task.WhenAny(signal.Completion.Task, timeoutTask);
            }
            finally
            {
                // Unsubscribing always happens, even if a send throws, so acknowledgements from
                // later batches never reach this signal.
                NotificacionGASO_OK -= gasoHandler;
                NotificacionLUCES_OK -= lucesHandler;
            }
            return signal.Count;
        }

        /// <summary>
        /// Returns true only when both characteristics are still on the service. A missing service,
        /// a failed read, an exception, or only one characteristic found all return false.
        /// </summary>
        private async Task<bool> PollStatusAsync()
        {
            if (deviceService == null)
            {
                return false;
            }

            try
            {
                // Taking commandLock keeps this check from running at the same time as other
                // commands that hold the lock.
                await commandLock.WaitAsync();
                try
                {
                    Guid firstUuid = Guid.Parse(StringTable.gbi());
                    Guid secondUuid = Guid.Parse(StringTable.gpx());

                    // Uncached mode queries the device, so a characteristic that has disappeared
                    // is not reported from the cache.
                    GattCharacteristicsResult context = await deviceService.GetCharacteristicsAsync(BluetoothCacheMode.Uncached);
                    if (context.Status != GattCommunicationStatus.Success)
                    {
                        return false;
                    }

                    // Verificar que las características estén aún presentes
                    bool firstFound = false;
                    bool secondFound = false;
                    foreach (GattCharacteristic item in context.Characteristics)
                    {
                        if (item.Uuid == firstUuid)
                        {
                            firstFound = true;
                        }
                        if (item.Uuid == secondUuid)
                        {
                            secondFound = true;
                        }
                    }

                    if (firstFound && secondFound)
                    {
                        // ✅ Características confirmadas
                        return true;
                    }

                    if (firstFound)
                    {
                        return false;
                    }

                    // Ninguna característica confirmada
                    return false;
                }
                finally
                {
                    commandLock.Release();
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
