/*
 * Validates the chronometer and lap text boxes, ranks cars when a race ends, edits the driver
 * shown on a row, drives the music player and pit-lane dialogs, and moves each car's fuel and tyre
 * gauges. Pasted or typed text goes through ComputeNewText and IsValidValue, which apply per-box
 * limits; OnTextChanged then strips the text to digits, tints the box and pushes the time and lap
 * count onward. Several methods share the positions collection, updating each row's driver fields
 * and copying them into the entry in positions with the same PosMem. ConsumeResources and
 * RechargeResources act only while pitLaneActive is set, and build up fractional percentages in
 * per-row accumulators so that only whole percents reach the gauges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Bluetooth;
using Localization;
using GalveTec.Common;
using GalveTec.Models;
using GalveTec.ViewModels;
using GalveTec.Views;

namespace GalveTec
{
    public partial class Carreras : Window
    {
        #region Validadores y eventos de entrada

        /// <summary>
        /// Rejects a paste unless it is plain text made only of digits and the box's text after the
        /// paste still passes IsValidValue. Each rejection cancels the command and beeps, so the
        /// box keeps its old text.
        /// </summary>
        private void OnTextPasting(object sender, System.Windows.DataObjectPastingEventArgs e)
        {
            System.Windows.Controls.TextBox? textBox = sender as System.Windows.Controls.TextBox;
            if (textBox == null)
            {
                return;
            }

            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                // The digit loop runs before any range check, so a paste such as "1a" is refused
                // even if a digit part alone would fit.
                string pastedText = (string)e.DataObject.GetData(typeof(string))!;
                foreach (char c in pastedText)
                {
                    if (!char.IsDigit(c))
                    {
                        e.CancelCommand();
                        System.Media.SystemSounds.Beep.Play();
                        return;
                    }
                }

                // The range check runs on the text as it would be after the paste, not on the
                // pasted part alone.
                string fullText = ComputeNewText(textBox, pastedText);
                if (!IsValidValue(textBox, fullText))
                {
                    e.CancelCommand();
                    System.Media.SystemSounds.Beep.Play();
                }
            }
            else
            {
                e.CancelCommand();
                System.Media.SystemSounds.Beep.Play();
            }
        }

        /// <summary>
        /// Builds the text the box would hold if newTextPart replaced the current selection, or
        /// were inserted at the caret when nothing is selected. For example, with "45" shown,
        /// selection start 1 and length 1, pasting "9" gives "49".
        /// </summary>
        private string ComputeNewText(System.Windows.Controls.TextBox textBox, string newTextPart)
        {
            string currentText = textBox.Text ?? StringTable.CachedString34();
            int selectionStart = textBox.SelectionStart;
            int selectionLength = textBox.SelectionLength;

            if (selectionLength > 0)
            {
                return currentText.Remove(selectionStart, selectionLength).Insert(selectionStart, newTextPart);
            }
            else
            {
                return currentText.Insert(selectionStart, newTextPart);
            }
        }

        /// <summary>
        /// Empty text counts as valid so a box can be cleared; otherwise the text must parse as an
        /// int and meet the limit for the box it came from. Boxes other than the five named ones
        /// accept any number.
        /// </summary>
        private bool IsValidValue(System.Windows.Controls.TextBox textBox, string timeValue)
        {
            if (string.IsNullOrEmpty(timeValue))
            {
                return true;
            }

            if (!int.TryParse(timeValue, out int number))
            {
                return false;
            }

            // Hours allow 0–99 with at most two characters.
            if (textBox == hoursTextBox)
            {
                return number >= 0 && number <= 99 && timeValue.Length <= 2;
            }

            // Minutes and seconds share the two-digit rule in IsValidTime.
            if (textBox == minutesTextBox ||
                textBox == secondsTextBox)
            {
                return IsValidTime(timeValue, number);
            }
            else if (textBox == millisTextBox)
            {
                // For digit-only text this amounts to a limit of three characters, 0–999.
                return IsInRangeForLength(timeValue, number);
            }
            else if (textBox == lapsTextBox)
            {
                // Laps allow 0–999 with at most three characters.
                return number >= 0 && number <= 999 && timeValue.Length <= 3;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Treats a single character as the tens digit of a minute or second value, so only 0–5 is
        /// accepted there. With two characters, the first must be 0–5 and the whole 0–59. For
        /// example, "7" and "60" are refused, "07" and "59" pass, and three or more characters
        /// fail.
        /// </summary>
        private bool IsValidTime(string timeValue, int number)
        {
            if (timeValue.Length == 1)
            {
                return number >= 0 && number <= 5;
            }
            else if (timeValue.Length == 2)
            {
                int primeraCifra = int.Parse(timeValue[0].ToString());
                return primeraCifra >= 0 && primeraCifra <= 5 && number >= 0 && number <= 59;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checks a value against the largest number its digit count can hold: one digit up to 9,
        /// two up to 99, three up to 999. Four or more characters fail whatever the number.
        /// </summary>
        private bool IsInRangeForLength(string value, int number)
        {
            switch (value.Length)
            {
                case 1:
                    return number >= 0 && number <= 9;

                case 2:
                    return number >= 0 && number <= 99;

                case 3:
                    return number >= 0 && number <= 999;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Turns an int into text within the same limits IsValidValue uses for each box: 75 in the
        /// minutes box becomes "59", and -4 in the laps box becomes "0". Boxes outside the five
        /// named ones get the number unchanged.
        /// </summary>
        private string ClampToFormat(System.Windows.Controls.TextBox textBox, int value)
        {
            if (textBox == hoursTextBox)
            {
                return Math.Max(0, Math.Min(value, 99)).ToString();
            }

            if (textBox == minutesTextBox ||
                textBox == secondsTextBox)
            {
                return Math.Max(0, Math.Min(value, 59)).ToString();
            }

            if (textBox == millisTextBox)
            {
                return Math.Max(0, Math.Min(value, 999)).ToString();
            }

            if (textBox == lapsTextBox)
            {
                return Math.Max(0, Math.Min(value, 999)).ToString();
            }

            return value.ToString();
        }

        /// <summary>
        /// Only the four chronometer boxes count; the laps box does not.
        /// </summary>
        private bool IsTimeField(System.Windows.Controls.TextBox textBox)
        {
            return textBox == hoursTextBox
                || textBox == minutesTextBox
                || textBox == secondsTextBox
                || textBox == millisTextBox;
        }

        /// <summary>
        /// Runs on each edit: it keeps only digits and at most three of them, then applies the
        /// race-mode lap rule. It writes the text back only if it changed, tints the box by
        /// validity, recomputes the chronometer time and, in race mode, passes the lap count to the
        /// view model. For example, "12a34" filters to "1234" and is cut to "123".
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            System.Windows.Controls.TextBox? textBox = sender as System.Windows.Controls.TextBox;
            if (string.IsNullOrEmpty(textBox?.Text))
            {
                return;
            }

            // Removing every non-digit also drops any sign, so the parsed number cannot be
            // negative.
            string filteredText = new string(textBox.Text.Where(char.IsDigit).ToArray());

            if (filteredText.Length > 3)
            {
                filteredText = filteredText.Substring(0, 3);
            }

            if (int.TryParse(filteredText, out int number))
            {
                // In race mode without inter data, a value of 0 or above 3 is replaced by 3 and a
                // warning is shown. This applies to whichever box raised the event.
                if (!VarGlobal.IsInterDataActiva && isRaceMode)
                {
                    if (number == 0 || number > 3)
                    {
                        number = 3;
                        filteredText = number.ToString();
                        System.Windows.MessageBox.Show(
                            StringTable.CachedString107(),
                            StringTable.CachedString102(),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                    }
                }

                if (number < 0 || number > 999)
                {
                    number = Math.Max(0, Math.Min(number, 999));
                    filteredText = number.ToString();
                }
            }
            else
            {
                filteredText = StringTable.CachedString15();
            }

            // Writing Text raises this handler again; the comparison makes that second pass a
            // no-op once the text is stable. The caret is kept where it was unless the new text is
            // shorter.
            if (filteredText != textBox.Text)
            {
                int caretIndex = textBox.CaretIndex;
                textBox.Text = filteredText;
                textBox.CaretIndex = Math.Min(caretIndex, filteredText.Length);
            }

            // Valid text gets a black background and invalid text a dark red one, so a minutes
            // value such as "7" stays visible but marked.
            textBox.Background = IsValidValue(textBox, textBox.Text)
                ? Brushes.Black
                : new SolidColorBrush(Color.FromArgb(255, 50, 0, 0));

            // Runs after the text is final, so the chronometer reads the filtered value.
            ApplyChronometerTime();

            // ParseLapCount reads the laps box, not necessarily the box that raised this event.
            if (isRaceMode)
            {
                int vueltas = ParseLapCount(lapsTextBox);
                raceViewModel.ActualizarVueltas(0, vueltas, null);
            }
        }

        /// <summary>
        /// Recomputes the chronometer time on edits without filtering; any exception from the
        /// recomputation is swallowed.
        /// </summary>
        private void OnTextChangedRefresh(object sender, TextChangedEventArgs e)
        {
            try
            {
                ApplyChronometerTime();
            }
            catch (Exception)
            {
            }
        }

        #endregion Validadores y eventos de entrada

        public bool IsRaceOver()
        {
            return isLoaded;
        }

        private void OnPositionChanged(PosicionPistaModel pos)
        {
        }

        /// <summary>
        /// Ends the race and ranks the cars: active, enabled rows are sorted by laps (most first),
        /// then total time, then best time. Index 0, 1 and 2 get Meta1, Meta2 and Meta3, and every
        /// later row gets Meta. Posicion is the 1-based rank. For example, A with 10 laps in 5:00,
        /// B with 10 laps in 4:58 and C with 9 laps rank B 1, A 2, C 3.
        /// </summary>
        private void ApplyFinalPositions()
        {
            try
            {
                // isRaceActive is cleared before ranking, so an exception later in the method
                // still leaves the race marked inactive.
                isRaceActive = false;

                List<PosicionPistaModel> clasificados = positions
                    .Where(p => p.Activo && p.Habilitado)
                    .ToList()
                    .OrderByDescending(p => p.Vueltas)
                    .ThenBy(p => p.TiempoTotal)
                    .ThenBy(p => p.MejorTiempo)
                    .ToList();

                int total = clasificados.Count;
                for (int i = 0; i < clasificados.Count; i++)
                {
                    FlagStatus flag;
                    if (total == 1)
                    {
                        flag = FlagStatus.Meta1;
                    }
                    else if (total == 2)
                    {
                        flag = i == 0 ? FlagStatus.Meta1 : FlagStatus.Meta2;
                    }
                    else if (total == 3)
                    {
                        if (i == 0)
                        {
                            flag = FlagStatus.Meta1;
                        }
                        else if (i == 1)
                        {
                            flag = FlagStatus.Meta2;
                        }
                        else
                        {
                            flag = FlagStatus.Meta3;
                        }
                    }
                    else if (i == 0)
                    {
                        flag = FlagStatus.Meta1;
                    }
                    else if (i == 1)
                    {
                        flag = FlagStatus.Meta2;
                    }
                    else if (i == 2)
                    {
                        flag = FlagStatus.Meta3;
                    }
                    else
                    {
                        flag = FlagStatus.Meta;
                    }

                    ApplyFlagStatus(clasificados[i], flag);
                    clasificados[i].Posicion = i + 1;
                }

                // The state change and the traffic light turning off happen only after every row
                // has its flag and position; RefreshRacersList then redraws the list.
                raceState = LinkStatus.Finished;
                EstadoGlobal.EstadoSemaforo = SemaforoStatus.Off;
                RefreshRacersList();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Acts only in the race listing state. The clicked Border's Tag must hold the row's PosMem
        /// as a boxed int; any other Tag type throws and the exception is swallowed.
        /// </summary>
        private void OnRowClicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (EstadoGlobal.EstadoActual != EstadoAT.ModoCarreraListado)
                {
                    return;
                }

                Border? border = sender as Border;
                if (border?.Tag == null)
                {
                    return;
                }

                int carId = (int)border.Tag;
                PosicionPistaModel? posicion = positions.FirstOrDefault(p => p.PosMem == carId);
                if (posicion != null)
                {
                    EditDriver(posicion);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the driver picker for the car in the row's PosMem slot. If the user confirms, the
        /// car is saved only when the chosen driver differs, and the row gets the driver's name,
        /// number, photo, team logo and car values. If the user cancels, catalogs are still
        /// reloaded and the row is refreshed when the stored driver name no longer matches the
        /// shown one. Any exception is shown in an error box.
        /// </summary>
        private void EditDriver(PosicionPistaModel pos)
        {
            try
            {
                Coche coche = carService.FindCocheByPosMem(pos.PosMem);
                if (coche == null)
                {
                    System.Windows.MessageBox.Show(
                        StringTable.CachedString108(),
                        StringTable.CachedString109(),
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return;
                }

                PlantillaListado plantilla = new PlantillaListado(StringTable.CachedString7(), coche.PilotoID)
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                // ShowDialog returns a nullable bool, so closing without confirming (false or
                // null) takes the else branch.
                if (plantilla.ShowDialog() == true)
                {
                    int idSeleccionado = plantilla.IdSeleccionado;
                    if (coche.PilotoID != idSeleccionado)
                    {
                        coche.PilotoID = idSeleccionado;
                        carService.UpdateCoche(coche);
                    }

                    // Catalogs are reloaded before GetDriver so the lookup sees current driver
                    // data.
                    LoadCatalogs();
                    Piloto piloto = GetDriver(idSeleccionado);
                    if (piloto != null)
                    {
                        pos.NombrePiloto = piloto.Nombre ?? StringTable.CachedString84();
                        pos.DorsalPiloto = piloto.Dorsal ?? StringTable.CachedString34();
                        pos.ImagenPilotoPath = CargarImagenSegura.ObtenerRutaORecursoCompleto(piloto.FotoPath, StringTable.CachedString83());

                        if (coche.EscuderiaID > 0)
                        {
                            Escuderia escuderia = GetTeam(coche.EscuderiaID);
                            if (escuderia != null)
                            {
                                pos.ImagenEscuderiaPath = CargarImagenSegura.ObtenerRutaORecursoCompleto(escuderia.LogoPath, StringTable.CachedString85());
                            }
                        }

                        // pos may be a different object from the entry in positions with the same
                        // PosMem, so the display fields are copied there as well.
                        PosicionPistaModel? enLista = positions.FirstOrDefault(p => p.PosMem == pos.PosMem);
                        if (enLista != null)
                        {
                            enLista.NombrePiloto = pos.NombrePiloto;
                            enLista.DorsalPiloto = pos.DorsalPiloto;
                            enLista.ImagenPilotoPath = pos.ImagenPilotoPath;
                            enLista.ImagenEscuderiaPath = pos.ImagenEscuderiaPath;
                        }

                        pos.ValorPotencia = coche.Velocidad;
                        pos.ValorFrenado = coche.Freno;
                        pos.ValorLuces = coche.Luces;
                        RefreshRacersList();
                    }
                }
                else
                {
                    LoadCatalogs();
                    Piloto piloto = GetDriver(coche.PilotoID);
                    if (piloto != null && piloto.Nombre != pos.NombrePiloto)
                    {
                        pos.NombrePiloto = piloto.Nombre;
                        pos.DorsalPiloto = piloto.Dorsal;
                        pos.ImagenPilotoPath = CargarImagenSegura.ObtenerRutaORecursoCompleto(piloto.FotoPath, StringTable.CachedString83());
                        RefreshRacersList();
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(
                    StringTable.CachedString110() + ex.Message,
                    StringTable.CachedString19(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Fills a row from a car's driver and team, using placeholder text and images when the
        /// driver is missing or the car has no team id. It does not call RefreshRacersList, so
        /// callers must redraw the list themselves. Any exception is swallowed.
        /// </summary>
        private void RefreshDriverInfo(PosicionPistaModel pos, Coche coche)
        {
            try
            {
                Piloto piloto = GetDriver(coche.PilotoID);
                if (piloto != null)
                {
                    pos.NombrePiloto = piloto.Nombre ?? StringTable.CachedString84();
                    pos.DorsalPiloto = piloto.Dorsal ?? StringTable.CachedString34();
                    pos.ImagenPilotoPath = CargarImagenSegura.ObtenerRutaORecursoCompleto(piloto.FotoPath, StringTable.CachedString83());
                }
                else
                {
                    pos.NombrePiloto = StringTable.CachedString87();
                    pos.DorsalPiloto = StringTable.CachedString86();
                    pos.ImagenPilotoPath = CargarImagenSegura.ObtenerRutaORecursoCompleto(null, StringTable.CachedString83());
                }

                if (coche.EscuderiaID > 0)
                {
                    // With a team id whose team is not found, the team image is left as it was.
                    Escuderia escuderia = GetTeam(coche.EscuderiaID);
                    if (escuderia != null)
                    {
                        pos.ImagenEscuderiaPath = CargarImagenSegura.ObtenerRutaORecursoCompleto(escuderia.LogoPath, StringTable.CachedString85());
                    }
                }
                else
                {
                    pos.ImagenEscuderiaPath = CargarImagenSegura.ObtenerRutaORecursoCompleto(null, StringTable.CachedString85());
                }

                if (coche != null)
                {
                    pos.ValorPotencia = coche.Velocidad;
                    pos.ValorFrenado = coche.Freno;
                    pos.ValorLuces = coche.Luces;
                }

                // Copies the display fields into the positions entry with the same PosMem, in case
                // pos is a separate object.
                PosicionPistaModel? enLista = positions.FirstOrDefault(p => p.PosMem == pos.PosMem);
                if (enLista != null)
                {
                    enLista.NombrePiloto = pos.NombrePiloto;
                    enLista.DorsalPiloto = pos.DorsalPiloto;
                    enLista.ImagenPilotoPath = pos.ImagenPilotoPath;
                    enLista.ImagenEscuderiaPath = pos.ImagenEscuderiaPath;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Like RefreshDriverInfo, but the car comes from GetCar and nothing changes when the car
        /// is missing. A missing driver or team leaves the old fields in place instead of writing
        /// placeholders, and the car values are not copied. The list is not redrawn.
        /// </summary>
        private void SyncPositionWithCar(PosicionPistaModel pos)
        {
            try
            {
                Coche coche = GetCar(pos.PosMem);
                if (coche == null)
                {
                    return;
                }

                Piloto piloto = GetDriver(coche.PilotoID);
                if (piloto != null)
                {
                    pos.NombrePiloto = piloto.Nombre ?? StringTable.CachedString84();
                    pos.DorsalPiloto = piloto.Dorsal ?? StringTable.CachedString34();
                    pos.ImagenPilotoPath = CargarImagenSegura.ObtenerRutaORecursoCompleto(piloto.FotoPath, StringTable.CachedString83());
                }

                if (coche.EscuderiaID > 0)
                {
                    Escuderia escuderia = GetTeam(coche.EscuderiaID);
                    if (escuderia != null)
                    {
                        pos.ImagenEscuderiaPath = CargarImagenSegura.ObtenerRutaORecursoCompleto(escuderia.LogoPath, StringTable.CachedString85());
                    }
                }

                PosicionPistaModel? enLista = positions.FirstOrDefault(p => p.PosMem == pos.PosMem);
                if (enLista != null)
                {
                    enLista.NombrePiloto = pos.NombrePiloto;
                    enLista.DorsalPiloto = pos.DorsalPiloto;
                    enLista.ImagenPilotoPath = pos.ImagenPilotoPath;
                    enLista.ImagenEscuderiaPath = pos.ImagenEscuderiaPath;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows a chosen driver on a row without saving anything to the car. It does nothing when
        /// the driver is not found and redraws the list when it is. The entry in positions is not
        /// updated separately.
        /// </summary>
        private void ApplyDriverById(PosicionPistaModel pos, int pilotoId)
        {
            try
            {
                Piloto piloto = GetDriver(pilotoId);
                if (piloto != null)
                {
                    pos.NombrePiloto = piloto.Nombre ?? StringTable.CachedString84();
                    pos.DorsalPiloto = piloto.Dorsal ?? StringTable.CachedString34();
                    pos.ImagenPilotoPath = CargarImagenSegura.ObtenerRutaORecursoCompleto(piloto.FotoPath, StringTable.CachedString83());

                    Coche coche = carService.FindCocheByPosMem(pos.PosMem);
                    // With no car found, the lifted comparison null > 0 is false, so the team
                    // image is left unchanged.
                    if (coche?.EscuderiaID > 0)
                    {
                        Escuderia escuderia = GetTeam(coche.EscuderiaID);
                        if (escuderia != null)
                        {
                            pos.ImagenEscuderiaPath = CargarImagenSegura.ObtenerRutaORecursoCompleto(escuderia.LogoPath, StringTable.CachedString85());
                        }
                    }

                    RefreshRacersList();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs RefreshInteractivity on the UI thread and blocks the calling
        /// thread until it finishes.
        /// </summary>
        private void DispatchFirstUpdate()
        {
            base.Dispatcher.Invoke(new Action(RefreshInteractivity));
        }

        /// <summary>
        /// Same as above for UpdateLapDisplay: a synchronous run on the UI thread.
        /// </summary>
        private void DispatchSecondUpdate()
        {
            base.Dispatcher.Invoke(new Action(UpdateLapDisplay));
        }

        /// <summary>
        /// Passes the current music and effects knob values to the playlist window. Only a
        /// confirmed dialog reloads the playlist and writes the window's volumes back to the view
        /// model; a cancel keeps the old knobs.
        /// </summary>
        private void OnOpenPlaylistClick(object sender, System.Windows.RoutedEventArgs e)
        {
            playListWindow = new PlayListWindow
            {
                Owner = this
            };
            playListWindow.SetVolumes(raceViewModel.KnobMusicaValue, raceViewModel.KnobFxsValue);

            if (playListWindow.ShowDialog() == true)
            {
                musicPlayer.LoadPlaylist();
                int volumenMusica = playListWindow.MusicVolume;
                int volumenFxs = playListWindow.FxsVolume;
                raceViewModel.KnobMusicaValue = volumenMusica;
                raceViewModel.KnobFxsValue = volumenFxs;
            }

            // The field holds the window only while the modal dialog is open.
            playListWindow = null;
        }

        /// <summary>
        /// Voice settings are reloaded and applied only when the dialog is confirmed and reports a
        /// change. Errors are shown with the exception message.
        /// </summary>
        private void OnVoiceConfigClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ConfigVozLocutorWindow ventanaVoz = new ConfigVozLocutorWindow
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                if (ventanaVoz.ShowDialog() == true && ventanaVoz.ConfiguracionCambiada)
                {
                    LoadVoiceConfig();
                    ApplyVoiceSettings();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(
                    StringTable.CachedString111() + ex.Message,
                    StringTable.CachedString19(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void OnEmptyClickFirst(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void OnEmptyClickSecond(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void OnEmptyClickThird(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Works as a toggle: a playing or paused player is stopped. Otherwise the playlist is
        /// reloaded from its source and the current track starts, or a message is shown when the
        /// playlist is empty.
        /// </summary>
        private void OnStopOrPlayClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (musicPlayer.IsPlaying || musicPlayer.IsPaused)
                {
                    musicPlayer.Stop();
                }
                else
                {
                    musicPlayer.LoadPlaylist();
                    if (musicPlayer.TrackCount > 0)
                    {
                        musicPlayer.PlayCurrent();
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(
                            StringTable.CachedString112(),
                            StringTable.CachedString109(),
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Pauses while playing and resumes while paused. From a stopped state it starts like
        /// OnStopOrPlayClick, but with an empty playlist it shows no message.
        /// </summary>
        private void OnPauseResumeClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (musicPlayer.IsPlaying)
                {
                    musicPlayer.Pause();
                }
                else if (musicPlayer.IsPaused)
                {
                    musicPlayer.Play();
                }
                else
                {
                    musicPlayer.LoadPlaylist();
                    if (musicPlayer.TrackCount > 0)
                    {
                        musicPlayer.PlayCurrent();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnSkipBackClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                musicPlayer.Previous();
            }
            catch (Exception)
            {
            }
        }

        private void OnSkipForwardClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                musicPlayer.Next();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Does nothing on a track without a pit lane. Switching the pit lane off is refused while
        /// the race is active under a green light; switching it on is allowed at any time.
        /// </summary>
        private void OnPitLaneToggleClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (VarGlobal.PitLaneExiste == false)
            {
                return;
            }

            // Both conditions must hold, so switching the pit lane off works before the start or
            // when the light is not green.
            bool blnContinue = isRaceActive && EstadoGlobal.EstadoSemaforo == SemaforoStatus.Verde;
            if (pitLaneActive && blnContinue)
            {
                System.Windows.MessageBox.Show(
                    StringTable.CachedString113(),
                    StringTable.CachedString114(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // The image and tooltip are updated after the flip, so they show the new state.
            pitLaneActive = !pitLaneActive;

            UpdateToggleImage();

            string tooltip = pitLaneActive ? StringTable.CachedString116() : StringTable.CachedString115();
            PitLaneButton.ToolTip = tooltip;
        }

        private void ReleasePitConfig()
        {
        }

        /// <summary>
        /// Opens the pit-lane configuration dialog. On confirm, the settings are reloaded and
        /// summarised in a message; otherwise the shared pitlaneConfig is restored from a snapshot
        /// taken before the dialog opened.
        /// </summary>
        private void OnPitConfigClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (VarGlobal.PitLaneExiste == false)
                {
                    System.Windows.MessageBox.Show(
                        StringTable.CachedString117(),
                        StringTable.CachedString118(),
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return;
                }

                // Snapshot of the seven settings, used to undo any change to pitlaneConfig made
                // while the dialog was open and then cancelled.
                ConfigPitlaneModel configTemp = new ConfigPitlaneModel
                {
                    TiempoCargaGasolinaSegundos = pitlaneConfig.TiempoCargaGasolinaSegundos,
                    TiempoCargaNeumaticosSegundos = pitlaneConfig.TiempoCargaNeumaticosSegundos,
                    IndiceGasolina = pitlaneConfig.IndiceGasolina,
                    IndiceNeumaticos = pitlaneConfig.IndiceNeumaticos,
                    VelocidadPromedioKmh = pitlaneConfig.VelocidadPromedioKmh,
                    VueltasPromedioGasolina = pitlaneConfig.VueltasPromedioGasolina,
                    VueltasPromedioNeumaticos = pitlaneConfig.VueltasPromedioNeumaticos
                };

                ConfigPitlaneView ventanaConfig = new ConfigPitlaneView
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                bool? resultado = ventanaConfig.ShowDialog();

                if (resultado == true)
                {
                    // The dialog is not given pitlaneConfig, so the confirmed values are read back
                    // through ReloadPitlaneConfig before the summary is built.
                    ReloadPitlaneConfig();

                    // Percent of gauge used per lap: an average of 25 laps gives 4. A zero average
                    // gives infinity in double arithmetic rather than an exception.
                    double cambioGasolina = 100.0 / pitlaneConfig.VueltasPromedioGasolina;
                    double cambioNeumatico = 100.0 / pitlaneConfig.VueltasPromedioNeumaticos;

                    string mensaje =
                        $"{StringTable.CachedString119()}" +
                        $"{StringTable.CachedString120()}" +
                        $"{StringTable.CachedString121()}{pitlaneConfig.TiempoCargaGasolinaSegundos}{StringTable.CachedString122()}" +
                        $"{StringTable.CachedString123()}{pitlaneConfig.VueltasPromedioGasolina}{StringTable.CachedString124()}" +
                        $"{cambioGasolina.ToString(StringTable.CachedString125())}{StringTable.CachedString126()}" +
                        $"{StringTable.CachedString127()}{ConfigPitlaneModel.ObtenerTextoPorIndice(pitlaneConfig.IndiceGasolina)}{StringTable.CachedString128()}" +
                        $"{StringTable.CachedString129()}" +
                        $"{StringTable.CachedString121()}{pitlaneConfig.TiempoCargaNeumaticosSegundos}{StringTable.CachedString122()}" +
                        $"{StringTable.CachedString123()}{pitlaneConfig.VueltasPromedioNeumaticos}{StringTable.CachedString124()}" +
                        $"{cambioNeumatico.ToString(StringTable.CachedString125())}{StringTable.CachedString126()}" +
                        $"{StringTable.CachedString127()}{ConfigPitlaneModel.ObtenerTextoPorIndice(pitlaneConfig.IndiceNeumaticos)}{StringTable.CachedString128()}" +
                        $"{StringTable.CachedString130()}{pitlaneConfig.VelocidadPromedioKmh}{StringTable.CachedString131()}";

                    System.Windows.MessageBox.Show(
                        mensaje,
                        StringTable.CachedString132(),
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
                else
                {
                    // A cancel or close without confirming puts every snapshot value back.
                    pitlaneConfig.TiempoCargaGasolinaSegundos = configTemp.TiempoCargaGasolinaSegundos;
                    pitlaneConfig.TiempoCargaNeumaticosSegundos = configTemp.TiempoCargaNeumaticosSegundos;
                    pitlaneConfig.IndiceGasolina = configTemp.IndiceGasolina;
                    pitlaneConfig.IndiceNeumaticos = configTemp.IndiceNeumaticos;
                    pitlaneConfig.VelocidadPromedioKmh = configTemp.VelocidadPromedioKmh;
                    pitlaneConfig.VueltasPromedioGasolina = configTemp.VueltasPromedioGasolina;
                    pitlaneConfig.VueltasPromedioNeumaticos = configTemp.VueltasPromedioNeumaticos;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(
                    StringTable.CachedString133() + ex.Message,
                    StringTable.CachedString19(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Drains the fuel and tyre gauges of one row. tipoDatos is divided by 1000 and multiplied
        /// by each per-second decrement to get this call's use, which builds up in an accumulator
        /// until a whole percent can come off the gauge. When a gauge reaches 0 and has not been
        /// flagged as notified, the depletion notice is started without being awaited.
        /// </summary>
        private void ConsumeResources(PosicionPistaModel pos, double tipoDatos, TimeSpan diffGlobal)
        {
            try
            {
                // Nothing drains while the pit lane is off or no configuration is loaded.
                if (!pitLaneActive || pitlaneConfig == null)
                    return;

                bool necesitaGasolina = pos.DecrementoActualGasolina > 0;
                bool necesitaNeumaticos = pos.DecrementoActualNeumaticos > 0;

                if (!necesitaGasolina && !necesitaNeumaticos)
                    return;

                // For example, with tipoDatos 100 the share is 0.1 of the per-second rate.
                double deltaSegundos = tipoDatos / 1000.0;

                bool gasolinaActiva = pitlaneConfig.IndiceGasolina != ConfigPitlaneModel.INDICE_NADA;
                bool neumaticosActivo = pitlaneConfig.IndiceNeumaticos != ConfigPitlaneModel.INDICE_NADA;

                if (!gasolinaActiva && !neumaticosActivo)
                    return;

                // GASOLINA
                if (gasolinaActiva && pos.Gasolina > 0)
                {
                    // For example, a rate of 0.5 % per second over 100 ms steps adds 0.05 each
                    // call. After about 20 calls the accumulator reaches 1, one percent comes off
                    // and the remainder is kept for the next call.
                    double consumoEsteFrame = pos.DecrementoActualGasolina * deltaSegundos;
                    pos.AcumuladorGasolina += consumoEsteFrame;

                    // Math.Floor below 1 gives 0, so the gauge actually changes only once the
                    // accumulator reaches a whole percent.
                    if (pos.AcumuladorGasolina >= 0.01)
                    {
                        int porcentajeADecrementar = (int)Math.Floor(pos.AcumuladorGasolina);
                        if (porcentajeADecrementar > 0)
                        {
                            int nuevoPorcentaje = Math.Max(0, pos.Gasolina - porcentajeADecrementar);
                            pos.Gasolina = nuevoPorcentaje;
                            pos.AcumuladorGasolina -= porcentajeADecrementar;

                            // A gauge at 0 is skipped by the outer check on later calls, so its
                            // accumulator stops growing.
                            if (pos.Gasolina <= 0 && !pos.SeAcaboGasolinaNotificado)
                            {
                                _ = NotifyFuelDepletedAsync(pos);
                            }
                        }
                    }
                }

                // NEUMÁTICOS
                if (neumaticosActivo && pos.Neumaticos > 0)
                {
                    // Same accumulator scheme as fuel, using the tyre decrement and tyre
                    // accumulator.
                    double consumoEsteFrame = pos.DecrementoActualNeumaticos * deltaSegundos;
                    pos.AcumuladorNeumaticos += consumoEsteFrame;

                    if (pos.AcumuladorNeumaticos >= 0.01)
                    {
                        int porcentajeADecrementar = (int)Math.Floor(pos.AcumuladorNeumaticos);
                        if (porcentajeADecrementar > 0)
                        {
                            int nuevoPorcentaje = Math.Max(0, pos.Neumaticos - porcentajeADecrementar);
                            pos.Neumaticos = nuevoPorcentaje;
                            pos.AcumuladorNeumaticos -= porcentajeADecrementar;

                            if (pos.Neumaticos <= 0 && !pos.SeAcaboNeumaticosNotificado)
                            {
                                _ = NotifyTireWearAsync(pos);
                            }
                        }
                    }
                }

                // Records each ten-second mark of the race time once, so several calls within the
                // same second do not record it again.
                int segundosActuales = (int)diffGlobal.TotalSeconds;
                if (segundosActuales % 10 == 0 && segundosActuales > 0 && segundosActuales != lastPlayerId)
                {
                    lastPlayerId = segundosActuales;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Repone combustible durante pit stop
        /// </summary>
        private void RechargeResources(PosicionPistaModel pos, int sensorNum)
        {
            try
            {
                if (!pitLaneActive || pitlaneConfig == null)
                    return;

                // Only a car whose sensor has an entry in pitEntryTimes is refilled.
                if (!pitEntryTimes.ContainsKey(sensorNum))
                    return;

                bool gasolinaActiva = pitlaneConfig.IndiceGasolina != ConfigPitlaneModel.INDICE_NADA;
                bool neumaticosActivo = pitlaneConfig.IndiceNeumaticos != ConfigPitlaneModel.INDICE_NADA;

                if (gasolinaActiva && pos.Gasolina < 100)
                {
                    // Each call adds one second's share of a full refill; e.g. a 20 s refill time
                    // adds 5 % per call. The share builds up in the refill accumulator and only
                    // whole percents go onto the gauge, so a refill longer than 100 s still fills
                    // (200 s adds 1 % every other second).
                    double incrementoPorSegundoGasolina = 100.0 / pitlaneConfig.TiempoCargaGasolinaSegundos;
                    pos.AcumuladorRecargaGasolina += incrementoPorSegundoGasolina;
                    int enteroGasolina = (int)Math.Floor(pos.AcumuladorRecargaGasolina);
                    pos.AcumuladorRecargaGasolina -= enteroGasolina;
                    pos.Gasolina = Math.Min(100, pos.Gasolina + enteroGasolina);
                }

                if (neumaticosActivo && pos.Neumaticos < 100)
                {
                    // Same scheme as fuel: each call adds 100 divided by the tyre refill time, and
                    // whole percents move onto the gauge, capped at 100.
                    double incrementoPorSegundoNeumaticos = 100.0 / pitlaneConfig.TiempoCargaNeumaticosSegundos;
                    pos.AcumuladorRecargaNeumaticos += incrementoPorSegundoNeumaticos;
                    int enteroNeumaticos = (int)Math.Floor(pos.AcumuladorRecargaNeumaticos);
                    pos.AcumuladorRecargaNeumaticos -= enteroNeumaticos;
                    pos.Neumaticos = Math.Min(100, pos.Neumaticos + enteroNeumaticos);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Charges lap-based wear only after the first lap is complete and only when the last lap
        /// time is positive.
        /// </summary>
        private void ConsumeForLap(PosicionPistaModel pos)
        {
            if (!pos.PrimeraVueltaCompletada)
            {
                return;
            }

            double tiempoVuelta = pos.UltimoTiempoVuelta;
            if (tiempoVuelta > 0)
            {
                UpdateFuelAndTyreWear(pos, tiempoVuelta);
            }
        }

        /// <summary>
        /// A zero, negative or NaN track length is replaced by the default; !(x &gt; 0) catches
        /// NaN, which x &lt;= 0 would miss.
        /// </summary>
        private void EnsureTrackLength()
        {
            if (!(VarGlobal.LongitudPistaMetros > 0))
            {
                VarGlobal.LongitudPistaMetros = 4.8;
            }
        }

        /// <summary>
        /// Ignores zero, negative and NaN input, so the previous length stays.
        /// </summary>
        public void SetTrackLength(double metrosDesdeVisor)
        {
            if (metrosDesdeVisor > 0)
            {
                VarGlobal.LongitudPistaMetros = metrosDesdeVisor;
            }
        }

        /// <summary>
        /// Returns the value less the given percent of it, using integer division: 200 at 15 gives
        /// 200 - 3000/100 = "170", and 7 at 50 gives 7 - 350/100 = "4".
        /// </summary>
        private static string ComputePercentRemaining(int valorReal, int porcentaje)
        {
            return (valorReal - ((valorReal * porcentaje) / 100)).ToString();
        }

        /// <summary>
        /// Starts the flashing of a row's classification. Any existing timer for the slot is
        /// stopped first, so each slot has at most one timer in flashTimers. If no row has the
        /// PosMem, nothing new starts.
        /// </summary>
        private void StartFlashing(int posMem)
        {
            StopSlotFlashing(posMem);

            var posicion = positions.FirstOrDefault(p => p.PosMem == posMem);
            if (posicion == null)
                return;

            posicion.IniciarFlasheoClasificacion();

            // Ticks every 500 ms on the UI thread. When IncrementarFlasheoClasificacion returns
            // true, the timer stops itself and removes its own entry from flashTimers.
            var dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(500);
            dispatcherTimer.Tick += (s, e) =>
            {
                if (posicion.IncrementarFlasheoClasificacion())
                {
                    dispatcherTimer.Stop();
                    flashTimers.Remove(posMem);
                }
            };
            dispatcherTimer.Start();
            // Guardar el DispatcherTimer en el diccionario
            flashTimers[posMem] = dispatcherTimer;
        }
    }
}
