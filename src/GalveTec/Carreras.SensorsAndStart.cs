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
        /// Sends each sensor reading to the handler for the current race mode. Errors are swallowed
        /// so that a bad reading does not stop later ones from being processed.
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
                        SetPositionStatusOnUi(datos.PosMem, FlagStatus.Nada);
                        break;
                }
                // This call runs after every mode, including modes not listed in the switch.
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
            await Dispatcher.InvokeAsync(CreateFlagCheck(datos).ProcessSensorSample);
        }

        /// <summary>
        /// Qualifying: the same sample processing as practice.
        /// </summary>
        private async Task ReceiveSensorStatusAsync(DatosCocheSensor datos)
        {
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
                PosicionPistaModel coche = positions.FirstOrDefault(contexto.MatchesCarId);
                if (coche != null && isRaceActive)
                {
                    CheckFuelAndTyres(coche);
                }
            });
        }

        /// <summary>
        /// A finished car's passes neither count laps nor take it into the pit lane.
        /// </summary>
        private FlagCheckContext CreateFlagCheck(DatosCocheSensor datos)
        {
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

        private async void CheckFuelAndTyres(PosicionPistaModel hf)
        {
            if (pitlaneConfig == null)
                return;

            // Only cars on track or in the pit lane take part; cars that are retired, finished or
            // switched off are left alone.
            if (hf.StatusRacer != FlagStatus.Racing && hf.StatusRacer != FlagStatus.PitLane)
                return;

            // Each of these settings picks what happens when fuel runs out: 0 retires the car, 1
            // puts it into the reduced-speed sequence once per resource, and 2 takes no action.
            if (hf.Gasolina <= 0)
            {
                switch (pitlaneConfig.IndiceGasolina)
                {
                    case 0:
                        hf.StatusRacer = FlagStatus.Retirado;
                        ApplyFlagStatus(hf, FlagStatus.Retirado);
                        isTyreWarningShown = await telemetryHub.SendWithRetryAsync($"{StringTable.CachedString169()}{hf.PosMem.ToString(StringTable.fva())}{StringTable.gie()}", VarGlobal.intTiempoRespuestaBT);
                        break;

                    case 1:
                        // The fuel notified flag (shared with the per-second notice) sends the
                        // reduced-speed command once for fuel; tyres have their own.
                        if (hf.SeAcaboGasolinaNotificado)
                        {
                        }
                        else
                        {
                            hf.SeAcaboGasolinaNotificado = true;
                            hf.SecuenciaGasRedu = true;
                            isTyreWarningShown = await telemetryHub.SendWithRetryAsync($"{StringTable.CachedString169()}{hf.PosMem.ToString(StringTable.fva())}{StringTable.gif()}", VarGlobal.intTiempoRespuestaBT);
                        }
                        break;

                    case 2:
                        break;
                }
            }

            // Tyres follow the same rule as fuel but use their own setting, so one car can be
            // retired for tyres after being slowed for fuel.
            if (hf.Neumaticos <= 0)
            {
                switch (pitlaneConfig.IndiceNeumaticos)
                {
                    case 0:
                        hf.StatusRacer = FlagStatus.Retirado;
                        ApplyFlagStatus(hf, FlagStatus.Retirado);
                        isTyreWarningShown = await telemetryHub.SendWithRetryAsync($"{StringTable.CachedString169()}{hf.PosMem.ToString(StringTable.fva())}{StringTable.gie()}", VarGlobal.intTiempoRespuestaBT);
                        break;

                    case 1:
                        if (hf.SeAcaboNeumaticosNotificado)
                        {
                        }
                        else
                        {
                            hf.SeAcaboNeumaticosNotificado = true;
                            hf.SecuenciaGasRedu = true;
                            isTyreWarningShown = await telemetryHub.SendWithRetryAsync($"{StringTable.CachedString169()}{hf.PosMem.ToString(StringTable.fva())}{StringTable.gif()}", VarGlobal.intTiempoRespuestaBT);
                        }
                        break;

                    case 2:
                        break;
                }
            }
        }
        #endregion
        #region FLAG STATUS

        private async void StartRace()
        {
            try
            {
                if (positions == null || positions.Count == 0)
                {
                    MessageBox.Show(StringTable.gig(), StringTable.gih(), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (positions.Count(hf => !FlagStatusHelper.EsEstadoOff(hf.StatusRacer)) == 0)
                {
                    MessageBox.Show(StringTable.gii(), StringTable.gij(), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Without an active pit lane or a config, these defaults still feed the lap-time
                // reference below.
                var nz = (pitLaneActive && pitlaneConfig != null) ? pitlaneConfig.VelocidadPromedioKmh : 8d;
                var jl = (pitLaneActive && pitlaneConfig != null) ? pitlaneConfig.VueltasPromedioGasolina : 3;
                var la = (pitLaneActive && pitlaneConfig != null) ? pitlaneConfig.VueltasPromedioNeumaticos : 2;
                // Seconds for one lap at the average speed: track length in metres over speed in
                // m/s (km/h / 3.6). At the default 8 km/h, about 2.22 m/s, a 20 m track gives 9 s
                // per lap.
                double kv = VarGlobal.LongitudPistaMetros / (nz / 3.6);
                // Percent of fuel used per lap; the default 3 laps on a full tank gives about 33.3
                // per lap.
                double xr = 100.0 / jl;
                // Percent of tyre wear per lap; the default 2 laps gives 50 per lap.
                double mo = 100.0 / la;
                foreach (var hf in positions)
                {
                    hf.SeAcaboGasolinaNotificado = false;
                    hf.SeAcaboNeumaticosNotificado = false;
                    hf.SecuenciaGasRedu = false;
                    hf.PrimeraVueltaCompletada = false;
                    hf.TiempoPrimeraVuelta = 0;
                    hf.UltimoTiempoVueltaRegistrado = 0;
                    hf.AcumuladorGasolina = 0;
                    hf.AcumuladorNeumaticos = 0;
                    hf.AcumuladorRecargaGasolina = 0;
                    hf.AcumuladorRecargaNeumaticos = 0;

                    if (pitLaneActive)
                    {
                        hf.ConsumoBasePorVueltaGasolina = xr;
                        hf.ConsumoBasePorVueltaNeumaticos = mo;
                        hf.TiempoBaseReferencia = kv;
                        if (kv > 0)
                        {
                            // Wear per second is wear per lap over seconds per lap, for example
                            // 33.3 / 9 ≈ 3.7 percent per second. The kv > 0 guard keeps a zero
                            // track length from setting these rates to zero.
                            hf.DecrementoActualGasolina = xr / kv;
                            hf.DecrementoActualNeumaticos = mo / kv;
                        }
                    }
                    else
                    {
                        // With the pit lane off, fuel and tyres stay at 100 for the whole race.
                        hf.DecrementoActualGasolina = 0;
                        hf.DecrementoActualNeumaticos = 0;
                    }
                }
                if (lastLapTimes.Count > 0 || alertedCars.Count > 0)
                {
                    _ = lastLapTimes.Count;
                    _ = alertedCars.Count;
                }
                lastLapTimes.Clear();
                alertedCars.Clear();
                raceViewModel.PitlaneHabilitado = pitLaneActive;

                string eo = BuildRaceTimeText();
                bool hx = eo != StringTable.CachedString33();
                raceState = default;

                // When the chronometer is set to this counting direction, it needs a configured
                // time; without one the race would never end, so the start is refused before any
                // state is changed.
                if (chronometer.DireccionConteo == ToggleState.On && BuildRaceTimeText() == StringTable.CachedString33())
                {
                    MessageBox.Show("No se puede iniciar en una pista infinita sin tiempo configurado", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // The light goes red and the buttons are locked before the countdown starts, so
                // the race cannot be started again during the delay below.
                EstadoGlobal.EstadoSemaforo = SemaforoStatus.Rojo;
                isRaceActive = true;
                SetRaceButtonsEnabled(false, false, false, false);
                SetMainButtonsEnabled(false, true, false);
                SetBorderEnabled(false, false, false);

                foreach (PosicionPistaModel hf in positions)
                {
                    // Cars with a jump start or switched off are left as they are; every other car
                    // is reset to full fuel and tyres with zero laps.
                    if (hf.StatusRacer != FlagStatus.JumpStart && hf.StatusRacer != FlagStatus.RetiradoOff && hf.StatusRacer != FlagStatus.MandoOff)
                    {
                        hf.TiempoSensorAnterior = 0;
                        hf.StatusRacer = FlagStatus.Racing;
                        ApplyFlagStatus(hf, FlagStatus.Racing);
                        hf.UltimoTiempoVuelta = 0;
                        hf.VelocidadMediaKmh = 0;
                        hf.Gasolina = 100;
                        hf.Neumaticos = 100;
                        hf.Vueltas = 0;
                    }
                }
                string ei = BuildRaceTimeText();
                int ry = ParseLapCount(lapsTextBox);
                lapAverages.Clear();
                RefreshLapStatusByText(ei, ry);
                SemaphoreManager.Instance.ShowSemaphore();
                // This leaves four seconds for the start lights to show before the countdown
                // begins.
                await Task.Delay(4000);
                SemaphoreManager.Instance.StartCountdown();

                if (hx && ry > 0)
                {
                    try
                    {
                        // The time text must be in minutes:seconds:hundredths form, for example
                        // 2:30:00. A badly formed value is ignored here rather than ending the
                        // start.
                        TimeSpan ht = TimeSpan.ParseExact(ei, "m\\:ss\\:ff", null);
                        double dw = 100.0 / ht.TotalSeconds;
                    }
                    catch
                    {
                    }
                }

                ei = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringTable.gil() + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        #endregion
        #region MOSTRAR BANDERAS

        /// <summary>
        /// Gets the grid ready for a new session. The header is disabled and the progress bar is
        /// shown until the finally block puts them back, even when a step fails.
        /// </summary>
        private async void PrepareStartingGrid()
        {
            try
            {
                ((UIElement)headerGrid).IsEnabled = false;
                ((UIElement)progressBar).Visibility = System.Windows.Visibility.Visible;
                // Yielding lets the UI draw the disabled header and the progress bar before the
                // slower work begins.
                await Task.Yield();

                try
                {
                    SaveCompetenciaConfig();
                    raceState = default;
                    positionCondition.EstaCumplido = false;
                    positionCondition.MomentoDeteccion = DateTime.MinValue;
                    secondaryNameSource.EstaCumplido = false;
                    secondaryNameSource.MomentoDeteccion = DateTime.MinValue;
                    RunOnUi();
                    RefreshOnUi(true);
                    if (lastLapTimes.Count > 0)
                    {
                        foreach (var eh in lastLapTimes.Keys.ToList()) { _ = eh; }
                    }
                    if (alertedCars.Count > 0)
                    {
                        foreach (var eh in alertedCars.Keys.ToList()) { _ = eh; }
                    }
                    lastLapTimes.Clear();
                    alertedCars.Clear();
                    bool dc = false;
                    switch (EstadoGlobal.EstadoActual)
                    {
                        case EstadoAT.ModoCarreraCompetencia:
                            // Cars are reset only before a race has started in competition mode,
                            // and in listing mode only while some car has not finished.
                            dc = !isRaceActive && positions.Count > 0;
                            break;

                        case EstadoAT.ModoCarreraListado:
                            dc = positions.Count > 0 && !positions.All(ba => ba.StatusRacer == FlagStatus.Finished);
                            break;

                        default:
                            dc = false;
                            break;
                    }
                    // Only cars that are switched on get the power, braking and lights commands;
                    // nothing is sent without a Bluetooth connection.
                    if (dc && positions.Count > 0 && telemetryHub.IsConnected)
                    {
                        Dictionary<int, (int Potencia, int Frenado, bool Luces)> cv = new Dictionary<int, (int, int, bool)>();
                        foreach (var hf in positions)
                        {
                            if (!FlagStatusHelper.EsEstadoOff(hf.StatusRacer))
                            {
                                cv[hf.PosMem] = (hf.ValorPotencia, hf.ValorFrenado, hf.ValorLuces);
                            }
                        }
                        if (cv.Count > 0)
                        {
                            // The progress bar allows four steps for each car that is reset.
                            int eq = cv.Count * 4;
                            progressBar.Maximum = eq;
                            progressBar.Value = 0;
                            await telemetryHub.ResetCarsAsync(cv);
                        }
                    }
                    switch (EstadoGlobal.EstadoActual)
                    {
                        case EstadoAT.ModoCarreraPracticas:
                            QueryFlagOnUi(FlagStatus.Practices);
                            break;

                        case EstadoAT.ModoCarreraClasificacion:
                            QueryFlagOnUi(FlagStatus.Qualify);
                            break;

                        case EstadoAT.ModoCarreraCompetencia:
                            QueryFlagOnUi(FlagStatus.Racing);
                            SetRaceButtonsEnabled(true, false, false, true);
                            SetMainButtonsEnabled(true, false, true);
                            SetBorderEnabled(true, true, true);
                            break;

                        case EstadoAT.ModoCarreraListado:
                            break;
                    }
                    chronometer.Refresh();
                    DispatchFirstUpdate();
                    int ee = ParseLapCount(lapsTextBox);
                    raceViewModel.ActualizarVueltas(0, ee, null);
                    StopAllFlashing();
                    // Speech is optional; a failure here must not undo the grid preparation.
                    try { VoiceSynth.Instance?.Speak("Parrilla de Salida"); } catch (Exception) { }
                }
                catch (Exception) { }
            }
            finally
            {
                progressBar.Visibility = System.Windows.Visibility.Collapsed;
                progressBar.Value = 0;
                ((UIElement)headerGrid).IsEnabled = true;
            }
        }

        #endregion
    }
}
