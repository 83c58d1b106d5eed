/*
 * Handles the Bluetooth side of a device session: LE advertisement scanning, the delayed first
 * slot send after a connection starts, version and pit-lane queries, parsing of the pairing reply,
 * and reassembly of incoming chunks into lines. Raw chunks from receivedChunks go through
 * currentState, which yields complete lines. Each line goes to deviceDataHandler and to
 * receivedLines. Query methods subscribe to DatosDispositivoRecibidos, send a command and wait for
 * a reply. EstadoGlobal.EstadoActual is the shared state that steps change. connectionState
 * mirrors it so the read loop notices each change.
 */
using Localization;
using GalveTec.Common;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.Advertisement;
using static GalveTec.Common.EstadoGlobal;

namespace Bluetooth;

public partial class BluetoothConnection : IDisposable
{
    /// <summary>
    /// Copies pendingPositions into pendingSlots, then removes and sends the first entry. For
    /// example, [3,5] becomes [5] and 3 is sent, formatted once with a table format and once by
    /// default. Any failure from the send is caught and discarded, so callers never see an error.
    /// </summary>
    public async Task SendFirstPendingSlotAsync()
    {
        if (pendingPositions.Count == 0) return;
        try
        {
            pendingSlots = [.. pendingPositions];
            if (!(pendingSlots.Count > 0)) return;
            int log = pendingSlots[0];
            pendingSlots.RemoveAt(0);
            // The state is set before sending, so the next chunk read by ReadLoopAsync sees a
            // change and calls SetStateHandler.
            EstadoGlobal.EstadoActual = EstadoAT.PARE_Paso1;
            await SendWithTimeoutAsync($"{StringTable.CachedString169()}{log.ToString(StringTable.fva())}{StringTable.gao()}{log}", 1000);
        }
        catch { }
    }

    /// <summary>
    /// Completes only when ct is cancelled or the scan is stopped. IsSearching and
    /// searchStateChanged report true at the start and false in the finally block, so listeners see
    /// the scan end even after an error.
    /// </summary>
    public async Task StartScanAsync(CancellationToken ct)
    {
        try
        {
            IsSearching = true;
            searchStateChanged?.Invoke(true);
            // Both collections are cleared, so each scan starts with no known devices.
            foundDevices.Clear(); observedDevices.Clear();

            // Each advertisement goes through AdvertisementScanHandler, which keeps track units
            // once per address and lists them with their saved name.
            var escaneo = new AdvertisementScanHandler { Owner = this, SeenAddresses = new HashSet<string>() };
            // Active mode also asks devices for scan responses, not only passive advertisements.
            advertisementWatcher = new BluetoothLEAdvertisementWatcher { ScanningMode = BluetoothLEScanningMode.Active };
            advertisementWatcher.Received += escaneo.OnAdvertisementReceived;
            advertisementWatcher.Start();

            // The watcher runs until the token is cancelled or StopScan is called; the
            // registration completes the wait instead of throwing, so the watcher is stopped on
            // the normal path.
            scanCancellation = CancellationTokenSource.CreateLinkedTokenSource(ct);
            try { var tcs = new TaskCompletionSource<bool>(); scanCancellation.Token.Register(() => tcs.TrySetResult(true)); await tcs.Task; advertisementWatcher.Stop(); }
            catch (OperationCanceledException) { advertisementWatcher.Stop(); }
        }
        catch (Exception ex) when (ex is not OperationCanceledException) { /* Ignora excepciones críticas de Bluetooth */ }
        finally
        {
            IsSearching = false;
            searchStateChanged?.Invoke(false);
        }
    }

    /// <summary>
    /// Starts the timed first step of a connection. Any error resets initialConnectionPending and
    /// is reported through connectionErrorHandlers rather than thrown.
    /// </summary>
    public async Task StartConnectionAsync()
    {
        try
        {
            initialConnectionPending = true;
            EstadoGlobal.EstadoActual = EstadoAT.InicialConexion;
            VarGlobal.contChunckReset = 0;
            disposed = false;
            // Cancelling the earlier source ends any ProcessSlotAsync delay still pending from an
            // earlier attempt, so that attempt sends nothing.
            connectCancel?.Cancel();
            connectCancel = new CancellationTokenSource();
            connectionStatusHandlers?.Invoke(this, StringTable.gpp());
            await ProcessSlotAsync(4000);
        }
        catch (Exception ex) { initialConnectionPending = false; connectionErrorHandlers?.Invoke(this, ex.Message); }
    }

    /// <summary>
    /// The task either returns true, when a line starts with the expected prefix, or throws. A
    /// timeout throws TimeoutException. Any other failure is wrapped in a plain Exception with a
    /// prefixed message.
    /// </summary>
    public async Task<bool> VerifyPitLaneAsync()
    {
        var tcs = new TaskCompletionSource<bool>();
        Action<string>? handler = null;
        try
        {
            handler = s => { if (s.StartsWith(StringTable.fxv())) tcs.TrySetResult(true); };
            DatosDispositivoRecibidos += handler;
            await SendWithTimeoutAsync(StringTable.gpc(), 10000);
            // The 5000 ms wait starts only after the send finishes, so the total can reach the
            // send timeout plus 5 s.
            var timeoutTask = Task.Delay(5000);
            if (await Task.WhenAny(tcs.Task, timeoutTask) == timeoutTask) { DatosDispositivoRecibidos -= handler; throw new TimeoutException(StringTable.gpq()); }
            return await tcs.Task;
        }
        catch (Exception ex) when (ex is not TimeoutException) { DatosDispositivoRecibidos -= handler; throw new Exception(StringTable.gpr() + ex.Message); }
    }

    /// <summary>
    /// Returns false only when the version reply is null or empty. Exceptions from either query
    /// reach the caller.
    /// </summary>
    async Task<bool> ReadDeviceInfoAsync()
    {
        string? resp = await ReadVersionAsync();
        if (string.IsNullOrEmpty(resp)) return false;
        versionChangedHandlers?.Invoke(StringTable.gpj() + resp);
        string d = await VerifyPitLaneAsync() ? StringTable.gpm() : StringTable.gip();
        pitLaneChangedHandlers?.Invoke(StringTable.gpn() + d);
        return true;
    }

    async Task<string> ReadVersionAsync()
    {
        var tcs = new TaskCompletionSource<string>();
        Action<string>? handler = null;
        try
        {
            // Any line at all completes the wait, so the version is whatever line arrives first
            // after subscribing.
            handler = s => { tcs.TrySetResult(s); };
            DatosDispositivoRecibidos += handler;
            await SendWithTimeoutAsync(StringTable.gpf(), 10000);
            var timeoutTask = Task.Delay(5000);
            if (await Task.WhenAny(tcs.Task, timeoutTask) == timeoutTask) { DatosDispositivoRecibidos -= handler; throw new TimeoutException(StringTable.gps()); }
            return await tcs.Task;
        }
        catch (Exception ex) when (ex is not TimeoutException) { DatosDispositivoRecibidos -= handler; throw new Exception(StringTable.gpt() + ex.Message); }
    }

    /// <summary>
    /// Every failure path sets both EstadoActual and connectionState back to InicialConexion and
    /// raises EMPA_SI.
    /// </summary>
    async Task HandlePairingReplyAsync(string response)
    {
        try
        {
            // Trailing commas are removed first and trailing whitespace after, so a reply ending
            // in ", " keeps its comma.
            string content = response.Replace(StringTable.fli(), StringTable.CachedString34()).TrimEnd(',').TrimEnd();
            int idx = content.IndexOf(StringTable.gpu(), StringComparison.Ordinal);
            if (idx < 0)
            {
                EstadoGlobal.EstadoActual = EstadoAT.InicialConexion;
                connectionState = EstadoAT.InicialConexion;
                sendErrorHandlers?.Invoke(EstadoAT.EMPA_SI);
                return;
            }

            // The first identifier runs from index 9 up to the separator, and the second starts
            // two characters after it. For example, with idx 20 the first is content[9..20] and
            // the second begins at 22. If idx is below 9, the range throws
            // ArgumentOutOfRangeException, which is handled like any other failure.
            string macC = content[9..idx];
            string macM = content[(idx + 2)..];
            VarGlobal.identificadorCocheTem = dataRepository.NormalizeIdentifier(macC);
            VarGlobal.identificadorMandoTem = dataRepository.NormalizeIdentifier(macM);

            if (string.IsNullOrWhiteSpace(VarGlobal.identificadorCocheTem) || string.IsNullOrWhiteSpace(VarGlobal.identificadorMandoTem))
            {
                EstadoGlobal.EstadoActual = EstadoAT.InicialConexion;
                connectionState = EstadoAT.InicialConexion;
                sendErrorHandlers?.Invoke(EstadoAT.EMPA_SI);
                return;
            }

            pendingSlotQueue = BuildPositionQueue();

            // An empty queue sets up default entities and notifies pareUpdateHandlers instead of
            // running the main loop.
            if (pendingSlotQueue.Count <= 0)
            {
                EnsureDefaultEntities(); pareUpdateHandlers?.Invoke();
                return;
            }
            await RunMainLoopAsync();
        }
        catch (ArgumentOutOfRangeException)
        {
            EstadoGlobal.EstadoActual = EstadoAT.InicialConexion;
            connectionState = EstadoAT.InicialConexion;
            sendErrorHandlers?.Invoke(EstadoAT.EMPA_SI);
        }
        catch (Exception)
        {
            EstadoGlobal.EstadoActual = EstadoAT.InicialConexion;
            connectionState = EstadoAT.InicialConexion;
            sendErrorHandlers?.Invoke(EstadoAT.EMPA_SI);
        }
    }

    async Task ReadLoopAsync(CancellationToken ct)
    {
        try
        {
            await foreach (string chunk in receivedChunks.Reader.ReadAllAsync(ct))
            {
                try
                {
                    // The state is synced before the chunk is fed, so SetStateHandler runs once
                    // per change and before any line from this chunk is handled.
                    if (EstadoActual != connectionState)
                    {
                        connectionState = EstadoActual;
                        SetStateHandler(connectionState);
                    }
                    currentState.Send(chunk);
                    // One chunk can complete zero, one or several lines.
                    while (currentState.TryReceive(out string completa))
                    {
                        NormalizeText(completa);
                        deviceDataHandler?.Invoke(completa);
                        receivedLines.Writer.TryWrite(completa);
                    }
                }
                catch (Exception ex) when (ex is not OperationCanceledException) { connectionErrorHandlers?.Invoke(this, ex.Message); }
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { connectionErrorHandlers?.Invoke(this, ex.Message); }
    }

    async Task ProcessSlotAsync(int delayMs)
    {
        try
        {
            // The delay uses connectCancel.Token, so a new StartConnectionAsync call or a cancel
            // ends it with TaskCanceledException, which is caught.
            await Task.Delay(delayMs, connectCancel.Token);
            // The slot is sent only if no other step changed the state during the delay and the
            // object was not disposed.
            if (EstadoActual == EstadoAT.InicialConexion && !disposed) await SendFirstPendingSlotAsync();
        }
        catch (TaskCanceledException) { }
    }
}
