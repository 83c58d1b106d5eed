/*
 * Runs the race window's board side. It maps each flag state to a string, resets the time and lap
 * inputs, starts a race, drops cars in an off state, and keeps the board, the board-window button
 * and the music buttons in step. The methods share the window's positions list, lapCounts,
 * raceState and chronometer, and most of them end by pushing positions to the board. StartRaceOnUi
 * must run for CheckCountdownState to matter, since it sets raceState to Salida.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Bluetooth;
using Localization;
using GalveTec.Common;
using GalveTec.Domain;
using GalveTec.Helpers;
using GalveTec.Models;

namespace GalveTec
{
    public partial class Carreras : Window
    {
        #region VARIABLE

        /// <summary>
        /// Built once for the type. Each listed FlagStatus has one string from StringTable, and a
        /// status with no entry here has no string in this map.
        /// </summary>
        private static readonly Dictionary<FlagStatus, string> _resourceKeyMap = new()
        {
            [FlagStatus.Nada] = StringTable.CachedString139(),
            [FlagStatus.Practices] = StringTable.CachedString140(),
            [FlagStatus.Qualify] = StringTable.CachedString141(),
            [FlagStatus.QualifyOk] = StringTable.CachedString142(),
            [FlagStatus.PracticesRacing] = StringTable.CachedString143(),
            [FlagStatus.QualifyRacing] = StringTable.CachedString144(),
            [FlagStatus.Racing] = StringTable.CachedString145(),
            [FlagStatus.Meta1] = StringTable.CachedString146(),
            [FlagStatus.Meta2] = StringTable.CachedString147(),
            [FlagStatus.Meta3] = StringTable.CachedString148(),
            [FlagStatus.Meta] = StringTable.CachedString149(),
            [FlagStatus.PitLane] = StringTable.CachedString150(),
            [FlagStatus.JumpStart] = StringTable.CachedString151(),
            [FlagStatus.Meta1Off] = StringTable.CachedString152(),
            [FlagStatus.Meta2Off] = StringTable.CachedString153(),
            [FlagStatus.Meta3Off] = StringTable.CachedString154(),
            [FlagStatus.MetaOff] = StringTable.CachedString155(),
            [FlagStatus.JumpStartOff] = StringTable.CachedString156(),
            [FlagStatus.RetiradoOff] = StringTable.CachedString157(),
            [FlagStatus.MandoOff] = StringTable.CachedString158(),
            [FlagStatus.Retirado] = StringTable.CachedString159()
        };

        #endregion

        /// <summary>
        /// Clears pit-lane mode and puts the same string into all five time and lap boxes.
        /// ApplyChronometerTime and UpdateLapsSummary are then called.
        /// </summary>
        private void ResetInputs()
        {
            pitLaneActive = false;

            // The toggle image is redrawn only when a pit lane exists, but pitLaneActive is
            // cleared either way.
            if (VarGlobal.PitLaneExiste)
            {
                UpdateToggleImage();
            }

            // Inicializar textboxs
            lapsTextBox.Text = StringTable.CachedString15();
            hoursTextBox.Text = StringTable.CachedString15();
            minutesTextBox.Text = StringTable.CachedString15();
            secondsTextBox.Text = StringTable.CachedString15();
            millisTextBox.Text = StringTable.CachedString15();

            ApplyChronometerTime();
            UpdateLapsSummary();
        }

        private void CheckCountdownState()
        {
            // A countdown (the On direction) that reaches zero checks the finish at once; the
            // check itself runs only while the race is on (Salida, set by StartRaceOnUi).
            if (chronometer.DireccionConteo == ToggleState.On)
            {
                // Only a countdown runs the finish check here; a count-up clock skips it.
                CheckFinishConditions();
            }
            // The board is updated on every call, whichever way the clock counts.
            PushPositionsToBoard();
        }

        /// <summary>
        /// Lights out: sets the lights to green and raceState to Salida (the race is on: sensor
        /// passes count laps and the finish conditions are checked) before the clock starts.
        /// A failure part-way is shown, and the steps already done stay in place.
        /// </summary>
        private void StartRaceOnUi()
        {
            try
            {
                // Statistics start before the lights go green and before raceState changes.
                StartRaceStatistics();
                EstadoGlobal.EstadoSemaforo = SemaforoStatus.Verde;
                raceState = LinkStatus.Salida;

                // The race length is built as text and loaded into the chronometer before it is
                // enabled and started, so the clock starts from the configured time.
                string duration = BuildRaceTimeText();
                chronometer.SetTimeFromString(duration);
                chronometer.IsEnabled = true;
                chronometer.Start();

                // Racers whose status IsFlagBlocking rejects keep their status, lap count and
                // sensor time. All others become Racing and start from zero laps.
                foreach (PosicionPistaModel lP in positions)
                {
                    if (!IsFlagBlocking(lP.StatusRacer))
                    {
                        lP.StatusRacer = FlagStatus.Racing;
                        ApplyFlagStatus(lP, FlagStatus.Racing);

                        // Reiniciar el tiempoMarcha de cada coche antes de comenzar una nueva vuelta
                        lP.TiempoSensorAnterior = 0;
                        lP.Vueltas = 0;
                        // lapCounts is reached by PosMem, not by list index, so the position in
                        // positions does not matter here.
                        lapCounts[lP.PosMem] = 0;
                    }
                }

                // The list and board are refreshed once, after every racer has been updated.
                RefreshRacersList();
                UpdateBoard();
            }
            catch (Exception ex)
            {
                // The shown text is a fixed prefix followed by the exception message.
                MessageBox.Show(StringTable.gil() + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void RefreshDisplay()
        {
            UpdateStartButtonEnabled();
        }

        private void UpdateBoard()
        {
            PushPositionsToBoard();
        }

        /// <summary>
        /// Removes every car whose status EsEstadoOff accepts, then rebuilds standings and
        /// refreshes the board and list.
        /// </summary>
        private void RemoveRetiredCars()
        {
            try
            {
                int lRetirado = 0;
                List<int> RetiradoId = new();

                // The list is walked from the end so RemoveAt does not shift cars not yet checked.
                // With three cars where indices 0 and 2 are off, i=2 removes one, i=1 keeps one
                // and i=0 removes one; a forward walk would skip the car that slid into index 0's
                // place.
                for (int i = positions.Count - 1; i >= 0; i--)
                {
                    if (FlagStatusHelper.EsEstadoOff(positions[i].StatusRacer))
                    {
                        RetiradoId.Add(positions[i].PosMem);
                        positions.RemoveAt(i);
                        lRetirado++;
                    }
                }

                // When nothing was removed, standings and displays are left untouched.
                if (lRetirado == 0)
                    return;

                if (lRetirado > 0)
                {
                    // Standings are rebuilt first so the board and list show the shortened field.
                    RebuildStandings();
                    PushPositionsToBoard();
                    RefreshRacersList();
                }
            }
            catch (Exception)
            {
            }
        }

        private void UpdateBoardAfterChange()
        {
            PushPositionsToBoard();
        }

        private void RefreshWindowLayout()
        {
            // The reset button is enabled only in a multi-monitor layout. UpdateBoardToggleImage
            // reads this state, so it should run after this method.
            resetButton.IsEnabled = IsMultiMonitorLayout();

            InvokeLayoutUpdate();
        }

        private void UpdateBoardToggleImage()
        {
            // A disabled reset button shows its own image whatever isBoardVisible holds.
            if (!resetButton.IsEnabled)
            {
                LoadFlagImage(StringTable.CachedString160());
                return;
            }

            LoadFlagImage(isBoardVisible ? StringTable.CachedString162() : StringTable.CachedString161());
        }

        private void StartBoardTracking()
        {
            // Starts tracking only when the board is meant to be visible and its window exists and
            // is shown.
            if (isBoardVisible && boardWindow != null && boardWindow.IsVisible)
            {
                // Each call makes a new handler and timer that hold this window. Ticks come every
                // 500 ms on the UI thread, as DispatcherTimer runs on the dispatcher.
                var handler = new RaceTimerHandler();
                handler.Race = this;
                handler.Timer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(500)
                };
                handler.Timer.Tick += handler.OnTimerTick;
                handler.Timer.Start();
            }
        }

        private void RefreshInteractivity()
        {
            foreach (PosicionPistaModel pos in positions)
            {
                // Each position sets its own interactivity from its current status.
                pos.ActualizarInteractividadSegunEstado();
            }
        }

        private void UpdateTransportButtons()
        {
            // The images are the buttons' content; a missing one is skipped and the enabled states
            // still change.
            var img1 = firstActionButton.Content as Image;
            var img2 = secondActionButton.Content as Image;

            // Playing and paused share the first image and enable buttons two to four. They differ
            // only in the second image.
            if (musicPlayer.IsPlaying)
            {
                if (img1 != null) img1.Source = new BitmapImage(new Uri(StringTable.CachedString165(), UriKind.Relative));
                if (img2 != null) img2.Source = new BitmapImage(new Uri(StringTable.CachedString166(), UriKind.Relative));
                secondActionButton.IsEnabled = true;
                thirdActionButton.IsEnabled = true;
                fourthActionButton.IsEnabled = true;
            }
            else if (musicPlayer.IsPaused)
            {
                if (img1 != null) img1.Source = new BitmapImage(new Uri(StringTable.CachedString165(), UriKind.Relative));
                if (img2 != null) img2.Source = new BitmapImage(new Uri(StringTable.CachedString167(), UriKind.Relative));
                secondActionButton.IsEnabled = true;
                thirdActionButton.IsEnabled = true;
                fourthActionButton.IsEnabled = true;
            }
            else
            {
                // When stopped, buttons two to four are disabled; the first button's enabled state
                // is not changed here.
                if (img1 != null) img1.Source = new BitmapImage(new Uri(StringTable.CachedString168(), UriKind.Relative));
                if (img2 != null) img2.Source = new BitmapImage(new Uri(StringTable.CachedString166(), UriKind.Relative));
                secondActionButton.IsEnabled = false;
                thirdActionButton.IsEnabled = false;
                fourthActionButton.IsEnabled = false;
            }
        }

        private void OnRowsLoaded(object sender, RoutedEventArgs e)
        {
            // Rows are sized to the window once they have loaded.
            ResizeRowsToWindow();
        }
    }
}
