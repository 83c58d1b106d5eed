using Bluetooth;
using Localization;
using GalveTec.Common;
using GalveTec.Domain;
using GalveTec.Helpers;
using GalveTec.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace GalveTec
{
    /// <summary>
    /// Interaction logic for Carreras.xaml
    /// </summary>
    public partial class Carreras : Window
    {  

        #region Metodos        

        public async void SegundoContTimer(System.TimeSpan timeSpan)
        {
            int segundosTotales = (int)timeSpan.TotalSeconds;

            // The timer can fire several times within one whole second; comparing the truncated
            // seconds against the last handled slot makes each second's consumption or refill run
            // once.
            if (segundosTotales == lastHandledSecond) return;

            // The flag guards against re-entry while a previous tick is still inside the try; the
            // finally always clears it, even if a step throws.
            if (isTickRunning) return;
            isTickRunning = true;
            // The slot is recorded before any work runs, so a tick that fails part way is not
            // retried for the same second.
            lastHandledSecond = segundosTotales;

            try
            {           
                // Fuel and tyres change only while a pit lane exists and is enabled, the light is
                // green and the app is in competition race mode.
                if (VarGlobal.PitLaneExiste == true && pitLaneActive == true && EstadoGlobal.EstadoSemaforo == SemaforoStatus.Verde && EstadoGlobal.EstadoActual == EstadoAT.ModoCarreraCompetencia)
                {
                    foreach (var coche in positions)
                    {
                        if (FlagStatusHelper.EsEstadoOff(coche.StatusRacer)) continue;

                        if (coche.StatusRacer == FlagStatus.PitLane)  //Mientras esté en Pit.
                        {
                            RechargeResources(coche, coche.PosMem);
                        }
                        else if (coche.StatusRacer == FlagStatus.Racing && (carsInPitLane.TryGetValue(coche.PosMem, out bool flag) ? flag : false) == false)
                        {
                            ConsumeResources(coche, 1000d, timeSpan);
                        }
                    }
                    // A car down to 10 % of fuel or tyres gets one pit call (the FX sound).
                    UpdatePitWarnings();
                    // The garage ranking is refreshed once per tick, after every car has been
                    // processed.
                    RefreshRacersList();
                }

                // Actualiza la variable de cuenta atrás visual.
                if (EstadoGlobal.EstadoSemaforo == SemaforoStatus.Verde)
                {
                    // Counting up, finish conditions are checked on every tick of the race; counting
                    // down, only once ten or fewer seconds remain.
                    if (chronometer.DireccionConteo == ToggleState.Ascendente) CheckFinishConditions(); //Ej: Cuando el semáforo cambia a Verde: timer 3:00. //Ej: Cuando el semáforo cambia a Rojo: timer 0:00.
                    else if (chronometer.DireccionConteo == ToggleState.Descendente && timeSpan.TotalSeconds <= 10) CheckFinishConditions(); //Cuando el semáforo cambia a Rojo: los últimos 10s reemplaza timer 0:00 x CuentaAtrás.
                }
            }
            finally
            {
                isTickRunning = false;
            }
        }

        private async Task NotifyFuelDepletedAsync(PosicionPistaModel coche)
        {
            try
            {
                // The notified flag is set before the await, so a later tick cannot send the same
                // notice twice for this car.
                if (coche.SeAcaboGasolinaNotificado) return;
                coche.SeAcaboGasolinaNotificado = true;

                // Index 0 retires the car and 1 sends a reduce notice; any other value changes
                // nothing beyond setting the notified flag.
                switch (pitlaneConfig.IndiceGasolina)
                {
                    case ConfigPitlaneModel.INDICE_DETENER_COCHE:
                        coche.StatusRacer = FlagStatus.Retirado;
                        ApplyFlagStatus(coche, FlagStatus.Retirado);

                        // Notifica semaforo (en denied) en SL debido que el piloto se retiró x falta de gasolina
                        lastCarCommandSent = await bluetoothLink.SendAwaitingAcksAsync(coche.PosMem, new List<string> { StringTable.RetireNotice() }, 2000, 100);
                        break;
                    case ConfigPitlaneModel.INDICE_TIRONES:
                        // The notified flag above limits the reduce notice to one per resource;
                        // SecuenciaGasRedu marks the car as slowed.
                        coche.SecuenciaGasRedu = true;
                        lastCarCommandSent = await bluetoothLink.SendAwaitingAcksAsync(coche.PosMem, new List<string> { StringTable.ReduceNotice() }, 2000, 100);
                        break;
                }
            }
            catch (Exception) { }
        }

        private async Task NotifyTireWearAsync(PosicionPistaModel coche)
        {
            try
            {
                if (coche.SeAcaboNeumaticosNotificado) return;
                coche.SeAcaboNeumaticosNotificado = true;

                switch (pitlaneConfig.IndiceNeumaticos)
                {
                    case ConfigPitlaneModel.INDICE_DETENER_COCHE:
                        coche.StatusRacer = FlagStatus.Retirado;
                        ApplyFlagStatus(coche, FlagStatus.Retirado);

                        // Notifica semaforo (en denied) en SL debido que el piloto se retiró x falta de neumáticos
                        lastCarCommandSent = await bluetoothLink.SendAwaitingAcksAsync(coche.PosMem, new List<string> { StringTable.RetireNotice() }, 2000, 100);
                        break;
                    case ConfigPitlaneModel.INDICE_TIRONES:
                        // Tyres send their own reduce notice, guarded by their own notified flag,
                        // even when fuel already slowed the car.
                        coche.SecuenciaGasRedu = true;
                        lastCarCommandSent = await bluetoothLink.SendAwaitingAcksAsync(coche.PosMem, new List<string> { StringTable.ReduceNotice() }, 2000, 100);
                        break;
                }
            }
            catch (Exception) { }
        }

        public async void FilasRankingsPilotos(DatosCocheSensor datosCocheSensor)
        {
            await ProcessSensorByModeAsync(datosCocheSensor);
        }

        private async void RefreshCarSensorByPosition(int posMem)
        {
            // Only PosMem is set on the sensor data, so the refresh is keyed by position alone.
            var datosCocheSensor = new DatosCocheSensor { PosMem = posMem };
            await ProcessSensorByModeAsync(datosCocheSensor);
        }

        private static void ToggleBackground(PosicionPistaModel coche)
        {
            // Brushes.Black is a shared frozen instance, so a reference comparison tells black
            // apart from the orange brush created here.
            if (ReferenceEquals(coche.VueltasBackground, Brushes.Black))
            {
                coche.VueltasBackground = new SolidColorBrush(Colors.Orange);
                return;
            }
            coche.VueltasBackground = Brushes.Black;
        }

        private void UpdateRange(int currentValue, int maxValue)
        {
            // A zero or negative maximum leaves the progress bar unchanged.
            if (maxValue > 0)
            {
                progressBar.Maximum = maxValue;
                progressBar.Value = currentValue;
            }
        }

        private void ApplyConfig(CompetenciaConfig config)
        {
            try
            {
                // Laps are clamped to 0..999 before the text is parsed below; for example, 1500
                // becomes 999.
                lapsTextBox.Text = Math.Max(0, Math.Min(config.NumeroDeVueltas, 999)).ToString();

                if (!VarGlobal.IsInterDataActiva && int.TryParse(lapsTextBox.Text, out int vueltas))
                {
                    // Without InterData, zero laps or more than 3 laps replaces the value and
                    // shows a warning.
                    if (vueltas == 0 || vueltas > 3)
                    {
                        lapsTextBox.Text = StringTable.CachedString134();
                        MessageBox.Show(StringTable.LapsLimitMessage(), StringTable.CachedString102(), MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }

                hoursTextBox.Text = Math.Max(0, Math.Min(config.Horas, 99)).ToString();
                // Minutes and seconds are padded to two digits and milliseconds to three, so 7 ms
                // shows as 007.
                minutesTextBox.Text = Math.Max(0, Math.Min(config.Minutos, 59)).ToString().PadLeft(2, '0');
                secondsTextBox.Text = Math.Max(0, Math.Min(config.Segundos, 59)).ToString().PadLeft(2, '0');
                millisTextBox.Text = Math.Max(0, Math.Min(config.Milisegundos, 999)).ToString().PadLeft(3, '0');

                if (VarGlobal.PitLaneExiste)
                {
                    pitLaneActive = config.PitlaneOnOff;
                    UpdateToggleImage();
                }
                else
                {
                    // Without a pit lane, the saved PitlaneOnOff setting is ignored and the pit
                    // lane stays off.
                    pitLaneActive = false;
                }

                UpdateLapsSummary();
                ApplyChronometerTime();
            }
            catch (Exception) { }
        }

        #endregion
    }
}
