/*
 * Runs the race side of the Carreras window. It saves the music and effects volumes to the
 * playlist JSON file. It builds the race time from four text boxes and derives the race modality,
 * which goes to raceViewModel and EstadoGlobal. It switches between practice, qualifying and race
 * modes from buttons, and assigns Meta1, Meta2, Meta3 or Meta as cars cross the line with enough
 * laps. It ends or stops the race, rebuilds standings and saves statistics. These methods share
 * positions, raceStatistics, hasResults, awardsWindowShown, isRaceActive and raceState;
 * ProcessLapCrossing can open the awards window and call EndRaceSession, which clears hasResults
 * and awardsWindowShown for the next race.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using GalveTec.Common;
using GalveTec.Domain;
using GalveTec.Models;
using Localization;
using Bluetooth;

namespace GalveTec
{
    /// <summary>
    /// Lógica de interacción para Carreras.xaml
    /// </summary>
    public partial class Carreras : Window
    {
        // Guarda los volúmenes de música y efectos en la playlist.
        private void SavePlaylistConfig()
        {
            // Any I/O or JSON error ends the method inside the catch without reporting it, so a
            // failed write leaves the file as it was or unwritten.
            try
            {
                if (System.IO.File.Exists(VarGlobal.PlaylistPath))
                {
                    // The existing file is read back first so every other field it holds, such as
                    // the playlist items, is written out again; only the two volumes and
                    // LastModified are replaced.
                    var json = System.IO.File.ReadAllText(VarGlobal.PlaylistPath);
                    // A file whose JSON is the literal null deserializes to null, and the fallback
                    // gives a fresh config so the volume assignments below still have an object.
                    Models.PlaylistConfig playlist = System.Text.Json.JsonSerializer.Deserialize<Models.PlaylistConfig>(json) ?? new Models.PlaylistConfig();
                    
                    playlist.MusicVolume = raceViewModel.KnobMusicaValue;
                    playlist.FxsVolume = raceViewModel.KnobFxsValue;
                    playlist.LastModified = DateTime.Now;
                    
                    var options = new System.Text.Json.JsonSerializerOptions 
                    { 
                        WriteIndented = true,
                        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                    };
                    var updatedJson = System.Text.Json.JsonSerializer.Serialize(playlist, options);
                    System.IO.File.WriteAllText(VarGlobal.PlaylistPath, updatedJson);
                }
                else
                {
                    // Si no existe el archivo, creamos uno nuevo con los valores actuales
                    var playlist = new Models.PlaylistConfig
                    {
                        MusicVolume = raceViewModel.KnobMusicaValue,
                        FxsVolume = raceViewModel.KnobFxsValue,
                        LastModified = DateTime.Now,
                        PlaylistItems = new List<Models.PlaylistItem>()
                    };

                    var options = new System.Text.Json.JsonSerializerOptions
                    {
                        WriteIndented = true,
                        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                    };
                    var json = System.Text.Json.JsonSerializer.Serialize(playlist, options);
                    // For a bare file name GetDirectoryName gives an empty string, so no directory
                    // is created and the file goes to the current working directory.
                    var directory = System.IO.Path.GetDirectoryName(VarGlobal.PlaylistPath);
                    if (!string.IsNullOrEmpty(directory) && !System.IO.Directory.Exists(directory))
                    {
                        System.IO.Directory.CreateDirectory(directory);
                    }
                    System.IO.File.WriteAllText(VarGlobal.PlaylistPath, json);
                }
            }
            catch (Exception)
            {
            }
        }

        // Gestión de eventos de cambio.
        private void OnLapsChanged(object? sender, EventArgs e)
        {
            // The laps, time, positions and status events all go through DispatchSecondUpdate, so
            // each kind of change shares one refresh path.
            DispatchSecondUpdate();
        }
        
        private void OnTimeChanged(object? sender, EventArgs e)
        {
            DispatchSecondUpdate();
        }
        
        private void OnPositionsChanged(object? sender, EventArgs e)
        {
            DispatchSecondUpdate();
        }

        private void OnStatusChanged(object? sender, EventArgs e)
        {
            DispatchSecondUpdate();
        }

        private void OnSemaforoMessage(object? sender, string e)
        {
            Dispatcher.Invoke(() =>
            {
            });
        }

        // Habilitar los botones según exista o no el pitlane.
        private void UpdatePitLaneButtons()
        {
            // Both buttons follow VarGlobal.PitLaneExiste. Without a pit lane, pitLaneActive is
            // forced off so an earlier pit-lane mode cannot stay on while its button is disabled.
            PitLaneButton.IsEnabled = VarGlobal.PitLaneExiste;
            muteButton.IsEnabled = VarGlobal.PitLaneExiste;
            
            if (!VarGlobal.PitLaneExiste)
            {
                pitLaneActive = false;
            }

            // Rebinds the list to the positions collection each time the pit-lane buttons are
            // updated.
            positionsList.ItemsSource = positions;
        }

        // Inicializar eventos de entrada de los textbox.
        private void RegisterTextBoxHandlers()
        {
            // Null boxes are skipped. Each remaining box gets a filter for typed characters, key
            // handling, validation when focus leaves, and paste interception, so pasted text is
            // checked as well as typed text.
            var textBoxes = new[] { hoursTextBox, minutesTextBox, secondsTextBox, millisTextBox, lapsTextBox };
            foreach (var tb in textBoxes)
            {
                if (tb != null)
                {
                    tb.PreviewTextInput += OnLapInputPreview;
                    tb.PreviewKeyDown += OnLapInputKeyDown;
                    tb.LostFocus += ValidateLapInput;
                    DataObject.AddPastingHandler(tb, OnTextPasting);
                }
            }
        }

        // Inicializar eventos para cuando modificamos el valor de los textbox.
        private void RegisterTextChangedHandlers()
        {
            // The laps box and the four time boxes go to different handlers: OnTextChanged for
            // laps, OnTextChangedRefresh for hours, minutes, seconds and milliseconds.
            lapsTextBox.TextChanged += OnTextChanged;
            
            hoursTextBox.TextChanged += OnTextChangedRefresh;
            minutesTextBox.TextChanged += OnTextChangedRefresh;
            secondsTextBox.TextChanged += OnTextChangedRefresh;
            millisTextBox.TextChanged += OnTextChangedRefresh;
        }

        private void NoOpHandler()
        {
        }

        // Compone el tiempo de la carrera a partir de los textbox.
        private string BuildRaceTimeText()
        {
            try
            {
                // Each part is left-padded with zeros to two digits, or three for milliseconds. A
                // null box falls back to a cached default. For example, hours "1", minutes "5",
                // seconds "7" and millis "42" become "01", "05", "07" and "042" joined by the
                // cached separators. PadLeft never truncates, so "123" hours stays three digits.
                return $"{(hoursTextBox?.Text ?? StringTable.CachedString29()).PadLeft(2, '0')}{StringTable.CachedString30()}" +
                       $"{(minutesTextBox?.Text ?? StringTable.CachedString29()).PadLeft(2, '0')}{StringTable.CachedString30()}" +
                       $"{(secondsTextBox?.Text ?? StringTable.CachedString29()).PadLeft(2, '0')}{StringTable.CachedString31()}" +
                       $"{(millisTextBox?.Text ?? StringTable.CachedString32()).PadLeft(3, '0')}";
            }
            catch
            {
                // This fallback is the same value that UpdateLapsSummary, ToggleRacingMode and
                // ProcessLapCrossing compare against to decide that no race time is configured.
                return StringTable.CachedString33();
            }
        }

        // Método que configura la hora y vueltas de la carrera
        private void ApplyChronometerTime()
        {
            try
            {
                // The time is pushed into the chronometer before the summary is rebuilt.
                // UpdateLapsSummary composes the text again itself rather than receiving this one.
                string tiempoComponer = BuildRaceTimeText();
                chronometer.SetTimeFromString(tiempoComponer);
                UpdateLapsSummary();
            }
            catch (Exception)
            {
            }
        }

        // Método que sirve para actualizar el estado de la carrera en función de los valores de tiempo y vueltas.
        private void UpdateLapsSummary()
        {
            try
            {
                string tiempoComponer = BuildRaceTimeText();
                
                // A laps box that is empty or not numeric counts as 0 laps here.
                int numeroVueltasCompetencia = ParseLapCount(lapsTextBox);
                // Any composed text other than the CachedString33 value counts as a configured
                // race time.
                bool hayTiempoCarrera = (tiempoComponer != StringTable.CachedString33());

                string vueltasFinal = StringTable.CachedString34();

                // The four combinations of time set or not and laps zero or positive each set a
                // display text and one ModalidadCarreraStatus. For example, laps "0" with a time
                // set gives SiHayTiempoNoHayVueltas.
                if (hayTiempoCarrera && numeroVueltasCompetencia == 0)
                {
                    vueltasFinal = StringTable.CachedString35() + BuildRaceTimeText();
                    EstadoGlobal.EstadoModalidadCarrera = Common.ModalidadCarreraStatus.SiHayTiempoNoHayVueltas;
                }
                else if (!hayTiempoCarrera && numeroVueltasCompetencia > 0)
                {
                    vueltasFinal = $"{StringTable.CachedString36()}{numeroVueltasCompetencia}";
                    EstadoGlobal.EstadoModalidadCarrera = Common.ModalidadCarreraStatus.NoHayTiempoSiHayVueltas;
                }
                else if (hayTiempoCarrera && numeroVueltasCompetencia > 0)
                {
                    vueltasFinal = $"{StringTable.CachedString37()}{numeroVueltasCompetencia}{StringTable.CachedString38()}{BuildRaceTimeText()}";
                    EstadoGlobal.EstadoModalidadCarrera = Common.ModalidadCarreraStatus.SiHayTiempoSiHayVueltas;
                }
                else
                {
                    vueltasFinal = StringTable.CachedString39();
                    EstadoGlobal.EstadoModalidadCarrera = Common.ModalidadCarreraStatus.NoHayTiempoNoHayVueltas;
                }

                // The composed text is published only after the modality has been stored in
                // EstadoGlobal.
                raceViewModel.VUELTAValor = vueltasFinal;
            }
            catch (Exception)
            {
            }
        }

        // Método que sirve para convertir un TextBox a un Int.
        private int ParseLapCount(TextBox? tb)
        {
            // Null, empty, whitespace or non-numeric text yields 0. A negative number parses
            // through unchanged.
            if (tb == null || string.IsNullOrWhiteSpace(tb.Text))
                return 0;
            
            if (!int.TryParse(tb.Text, out int valor))
                return 0;
            
            return valor;
        }

        private void OnSemaforoSignalChanged(object? sender, ToggleState e)
        {
        }

        private void OnIdleTick(object? sender, EventArgs e)
        {
        }
        
        private void DispatchRaceRefresh(object? sender, EventArgs e)
        {
            // Invocar en el hilo de UI.
            Dispatcher.Invoke(RefreshStatusText);
        }

        private void OnElapsedIgnored(object? sender, EventArgs e)
        {
        }
        
        // Avisar una sola vez cuando un piloto tiene 10% o menos de gasolina o neumáticos
        private void UpdatePitWarnings()
        {
            // The warning latch lives on each racer as NotificadoPitsAl10, so one sound plays per
            // low-resource episode rather than on every call.
            try
            {
                foreach (var piloto in positions)
                {
                    // Ignorar pilotos sin estado o en pitlane
                    if (IsFlagBlocking(piloto.StatusRacer) || 
                        piloto.StatusRacer == Common.FlagStatus.PitLane)
                    {
                        continue;
                    }

                    bool necesitaIrAPit = false;

                    // Gasolina entre 1 y 10
                    if (piloto.Gasolina <= 10 && piloto.Gasolina > 0)
                    {
                        necesitaIrAPit = true;
                    }

                    // Neumáticos entre 1 y 10
                    if (piloto.Neumaticos <= 10 && piloto.Neumaticos > 0)
                    {
                        necesitaIrAPit = true;
                    }

                    // Si necesita ir a pit y no ha sido notificado, notificar una sola vez
                    if (necesitaIrAPit && !piloto.NotificadoPitsAl10)
                    {
                        piloto.NotificadoPitsAl10 = true;
                        PlayFx();
                    }
                    // Resetear la notificación cuando recupera gasolina o neumáticos
                    else if (!necesitaIrAPit)
                    {
                        piloto.NotificadoPitsAl10 = false;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnSemaforoCarreraStarted()
        {
            // Dispatcher.Invoke runs StartRaceOnUi synchronously on the UI thread, because the
            // semaphore can raise its event from another thread.
            Dispatcher.Invoke(new Action(StartRaceOnUi));
        }

        // Suscribirse al evento de inicio del semáforo.
        private void SubscribeSemaforoEvents(SemaphoreManager? semaforo)
        {
            if (semaforo == null)
            {
                return;
            }

            try
            {
                Action handler = OnSemaforoCarreraStarted;
                // The event is looked up by name through reflection. If it is not found, nothing
                // is subscribed. If the handler type does not match the event's delegate type,
                // AddEventHandler throws and the catch drops it.
                System.Reflection.EventInfo? evento = semaforo.GetType().GetEvent(nameof(SemaphoreManager.SemaforoCarreraIniciada));
                if (evento != null)
                {
                    evento.AddEventHandler(semaforo, handler);
                }
            }
            catch (Exception)
            {
            }
        }

        // Quitar la suscripción y cerrar el toast del semáforo.
        private void UnsubscribeSemaforoEvents(SemaphoreManager? semaforo)
        {
            if (semaforo == null)
            {
                return;
            }

            try
            {
                // Removes the handler that SubscribeSemaforoEvents added.
                semaforo.SemaforoCarreraIniciada -= OnSemaforoCarreraStarted;
                // Only the toast that FindToast associates with this window is closed.
                ToastSemaforoWindow toast = semaforo.FindToast(this);
                if (toast != null)
                {
                    toast.CloseToast();
                }
            }
            catch (Exception)
            {
            }
        }

        #region Eventos de Botones

        // Botón de prácticas
        private void TogglePracticeMode(object sender, RoutedEventArgs e)
        {
            // The cast throws if BtnRetire.Content is not an Image. That exception is not caught
            // here.
            var botonImagen = (Image)BtnRetire.Content;
            // The practice toggle flips isPracticeMode and switches the image on BtnRetire.
            isPracticeMode = !isPracticeMode;

            if (isPracticeMode)
            {
                // On entry: off cars are removed, the button layout is set, the state becomes
                // ModoCarreraPracticas, and the race is reset. currentFlag is set before all cars
                // get the Practices flag.
                RemoveOffCarsOnUi();
                botonImagen.Source = new BitmapImage(new Uri(StringTable.CachedString45(), UriKind.Relative));
                SetRaceButtonsEnabled(true, true, false, false);
                SetMainButtonsEnabled(false, false, false);
                SetBorderEnabled(false, false, false);
                EstadoGlobal.EstadoActual = Common.EstadoAT.ModoCarreraPracticas;
                DispatchFirstUpdate();
                ResetRaceOnUi(true);
                currentFlag = Common.FlagStatus.Practices;
                ApplyFlagToAllOnUi(Common.FlagStatus.Practices);
                raceViewModel.CambiarModoCarrera(StringTable.CachedString46());
                raceViewModel.VUELTAValor = StringTable.CachedString39();
                UpdateStartButtonEnabled();
                // Only isPracticeMode is flipped in this handler; the qualifying and race toggles
                // keep their own booleans.
                return;
            }

            // On leaving, the race is not reset and currentFlag is not changed; all cars get the
            // Nada flag and the view returns to the listing state.
            botonImagen.Source = new BitmapImage(new Uri(StringTable.CachedString47(), UriKind.Relative));
            SetRaceButtonsEnabled(true, true, true, true);
            SetMainButtonsEnabled(false, false, false);
            SetBorderEnabled(false, false, false);
            EstadoGlobal.EstadoActual = Common.EstadoAT.ModoCarreraListado;
            DispatchFirstUpdate();
            ApplyFlagToAllOnUi(Common.FlagStatus.Nada);
            raceViewModel.CambiarModoCarrera(StringTable.CachedString48());
            raceViewModel.VUELTAValor = StringTable.CachedString34();
            UpdateStartButtonEnabled();
        }

        // Botón de clasificación
        private void ToggleQualifyMode(object sender, RoutedEventArgs e)
        {
            var botonImagen = (Image)BtnMando.Content;
            // The qualifying toggle uses isQualifyMode and BtnMando; leaving it also stops all
            // flashing.
            isQualifyMode = !isQualifyMode;

            if (isQualifyMode)
            {
                // Same entry sequence as practice mode, but with the Qualify flag and a different
                // enable pattern, in which the third main button is enabled.
                RemoveOffCarsOnUi();
                botonImagen.Source = new BitmapImage(new Uri(StringTable.CachedString50(), UriKind.Relative));
                SetRaceButtonsEnabled(true, false, true, false);
                SetMainButtonsEnabled(false, false, true);
                SetBorderEnabled(false, false, false);
                EstadoGlobal.EstadoActual = Common.EstadoAT.ModoCarreraClasificacion;
                DispatchFirstUpdate();
                ResetRaceOnUi(true);
                currentFlag = Common.FlagStatus.Qualify;
                ApplyFlagToAllOnUi(Common.FlagStatus.Qualify);
                raceViewModel.CambiarModoCarrera(StringTable.CachedString51());
                raceViewModel.VUELTAValor = StringTable.CachedString39();
                UpdateStartButtonEnabled();
                return;
            }

            botonImagen.Source = new BitmapImage(new Uri(StringTable.CachedString52(), UriKind.Relative));
            SetRaceButtonsEnabled(true, true, true, true);
            SetMainButtonsEnabled(false, false, false);
            SetBorderEnabled(false, false, false);
            EstadoGlobal.EstadoActual = Common.EstadoAT.ModoCarreraListado;
            DispatchFirstUpdate();
            ApplyFlagToAllOnUi(Common.FlagStatus.Nada);
            // Only leaving qualifying stops flashing; the practice and race toggles do not call
            // StopAllFlashing.
            StopAllFlashing();
            raceViewModel.CambiarModoCarrera(StringTable.CachedString48());
            raceViewModel.VUELTAValor = StringTable.CachedString34();
            UpdateStartButtonEnabled();
        }

        // Botón de carrera
        private void ToggleRacingMode(object sender, RoutedEventArgs e)
        {
            var botonImagen = (Image)BtnFlagOff.Content;
            isRaceMode = !isRaceMode;

            if (isRaceMode)
            {
                // When inter-data is not active, the time and lap inputs are locked for the race
                // and the laps box is validated once, with null event args, before the race
                // starts.
                if (!VarGlobal.IsInterDataActiva)
                {
                    SetInputsEnabled(false);
                    ValidateLapInput(lapsTextBox, null);
                }

                RemoveOffCarsOnUi();
                botonImagen.Source = new BitmapImage(new Uri(StringTable.CachedString54(), UriKind.Relative));
                SetRaceButtonsEnabled(true, false, false, true);
                SetMainButtonsEnabled(true, false, false);
                SetBorderEnabled(true, true, true);
                EstadoGlobal.EstadoActual = Common.EstadoAT.ModoCarreraCompetencia;
                DispatchFirstUpdate();
                ResetRaceOnUi(true);

                // currentFlag records how the race was reached: QualifyOk gives QualifyRacing,
                // Practices gives PracticesRacing, and anything else gives Racing. Every car still
                // receives the plain Racing flag below.
                if (lastFlag == Common.FlagStatus.QualifyOk)
                {
                    currentFlag = Common.FlagStatus.QualifyRacing;
                }
                else if (lastFlag == Common.FlagStatus.Practices)
                {
                    currentFlag = Common.FlagStatus.PracticesRacing;
                }
                else
                {
                    currentFlag = Common.FlagStatus.Racing;
                }

                ApplyFlagToAllOnUi(Common.FlagStatus.Racing);
                raceViewModel.CambiarModoCarrera(StringTable.CachedString55());

                int numeroVueltasCompetencia = ParseLapCount(lapsTextBox);
                string tiempoCarrera = BuildRaceTimeText();
                bool hayTiempoConfigurado = (tiempoCarrera != StringTable.CachedString33());

                string vueltasFinal = StringTable.CachedString34();

                // Unlike UpdateLapsSummary, a time-only race shows the bare time text and the lap
                // cases use the CachedString56 and CachedString57 pieces. For example, laps 10
                // with a time set gives CachedString56 + "10" + CachedString57 + the time.
                if (!hayTiempoConfigurado && numeroVueltasCompetencia == 0)
                {
                    vueltasFinal = StringTable.CachedString39();
                }
                else if (hayTiempoConfigurado && numeroVueltasCompetencia == 0)
                {
                    vueltasFinal = BuildRaceTimeText();
                }
                else if (!hayTiempoConfigurado && numeroVueltasCompetencia > 0)
                {
                    vueltasFinal = $"{StringTable.CachedString56()}{numeroVueltasCompetencia}";
                }
                else if (hayTiempoConfigurado && numeroVueltasCompetencia > 0)
                {
                    vueltasFinal = $"{StringTable.CachedString56()}{numeroVueltasCompetencia}{StringTable.CachedString57()}{tiempoCarrera}";
                }

                // The first call passes only the display text. The second passes only the two
                // counters: current lap 0 and the lap limit from the laps box.
                raceViewModel.ActualizarVueltas(null, null, vueltasFinal);
                // Actualizar vueltas restringidas en el cronómetro
                raceViewModel.ActualizarVueltas(new int?(0), new int?(numeroVueltasCompetencia), null);
                UpdateStartButtonEnabled();
                return;
            }

            // Inputs are unlocked again only when inter-data is not active, mirroring the lock on
            // entry.
            if (!VarGlobal.IsInterDataActiva)
            {
                SetInputsEnabled(true);
            }

            botonImagen.Source = new BitmapImage(new Uri(StringTable.CachedString58(), UriKind.Relative));
            SetRaceButtonsEnabled(true, true, true, true);
            SetMainButtonsEnabled(false, false, false);
            SetBorderEnabled(false, false, false);
            EstadoGlobal.EstadoActual = Common.EstadoAT.ModoCarreraListado;
            DispatchFirstUpdate();
            ApplyFlagToAllOnUi(Common.FlagStatus.Nada);
            raceViewModel.CambiarModoCarrera(StringTable.CachedString48());
            raceViewModel.VUELTAValor = StringTable.CachedString34();
            UpdateStartButtonEnabled();
        }

        #endregion

        // Vueltas totales según el tipo de vueltas de la carrera.
        private int GetTotalLaps()
        {
            // Without statistics or a race record there is no target, and 0 makes
            // ProcessLapCrossing ignore crossings.
            if (raceStatistics?.Carrera == null)
            {
                return 0;
            }

            string tipoVueltas = raceStatistics.Carrera.TipoVueltas ?? StringTable.CachedString39();

            // CachedString59 uses the configured VueltasTotales, or 4 when it is null.
            // CachedString60 follows the leader. CachedString61 takes the larger of the two; for
            // example, leader 7 with VueltasTotales null gives max(7, 4) = 7. Any other kind gives
            // 4.
            if (tipoVueltas == StringTable.CachedString59())
            {
                return raceStatistics.Carrera.VueltasTotales.GetValueOrDefault(4);
            }

            if (tipoVueltas == StringTable.CachedString60())
            {
                return GetLeaderLaps();
            }

            if (tipoVueltas == StringTable.CachedString61())
            {
                return Math.Max(GetLeaderLaps(), raceStatistics.Carrera.VueltasTotales.GetValueOrDefault(4));
            }

            return 4;
        }

        // Vueltas completadas por el coche que más lleva.
        private int GetLeaderLaps()
        {
            if (raceStatistics?.Vueltas == null || raceStatistics.Vueltas.Count == 0)
            {
                return 0;
            }

            // Counts lap records with a positive NumeroVuelta per car and returns the highest
            // count, or 0. For example, car 3 with records 1, 2, 3 and car 5 with 1, 2 give 3.
            // Duplicate records for one lap would each be counted.
            return raceStatistics.Vueltas
                .Where(v => v.NumeroVuelta > 0)
                .GroupBy(v => v.CocheID)
                .Select(g => new { CocheID = g.Key, VueltasCompletadas = g.Count() })
                .OrderByDescending(x => x.VueltasCompletadas)
                .FirstOrDefault()?.VueltasCompletadas ?? 0;
        }

        // Retirar o descalificar a los pilotos que no han terminado.
        private void ApplyRaceFinishStatuses()
        {
            try
            {
                // Statuses are matched by their enum name as text against these nine cached names.
                string[] estadosFinales = new string[]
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

                foreach (var piloto in positions)
                {
                    // Racers with a blocking flag are left alone.
                    if (IsFlagBlocking(piloto.StatusRacer))
                    {
                        continue;
                    }

                    // A racer whose status is not one of the nine and who still has a car from
                    // GetCar(PosMem) becomes Retirado with at least one lap, or Descalificado with
                    // none.
                    if (!estadosFinales.Contains(piloto.StatusRacer.ToString()) && GetCar(piloto.PosMem) != null)
                    {
                        Common.FlagStatus nuevoStatus = piloto.Vueltas > 0
                            ? Common.FlagStatus.Retirado
                            : Common.FlagStatus.Descalificado;
                        ApplyFlagStatus(piloto, nuevoStatus);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        // Método que sirve para añadir un registro de vuelta.
        private void AddLapRecord(int cocheId, int posicion, int vueltas)
        {
            try
            {
                // A car with no laps yet starts from lap 0, and its driver and team come from the
                // car itself.
                int ultimaVuelta = raceStatistics.Vueltas.Where(v => v.CocheID == cocheId).Select(v => v.NumeroVuelta).DefaultIfEmpty(0).Max();
                Coche coche = GetCar(cocheId);
                
                // The record is created with zero time and speed, EsVueltaValida false and a fresh
                // GUID as its ID.
                TbVuelta vueltaReal = new TbVuelta
                {
                    ID = Guid.NewGuid().ToString(),
                    CarreraID = currentRaceId,
                    PosicionEnLista = posicion,
                    PilotoID = coche?.PilotoID ?? 0,
                    CocheID = cocheId,
                    EscuderiaID = coche?.EscuderiaID ?? 0,
                    NumeroVuelta = ultimaVuelta + 1,
                    Tiempo = 0,
                    VelocidadKmh = 0,
                    FlagStatus = StringTable.CachedString68(),
                    Timestamp = DateTime.Now,
                    EsVueltaValida = false
                };
                
                raceStatistics.Vueltas.Add(vueltaReal);
            }
            catch (Exception)
            {
            }
        }

        // Comprueba si el piloto ha cruzado la meta y le asigna su puesto.
        private bool ProcessLapCrossing(PosicionPistaModel piloto)
        {
            try
            {
                string[] estadosSinVuelta = new string[]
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
                // Racers whose status text is one of these nine names never take a finishing
                // place.
                if (estadosSinVuelta.Contains(piloto.StatusRacer.ToString()))
                    return false;

                // In the CachedString60 mode, which follows the leader, a crossing cannot finish a
                // racer until results exist, because the target is the leader's own lap count.
                if ((raceStatistics?.Carrera?.TipoVueltas ?? StringTable.CachedString39()) == StringTable.CachedString60() && !hasResults)
                    return false;

                // Once results exist the target is frozen in fixedLapTarget; before that it is
                // recomputed with GetTotalLaps on each crossing.
                int vueltasNecesarias = hasResults ? fixedLapTarget : GetTotalLaps();
                if (vueltasNecesarias <= 0 || piloto.Vueltas < vueltasNecesarias)
                    return false;

                // Counts the racers who had finished before this one, to pick the place for this
                // racer.
                int cuantosHanCruzado = positions.Count(p => 
                    p.StatusRacer == Common.FlagStatus.Meta1 || 
                    p.StatusRacer == Common.FlagStatus.Meta2 || 
                    p.StatusRacer == Common.FlagStatus.Meta3 ||
                    p.StatusRacer == Common.FlagStatus.Meta);
                
                Common.FlagStatus statusQueSeLePone;
                // With 0 finished this racer gets Meta1, with 1 Meta2, with 2 Meta3; a fourth or
                // later finisher gets plain Meta.
                switch (cuantosHanCruzado)
                {
                    case 0:
                        statusQueSeLePone = Common.FlagStatus.Meta1;
                        break;
                    case 1:
                        statusQueSeLePone = Common.FlagStatus.Meta2;
                        break;
                    case 2:
                        statusQueSeLePone = Common.FlagStatus.Meta3;
                        break;
                    default:
                        statusQueSeLePone = Common.FlagStatus.Meta;
                        break;
                }

                // The first finisher, in a race with both laps and time configured and no results
                // yet, stops the chronometer and marks positionCondition as met at this moment.
                if (statusQueSeLePone == Common.FlagStatus.Meta1)
                {
                    int vueltasCarrera = ParseLapCount(lapsTextBox);
                    string tiempoComponer = BuildRaceTimeText();
                    bool hayVueltasConf = vueltasCarrera > 0;
                    bool hayTiempoConf = (tiempoComponer != StringTable.CachedString33());

                    if (hayVueltasConf && hayTiempoConf && !hasResults)
                    {
                        if (chronometer != null && chronometer.EstaEnEjecucion)
                        {
                            chronometer.Stop();
                        }

                        positionCondition.EstaCumplido = true;
                        positionCondition.MomentoDeteccion = DateTime.Now;
                    }
                }

                // Standings are rebuilt and the list refreshed before the counts below, so they
                // include this racer's new flag.
                ApplyFlagStatus(piloto, statusQueSeLePone);
                RebuildStandings();
                RefreshRacersList();

                int pilotosEnMeta = positions.Count(p => 
                    p.StatusRacer == Common.FlagStatus.Meta1 || 
                    p.StatusRacer == Common.FlagStatus.Meta2 || 
                    p.StatusRacer == Common.FlagStatus.Meta3 ||
                    p.StatusRacer == Common.FlagStatus.Meta);
                // Counts every car that can still finish or has finished: the ones home and the
                // ones still racing or in the pit lane; retired, disqualified and switched-off cars
                // are out.
                int totalPilotos = positions.Count(p => 
                    p.StatusRacer == Common.FlagStatus.Meta1 || 
                    p.StatusRacer == Common.FlagStatus.Meta2 || 
                    p.StatusRacer == Common.FlagStatus.Meta3 ||
                    p.StatusRacer == Common.FlagStatus.Meta ||
                    p.StatusRacer == Common.FlagStatus.Racing ||
                    p.StatusRacer == Common.FlagStatus.PitLane);

                // The podium size is capped at 3, or at the number of eligible racers if fewer.
                int cuantosPermitidosMeta = Math.Min(3, totalPilotos);
                
                // awardsWindowShown keeps the awards window to one opening per race; it is
                // cleared in EndRaceSession and StopRace.
                if (pilotosEnMeta == cuantosPermitidosMeta && 
                    !awardsWindowShown && 
                    cuantosPermitidosMeta < totalPilotos)
                {
                    OpenAwardsWindow();
                    awardsWindowShown = true;
                }

                // The race ends when every eligible racer has finished while the race is still
                // active.
                if (pilotosEnMeta == totalPilotos && pilotosEnMeta > 0 && isRaceActive)
                {
                    EndRaceSession();
                }
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Comprueba si todos los pilotos con datos han terminado.
        private bool AreAllRacersFinished()
        {
            try
            {
                // An empty list, or one in which every racer has a blocking flag, counts as not
                // finished.
                if (positions == null || positions.Count == 0)
                {
                    return false;
                }

                List<PosicionPistaModel> pilotosConDatos = positions.Where(p => !IsFlagBlocking(p.StatusRacer)).ToList();

                if (pilotosConDatos.Count == 0)
                {
                    return false;
                }

                // These are the first seven of the nine names used by ApplyRaceFinishStatuses and
                // ProcessLapCrossing.
                string[] estadosTerminados = new string[]
                {
                    StringTable.CachedString62(),
                    StringTable.CachedString63(),
                    StringTable.CachedString64(),
                    StringTable.CachedString65(),
                    StringTable.CachedString66(),
                    StringTable.CachedString67(),
                    StringTable.CachedString68()
                };
                
                foreach (var item in pilotosConDatos)
                {
                    if (!estadosTerminados.Contains(item.StatusRacer.ToString()))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Finaliza la carrera cuando todos los pilotos han llegado.
        private void EndRaceSession()
        {
            try
            {
                // The guard makes repeat calls do nothing once isRaceActive has been cleared, for
                // example after StopRace.
                if (!isRaceActive || raceStatistics == null)
                {
                    return;
                }

                // Without results, racers still out are retired or disqualified before the
                // standings are built.
                if (!hasResults)
                {
                    ApplyRaceFinishStatuses();
                }

                // The semaphore timer is reset and the semaphore hidden, then the chronometer is
                // stopped, before the race is marked inactive.
                SemaphoreManager semaforo = SemaphoreManager.Instance;
                semaforo.ResetTimer();
                semaforo.HideSemaphore();

                if (chronometer != null)
                {
                    chronometer.Stop();
                }

                EstadoGlobal.EstadoSemaforo = Common.SemaforoStatus.Off;
                isRaceActive = false;
                // A race that reaches its end is finished; only a stop before the lights go out
                // cancels one (StopRace), and a cancelled race never gets here (isRaceActive).
                raceState = LinkStatus.CarreraFinalizada;

                // If results exist or the podium was already shown, only the standings are
                // rebuilt; otherwise the remaining racers are finished first.
                if (hasResults || awardsWindowShown)
                {
                    RebuildStandings();
                }
                else
                {
                    FinishRemainingRacers();
                }

                SetRaceButtonsEnabled(true, false, false, true);
                SetMainButtonsEnabled(false, false, true);
                RefreshStatusText();
                PushPositionsToBoard();
                RefreshRacersList();
                UpdateStartButtonEnabled();

                if (raceState != LinkStatus.CarreraCancelada)
                {
                    SaveRaceStatistics();
                }

                // Both flags are cleared last, so the next race starts without results and can
                // open the awards window again.
                awardsWindowShown = false;
                hasResults = false;
            }
            catch (Exception)
            {
            }
        }

        // Botón para parar la carrera.
        private void StopRace(object sender, RoutedEventArgs e)
        {
            try
            {
                SemaphoreManager semaforo = SemaphoreManager.Instance;
                semaforo.ResetTimer();
                semaforo.HideSemaphore();
                // A stop before the lights go out cancels the start: the race has no result, so
                // there is no podium and nothing is saved.
                raceState = EstadoGlobal.EstadoSemaforo == Common.SemaforoStatus.Verde ? LinkStatus.CarreraFinalizada : LinkStatus.CarreraCancelada;
                EstadoGlobal.EstadoSemaforo = Common.SemaforoStatus.Off;
                isRaceActive = false;

                if (chronometer != null)
                {
                    chronometer.Stop();
                }

                // Unlike EndRaceSession, the finish statuses are applied whether or not results
                // exist, and hasResults is cleared right after.
                ApplyRaceFinishStatuses();
                hasResults = false;

                // Standings are rebuilt only for a competition that was not cancelled.
                // awardsWindowShown is cleared only inside this branch.
                if (EstadoGlobal.EstadoActual == Common.EstadoAT.ModoCarreraCompetencia && raceState != LinkStatus.CarreraCancelada)
                {
                    RebuildStandings();
                    if (awardsWindowShown)
                    {
                        awardsWindowShown = false;
                    }
                    else
                    {
                        FinishRemainingRacers();
                    }
                }

                SetRaceButtonsEnabled(true, false, false, true);
                SetMainButtonsEnabled(false, false, true);
                RefreshStatusText();
                PushPositionsToBoard();
                RefreshRacersList();
                UpdateStartButtonEnabled();

                // Statistics are saved only when they exist and the race was not cancelled.
                if (raceStatistics != null && raceState != LinkStatus.CarreraCancelada)
                {
                    SaveRaceStatistics();
                }
            }
            catch (Exception)
            {
            }
        }

        // Calcular proporción
        private double ComputeProportion(double valorActual, double valorMaximoActual, double valorMaximo)
        {
            // Scales a value from one maximum to another; for example, 30 of 60 on a scale of 100
            // gives 50. A non-positive value or current maximum gives 0. valorMaximo is used as it
            // is.
            if (valorActual <= 0 || valorMaximoActual <= 0)
                return 0;
            
            return valorActual / valorMaximoActual * valorMaximo;
        }

        // Habilita el botón según el modo actual y los pilotos cargados.
        private void UpdateStartButtonEnabled()
        {
            try
            {
                bool habilitado;
                Common.EstadoAT estado = EstadoGlobal.EstadoActual;

                // In the listing, practice and qualifying states the button needs at least one
                // racer without a blocking flag. In competition it needs any racer and no race
                // running. Every other state disables it.
                if (estado == Common.EstadoAT.ModoCarreraListado ||
                    estado == Common.EstadoAT.ModoCarreraPracticas ||
                    estado == Common.EstadoAT.ModoCarreraClasificacion)
                {
                    habilitado = positions.Count > 0 && !positions.All(p => IsFlagBlocking(p.StatusRacer));
                }
                else if (estado == Common.EstadoAT.ModoCarreraCompetencia)
                {
                    habilitado = !isRaceActive && positions.Count > 0;
                }
                else
                {
                    habilitado = false;
                }

                // The property is assigned only when it changes, which avoids setting the same
                // value again.
                if (BtnReset.IsEnabled != habilitado)
                {
                    BtnReset.IsEnabled = habilitado;
                }
            }
            catch (Exception)
            {
            }
        }

        // Confirmar antes de cerrar la ventana.
        private void ConfirmClose(object sender, RoutedEventArgs e)
        {
            try
            {
                // Yes closes the window. If showing the dialog throws, the catch closes the window
                // anyway.
                if (MessageBox.Show(StringTable.CachedString71(), StringTable.CachedString72(), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Close();
                }
            }
            catch (Exception)
            {
                Close();
            }
        }
    }
}
