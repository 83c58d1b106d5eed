/*
 * Decides when a race ends and hands out finish flags, final positions and awards, and also keeps
 * the board window placed across monitors and filters the lap and time text boxes.
 * CheckFinishConditions runs only under a green light in the Salida state. It latches a laps
 * condition and a time condition, each with its own detection time, then picks the one met first.
 * It stops the chronometer and routes to CompleteByPosition or CompleteByTime; the time path goes
 * through ProcessCrossings, which flags arrivals and opens the awards window. The positions
 * collection, the two RequirementStatus objects, raceState and the chronometer are shared by all
 * of these steps. RebuildStandings reorders positions in place and refreshes the lap text, the
 * board and the list after most changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalveTec.Common;
using GalveTec.Domain;
using GalveTec.Models;
using GalveTec.Views;
using Localization;
using Bluetooth;


#nullable disable

namespace GalveTec
{
    /// <summary>
    /// Lógica de interacción para Carreras.xaml
    /// </summary>
    public partial class Carreras : Window
    {
        #region Métodos Técnicos 

        // Reorganizador de grilla para las posiciones de los pilotos
        private void RebuildStandings()
        {
            // Exceptions anywhere in the rebuild, including in the three refresh calls, are
            // swallowed and nothing is reported.
            try
            {
                // Both lists are taken with ToList before positions is cleared, so the racers
                // survive the Clear below; sinVueltas keeps its current relative order and is not
                // sorted.
                List<PosicionPistaModel> conVueltas = positions.Where(p => p.completoMeta).ToList();
                List<PosicionPistaModel> sinVueltas = positions.Where(p => !p.completoMeta).ToList();

                // Ordenar pilotos que completaron un número de vueltas
                var ordenadosConVueltas = conVueltas
                    .OrderByDescending(p => p.Vueltas)
                    .ThenBy(p => p.TiempoTotal)
                    .ThenBy(p => p.MejorTiempo)
                    .ThenBy(p => p.PosMem)
                    .ToList();

                // The shared collection is emptied and refilled rather than replaced, so anything
                // bound to positions sees the new order.
                positions.Clear();

                // Asignar posición para los pilotos que completaron TODAS las vueltas
                for (int i = 0; i < ordenadosConVueltas.Count; i++)
                {
                    // Positions are 1-based in the sorted order: laps descending, then total time,
                    // then best lap, then PosMem as the last tiebreak.
                    ordenadosConVueltas[i].Posicion = i + 1;
                    positions.Add(ordenadosConVueltas[i]);
                }

                // Racers without completoMeta continue the numbering; with three finishers and two
                // others, the others get 4 and 5.
                int posSiguiente = ordenadosConVueltas.Count + 1;

                // Asignar posición para los pilotos que NO completaron TODAS las vueltas
                for (int i = 0; i < sinVueltas.Count; i++)
                {
                    sinVueltas[i].Posicion = posSiguiente + i;
                    positions.Add(sinVueltas[i]);
                }

                // RefreshRacersList pushes to the board again itself, after rebinding the list.
                RefreshLapCounterText();
                PushPositionsToBoard();
                RefreshRacersList();
            }
            catch (Exception) { }
        }

        private void PublishResults()
        {
            try
            {
                // The announcement object is built first, but nothing is announced when
                // VoiceSynth.Instance is null.
                AnnouncementSequence anuncio = new AnnouncementSequence();
                if (VoiceSynth.Instance == null)
                {
                    return;
                }

                // Only racers carrying one of the four finish flags are announced, in ascending
                // Posicion.
                anuncio.Cars = positions
                    .Where(p => p.StatusRacer == FlagStatus.Meta1
                        || p.StatusRacer == FlagStatus.Meta2
                        || p.StatusRacer == FlagStatus.Meta3
                        || p.StatusRacer == FlagStatus.Meta)
                    .OrderBy(p => p.Posicion)
                    .ToList();
                // ReportStep is the number of announced racers, and RemainingSeconds the time left
                // on the race clock: what a countdown shows, or the limit less the time run.
                anuncio.ReportStep = anuncio.Cars.Count;
                // Countdown example: with 01:30 showing, 90 seconds remain. Counting up with a
                // 05:00 limit and 03:20 run, it is 100. With no limit, or nothing left, it is 0.
                TimeSpan restante = chronometer.DireccionConteo == ToggleState.Descendente ? chronometer.TiempoActual : chronometer.TiempoLimite - chronometer.TiempoActual;
                anuncio.RemainingSeconds = chronometer.HasTimeLimit() && restante > TimeSpan.Zero ? (int)restante.TotalSeconds : 0;

                // Dispatcher.Invoke runs AnnounceResultsAsync on the UI thread and returns the
                // Task it produces; that Task is not awaited here.
                Dispatcher.Invoke(new Func<Task>(anuncio.AnnounceResultsAsync));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Actualiza VUELTAS FALTANTES considerando pilotos en PIT LANE
        /// </summary>
        private void RefreshStatusText()
        {
            try
            {
                // The leader's lap count, or 0 when there are no racers.
                int maxVueltas = positions.Any() ? positions.Max(c => c.Vueltas) : 0;
                int cantMetaProximaVuelta = ParseLapCount(lapsTextBox);

                // BuildRaceTimeText returns CachedString33 when no race time is set, the same test
                // CheckTimeCondition uses for EstaConfigurado.
                string proxim = BuildRaceTimeText();
                bool proximoPendien = proxim != StringTable.CachedString33();
                string tiempoProximaVuelta = StringTable.CachedString34();

                // There are four cases: time only, laps only, both (leader's laps with the time),
                // or neither configured.
                if (proximoPendien && cantMetaProximaVuelta == 0)
                    tiempoProximaVuelta = StringTable.CachedString35() + proxim;
                else if (!proximoPendien && cantMetaProximaVuelta > 0)
                    tiempoProximaVuelta = $"{StringTable.CachedString73()}{maxVueltas}{StringTable.CachedString74()}{cantMetaProximaVuelta}";
                else if (proximoPendien && cantMetaProximaVuelta > 0)
                    tiempoProximaVuelta = $"{StringTable.CachedString37()}{maxVueltas}{StringTable.CachedString38()}{proxim}";
                else
                    tiempoProximaVuelta = StringTable.CachedString39();

                // A stopped or paused race wraps the chosen text between two extra strings; a
                // running race shows it bare.
                if (raceState == LinkStatus.Stopped)
                {
                    tiempoProximaVuelta = StringTable.CachedString79() + tiempoProximaVuelta + StringTable.CachedString80();
                }
                else if (raceState == LinkStatus.Paused)
                {
                    tiempoProximaVuelta = StringTable.CachedString81() + tiempoProximaVuelta + StringTable.CachedString82();
                }

                // The text reaches the screen through the view model's VUELTAValor property.
                raceViewModel.VUELTAValor = tiempoProximaVuelta;
            }
            catch (Exception) { }
        }

        private void CheckFinishConditions()
        {
            try
            {
                // Finish conditions are only evaluated under a green light while the race is on
                // (Salida, from lights out). ResetRace sets the light to Off, which stops further
                // evaluation.
                if (EstadoGlobal.EstadoSemaforo != SemaforoStatus.Verde)
                {
                    return;
                }

                if (raceState != LinkStatus.Salida)
                {
                    return;
                }

                // Both checks run on every pass so each can latch independently with its own
                // MomentoDeteccion, which PickFinishCondition compares.
                CheckPositionCondition();
                CheckTimeCondition();

                if (!positionCondition.EstaCumplido && !timeCondition.EstaCumplido)
                {
                    return;
                }

                // This is null when neither condition is both configured and met, for example if
                // the laps box was cleared after the laps condition latched.
                RequirementStatus condicion = PickFinishCondition();
                if (condicion == null)
                {
                    return;
                }

                // The chronometer is stopped inside ApplyFinishCondition before the chosen
                // completion runs.
                ApplyFinishCondition(condicion);
                SetMainButtonsEnabled(false, false, true);
            }
            catch (Exception) { }
        }

        private void CheckPositionCondition()
        {
            // ConfigCheck carries the status names that count as no longer racing for the laps
            // condition.
            ConfigCheck verificacion = new ConfigCheck();
            int cantVueltas = ParseLapCount(lapsTextBox);
            // The laps condition is configured only when the laps box parses to a positive count;
            // this is recomputed on every pass.
            positionCondition.EstaConfigurado = cantVueltas > 0;

            if (!positionCondition.EstaConfigurado)
            {
                return;
            }

            // Once met, the condition stays met and its detection time is not overwritten.
            if (positionCondition.EstaCumplido)
            {
                return;
            }

            // Racers with the Off flag are ignored; with nobody else on track the condition is
            // never met.
            List<PosicionPistaModel> enPista = positions.Where(p => p.StatusRacer != FlagStatus.Off).ToList();
            if (enPista.Count == 0)
            {
                return;
            }

            verificacion.ExcludedStatusNames = new string[]
            {
                StringTable.CachedString62(),
                StringTable.CachedString63(),
                StringTable.CachedString64(),
                StringTable.CachedString65(),
                StringTable.CachedString66(),
                StringTable.CachedString67(),
                StringTable.CachedString68(),
                StringTable.CachedString69(),
                StringTable.CachedString70()
            };

            // The condition is met only when every racer on track passes HasExcludedStatus; a
            // single racer failing the test keeps it open.
            if (enPista.Where(verificacion.HasExcludedStatus).ToList().Count == enPista.Count)
            {
                positionCondition.EstaCumplido = true;
                positionCondition.MomentoDeteccion = DateTime.Now;
            }
        }

        private void CheckTimeCondition()
        {
            string tiempo = BuildRaceTimeText();
            // The time condition counts as configured whenever a race time is set, whatever the
            // laps box holds.
            timeCondition.EstaConfigurado = tiempo != StringTable.CachedString33();

            if (!timeCondition.EstaConfigurado || chronometer == null)
            {
                return;
            }

            if (timeCondition.EstaCumplido)
            {
                return;
            }

            bool cumplido = false;

            // With On, the chronometer's own EstaFinalizado decides. With Off, the elapsed time is
            // compared to the parsed limit. Any other direction leaves the condition unmet on this
            // pass.
            if (chronometer.DireccionConteo == ToggleState.On)
            {
                cumplido = chronometer.EstaFinalizado;
            }
            else if (chronometer.DireccionConteo == ToggleState.Off)
            {
                try
                {
                    // If the time text does not match the CachedString92 format, the exception is
                    // swallowed and cumplido stays false.
                    TimeSpan limite = TimeSpan.ParseExact(tiempo, StringTable.CachedString92(), null);
                    // Uses >=, so a 05:00 limit is met exactly when 05:00 has run.
                    cumplido = chronometer.TiempoActual >= limite;
                }
                catch (Exception) { }
            }

            if (cumplido)
            {
                timeCondition.EstaCumplido = true;
                timeCondition.MomentoDeteccion = DateTime.Now;
            }
        }

        private RequirementStatus PickFinishCondition()
        {
            // A condition counts only if it is both configured now and latched.
            bool porPosicion = positionCondition.EstaConfigurado && positionCondition.EstaCumplido;
            bool porTiempo = timeCondition.EstaConfigurado && timeCondition.EstaCumplido;

            if (!porPosicion && porTiempo)
            {
                return timeCondition;
            }

            if (porPosicion && !porTiempo)
            {
                return positionCondition;
            }

            if (porPosicion && porTiempo)
            {
                // When both are met, the earlier detection wins. Laps at 12:00:05 and time at
                // 12:00:03 choose time, and equal instants also choose time.
                if (!(positionCondition.MomentoDeteccion < timeCondition.MomentoDeteccion))
                {
                    return timeCondition;
                }
                return positionCondition;
            }

            return null;
        }

        private void ApplyFinishCondition(RequirementStatus condicion)
        {
            // The chronometer is stopped before either completion path, so later reads of
            // TiempoActual no longer advance.
            if (chronometer != null && chronometer.EstaEnEjecucion)
            {
                chronometer.Stop();
            }

            // Reference comparison against the two fields; any other object only stops the
            // chronometer.
            if (condicion == positionCondition)
            {
                CompleteByPosition();
                return;
            }

            if (condicion == timeCondition)
            {
                CompleteByTime();
            }
        }

        private void ProcessCrossings()
        {
            try
            {
                // LapCheck decides per racer whether the lap target from GetTotalLaps has been
                // reached.
                LapCheck verificacion = new LapCheck();
                verificacion.MinLaps = GetTotalLaps();
                List<PosicionPistaModel> enPista = positions.Where(p => p.StatusRacer != FlagStatus.Off).ToList();

                // With a lap target of 0 nothing is flagged and no state changes.
                if (verificacion.MinLaps == 0)
                {
                    return;
                }

                // Arrivals are ranked by laps descending, then total time; their index in this
                // list picks the flag.
                List<PosicionPistaModel> llegados = enPista
                    .Where(verificacion.ReachedMinLaps)
                    .OrderByDescending(p => p.Vueltas)
                    .ThenBy(p => p.TiempoTotal)
                    .ToList();

                // Flags are reapplied to every arrival on each pass, so a later arrival can shift
                // who holds Meta1 to Meta3.
                for (int i = 0; i < llegados.Count; i++)
                {
                    FlagStatus flag = GetFlagForPosition(i);
                    ApplyFlagStatus(llegados[i], flag);
                }

                // These fields record the lap target, that results exist and how many racers have
                // arrived.
                fixedLapTarget = verificacion.MinLaps;
                hasResults = true;
                countdownSeconds = llegados.Count;

                RebuildStandings();
                RefreshRacersList();

                if (speedLabel != null)
                {
                    speedLabel.Content = StringTable.CachedString93();
                }

                string textoVueltas = $"{StringTable.CachedString94()}{fixedLapTarget}{StringTable.CachedString95()}";
                // The lap display is replaced by a fixed text built around the lap target.
                raceViewModel.ActualizarVueltas(null, null, textoVueltas);

                // The podium needs three arrivals, or every racer on track when fewer than three
                // are racing; with two on track, two arrivals suffice.
                int minimoPodio = Math.Min(3, enPista.Count);
                if (llegados.Count >= minimoPodio)
                {
                    // The awards window opens once per race (awardsWindowShown), although the
                    // latched time condition brings every later pass back here. If every racer on
                    // track has arrived, the race then completes.
                    if (!awardsWindowShown)
                    {
                        OpenAwardsWindow();
                    }
                    awardsWindowShown = true;
                    if (llegados.Count >= enPista.Count)
                    {
                        EndRaceSession();
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The index is 0-based: 0, 1 and 2 give Meta1, Meta2 and Meta3, and every later index
        /// gives Meta.
        /// </summary>
        private FlagStatus GetFlagForPosition(int indice)
        {
            FlagStatus flag;
            switch (indice)
            {
                case 0:
                    flag = FlagStatus.Meta1;
                    break;
                case 1:
                    flag = FlagStatus.Meta2;
                    break;
                case 2:
                    flag = FlagStatus.Meta3;
                    break;
                default:
                    flag = FlagStatus.Meta;
                    break;
            }
            return flag;
        }

        private void CompleteByTime()
        {
            try
            {
                // The time path only ranks crossings; ending the session happens inside
                // ProcessCrossings once every racer on track has arrived.
                ProcessCrossings();
                UpdateStartButtonEnabled();
            }
            catch (Exception) { }
        }

        private void OpenAwardsWindow()
        {
            try
            {
                // Results are announced before any window opens, in every mode; the awards windows
                // appear only in competition mode.
                PublishResults();

                if (EstadoGlobal.EstadoActual == EstadoAT.ModoCarreraCompetencia)
                {
                    try
                    {
                        // The board monitor gets its own copy below, so neither window fans out to
                        // the other monitors (modoDemo).
                        new PremiacionWindow(positions) { Owner = this }.Show();

                        if (boardWindow != null && boardWindow.IsVisible)
                        {
                            try
                            {
                                // The board copy gets a new ObservableCollection over the same
                                // racer objects, so its list is separate but the racers are
                                // shared.
                                new PremiacionWindow(new ObservableCollection<PosicionPistaModel>(positions)) { Owner = boardWindow }.Show();
                            }
                            catch (Exception) { }
                        }
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
        }

        private void CompleteByPosition()
        {
            try
            {
                // This count includes racers with the Off flag; with zero racers only the state
                // change below runs.
                int totalPilotos = positions.Count;

                // With more racers the laps condition is met when the last car still out retires:
                // the race ends as after a last finisher (EndRaceSession: podium, results, save).
                if (totalPilotos > 1)
                {
                    EndRaceSession();
                }

                // The race is marked inactive and the chronometer stopped in both branches, even
                // after EndRaceSession.
                isRaceActive = false;
                if (chronometer != null && chronometer.EstaEnEjecucion)
                {
                    chronometer.Stop();
                }

                // With a single racer, the remaining finish flags, final positions and awards run
                // here. With more racers EndRaceSession did that above; only the state changes.
                if (totalPilotos == 1)
                {
                    raceState = LinkStatus.Finished;
                    FinishRemainingRacers();
                }
                else
                {
                    raceState = LinkStatus.Finished;
                }

                // The start button's enabled state is refreshed last, after raceState has become
                // Finished.
                UpdateStartButtonEnabled();
            }
            catch (Exception) { }
        }

        private void FinishRemainingRacers()
        {
            try
            {
                // The lap target is read from the laps box again here, not taken from
                // fixedLapTarget.
                int cantVueltas = ParseLapCount(lapsTextBox);

                foreach (PosicionPistaModel piloto in positions)
                {
                    // A racer still racing or in the pit lane at the end gets the finish flag when
                    // not blocked and at or past the lap target; finishers keep their own flag.
                    if (!IsFlagBlocking(piloto.StatusRacer) && piloto.Vueltas >= cantVueltas
                        && (piloto.StatusRacer == FlagStatus.Racing || piloto.StatusRacer == FlagStatus.PitLane))
                    {
                        ApplyFlagStatus(piloto, FlagStatus.Meta);
                    }
                }

                // The order matters: standings are rebuilt with the new flags, then final
                // positions applied, then results announced and shown.
                RebuildStandings();
                ApplyFinalPositions();
                PublishResults();

                if (EstadoGlobal.EstadoActual == EstadoAT.ModoCarreraCompetencia)
                {
                    try
                    {
                        new PremiacionWindow(positions) { Owner = this }.Show();

                        if (boardWindow != null && boardWindow.IsVisible)
                        {
                            try
                            {
                                new PremiacionWindow(new ObservableCollection<PosicionPistaModel>(positions)) { Owner = boardWindow }.Show();
                            }
                            catch (Exception) { }
                        }
                    }
                    catch (Exception) { }
                }

                if (EstadoGlobal.EstadoActual == EstadoAT.ModoCarreraCompetencia)
                {
                    // Statistics are saved only in competition mode, after the awards windows have
                    // been opened.
                    SaveRaceStatistics();
                }
            }
            catch (Exception) { }
        }

        private void ResetRace()
        {
            try
            {
                // The race is marked inactive and stopped before flags are assigned, so
                // CheckFinishConditions no longer acts on later passes.
                isRaceActive = false;
                raceState = LinkStatus.Stopped;
                EstadoGlobal.EstadoSemaforo = SemaforoStatus.Off;

                if (chronometer != null && chronometer.EstaEnEjecucion)
                {
                    chronometer.Stop();
                }

                // The racers who had finished receive their finish flag and position in the
                // time-based order; the others keep their own flag.
                AssignFinishFlagsByTime();
                // The buttons get the same enabled pattern as after a finish condition.
                SetMainButtonsEnabled(false, false, true);
                raceViewModel.ActualizarVueltas(null, null, StringTable.CachedString96());

                try
                {
                    // A failure to play the system sound is ignored so the reset still completes.
                    System.Media.SystemSounds.Exclamation.Play();
                }
                catch
                {
                }

                // Display refreshes come after the flag and position changes so every view shows
                // the ranked result.
                RefreshStatusText();
                PushPositionsToBoard();
                RefreshRacersList();
                UpdateStartButtonEnabled();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Indica si el piloto puede cambiar de estado
        /// </summary>
        private bool IsRacerEligible(PosicionPistaModel piloto)
        {
            // A stopped race freezes every racer's flag.
            if (raceState == LinkStatus.Stopped)
            {
                return false;
            }

            // Racers already holding a finish flag keep it.
            if (piloto.StatusRacer == FlagStatus.Meta1 || piloto.StatusRacer == FlagStatus.Meta2 ||
                piloto.StatusRacer == FlagStatus.Meta3 || piloto.StatusRacer == FlagStatus.Meta)
            {
                return false;
            }

            // Acciones para piloto "descalificado" y que no cambian de estado al cruzar el semaforo.
            if (piloto.StatusRacer == FlagStatus.JumpStart || piloto.StatusRacer == FlagStatus.RetiradoOff ||
                piloto.StatusRacer == FlagStatus.Retirado || piloto.StatusRacer == FlagStatus.MandoOff)
            {
                return false;
            }

            return true;
        }

        private void AssignFinishFlagsByTime()
        {
            try
            {
                // This order matches RebuildStandings, except that the racer number is not used as
                // a tiebreak. Only the racers home are ranked.
                var ordenados = positions
                  .Where(p => p.completoMeta)
                  .OrderByDescending(p => p.Vueltas)
                  .ThenBy(p => p.MejorTiempo)
                  .ThenBy(p => p.TiempoTotal)
                  .ToList();

                // Example: four finishers get Meta1, Meta2, Meta3 and Meta with positions 1 to 4;
                // racers who had not finished keep their previous Posicion.
                int pos = 1;

                foreach (var p in ordenados)
                {
                    FlagStatus flag;

                    if (pos == 1) flag = FlagStatus.Meta1;
                    else if (pos == 2) flag = FlagStatus.Meta2;
                    else if (pos == 3) flag = FlagStatus.Meta3;
                    else flag = FlagStatus.Meta;

                    ApplyFlagStatus(p, flag);
                    p.Posicion = pos;
                    pos++;
                }
            }
            catch (Exception)
            {
            }
        }

        private void AssignFinishFlagsByLap()
        {
            try
            {
                // Only racers with neither a finish flag nor a retired, jump-start or switched-off
                // flag are ranked, in their current Posicion order.
                var ordenados = positions
                  .Where(p => p.StatusRacer != FlagStatus.Meta1 && p.StatusRacer != FlagStatus.Meta2 && p.StatusRacer != FlagStatus.Meta3 && p.StatusRacer != FlagStatus.Meta && p.StatusRacer != FlagStatus.RetiradoOff && p.StatusRacer != FlagStatus.Retirado && p.StatusRacer != FlagStatus.JumpStart && p.StatusRacer != FlagStatus.MandoOff)
                  .OrderBy(p => p.Posicion)
                  .ToList();

                int pos = 1;

                foreach (var p in ordenados)
                {
                    FlagStatus flag;

                    // The first three in that order take Meta1 to Meta3, and everyone after takes
                    // Meta.
                    if (pos == 1) flag = FlagStatus.Meta1;
                    else if (pos == 2) flag = FlagStatus.Meta2;
                    else if (pos == 3) flag = FlagStatus.Meta3;
                    else flag = FlagStatus.Meta;

                    // StatusRacer is set directly and then passed through ApplyFlagStatus with the
                    // same flag.
                    p.StatusRacer = flag;
                    ApplyFlagStatus(p, flag);
                    pos++;
                }

                // Disqualified racers (retired, jump start, switched off) keep their own flag, so
                // they never take a finish flag or a podium place.
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Metodos Socket

        /// <summary>
        /// Actualizar el ItemsControl para mostrar las diferencias de tiempo
        /// </summary>
        private void RefreshRacersList()
        {
            // Se puede forzar el refresco del ItemsControl
            positionsList.ItemsSource = null;
            // Rebinding to the same collection makes the ItemsControl regenerate its items,
            // picking up changed values in the racer objects.
            positionsList.ItemsSource = positions;
            PushPositionsToBoard();
        }

        /// <summary>
        /// Restablecer gasolina y neumáticos de los pilotos
        /// </summary>
        public void ResetCarStatus()
        {
            // Every racer is reset to 100 fuel and 100 tyres, whatever their flag.
            foreach (var piloto in positions)
            {
                piloto.Gasolina = 100;
                piloto.Neumaticos = 100;
            }
        }

        private void OnGasoOk(int numero)
        {
        }

        private void OnReduOk(int numero)
        {
        }

        private void OnFrenoOk(int numero)
        {
        }

        private void OnStopOkRetireCar(int numero)
        {
            // RetireCarContext carries this window and the car number so RetireCar can run as a
            // parameterless Action.
            RetireCarContext contexto = new RetireCarContext();
            contexto.Race = this;
            contexto.CarId = numero;

            try
            {
                // Invoke blocks the calling thread until RetireCar has run on the UI thread;
                // exceptions from it are swallowed.
                Application.Current.Dispatcher.Invoke(new Action(contexto.RetireCar));
            }
            catch (Exception) { }
        }

        #endregion

        #region Ventanas y monitores

        private void InvokeUiRefresh()
        {
            // Both helpers marshal onto this window's dispatcher and wait for the work to finish.
            Dispatcher.Invoke(new Action(RefreshWindowLayout));
        }

        public void InvokeLayoutUpdate()
        {
            Dispatcher.Invoke(new Action(UpdateBoardToggleImage));
        }

        private void LoadFlagImage(string nombreImagen)
        {
            try
            {
                // The absolute URI is a fixed prefix, the image name and a fixed suffix; if it
                // fails to build or load, the previous image stays.
                Uri uri = new Uri(StringTable.CachedString97() + nombreImagen + StringTable.CachedString28(), UriKind.Absolute);
                flagImage.Source = new BitmapImage(uri);
            }
            catch (Exception) { }
        }

        private bool IsMultiMonitorLayout()
        {
            // More than one monitor is assumed when the virtual screen is larger than the primary
            // screen, or starts left of or above it.
            return SystemParameters.VirtualScreenWidth > SystemParameters.PrimaryScreenWidth
                || SystemParameters.VirtualScreenHeight > SystemParameters.PrimaryScreenHeight
                || SystemParameters.VirtualScreenLeft < 0d
                || SystemParameters.VirtualScreenTop < 0d;
        }

        private void OnScreenChanged(object sender, EventArgs e)
        {
            // A display change first refreshes this window's layout, then places or hides the
            // board window.
            InvokeUiRefresh();
            ArrangeBoardWindow();
        }

        private void ArrangeBoardWindow()
        {
            bool multiMonitor = IsMultiMonitorLayout();

            if (boardWindow != null)
            {
                // On several monitors the board follows isBoardVisible: shown and placed when
                // wanted, only repositioned when already visible, and hidden when not wanted.
                if (multiMonitor)
                {
                    if (isBoardVisible && !boardWindow.IsVisible)
                    {
                        PlaceOnVirtualScreen(boardWindow);
                        boardWindow.Show();
                        boardWindow.Visibility = Visibility.Visible;
                    }
                    else if (isBoardVisible && boardWindow.IsVisible)
                    {
                        PlaceOnVirtualScreen(boardWindow);
                    }
                    else if (!isBoardVisible && boardWindow.IsVisible)
                    {
                        boardWindow.Hide();
                        boardWindow.Visibility = Visibility.Hidden;
                    }
                }
                else if (boardWindow.IsVisible)
                {
                    boardWindow.Hide();
                    boardWindow.Visibility = Visibility.Hidden;
                }
            }

            // The toggle image is updated in every case, even when there is no board window.
            InvokeLayoutUpdate();
        }

        #endregion

        #region  Eventos y Manejadores

        private void OnStartButtonEnter(object sender, MouseEventArgs e)
        {
            // The hover and press images only appear while resetButton is enabled.
            if (resetButton.IsEnabled)
            {
                LoadFlagImage(StringTable.CachedString98());
            }
        }

        private void OnStartButtonLeave(object sender, MouseEventArgs e)
        {
            InvokeLayoutUpdate();
        }

        private void OnStartButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (resetButton.IsEnabled)
            {
                LoadFlagImage(StringTable.CachedString99());
            }
        }

        private void OnStartButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing over an enabled button returns to the hover image; otherwise the normal
            // toggle image is restored.
            if (resetButton.IsMouseOver && resetButton.IsEnabled)
            {
                LoadFlagImage(StringTable.CachedString98());
                return;
            }
            InvokeLayoutUpdate();
        }

        private void HookWindowMessages()
        {
            try
            {
                // The hook needs the window's HwndSource, so nothing is hooked if the window has
                // no native handle yet.
                HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
                if (source != null)
                {
                    hwndSource = source;
                    hwndSource.AddHook(new HwndSourceHook(HandleWindowMessage));
                }
            }
            catch (Exception) { }
        }

        private IntPtr HandleWindowMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // WM_DISPLAYCHANGE
            if (msg == 0x007E)
            {
                // BeginInvoke queues the screen handling so the hook returns at once; handled
                // stays false and zero is returned, so the message keeps its default processing.
                Dispatcher.BeginInvoke(new Action(() => OnScreenChanged(this, EventArgs.Empty)));
            }
            return IntPtr.Zero;
        }

        private void SyncBoardWindow()
        {
            // The board is only repositioned and refreshed while it is visible.
            if (boardWindow != null && boardWindow.IsVisible)
            {
                PlaceOnVirtualScreen(boardWindow);
                RefreshRacersList();
            }
        }

        private void ValidateLapInput(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            // Empty or non-numeric text is replaced by CachedString15 instead of being kept.
            if (string.IsNullOrWhiteSpace(textBox.Text))
            {
                textBox.Text = StringTable.CachedString15();
                textBox.Background = Brushes.Black;
            }
            else
            {
                int valor;
                if (!int.TryParse(textBox.Text, out valor))
                {
                    textBox.Text = StringTable.CachedString15();
                    textBox.Background = Brushes.Black;
                }
                else
                {
                    // In race mode without InterData, the laps box accepts only 1 to 3. For
                    // example, 0 or 5 becomes 3 with a warning.
                    if (textBox == lapsTextBox && !VarGlobal.IsInterDataActiva && isRaceMode)
                    {
                        if (valor == 0 || valor > 3)
                        {
                            valor = 3;
                            textBox.Text = valor.ToString();
                            MessageBox.Show(StringTable.CachedString101(), StringTable.CachedString102(), MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }

                    // ClampToFormat may rewrite the value; the Text is only assigned when it
                    // differs, so it is not set again needlessly.
                    string textoFormateado = ClampToFormat(textBox, valor);
                    if (textoFormateado != textBox.Text)
                    {
                        textBox.Text = textoFormateado;
                    }
                    textBox.Background = Brushes.Black;
                }
            }

            // A changed time field is pushed to the chronometer, and a change to laps or time
            // refreshes the summary.
            if (IsTimeField(textBox))
            {
                BuildRaceTimeText();
                ApplyChronometerTime();
            }

            if (textBox == lapsTextBox || IsTimeField(textBox))
            {
                UpdateLapsSummary();
            }
        }

        private void OnLapInputPreview(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            // Any non-digit in the typed text rejects the whole input with a beep.
            foreach (char caracter in e.Text)
            {
                if (!char.IsDigit(caracter))
                {
                    e.Handled = true;
                    SystemSounds.Beep.Play();
                    return;
                }
            }

            // Digits are still rejected when the text they would produce fails IsValidValue for
            // that box.
            string nuevoTexto = ComputeNewText(textBox, e.Text);
            if (!IsValidValue(textBox, nuevoTexto))
            {
                e.Handled = true;
                SystemSounds.Beep.Play();
            }
        }

        private void OnLapInputKeyDown(object sender, KeyEventArgs e)
        {
            // Editing and navigation keys always pass, so the box can still be corrected.
            if (e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Tab || e.Key == Key.Enter || e.Key == Key.Escape
                || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Home || e.Key == Key.End)
            {
                return;
            }

            // Ctrl+V, C, X and A pass here; typed text is still checked in the preview handler.
            if ((e.Key == Key.V && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                || (e.Key == Key.C && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                || (e.Key == Key.X && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                || (e.Key == Key.A && Keyboard.Modifiers.HasFlag(ModifierKeys.Control)))
            {
                return;
            }

            // Any other key outside the top-row digits and the numeric keypad digits is blocked
            // with a beep.
            if (e.Key < Key.D0 || e.Key > Key.D9)
            {
                if (e.Key < Key.NumPad0 || e.Key > Key.NumPad9)
                {
                    e.Handled = true;
                    SystemSounds.Beep.Play();
                }
            }
        }

        #endregion
    }
}
