/*
 * Routes each received line to state-specific handlers and events according to the current global
 * AT state. It also resets and lists memory slots one reply at a time, tunes a response delay by
 * binary search, and queues outgoing commands with a timeout. DispatchLineAsync reads
 * EstadoGlobal.EstadoActual, which several of its branches and RunMainLoopAsync change, so the
 * state set before a send decides how the reply to that send is handled. pendingSlots and
 * pendingSlotQueue each lose one element per completed reply, not in a loop. SendWithTimeoutAsync
 * starts the queue consumer on its first call and returns false when no completion arrives in
 * time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Localization;
using GalveTec.Common;

namespace Bluetooth {
    public partial class BluetoothConnection : IDisposable {
        /// <summary>
        /// After the delay the method acts only if the global state is still estadoEsperado, so a
        /// state change during the wait drops the action silently. InicialConexion sends the first
        /// pending slot; any other expected state raises the connection error with mensaje.
        /// Cancelling connectCancel ends the wait with no effect, because the TaskCanceledException
        /// is swallowed.
        /// </summary>
        private async Task TransitionAsync(EstadoAT estadoEsperado, int retardoMs, string mensaje) {
            try {
                await Task.Delay(retardoMs, connectCancel.Token);
                if (EstadoGlobal.EstadoActual != estadoEsperado) return;

                if (estadoEsperado == EstadoAT.InicialConexion) {
                    await SendFirstPendingSlotAsync();
                } else {
                    connectionErrorHandlers?.Invoke(this, mensaje);
                }
            } catch (TaskCanceledException) {
            }
        }

        /// <summary>
        /// Lines arriving in a state with no case here are ignored. Most branches first filter with
        /// IsKnownMessage, so lines it accepts are never treated as replies.
        /// </summary>
        private async Task DispatchLineAsync(string linea) {
            switch (EstadoGlobal.EstadoActual) {
                case EstadoAT.VersionSecuencia:
                    if (!IsKnownMessage(linea)) await HandleVersionReplyAsync(linea);
                    break;

                case EstadoAT.PitlaneSecuencia:
                    if (!IsKnownMessage(linea)) await HandlePitLaneReplyAsync(linea);
                    break;

                case EstadoAT.MCP_Listado:
                case EstadoAT.ModoCarreraListado:
                    // These eight prefixes include the race-mode event prefixes tested further
                    // down, so in the listing states those events are dropped and raise no
                    // handler.
                    if (StartsWithAny(linea, new string[] {
                            StringTable.gaw(), StringTable.gax(), StringTable.gay(), StringTable.gaz(),
                            StringTable.gba(), StringTable.gbb(), StringTable.gbc(), StringTable.gbd() })) {
                        break;
                    }
                    if (linea.StartsWith(StringTable.gau())) {
                        // Only a value above zero reaches levelHandlers; a parsed zero or negative
                        // value is discarded, and the same rule holds for the index below.
                        int nivel = ParseTrailingInt(linea);
                        if (nivel > 0) levelHandlers?.Invoke(nivel);
                    } else if (linea.StartsWith(StringTable.gav())) {
                        int indice = ParseTrailingInt(linea);
                        if (indice > 0) indexHandlers?.Invoke(indice);
                    }
                    break;

                case EstadoAT.PARE:
                    // PARE and PARE_Paso2 behave the same way: only unfiltered lines containing
                    // gap are processed, trimmed.
                    if (!IsKnownMessage(linea) && linea.Contains(StringTable.gap())) {
                        await ProcessResponseAsync(linea.Trim());
                    }
                    break;

                case EstadoAT.PARE_Paso1:
                    if (IsKnownMessage(linea)) break;
                    if (MatchSequenceEnd(linea.Trim())) {
                        // Each completed marker sequence in step 1 consumes one pending slot in
                        // order. When the list is empty, finishHandler runs and the listing is asked
                        // again with a zero timeout, so the call does not wait for a reply; step 2
                        // reads it.
                        if (pendingSlots.Count > 0) {
                            int slot = pendingSlots[0];
                            pendingSlots.RemoveAt(0);
                            // Example: with pendingSlots [3, 7], the first end marker sends the
                            // command for slot 3 and leaves [7], and the next sends it for 7. The
                            // command joins the slot formatted with fva, the gao separator and the
                            // plain slot, and waits up to 1000 ms.
                            await SendWithTimeoutAsync(StringTable.CachedString169() + slot.ToString(StringTable.fva()) + StringTable.gao() + slot.ToString(), 1000);
                        } else {
                            finishHandler?.Invoke();
                            // The state changes before the send so that the listing reply is
                            // routed to the PARE_Paso2 branch, not back into this one.
                            EstadoGlobal.EstadoActual = EstadoAT.PARE_Paso2;
                            await SendWithTimeoutAsync(StringTable.gmt(), 0);
                        }
                    } else if (linea.Contains(StringTable.gap())) {
                        await ShowLineAsStatusAsync(linea.Trim());
                    }
                    break;

                case EstadoAT.PARE_Paso2:
                    if (!IsKnownMessage(linea) && linea.Contains(StringTable.gap())) {
                        await ProcessResponseAsync(linea.Trim());
                    }
                    break;

                case EstadoAT.MEMO:
                    if (!IsKnownMessage(linea)) await HandleMemoLineAsync(linea);
                    break;

                case EstadoAT.EMPA_SI:
                    if (!IsKnownMessage(linea)) await BeginEmpaBlockAsync(linea);
                    break;

                case EstadoAT.EMPA_Reset:
                    // Each completed marker sequence here calls RunMainLoopAsync again, which
                    // either resets the next queued slot or ends in EMPA_SI.
                    if (!IsKnownMessage(linea) && MatchSequenceEnd(linea.Trim())) {
                        await RunMainLoopAsync();
                    }
                    break;

                case EstadoAT.EMPA_OK:
                    // There is no IsKnownMessage filter here, so every line received in EMPA_OK
                    // goes to CollectEmpaBlockAsync.
                    await CollectEmpaBlockAsync(linea);
                    break;

                case EstadoAT.ELIM:
                    if (!IsKnownMessage(linea) && MatchSequenceEnd(linea.Trim())) {
                        elimOkHandlers?.Invoke();
                    }
                    break;

                case EstadoAT.ModoCarreraPracticas:
                case EstadoAT.ModoCarreraClasificacion:
                case EstadoAT.ModoCarreraCompetencia:
                    // Prefixes are tested in order and the first match wins. gbb and gbc both go
                    // to lucesOkHandlers, and the other events pass the car number taken from the
                    // line.
                    if (linea.StartsWith(StringTable.gau())) {
                        int nivel = ParseTrailingInt(linea);
                        if (nivel > 0) levelHandlers?.Invoke(nivel);
                    } else if (linea.StartsWith(StringTable.gav())) {
                        int indice = ParseTrailingInt(linea);
                        if (indice > 0) indexHandlers?.Invoke(indice);
                    } else if (linea.StartsWith(StringTable.gax())) {
                        GalveTec.Models.DatosCocheSensor datos = ParseSensorLine(linea);
                        lapSensorHandler?.Invoke(this, datos);
                    } else if (linea.StartsWith(StringTable.gay())) {
                        gasoOkHandlers?.Invoke(FuncGlobal.ObtenerNumeroCoche(linea));
                    } else if (linea.StartsWith(StringTable.gaz())) {
                        reduOkHandlers?.Invoke(FuncGlobal.ObtenerNumeroCoche(linea));
                    } else if (linea.StartsWith(StringTable.gba())) {
                        frenoOkHandlers?.Invoke(FuncGlobal.ObtenerNumeroCoche(linea));
                    } else if (linea.StartsWith(StringTable.gbb()) || linea.StartsWith(StringTable.gbc())) {
                        lucesOkHandlers?.Invoke(FuncGlobal.ObtenerNumeroCoche(linea));
                    } else if (linea.StartsWith(StringTable.gbd())) {
                        stopOkHandlers?.Invoke(FuncGlobal.ObtenerNumeroCoche(linea));
                    }
                    break;

                case EstadoAT.NADA:
                    // Any line received in NADA only clears initialConnectionPending; its content
                    // is not read.
                    initialConnectionPending = false;
                    break;

                case EstadoAT.InicialConexion:
                    if (!IsKnownMessage(linea)) await ShowLineAsStatusAsync(linea);
                    break;
            }
        }

        private async Task RunMainLoopAsync() {
            // With an empty queue, the method ensures the default entities, moves both the global
            // state and connectionState to EMPA_SI, notifies listeners and sends nothing.
            if (pendingSlotQueue.Count == 0) {
                EnsureDefaultEntities();
                EstadoGlobal.EstadoActual = EstadoAT.EMPA_SI;
                connectionState = EstadoAT.EMPA_SI;
                SetStateHandler(EstadoAT.EMPA_SI);
                pareUpdateHandlers?.Invoke();
                return;
            }

            // Each call resets one slot. The next call happens when the EMPA_Reset branch of
            // DispatchLineAsync sees a completed marker sequence, so the slots are processed one
            // reply at a time.
            int slot = pendingSlotQueue.Dequeue();

            // A mando and a coche stored at this memory position are each cleared to PosMem 0 and
            // saved, and either one may be absent.
            var mando = dataRepository.FindMandoByPosMem(slot);
            if (mando != null) {
                mando.PosMem = 0;
                dataRepository.UpdateMandoPosMem(mando);
            }

            var coche = dataRepository.FindCocheByPosMem(slot);
            if (coche != null) {
                coche.PosMem = 0;
                dataRepository.UpdateCochePosMem(coche);
            }

            empaResetHandlers?.Invoke();
            // The state is set to EMPA_Reset before the send so that the reply reaches the
            // EMPA_Reset branch. The send waits up to 2000 ms, and its result is not checked.
            EstadoGlobal.EstadoActual = EstadoAT.EMPA_Reset;
            connectionState = EstadoAT.EMPA_Reset;
            SetStateHandler(EstadoAT.EMPA_Reset);

            await SendWithTimeoutAsync(StringTable.CachedString169() + slot.ToString(StringTable.fva()) + StringTable.gao() + slot.ToString(), 2000);
        }

        public async Task<int> CalibrarLatencia(int numeroCoche) {
            // A call made while another calibration is running returns the current OptimizedDelay
            // without measuring. The flag is cleared in finally on every exit.
            if (IsCalibrating) return OptimizedDelay;
            IsCalibrating = true;

            calibrationProgressHandlers?.Invoke(StringTable.gos(), 0);

            try {
                int min = 20; // ms
                int max = 300; // ms
                int bestTime = max;
                int checks = 0;
                int maxChecks = 8;
                
                var testCommands = new List<string> { StringTable.got(), StringTable.gal() };
                
                // This is a binary search over 20 to 300 ms, with at most 8 rounds. Example: the
                // first mid is 160; if both commands pass, max becomes 159 and the next mid is 89;
                // if that fails, min becomes 90 and the next mid is 124. If no round passes,
                // bestTime stays at 300.
                while (checks < maxChecks && min <= max) {
                    int mid = (min + max) / 2;
                    
                    // Progress runs 0, 12, 25, and so on up to 87 across the rounds; 100 is
                    // reported only after the loop.
                    int perc = (checks * 100) / maxChecks;
                    calibrationProgressHandlers?.Invoke($"{StringTable.gou()}{mid}{StringTable.gov()}", perc);
                    
                    int okCount = await SendBatchAsync(numeroCoche, testCommands, mid);

                    if (okCount == testCommands.Count) {
                        // Menos latencia (funcionó)
                        bestTime = mid;
                        max = mid - 1;
                    } else {
                        // Más latencia necesaria (falló)
                        min = mid + 1;
                    }
                    checks++;
                }
                
                // Adds a 5% margin with truncation, so 124 becomes 130. It is then clamped to
                // 30–500; a best time of 20 gives 21, which is raised to 30.
                int optimo = (int)(bestTime * 1.05);
                optimo = Math.Min(optimo, 500); // Tope alto de seguridad
                optimo = Math.Max(optimo, 30);
                
                OptimizedDelay = optimo;
                // The shared global is written atomically, so concurrent readers see either the
                // old value or the new one.
                System.Threading.Interlocked.Exchange(ref GalveTec.Common.VarGlobal.intTiempoRespuestaBT, optimo);
                calibrationProgressHandlers?.Invoke($"{StringTable.gow()}{optimo}{StringTable.gox()}", 100);
                TiempoRespuestaActualizado?.Invoke(optimo);
                return optimo;
            } catch (Exception ex) {
                // Any failure reports the message with progress 0 and returns the previous
                // OptimizedDelay unchanged.
                calibrationProgressHandlers?.Invoke($"{StringTable.fwd()}{ex.Message}", 0);
                return OptimizedDelay;
            } finally {
                IsCalibrating = false;
            }
        }

        public async Task<bool> SendWithTimeoutAsync(string comando, int timeoutMs) {
            // The returned value comes from whatever completes this item's Completion after it is
            // queued.
            var respuesta = new TaskCompletionSource<bool>();
            var item = new QueuedCommand {
                Comando = comando,
                Completion = respuesta,
                EnqueueTime = DateTime.Now
            };

            await queueLock.WaitAsync();
            try {
                pendingCommands.Enqueue(item);
                // The first enqueue starts the queue consumer once. The flag is checked under the
                // lock so two senders cannot both start it.
                if (!validated) {
                    validated = true;
                    _ = ProcesarColaAsync();
                }
            } finally {
                queueLock.Release();
            }

            // The timeout only stops the wait; the item stays in pendingCommands. With 0 ms the
            // method returns false at once unless the reply task has already completed, because
            // WhenAny prefers the first completed task in argument order.
            Task espera = Task.Delay(timeoutMs);
            if (await Task.WhenAny(respuesta.Task, espera) == espera) {
                return false;
            }
            return await respuesta.Task;
        }
    }
}
