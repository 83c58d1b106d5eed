/*
 * Handles track sensor samples for the race window according to the global race mode, and prepares
 * and starts races. A sample goes through ProcessSensorByModeAsync to a per-mode handler. That
 * handler runs a fresh FlagCheckContext on the UI thread. In race mode it then checks the car's
 * fuel and tyres, which can send Bluetooth commands. PrepareStartingGrid resets conditions,
 * pit-lane collections and, when allowed, the physical cars, then sets each car's starting flag.
 * StartRace sets per-car wear rates, puts eligible cars into Racing and runs the semaphore. All of
 * these share positions, pitEntryTimes, carsInPitLane, raceState and isRaceActive.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Path = System.Windows.Shapes.Path;
using GalveTec.Common;
using GalveTec.Domain;
using GalveTec.Models;
using GalveTec.ViewModels;
using GalveTec.Helpers;
using Localization;
using Bluetooth;

namespace GalveTec
{
    /// <summary>
    /// Interaction logic for Carreras.xaml
    /// </summary>
    public partial class Carreras : Window
    {
        #region DATOS SENSOR

        /// <summary>
        /// Routes one sample by EstadoGlobal.EstadoActual and then redraws on the UI thread; a mode
        /// the switch does not list only gets the redraw. Every exception from a handler or from
        /// the redraw is caught and dropped here, so the caller never sees a failed sample.
        /// </summary>
        private async Task ProcessSensorByModeAsync(DatosCocheSensor datos)
        {
            try
            {
                switch (EstadoGlobal.EstadoActual)
                {
                    case EstadoAT.ModoCarreraPracticas:
                        await ReceiveSensorDataAsync(datos);
                        break;

                    case EstadoAT.ModoCarreraClasificacion:
                        await ReceiveSensorStatusAsync(datos);
                        break;

                    case EstadoAT.ModoCarreraCompetencia:
                        await ReceiveSensorEventAsync(datos);
                        break;

                    case EstadoAT.ModoCarreraListado:
                        // In listing mode no lap or flag processing happens; the car whose PosMem
                        // the sample carries is only set to the no-flag status.
                        SetPositionStatusOnUi(datos.PosMem, FlagStatus.Nada);
                        break;
                }
                await Dispatcher.InvokeAsync(RefreshDisplay);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A sensor line from the track (the link's NotificacionPistaVUEL, raised off the UI thread).
        /// </summary>
        private void OnCarSensorReceived(object sender, DatosCocheSensor datos)
        {
            FilasRankingsPilotos(datos);
        }

        /// <summary>
        /// Practice: the sample runs through FlagCheckContext on the UI thread; with no race on it
        /// only lists a car that is not in the standings yet.
        /// </summary>
        private async Task ReceiveSensorDataAsync(DatosCocheSensor datos)
        {
            // The context is built on the calling thread and only its processing is sent to the UI
            // thread. Awaiting InvokeAsync holds the caller until that processing ends, so the
            // redraw in ProcessSensorByModeAsync sees its result.
            await Dispatcher.InvokeAsync(CreateFlagCheck(datos).ProcessSensorSample);
        }

        /// <summary>
        /// Qualifying: the same sample processing as practice.
        /// </summary>
        private async Task ReceiveSensorStatusAsync(DatosCocheSensor datos)
        {
            // Same body as ReceiveSensorDataAsync; the two modes differ only in the flag
            // PrepareStartingGrid gives every car.
            await Dispatcher.InvokeAsync(CreateFlagCheck(datos).ProcessSensorSample);
        }

        /// <summary>
        /// Race: jump starts, laps, pit lane and finish (ProcessSensorSample), then the configured
        /// action for a car that passed with an empty tank or worn tyres.
        /// </summary>
        private async Task ReceiveSensorEventAsync(DatosCocheSensor datos)
        {
            FlagCheckContext contexto = CreateFlagCheck(datos);
            await Dispatcher.InvokeAsync(() =>
            {
                contexto.ProcessSensorSample();
                // The car is looked up after ProcessSensorSample, so the fuel and tyre check sees
                // the car as that processing left it. A sample whose id matches no car in
                // positions does nothing more.
                PosicionPistaModel coche = positions.FirstOrDefault(contexto.MatchesCarId);
                // StartRace sets isRaceActive before the semaphore's four-second wait, so passes
                // during that wait are checked as well.
                if (coche != null && isRaceActive)
                {
                    // CheckFuelAndTyres is async void, so this lambda does not wait for its
                    // Bluetooth commands. The dispatcher call completes once the first await
                    // inside it yields.
                    CheckFuelAndTyres(coche);
                }
            });
        }

        /// <summary>
        /// A finished car's passes neither count laps nor take it into the pit lane.
        /// </summary>
        private FlagCheckContext CreateFlagCheck(DatosCocheSensor datos)
        {
            // A new context is made for each sample, carrying this window, the car id taken from
            // PosMem and the raw sample, so contexts are never reused between samples.
            return new FlagCheckContext
            {
                Race = this,
                CarId = datos.PosMem,
                SensorData = datos,
                ExcludedStatuses = new[] { FlagStatus.Meta1, FlagStatus.Meta2, FlagStatus.Meta3, FlagStatus.Meta }
            };
        }

        #endregion
        #region AUTO-SELECCIÓN GASOLINA Y NEUMÁTICOS

        /// <summary>
        /// Acts when a car's fuel or tyres are at zero or below, following the pit-lane settings.
        /// Without those settings, or for a car in any status other than Racing or PitLane, it
        /// returns at once. Fuel is checked before tyres and the status check is not repeated, so a
        /// car retired for fuel still goes through the tyre switch and can get a second stop
        /// command.
        /// </summary>
        private async void CheckFuelAndTyres(PosicionPistaModel racer)
        {
            if (pitlaneConfig == null)
                return;

            if (racer.StatusRacer != FlagStatus.Racing && racer.StatusRacer != FlagStatus.PitLane)
                return;

            // Each of these settings picks what happens when fuel runs out: 0 retires the car, 1
            // puts it into the reduced-speed sequence once per resource, and 2 takes no action.
            if (racer.Gasolina <= 0)
            {
                switch (pitlaneConfig.IndiceGasolina)
                {
                    case ConfigPitlaneModel.INDICE_DETENER_COCHE:
                        // Retiring sets the status on the model and on the display before the stop
                        // command for this car is sent; the send result is kept in
                        // lastCarCommandSent.
                        racer.StatusRacer = FlagStatus.Retirado;
                        ApplyFlagStatus(racer, FlagStatus.Retirado);
                        lastCarCommandSent = await bluetoothLink.SendThenPauseAsync($"{StringTable.CachedString169()}{racer.PosMem.ToString(StringTable.fva())}{StringTable.gie()}", VarGlobal.intTiempoRespuestaBT);
                        break;

                    case ConfigPitlaneModel.INDICE_TIRONES:
                        // The fuel notified flag (shared with the per-second notice) sends the
                        // reduced-speed command once for fuel; tyres have their own.
                        if (racer.SeAcaboGasolinaNotificado)
                        {
                        }
                        else
                        {
                            // Setting the notified flag before the await stops a later pass, which
                            // can run on the UI thread while this send is pending, from sending
                            // the command again.
                            racer.SeAcaboGasolinaNotificado = true;
                            // Marks the reduced-speed sequence as running; StartRace clears it
                            // together with both notified flags.
                            racer.SecuenciaGasRedu = true;
                            lastCarCommandSent = await bluetoothLink.SendThenPauseAsync($"{StringTable.CachedString169()}{racer.PosMem.ToString(StringTable.fva())}{StringTable.gif()}", VarGlobal.intTiempoRespuestaBT);
                        }
                        break;

                    // The no-action setting leaves an empty tank without effect here; a setting
                    // outside the three cases does the same, since the switch has no default.
                    case ConfigPitlaneModel.INDICE_NADA:
                        break;
                }
            }

            if (racer.Neumaticos <= 0)
            {
                switch (pitlaneConfig.IndiceNeumaticos)
                {
                    // Worn-out tyres use the same stop command as an empty tank.
                    case ConfigPitlaneModel.INDICE_DETENER_COCHE:
                        racer.StatusRacer = FlagStatus.Retirado;
                        ApplyFlagStatus(racer, FlagStatus.Retirado);
                        lastCarCommandSent = await bluetoothLink.SendThenPauseAsync($"{StringTable.CachedString169()}{racer.PosMem.ToString(StringTable.fva())}{StringTable.gie()}", VarGlobal.intTiempoRespuestaBT);
                        break;

                    case ConfigPitlaneModel.INDICE_TIRONES:
                        if (racer.SeAcaboNeumaticosNotificado)
                        {
                        }
                        else
                        {
                            // Tyres keep their own notified flag but set the same SecuenciaGasRedu
                            // and send the same reduced-speed command as fuel, so a car that runs
                            // out of both receives it twice.
                            racer.SeAcaboNeumaticosNotificado = true;
                            racer.SecuenciaGasRedu = true;
                            lastCarCommandSent = await bluetoothLink.SendThenPauseAsync($"{StringTable.CachedString169()}{racer.PosMem.ToString(StringTable.fva())}{StringTable.gif()}", VarGlobal.intTiempoRespuestaBT);
                        }
                        break;

                    case ConfigPitlaneModel.INDICE_NADA:
                        break;
                }
            }
        }
        #endregion
        #region FLAG STATUS

        /// <summary>
        /// Refuses with a warning when there are no cars or when every car is in an off status.
        /// Otherwise it sets wear rates, puts eligible cars into Racing with full fuel and tyres,
        /// shows the semaphore and starts its countdown four seconds later. Any exception is shown
        /// in an error box.
        /// </summary>
        private async void StartRace()
        {
            try
            {
                if (positions == null || positions.Count == 0)
                {
                    MessageBox.Show(StringTable.gig(), StringTable.gih(), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (positions.Count(racer => !FlagStatusHelper.EsEstadoOff(racer.StatusRacer)) == 0)
                {
                    MessageBox.Show(StringTable.gii(), StringTable.gij(), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                var velocidadPromedioKmh = (pitLaneActive && pitlaneConfig != null) ? pitlaneConfig.VelocidadPromedioKmh : 8d;
                var vueltasPromedioGasolina = (pitLaneActive && pitlaneConfig != null) ? pitlaneConfig.VueltasPromedioGasolina : 3;
                var vueltasPromedioNeumaticos = (pitLaneActive && pitlaneConfig != null) ? pitlaneConfig.VueltasPromedioNeumaticos : 2;
                // Seconds per lap is track length over speed in metres per second. With the 8 km/h
                // default that speed is 8 / 3.6 ≈ 2.22 m/s, so a 20 m track gives 20 / 2.22 = 9 s
                // per lap.
                double segundosPorVuelta = VarGlobal.LongitudPistaMetros / (velocidadPromedioKmh / 3.6);
                double gasolinaPorVuelta = 100.0 / vueltasPromedioGasolina;
                // Consumption per lap spreads 100 percent over the configured laps, for example
                // 100 / 2 = 50 percent per lap with the tyre default, which is 50 / 9 ≈ 5.6
                // percent per second on that 9 s lap.
                double neumaticosPorVuelta = 100.0 / vueltasPromedioNeumaticos;
                // These counters are reset for every car, including cars in an off status, before
                // the chronometer check below, so they stay cleared even when that check refuses
                // the start.
                foreach (var racer in positions)
                {
                    racer.SeAcaboGasolinaNotificado = false;
                    racer.SeAcaboNeumaticosNotificado = false;
                    racer.SecuenciaGasRedu = false;
                    racer.PrimeraVueltaCompletada = false;
                    racer.TiempoPrimeraVuelta = 0;
                    racer.UltimoTiempoVueltaRegistrado = 0;
                    racer.AcumuladorGasolina = 0;
                    racer.AcumuladorNeumaticos = 0;
                    racer.AcumuladorRecargaGasolina = 0;
                    racer.AcumuladorRecargaNeumaticos = 0;

                    if (pitLaneActive)
                    {
                        racer.ConsumoBasePorVueltaGasolina = gasolinaPorVuelta;
                        racer.ConsumoBasePorVueltaNeumaticos = neumaticosPorVuelta;
                        racer.TiempoBaseReferencia = segundosPorVuelta;
                        if (segundosPorVuelta > 0)
                        {
                            // Wear per second is wear per lap over seconds per lap, for example
                            // 33.3 / 9 ≈ 3.7 percent per second. The segundosPorVuelta > 0 guard keeps
                            // a zero track length from setting these rates to zero.
                            racer.DecrementoActualGasolina = gasolinaPorVuelta / segundosPorVuelta;
                            racer.DecrementoActualNeumaticos = neumaticosPorVuelta / segundosPorVuelta;
                        }
                    }
                    else
                    {
                        // With no pit lane only the per-second rates are zeroed; per-lap
                        // consumption and the base lap time keep whatever values they had before.
                        racer.DecrementoActualGasolina = 0;
                        racer.DecrementoActualNeumaticos = 0;
                    }
                }
                // Pit-entry times and pit-lane membership from an earlier race are dropped, so no
                // car starts the race already counted in the pit lane.
                pitEntryTimes.Clear();
                carsInPitLane.Clear();
                raceViewModel.PitlaneHabilitado = pitLaneActive;

                string tiempoConfigurado = BuildRaceTimeText();
                bool hayTiempoConfigurado = tiempoConfigurado != StringTable.CachedString33();
                raceState = default;

                // A chronometer whose DireccionConteo is On cannot start when the time text equals
                // the same string-table value used above. This check comes after raceState is
                // reset, so a refused start still leaves raceState at its default.
                if (chronometer.DireccionConteo == ToggleState.On && BuildRaceTimeText() == StringTable.CachedString33())
                {
                    MessageBox.Show("No se puede iniciar en una pista infinita sin tiempo configurado", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // From here the start is committed: the semaphore goes red, the race counts as
                // active and the controls are switched before any car is touched.
                EstadoGlobal.EstadoSemaforo = SemaforoStatus.Rojo;
                isRaceActive = true;
                SetRaceButtonsEnabled(false, false, false, false);
                SetMainButtonsEnabled(false, true, false);
                SetBorderEnabled(false, false, false);

                foreach (PosicionPistaModel racer in positions)
                {
                    // Cars in JumpStart, RetiradoOff or MandoOff keep their status and values.
                    // Every other car, whatever its earlier status, is put into Racing with a full
                    // tank, new tyres, zero laps and no previous sensor time.
                    if (racer.StatusRacer != FlagStatus.JumpStart && racer.StatusRacer != FlagStatus.RetiradoOff && racer.StatusRacer != FlagStatus.MandoOff)
                    {
                        racer.TiempoSensorAnterior = 0;
                        racer.StatusRacer = FlagStatus.Racing;
                        ApplyFlagStatus(racer, FlagStatus.Racing);
                        racer.UltimoTiempoVuelta = 0;
                        racer.VelocidadMediaKmh = 0;
                        racer.Gasolina = 100;
                        racer.Neumaticos = 100;
                        racer.Vueltas = 0;
                    }
                }
                string textoTiempo = BuildRaceTimeText();
                int vueltasObjetivo = ParseLapCount(lapsTextBox);
                // lapAverages is emptied before the lap status display is rebuilt from the time
                // text and lap target, so averages from an earlier race are not mixed in.
                lapAverages.Clear();
                RefreshLapStatusByText(textoTiempo, vueltasObjetivo);
                SemaphoreManager.Instance.ShowSemaphore();
                // Because StartRace is async void, its caller returns at this await and the UI
                // stays responsive while the semaphore shows.
                await Task.Delay(4000);
                SemaphoreManager.Instance.StartCountdown();

                if (hayTiempoConfigurado && vueltasObjetivo > 0)
                {
                    try
                    {
                        TimeSpan duracion = TimeSpan.ParseExact(textoTiempo, "m\\:ss\\:ff", null);
                        double porcentajePorSegundo = 100.0 / duracion.TotalSeconds;
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message is appended to a string-table prefix; no state set before
                // the failure is rolled back.
                MessageBox.Show(StringTable.gil() + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        #endregion
        #region MOSTRAR BANDERAS

        /// <summary>
        /// Resets the window for a new starting grid while the header is disabled and a progress
        /// bar is shown. Inner exceptions are dropped without notice, and the finally block
        /// restores the header and bar in every case.
        /// </summary>
        private async void PrepareStartingGrid()
        {
            try
            {
                headerGrid.IsEnabled = false;
                progressBar.Visibility = System.Windows.Visibility.Visible;
                // Task.Yield lets the dispatcher render the disabled header and the visible bar
                // before the reset work continues on the UI thread.
                await Task.Yield();

                try
                {
                    SaveCompetenciaConfig();
                    raceState = default;
                    // Both the position and the time condition are marked unmet, and their
                    // detection moments are set back to DateTime.MinValue.
                    positionCondition.EstaCumplido = false;
                    positionCondition.MomentoDeteccion = DateTime.MinValue;
                    timeCondition.EstaCumplido = false;
                    timeCondition.MomentoDeteccion = DateTime.MinValue;
                    RemoveRetiredCarsOnUi();
                    ResetRaceOnUi(true);
                    pitEntryTimes.Clear();
                    carsInPitLane.Clear();
                    // Cars are reset over Bluetooth in race mode only when no race is running, and
                    // in listing mode only while at least one car has not finished; in any other
                    // mode they are never reset.
                    bool reiniciarCoches = false;
                    switch (EstadoGlobal.EstadoActual)
                    {
                        case EstadoAT.ModoCarreraCompetencia:
                            reiniciarCoches = !isRaceActive && positions.Count > 0;
                            break;

                        case EstadoAT.ModoCarreraListado:
                            reiniciarCoches = positions.Count > 0 && !positions.All(racer => racer.StatusRacer == FlagStatus.Finished);
                            break;

                        default:
                            reiniciarCoches = false;
                            break;
                    }
                    if (reiniciarCoches && positions.Count > 0 && bluetoothLink.IsConnected)
                    {
                        // Each car not in an off status adds its power, brake and lights values
                        // keyed by PosMem. A repeated PosMem keeps the last car's values, because
                        // the indexer overwrites.
                        Dictionary<int, (int Potencia, int Frenado, bool Luces)> ajustesCoches = new Dictionary<int, (int, int, bool)>();
                        foreach (var racer in positions)
                        {
                            if (!FlagStatusHelper.EsEstadoOff(racer.StatusRacer))
                            {
                                ajustesCoches[racer.PosMem] = (racer.ValorPotencia, racer.ValorFrenado, racer.ValorLuces);
                            }
                        }
                        if (ajustesCoches.Count > 0)
                        {
                            // The bar is sized at four steps per car and starts at zero, for
                            // example 3 cars give a maximum of 12.
                            int pasosProgreso = ajustesCoches.Count * 4;
                            progressBar.Maximum = pasosProgreso;
                            progressBar.Value = 0;
                            await bluetoothLink.ResetCarsAsync(ajustesCoches);
                        }
                    }
                    // Only race mode re-enables the race, main and border controls that StartRace
                    // locks; listing mode sets no flag.
                    switch (EstadoGlobal.EstadoActual)
                    {
                        case EstadoAT.ModoCarreraPracticas:
                            ApplyFlagToAllOnUi(FlagStatus.Practices);
                            break;

                        case EstadoAT.ModoCarreraClasificacion:
                            ApplyFlagToAllOnUi(FlagStatus.Qualify);
                            break;

                        case EstadoAT.ModoCarreraCompetencia:
                            ApplyFlagToAllOnUi(FlagStatus.Racing);
                            SetRaceButtonsEnabled(true, false, false, true);
                            SetMainButtonsEnabled(true, false, true);
                            SetBorderEnabled(true, true, true);
                            break;

                        case EstadoAT.ModoCarreraListado:
                            break;
                    }
                    chronometer.Refresh();
                    DispatchFirstUpdate();
                    int vueltasObjetivo = ParseLapCount(lapsTextBox);
                    // The lap display starts at zero out of the target read from lapsTextBox.
                    raceViewModel.ActualizarVueltas(0, vueltasObjetivo, null);
                    StopAllFlashing();
                    // Speech errors are caught on their own, so a failing voice does not skip
                    // anything here.
                    try { VoiceSynth.Instance?.Speak("Parrilla de Salida"); } catch (Exception) { }
                }
                catch (Exception) { }
            }
            finally
            {
                progressBar.Visibility = System.Windows.Visibility.Collapsed;
                progressBar.Value = 0;
                headerGrid.IsEnabled = true;
            }
        }

        #endregion
    }
}
