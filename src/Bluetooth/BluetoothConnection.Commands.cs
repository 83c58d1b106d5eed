/*
 * Sends text commands to a device's GATT characteristic and lists the characteristics of its
 * service. Commands can be queued (the first enqueue while the flag is false starts a background
 * drain), written directly with a terminator appended, or sent through delay and timeout wrappers.
 * Sequence starters set the global state and notify status handlers before sending.
 * SendAwaitingAcksAsync and SendPositionsAsync both prefix every item with the same index header:
 * the first waits for a keyword reply per item, the second only paces the writes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Localization;
using GalveTec.Common;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;

namespace Bluetooth
{
	public partial class BluetoothConnection : IDisposable
	{
		public async Task EnqueueCommandAsync(string command)
		{
			TaskCompletionSource<bool> completionSource = new TaskCompletionSource<bool>();
			// The completion source is stored on the item, but this method never awaits it, so
			// callers resume once the item is enqueued rather than once it is sent.
			QueuedCommand queuedItem = new QueuedCommand();
			queuedItem.Comando = command;
			queuedItem.Completion = completionSource;
			queuedItem.PosMem = 0;
			queuedItem.EnqueueTime = DateTime.Now;
			await queueLock.WaitAsync();
			try
			{
				pendingCommands.Enqueue(queuedItem);
				// The flag is tested and set under queueLock, so only one caller starts
				// ProcesarColaAsync while the flag stays true. That task runs without being
				// awaited.
				if (!validated)
				{
					validated = true;
					_ = ProcesarColaAsync();
				}
			}
			finally
			{
				queueLock.Release();
			}
			completionSource.Task.ContinueWith(delegate(Task<bool> t)
			{
			});
		}

		public async Task<List<string>> ReadAllMessagesAsync()
		{
			List<string> results = new List<string>();
			// If the service is missing, the read fails, or anything throws, the method returns
			// whatever was gathered, which may be an empty list.
			if (deviceService == null)
			{
				return results;
			}
			try
			{
				// commandLock serializes this read with other users of the same lock.
				await commandLock.WaitAsync();
				try
				{
					GattCharacteristicsResult result = await deviceService.GetCharacteristicsAsync(BluetoothCacheMode.Uncached);
					if (result.Status != GattCommunicationStatus.Success)
					{
						return results;
					}
					foreach (GattCharacteristic current in result.Characteristics)
					{
						string item = $"{StringTable.CharacteristicPrefix()}{current.Uuid}{StringTable.CharacteristicSeparator()}{StringTable.PropertiesLabel()}{current.CharacteristicProperties}";
						results.Add(item);
					}
				}
				finally
				{
					commandLock.Release();
				}
			}
			catch (Exception)
			{
			}
			return results;
		}

		private async Task<bool> SendAfterDelayAsync(string command, int delayMs)
		{
			if (delayMs > 0)
			{
				await Task.Delay(delayMs);
			}
			// Every delayed send uses a fixed 10000 ms timeout.
			return await SendWithTimeoutAsync(command, 10000);
		}

		public async Task<bool> SendThenPauseAsync(string command, int pauseMs)
		{
			if (!await SendWithTimeoutAsync(command, 10000))
			{
				// Error handlers receive the current global state. The pause only happens after a
				// successful send.
				sendErrorHandlers?.Invoke(EstadoGlobal.EstadoActual);
				return false;
			}
			if (pauseMs > 0)
			{
				await Task.Delay(pauseMs);
			}
			return true;
		}

		private async Task<bool> SendCommandAsync(string text)
		{
			if (characteristic == null || !IsConnected)
			{
				return false;
			}
			try
			{
				// The terminator is added only when it is missing, so text that already ends with
				// it is not doubled.
				if (!text.EndsWith(StringTable.CommandTerminator()))
				{
					text += StringTable.CommandTerminator();
				}
				byte[] bytes = Encoding.UTF8.GetBytes(text);
				using (DataWriter writer = new DataWriter())
				{
					writer.WriteBytes(bytes);
					// The write does not ask the device for a response. Any exception becomes
					// false instead of propagating.
					GattCommunicationStatus status = await characteristic.WriteValueAsync(writer.DetachBuffer(), GattWriteOption.WriteWithoutResponse);
					return status == GattCommunicationStatus.Success;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		public async Task StartPitlaneSequenceAsync()
		{
			try
			{
				// The state is changed before sending so handlers already see it. The send result
				// is ignored.
				EstadoGlobal.EstadoActual = EstadoAT.PitlaneSecuencia;
				connectionStatusHandlers?.Invoke(this, StringTable.SequenceStatus());
				await SendAfterDelayAsync(StringTable.PitlaneCommand(), 0);
			}
			catch (Exception ex)
			{
				connectionErrorHandlers?.Invoke(this, StringTable.PitlaneErrorPrefix() + ex.Message);
			}
		}

		public async Task StartVersionSequenceAsync()
		{
			try
			{
				EstadoGlobal.EstadoActual = EstadoAT.VersionSecuencia;
				connectionStatusHandlers?.Invoke(this, StringTable.SequenceStatus());
				// Cancels any previous token and replaces it before the transition starts.
				// TransitionAsync is not awaited.
				connectCancel?.Cancel();
				connectCancel = new CancellationTokenSource();
				TransitionAsync(EstadoAT.VersionSecuencia, 5000, StringTable.VersionTransitionText());
				await SendAfterDelayAsync(StringTable.VersionCommand(), 1000);
			}
			catch (Exception ex)
			{
				connectionErrorHandlers?.Invoke(this, StringTable.VersionErrorPrefix() + ex.Message);
			}
		}

		/// <summary>
		/// Stops at the first item that lacks a keyword or gets no reply. For 3 items that all
		/// succeed, progress is reported as 0/3, 1/3, 2/3, 3/3.
		/// </summary>
		public async Task<bool> SendAwaitingAcksAsync(int index, List<string> items, int timeout, int delayMs)
		{
			if (characteristic == null || !IsConnected)
			{
				return false;
			}
			if (items == null || items.Count == 0)
			{
				return false;
			}
			int sent = 0;
			queueProgressHandlers?.Invoke(0, items.Count);
			foreach (string current in items)
			{
				string text = StringTable.CachedString169() + index.ToString(StringTable.OrderIndexFormat()) + StringTable.OrderSeparator() + current;
				string keyword = ExtractCommandKeyword(current);
				if (string.IsNullOrEmpty(keyword))
				{
					return false;
				}
				if (!await WaitForReplyAsync(text, keyword, timeout))
				{
					return false;
				}
				sent++;
				queueProgressHandlers?.Invoke(sent, items.Count);
				// No delay follows the last item.
				if (sent < items.Count && delayMs > 0)
				{
					await Task.Delay(delayMs);
				}
			}
			return true;
		}

		private async Task SendPositionsAsync(int index, List<string> items, int timeoutOverride)
		{
			if (characteristic == null || !IsConnected)
			{
				return;
			}
			// A value of -1 selects the global response time. The value is used as the pause
			// between writes, and write results are ignored.
			int timeout = ((timeoutOverride != -1) ? timeoutOverride : VarGlobal.intTiempoRespuestaBT);
			string prefix = StringTable.CachedString169() + index.ToString(StringTable.OrderIndexFormat()) + StringTable.OrderSeparator();
			foreach (string current in items)
			{
				string command = prefix + current;
				await SendWithTimeoutAsync(command, 10000);
				if (timeout > 0)
				{
					await Task.Delay(timeout);
				}
			}
		}
	}
}
