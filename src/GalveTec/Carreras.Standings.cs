/*
 * Keeps the race window's lap-and-time text, standings board, car rows and UI-thread operations in
 * step. The lap-status methods pick one of four modes from a time-limit text and a target lap
 * count, and write the result into raceViewModel.VUELTAValor. The standings board is a separate
 * TableroPosiciones window, created lazily and placed on a secondary monitor when one is detected.
 * Its Show, Hide and push methods then copy positions, the lap label and the chronometer state
 * into it. The sorting methods rewrite the shared positions list in place and then push it to the
 * board. Public methods at the end marshal flag and removal work onto the dispatcher thread
 * through small context objects and read their results back afterwards.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Bluetooth;
using Localization;
using GalveTec.Common;
using GalveTec.Helpers;
using GalveTec.Models;

namespace GalveTec
{
    public partial class Carreras : Window
    {
        #region Contador de vueltas

        /// <summary>
        /// Chooses one of four modes from hayTiempo and vueltas, records the mode in
        /// EstadoGlobal.EstadoModalidadCarrera and writes the matching text. A negative vueltas
        /// matches neither "== 0" nor "&gt; 0", so it falls through to the no-time-no-laps branch
        /// even when hayTiempo is true. Any exception is swallowed, leaving VUELTAValor unchanged.
        /// </summary>
        private void RefreshLapStatus(bool hayTiempo, int vueltas)
        {
            try
            {
                // Vueltas del líder para el texto
                int vueltasLider = positions.Any() ? positions.Max(p => p.Vueltas) : 0;
                string textoVuelta = StringTable.CachedString34();
                string tiempoStr = BuildRaceTimeText();

                if (hayTiempo && vueltas == 0)
                {
                    // Modo SÍ TIEMPO NO VUELTAS
                    EstadoGlobal.EstadoModalidadCarrera = ModalidadCarreraStatus.SiHayTiempoNoHayVueltas;
                    textoVuelta = StringTable.CachedString35() + tiempoStr;
                }
                else if (!hayTiempo && vueltas > 0)
                {
                    // Modo NO TIEMPO SÍ VUELTAS
                    EstadoGlobal.EstadoModalidadCarrera = ModalidadCarreraStatus.NoHayTiempoSiHayVueltas;
                    // Shows the leader's laps against the target. For example, a leader on 7 with
                    // vueltas 20 gives CachedString73 + "7" + CachedString74 + "20".
                    textoVuelta = $"{StringTable.CachedString73()}{vueltasLider}{StringTable.CachedString74()}{vueltas}";
                }
                else if (hayTiempo && vueltas > 0)
                {
                    // Modo SÍ TIEMPO SÍ VUELTAS
                    EstadoGlobal.EstadoModalidadCarrera = ModalidadCarreraStatus.SiHayTiempoSiHayVueltas;
                    // Shows the leader's laps followed by the formatted time. For example, a
                    // leader on 3 gives CachedString37 + "3" + CachedString38 + the time text.
                    textoVuelta = $"{StringTable.CachedString37()}{vueltasLider}{StringTable.CachedString38()}{tiempoStr}";
                }
                else
                {
                    // Modo NO TIEMPO NO VUELTAS
                    EstadoGlobal.EstadoModalidadCarrera = ModalidadCarreraStatus.NoHayTiempoNoHayVueltas;
                    textoVuelta = StringTable.CachedString39();
                }

                raceViewModel.VUELTAValor = textoVuelta;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Treats the time as absent only when tiempo equals the CachedString33 text, the same
        /// value BuildRaceTimeText is compared with elsewhere, then reuses RefreshLapStatus.
        /// </summary>
        private void RefreshLapStatusByText(string tiempo, int vueltas)
        {
            bool hayTiempo = tiempo != StringTable.CachedString33();
            RefreshLapStatus(hayTiempo, vueltas);
        }

        /// <summary>
        /// Builds the same lap text as RefreshLapStatus, but only while the race is stopped, and
        /// without touching EstadoGlobal.EstadoModalidadCarrera. Where a chronometer exists, it
        /// prefers the chronometer's live TiempoActual over the formatted time text.
        /// </summary>
        private void UpdateLapDisplay()
        {
            try
            {
                // Returns early during a started or paused race, so this method never overwrites
                // the text in those states.
                if (raceState != LinkStatus.Parado)
                    return;

                // vueltas is the target lap count typed into lapsTextBox, while vueltasLider below
                // is the laps actually completed.
                int vueltas = ParseLapCount(lapsTextBox);
                string tiempoStr = BuildRaceTimeText();
                bool hayTiempo = tiempoStr != StringTable.CachedString33();

                // Vueltas del coche que más vueltas lleva
                int vueltasLider = 0;
                if (positions != null && positions.Count > 0)
                {
                    // Ordering descending and taking the first element gives the same value as Max
                    // in the sibling methods. When several cars tie, the first car in list order
                    // is the one used.
                    var lider = positions.OrderByDescending(p => p.Vueltas).FirstOrDefault();
                    if (lider != null)
                    {
                        vueltasLider = lider.Vueltas;
                    }
                }

                // This default is kept when no time and no laps are set, and also when vueltas is
                // negative, because no branch below handles those cases.
                string infoTiempos = StringTable.CachedString34();

                if (hayTiempo && vueltas == 0)
                {
                    // Modo SÍ TIEMPO vuelta vacía
                    if (chronometer != null)
                    {
                        // In time-only mode the chronometer's TiempoActual is used whenever a
                        // chronometer exists, whether or not it is running. tiempoStr is used only
                        // when the chronometer is null.
                        infoTiempos = $"{StringTable.CachedString35()}{chronometer.TiempoActual}";
                    }
                    else
                    {
                        infoTiempos = StringTable.CachedString35() + tiempoStr;
                    }
                }
                else if (!hayTiempo && vueltas > 0)
                {
                    // Modo NO TIEMPO vuelta con datos
                    infoTiempos = $"{StringTable.CachedString73()}{vueltasLider}{StringTable.CachedString74()}{vueltas}";
                }
                else if (hayTiempo && vueltas > 0)
                {
                    // Verificar si el cronómetro está en ejecución
                    if (chronometer != null && chronometer.EstaEnEjecucion)
                    {
                        // Modo SÍ TIEMPO vuelta con datos - usar tiempo ACTUAL del cronómetro
                        infoTiempos = $"{StringTable.CachedString37()}{vueltasLider}{StringTable.CachedString38()}{chronometer.TiempoActual}";
                    }
                    else
                    {
                        // Modo SÍ TIEMPO vuelta con datos - usar tiempo formateado
                        infoTiempos = $"{StringTable.CachedString37()}{vueltasLider}{StringTable.CachedString38()}{tiempoStr}";
                    }
                }

                // Actualizar el TextBox
                if (!string.IsNullOrEmpty(infoTiempos))
                {
                    // The guard keeps the previous text when the chosen text is null or empty.
                    raceViewModel.VUELTAValor = infoTiempos;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the four-mode lap text without setting the race modality, then wraps it according
        /// to raceState. Iniciado adds the CachedString79/80 pair, Pausado adds the
        /// CachedString81/82 pair, and any other state leaves the text bare.
        /// </summary>
        private void RefreshLapCounterText()
        {
            try
            {
                // This uses the same Any guard as RefreshLapStatus, so an empty positions list
                // gives 0 instead of an exception from Max.
                int vueltasLider = positions.Any() ? positions.Max(p => p.Vueltas) : 0;
                int vueltas = ParseLapCount(lapsTextBox);
                string tiempoActual = BuildRaceTimeText();
                bool hayTiempo = tiempoActual != StringTable.CachedString33();

                string textoOriginal = StringTable.CachedString34();

                if (hayTiempo && vueltas == 0)
                {
                    // MODO SÍ TIEMPO NO VUELTAS
                    textoOriginal = StringTable.CachedString35() + tiempoActual;
                }
                else if (!hayTiempo && vueltas > 0)
                {
                    // MODO NO TIEMPO SÍ VUELTAS
                    textoOriginal = $"{StringTable.CachedString73()}{vueltasLider}{StringTable.CachedString74()}{vueltas}";
                }
                else if (hayTiempo && vueltas > 0)
                {
                    // MODO SÍ TIEMPO SÍ VUELTAS
                    textoOriginal = $"{StringTable.CachedString37()}{vueltasLider}{StringTable.CachedString38()}{tiempoActual}";
                }
                else
                {
                    // Reached when there is no time and vueltas is 0 or negative.
                    textoOriginal = StringTable.CachedString39();
                }

                // Aplicar formato según estado
                if (raceState == LinkStatus.Iniciado)
                {
                    // For example, while Iniciado the no-limit text becomes CachedString79 +
                    // CachedString39 + CachedString80.
                    textoOriginal = StringTable.CachedString79() + textoOriginal + StringTable.CachedString80();
                }
                else if (raceState == LinkStatus.Pausado)
                {
                    textoOriginal = StringTable.CachedString81() + textoOriginal + StringTable.CachedString82();
                }

                raceViewModel.VUELTAValor = textoOriginal;
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Habilitación de controles

        /// <summary>
        /// Copies each flag straight onto its button; nothing is stored, so callers must pass the
        /// complete desired state every time.
        /// </summary>
        private void SetRaceButtonsEnabled(bool jumpStart, bool retirado, bool mando, bool flagOff)
        {
            BtnJumpStart.IsEnabled = jumpStart;
            BtnRetire.IsEnabled = retirado;
            BtnMando.IsEnabled = mando;
            BtnFlagOff.IsEnabled = flagOff;
        }

        /// <summary>
        /// izquierdo and derecho set the left and right border panels independently of each other.
        /// </summary>
        private void SetBorderEnabled(bool habilitar, bool izquierdo, bool derecho)
        {
            BorderLeft.IsEnabled = izquierdo;
            BorderRight.IsEnabled = derecho;
        }

        /// <summary>
        /// Sets the start, pause and reset buttons in one call so their enabled states change
        /// together.
        /// </summary>
        private void SetMainButtonsEnabled(bool iniciar, bool pausar, bool reiniciar)
        {
            BtnStart.IsEnabled = iniciar;
            BtnPause.IsEnabled = pausar;
            BtnReset.IsEnabled = reiniciar;
        }

        #endregion

        #region Handlers de eventos

        /// <summary>
        /// Creates the board window only once, while boardWindow is null. The placement (secondary
        /// monitor or primary window) is therefore decided at creation time, and a monitor added or
        /// removed later does not move it. Any exception is swallowed, which can leave boardWindow
        /// null.
        /// </summary>
        private void EnsureStandingsWindow()
        {
            try
            {
                if (boardWindow == null)
                {
                    // Crear nueva ventana TableroPosiciones
                    boardWindow = new TableroPosiciones(this);

                    // Determinar si usar pantalla secundaria
                    if (HasSecondaryScreen())
                    {
                        // MODO PANTALLA SECUNDARIA: Ventana muda y fullscreen
                        PlaceOnVirtualScreen(boardWindow);
                    }
                    else
                    {
                        // MODO PANTALLA ÚNICA: Ventana normal (visible en taskbar, redimensionable)
                        PlaceOnPrimaryScreen(boardWindow);
                    }

                    // The new window is hidden immediately, so creating it does not display it.
                    // ShowStandings is what makes it visible.
                    boardWindow.Visibility = Visibility.Hidden;
                    boardWindow.Hide();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Click entry point. ToggleStandings already reports its own errors in a message box; this
        /// outer catch only guards the call itself.
        /// </summary>
        private void OnToggleClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ToggleStandings();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// isBoardVisible is flipped before acting, so the flag holds the requested state even if
        /// showing or hiding fails. InvokeLayoutUpdate runs after either path.
        /// </summary>
        private void ToggleStandings()
        {
            try
            {
                isBoardVisible = !isBoardVisible;

                if (isBoardVisible)
                {
                    ShowStandings();
                }
                else
                {
                    HideStandings();
                }

                InvokeLayoutUpdate();
            }
            catch (Exception ex)
            {
                // Reports the failure as CachedString75 followed by the exception message, titled
                // with CachedString19.
                MessageBox.Show(StringTable.CachedString75() + ex.Message, StringTable.CachedString19(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// A hidden board gets a full refresh, including the chronometer state. A board that is
        /// already visible is only brought to the front and given fresh positions. If boardWindow
        /// is still null after EnsureStandingsWindow, neither branch runs.
        /// </summary>
        private void ShowStandings()
        {
            try
            {
                if (boardWindow == null)
                {
                    // Si no se ha inicializado, crearlo
                    EnsureStandingsWindow();
                }

                if (boardWindow != null && !boardWindow.IsVisible)
                {
                    // Checking HasToast first keeps the board from being registered twice with
                    // SemaphoreManager when it is shown again after being hidden.
                    if (!SemaphoreManager.Instance.HasToast(boardWindow))
                    {
                        SemaphoreManager.Instance.ShowToast(boardWindow, false);
                    }

                    boardWindow.Visibility = Visibility.Visible;
                    boardWindow.Show();
                    boardWindow.Activate();

                    // Actualizar datos
                    PushStandingsData();
                    // Runs after PushStandingsData so the board's own restored chronometer state
                    // is applied after the pushed time and state.
                    boardWindow.RestaurarEstadoCronometroActual();

                    // Sets the board's SemaphoreManager entry to true once the window is visible;
                    // HideStandings sets it back to false.
                    SemaphoreManager.Instance.UpdateToast(boardWindow, true);
                }
                else if (boardWindow != null && boardWindow.IsVisible)
                {
                    boardWindow.Activate();
                    PushPositionsToBoard();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends positions, the lap label, the current time and the chronometer state to the board.
        /// It does nothing until the window's Loaded has completed, so an unloaded board simply
        /// misses this push.
        /// </summary>
        private void PushStandingsData()
        {
            if (boardWindow == null || !boardWindow.IsLoaded)
                return;

            try
            {
                // Actualizar tabla de posiciones
                boardWindow.ActualizarTablaPosiciones(positions);

                // Actualizar etiqueta VUELTAS
                boardWindow.ActualizarLabelVuelta(StringTable.CachedString76(), raceViewModel.ModoValor, raceViewModel.VUELTAValor);

                // Actualizar cronómetro si existe
                if (chronometer != null)
                {
                    // The running, paused and finished checks below are tested in that order, so
                    // the first true one decides which Start, Pause or Stop call the board control
                    // receives.
                    boardWindow.ActualizarTiempoMostrado(chronometer.TiempoActual);

                    // Actualizar estado
                    if (chronometer.EstaEnEjecucion)
                    {
                        boardWindow.TableroPosicionesControl.Start();
                    }
                    else if (chronometer.EstaPausado)
                    {
                        boardWindow.TableroPosicionesControl.Pause();
                    }
                    else if (chronometer.EstaFinalizado)
                    {
                        boardWindow.TableroPosicionesControl.Stop();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets the board's SemaphoreManager entry to false before hiding it, and only when it is
        /// visible. isBoardVisible is not touched here.
        /// </summary>
        private void HideStandings()
        {
            try
            {
                if (boardWindow != null && boardWindow.IsVisible)
                {
                    SemaphoreManager.Instance.UpdateToast(boardWindow, false);
                    boardWindow.Hide();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A lighter refresh than PushStandingsData: only the table and the lap label are sent,
        /// without the chronometer time or state. It is also skipped until the board has loaded.
        /// </summary>
        private void PushPositionsToBoard()
        {
            if (boardWindow == null || !boardWindow.IsLoaded)
                return;

            try
            {
                boardWindow.ActualizarTablaPosiciones(positions);
                boardWindow.ActualizarLabelVuelta(StringTable.CachedString76(), raceViewModel.ModoValor, raceViewModel.VUELTAValor);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Configuración de Pantalla

        /// <summary>
        /// Detecta si hay una pantalla secundaria disponible
        /// </summary>
        /// <returns>True si hay pantalla secundaria, False si solo hay pantalla principal</returns>
        private bool HasSecondaryScreen()
        {
            // SystemParameters values are in device-independent units. For example, two 1920-wide
            // monitors side by side give a VirtualScreenWidth of 3840, which is greater than 1920,
            // so the result is true.
            try
            {
                // VirtualScreenWidth/Height nos da el ancho/alto total del escritorio virtual
                // Si es mayor que PrimaryScreen, o hay coordenadas negativas (monitor a la izquierda), hay otra pantalla
                return SystemParameters.VirtualScreenWidth > SystemParameters.PrimaryScreenWidth ||
                       SystemParameters.VirtualScreenHeight > SystemParameters.PrimaryScreenHeight ||
                       SystemParameters.VirtualScreenLeft < 0;
            }
            catch
            {
                // Any failure reading the metrics falls back to the single-screen layout.
                return false;
            }
        }

        /// <summary>
        /// Configura la ventana en modo PANTALLA SECUNDARIA
        /// Ventana sin bordes ni controles, ajustada a la pantalla secundaria
        /// Puede estar a la izquierda, derecha o abajo de la pantalla principal
        /// </summary>
        private void PlaceOnVirtualScreen(Window ventana)
        {
            // A null window is ignored. Otherwise the left case is tested first, so when monitors
            // sit on both sides only the left one is covered.
            if (ventana == null)
                return;

            try
            {
                // Estilo mínimo: sin borde, sin controles, diseñado para monitores auxiliares
                ventana.WindowStyle = WindowStyle.None;
                // WindowState is reset to Normal because Left, Top, Width and Height are applied
                // to the normal-state bounds.
                ventana.WindowState = WindowState.Normal;
                ventana.ShowInTaskbar = false;
                ventana.ResizeMode = ResizeMode.NoResize;
                ventana.Topmost = true;
                // Manual start location is required for the Left and Top values set below to be
                // honoured when the window is first shown.
                ventana.WindowStartupLocation = WindowStartupLocation.Manual;

                // Posicionar dinámicamente en la pantalla secundaria
                if (SystemParameters.VirtualScreenLeft < 0)
                {
                    // Secundaria a la IZQUIERDA (coordenadas negativas en X)
                    ventana.Left = SystemParameters.VirtualScreenLeft;
                    ventana.Top = SystemParameters.VirtualScreenTop;
                    // For example, a monitor at -1280 gives Left -1280 and Width 1280. The height
                    // is the whole virtual height, so it spans the tallest monitor.
                    ventana.Width = Math.Abs(SystemParameters.VirtualScreenLeft);
                    ventana.Height = SystemParameters.VirtualScreenHeight;
                }
                else if (SystemParameters.VirtualScreenWidth > SystemParameters.PrimaryScreenWidth)
                {
                    // Secundaria a la DERECHA (coordenadas X mayores que primaria)
                    ventana.Left = SystemParameters.PrimaryScreenWidth;
                    ventana.Top = 0;
                    // For example, with a 1920-wide primary and 3840 of virtual width, the window
                    // starts at 1920 and is 1920 wide.
                    ventana.Width = SystemParameters.VirtualScreenWidth - SystemParameters.PrimaryScreenWidth;
                    ventana.Height = SystemParameters.VirtualScreenHeight;
                }
                else if (SystemParameters.VirtualScreenHeight > SystemParameters.PrimaryScreenHeight)
                {
                    // Secundaria ARRIBA (coordenadas Y negativas) o ABAJO (coordenadas Y mayores que primaria)
                    ventana.Left = 0;
                    // For example, with a 1080-high primary and 2160 of virtual height, a
                    // VirtualScreenTop of -1080 puts the window above the primary; otherwise it
                    // starts at 1080, below it.
                    ventana.Top = SystemParameters.VirtualScreenTop < 0 ? SystemParameters.VirtualScreenTop : SystemParameters.PrimaryScreenHeight;
                    ventana.Width = SystemParameters.PrimaryScreenWidth;
                    ventana.Height = SystemParameters.VirtualScreenHeight - SystemParameters.PrimaryScreenHeight;
                }
                else
                {
                    // Fallback: ventana normal si no se detecta claramente
                    PlaceOnPrimaryScreen(ventana);
                }
            }
            catch
            {
                // Fallback: configurar como ventana normal si hay error
                PlaceOnPrimaryScreen(ventana);
            }
        }

        /// <summary>
        /// Configura la ventana en modo PANTALLA PRINCIPAL/ÚNICA
        /// Ventana normal con bordes, controles, redimensionable
        /// </summary>
        private void PlaceOnPrimaryScreen(Window ventana)
        {
            // Restores normal window chrome for a single monitor. The 1024x768 fallback applies
            // only when Width or Height is 0 or NaN, which is WPF's unset "Auto" value, so any
            // explicit size is kept.
            if (ventana == null)
                return;

            ventana.WindowStyle = WindowStyle.SingleBorderWindow;
            ventana.WindowState = WindowState.Normal;
            ventana.ShowInTaskbar = true;
            ventana.ResizeMode = ResizeMode.CanResize;
            ventana.Topmost = false;
            ventana.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // Asegurar que no sea muy pequeña
            if (ventana.Width == 0 || double.IsNaN(ventana.Width))
            {
                ventana.Width = 1024;
            }
            if (ventana.Height == 0 || double.IsNaN(ventana.Height))
            {
                ventana.Height = 768;
            }
        }

        #endregion

        #region Consumo de Recursos

        /// <summary>
        /// Converts per-lap fuel and tyre use into a rate per unit of lap time. Faster laps raise
        /// the factor, and a non-positive lap time returns without changing the rates, which also
        /// avoids dividing by zero.
        /// </summary>
        private void UpdateFuelAndTyreWear(PosicionPistaModel model, double tiempoVuelta)
        {
            if (tiempoVuelta <= 0)
                return;

            // Factor de deportividad limitado entre 0.5 y 2
            double factor = Math.Sqrt(model.TiempoBaseReferencia / tiempoVuelta);
            // For example, with a reference of 10 and a lap of 5, the factor is sqrt(2), about
            // 1.41. A lap of 1 gives sqrt(10), about 3.16, which is clamped to 2. A lap of 40
            // gives exactly 0.5.
            factor = Math.Max(0.5, Math.Min(2, factor));

            double consumoGasolina = model.ConsumoBasePorVueltaGasolina * factor;
            double consumoNeumaticos = model.ConsumoBasePorVueltaNeumaticos * factor;

            model.DecrementoActualGasolina = consumoGasolina / tiempoVuelta;
            // Continuing the example, a base fuel use of 2 per lap becomes 2 × 1.41 ≈ 2.83 per
            // lap, and dividing by the 5-unit lap gives about 0.57 per unit.
            model.DecrementoActualNeumaticos = consumoNeumaticos / tiempoVuelta;
        }

        #endregion

        #region Avisos

        /// <summary>
        /// Speaks the message wrapped between CachedString77 and CachedString78, but only when a
        /// VoiceSynth instance exists. It then plays the Hand system sound either way, and no
        /// failure in either step reaches the caller.
        /// </summary>
        private void SpeakAndBeep(string mensaje)
        {
            try
            {
                if (VoiceSynth.Instance != null)
                {
                    string texto = StringTable.CachedString77() + mensaje + StringTable.CachedString78();
                    VoiceSynth.Instance.Speak(texto);
                }

                try
                {
                    System.Media.SystemSounds.Hand.Play();
                }
                catch
                {
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Clasificación - Tablero de Posiciones

        /// <summary>
        /// Qualifying-style ranking: cars with a positive best time come first, fastest first, with
        /// ties broken by PosMem. Cars with no time follow in PosMem order, and Posicion is
        /// renumbered 1..n with no gaps. For example, A 5.2, B with none and C 4.9 become C = 1, A
        /// = 2, B = 3.
        /// </summary>
        private void SortByPosition()
        {
            try
            {
                var conTiempo = positions
                    .Where(p => p.MejorTiempo > 0)
                    .OrderBy(p => p.MejorTiempo)
                    .ThenBy(p => p.PosMem)
                    .ToList();
                var sinTiempo = positions
                    .Where(p => p.MejorTiempo <= 0)
                    .OrderBy(p => p.PosMem)
                    .ToList();

                // The list is cleared and refilled rather than replaced, so anything holding the
                // positions reference sees the new order.
                positions.Clear();
                for (int i = 0; i < conTiempo.Count; i++)
                {
                    conTiempo[i].Posicion = i + 1;
                    positions.Add(conTiempo[i]);
                }
                for (int j = 0; j < sinTiempo.Count; j++)
                {
                    sinTiempo[j].Posicion = conTiempo.Count + j + 1;
                    positions.Add(sinTiempo[j]);
                }

                // The board and the racers list are refreshed only after every Posicion has been
                // reassigned.
                PushPositionsToBoard();
                RefreshRacersList();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Race ranking: most laps first, then lower MejorTiempo, then PosMem. For example, A with
        /// 12 laps ranks ahead of B with 11 laps whatever their times. Null entries are filtered
        /// out, so they disappear from positions after the Clear.
        /// </summary>
        private void SortRaceStandings()
        {
            try
            {
                var clasificacion = positions
                    .Where(p => p != null)
                    .OrderByDescending(p => p.Vueltas)
                    .ThenBy(p => p.MejorTiempo)
                    .ThenBy(p => p.PosMem)
                    .ToList();

                positions.Clear();
                for (int i = 0; i < clasificacion.Count; i++)
                {
                    clasificacion[i].Posicion = i + 1;
                    positions.Add(clasificacion[i]);
                }

                PushPositionsToBoard();
                RefreshRacersList();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true for JumpStart, JumpStartOff, Retirado, RetiradoOff and MandoOff, and false
        /// for every other status. ApplyStatusUpdate uses it to freeze a row in any of those
        /// states.
        /// </summary>
        public static bool IsFlagBlocking(FlagStatus status)
        {
            switch (status)
            {
                case FlagStatus.JumpStart:
                    return true;
                case FlagStatus.JumpStartOff:
                    return true;
            }
            switch (status)
            {
                case FlagStatus.RetiradoOff:
                    return true;
                case FlagStatus.Retirado:
                    return true;
            }
            return status == FlagStatus.MandoOff;
        }

        /// <summary>
        /// Actualiza el estado de una señal con detección de cambios
        /// </summary>
        private void ApplyStatusUpdate(PosicionPistaModel posicion, double tiempo, int gasolina, int neumaticos, FlagStatus nuevoEstado)
        {
            // No permitir cambios en señales finales
            if (IsFlagBlocking(posicion.StatusRacer))
                return;

            // No cambiar una vez alcanzada la meta
            if (posicion.StatusRacer == FlagStatus.Meta1 || posicion.StatusRacer == FlagStatus.Meta2 || posicion.StatusRacer == FlagStatus.Meta3 || posicion.StatusRacer == FlagStatus.Meta)
            {
                // A row in any Meta state keeps its status and its previous sensor time.
                return;
            }

            // The sensor time is recorded even when the status does not change.
            posicion.TiempoSensorAnterior = tiempo;

            // ApplyFlagStatus runs only on a real change, so an unchanged status does not reload
            // its image.
            if (posicion.StatusRacer != nuevoEstado)
            {
                posicion.StatusRacer = nuevoEstado;
                ApplyFlagStatus(posicion, nuevoEstado);
            }
        }

        #endregion

        #region Interfaz Com dataGrid

        /// <summary>
        /// Returns null when neither a remote nor a car is found for posMem, so callers must handle
        /// a null row. A new row starts with zero laps and times, and records tiempo as its
        /// previous sensor time.
        /// </summary>
        private PosicionPistaModel CreatePositionModel(int posMem, double tiempo, int gasolina, int neumaticos, FlagStatus estado)
        {
            // Buscar datos reales del mando y coche
            var (mandoInfo, cocheInfo) = GetRemoteAndCar(posMem);

            // Si no hay datos reales, no crear la posición
            if (mandoInfo == null && cocheInfo == null)
            {
                return null;
            }

            var posicion = new PosicionPistaModel
            {
                PosMem = posMem,
                Gasolina = gasolina,
                Neumaticos = neumaticos,
                StatusRacer = estado,
                TiempoVuelta = 0,
                MejorTiempo = 0,
                TiempoSensorAnterior = tiempo,
                Vueltas = 0,
            };

            // Configurar color del mando SIEMPRE que exista información del mando (independientemente del coche)
            if (mandoInfo != null && !string.IsNullOrEmpty(mandoInfo.Color))
            {
                try
                {
                    // ColorConverter throws on text it cannot parse, which falls back to a gray
                    // brush with white text. A parsed colour gets a contrasting text colour from
                    // ColorContrastHelper.
                    var color = (Color)ColorConverter.ConvertFromString(mandoInfo.Color);
                    posicion.ColorMandoBrush = new SolidColorBrush(color);
                    posicion.ColorTextoPosicion = new SolidColorBrush(ColorContrastHelper.GetHighContrastColor(color));
                }
                catch
                {
                    posicion.ColorMandoBrush = Brushes.Gray;
                    posicion.ColorTextoPosicion = Brushes.White;
                }
            }
            else
            {
                // Valores por defecto solo si no hay mando o color
                posicion.ColorMandoBrush = Brushes.Gray;
                posicion.ColorTextoPosicion = Brushes.White;
            }

            // Actualizar con datos del coche y piloto (solo si existe coche)
            if (cocheInfo != null)
            {
                // Obtener datos del piloto si está asignado
                var piloto = GetDriver(cocheInfo.PilotoID);
                if (piloto != null)
                {
                    // The driver's photo falls back to the CachedString83 resource through
                    // ObtenerRutaORecursoCompleto; a null Dorsal or Nombre falls back to table
                    // text.
                    posicion.ImagenPilotoPath = CargarImagenSegura.ObtenerRutaORecursoCompleto(piloto.FotoPath, StringTable.CachedString83());
                    posicion.DorsalPiloto = piloto.Dorsal ?? StringTable.CachedString34();
                    posicion.NombrePiloto = piloto.Nombre ?? StringTable.CachedString84();

                    // Obtener datos de la escudería si está asignada
                    if (cocheInfo.EscuderiaID > 0)
                    {
                        // GetTeam is called only for a positive EscuderiaID. A missing team and an
                        // unassigned team both end up with the CachedString85 default logo.
                        var escuderia = GetTeam(cocheInfo.EscuderiaID);
                        if (escuderia != null)
                        {
                            posicion.ImagenEscuderiaPath = CargarImagenSegura.ObtenerRutaORecursoCompleto(escuderia.LogoPath, StringTable.CachedString85());
                        }
                        else
                        {
                            // Usar imagen por defecto
                            posicion.ImagenEscuderiaPath = CargarImagenSegura.ObtenerRutaORecursoCompleto(null, StringTable.CachedString85());
                        }
                    }
                    else
                    {
                        // Sin escudería: usar imagen de recurso
                        posicion.ImagenEscuderiaPath = CargarImagenSegura.ObtenerRutaORecursoCompleto(null, StringTable.CachedString85());
                    }
                }
                else
                {
                    // Coches sin piloto: usar imágenes por defecto
                    posicion.ImagenPilotoPath = CargarImagenSegura.ObtenerRutaORecursoCompleto(null, StringTable.CachedString83());
                    posicion.ImagenEscuderiaPath = CargarImagenSegura.ObtenerRutaORecursoCompleto(null, StringTable.CachedString85());
                    // A car with no driver gets default images and the CachedString86/87
                    // placeholders for number and name.
                    posicion.DorsalPiloto = StringTable.CachedString86();
                    posicion.NombrePiloto = StringTable.CachedString87();
                }

                // The car image, number and name are filled in whether or not a driver was found.
                posicion.ImagenCochePath = CargarImagenSegura.ObtenerRutaORecursoCompleto(cocheInfo.FullPatchFoto, StringTable.CachedString88());
                posicion.DorsalCoche = cocheInfo.Dorsal ?? StringTable.CachedString34();
                posicion.NombreCoche = cocheInfo.Nombre ?? StringTable.CachedString89();
            }
            else
            {
                // Si no hay coche, usar datos del mando
                posicion.NombrePiloto = mandoInfo?.Nombre ?? $"{StringTable.CachedString90()}{posMem}";
                // Only the remote exists here, because the case with neither returned earlier. The
                // number is posMem as text, so 3 gives "3". The name above is the remote's Nombre,
                // or CachedString90 followed by posMem when that is null.
                posicion.DorsalPiloto = posMem.ToString();
                posicion.NombreCoche = StringTable.CachedString91();
                posicion.ImagenPilotoPath = CargarImagenSegura.ObtenerRutaORecursoCompleto(null, StringTable.CachedString83());
                posicion.ImagenCochePath = CargarImagenSegura.ObtenerRutaORecursoCompleto(null, StringTable.CachedString88());
                posicion.ImagenEscuderiaPath = CargarImagenSegura.ObtenerRutaORecursoCompleto(null, StringTable.CachedString85());
            }

            // Sets the status image for the initial estado before interactivity is derived from
            // it.
            ApplyFlagStatus(posicion, estado);

            // Actualizar interactividad basada en el estado creado
            posicion.ActualizarInteractividadSegunEstado();

            return posicion;
        }

        /// <summary>
        /// Actualiza los valores del coche, con valores por defecto si no hay coche
        /// </summary>
        private void ApplyCarData(PosicionPistaModel model, Coche? coche)
        {
            // Falls back to 100 power, 100 braking and lights on when coche is null. The sequence
            // flags below are reset on every call, whatever coche holds.
            model.ValorPotencia = coche?.Velocidad ?? 100;
            model.ValorFrenado = coche?.Freno ?? 100;
            model.ValorLuces = coche?.Luces ?? true;
            model.SecuenciaGasRedFrenLu = true;
            model.SecuenciaGasRedu = false;
            model.SeAcaboGasNeumaticos = false;
        }

        /// <summary>
        /// Actualizar la imagen de la 2ª columna (status de carrera)
        /// </summary>
        private void ApplyFlagStatus(PosicionPistaModel? model, FlagStatus status)
        {
            // A null row is ignored. Otherwise the image and its path both come from
            // FlagImageCache for the same status, so the two always match.
            if (model == null)
                return;

            var imagen = FlagImageCache.GetImage(status);
            var ruta = FlagImageCache.GetPath(status);

            model.ImagenStatusSource = imagen;
            model.ImagenStatusPath = ruta;
            // StatusRacer is set here as well, so callers that pass a new status do not need to
            // assign it themselves.
            model.StatusRacer = status;
        }

        #endregion

        #region Operaciones en el hilo de interfaz

        /// <summary>
        /// Dispatcher.Invoke runs the invoker synchronously on the UI thread and waits for it to
        /// finish. ChangedCount read afterwards is therefore the value the invoker set. When called
        /// from the UI thread itself, the work runs inline.
        /// </summary>
        public int ApplyFlagToAllOnUi(FlagStatus flag)
        {
            var invoker = new FlagQueryInvoker
            {
                Race = this,
                TargetStatus = flag,
                ChangedCount = 0
            };
            Dispatcher.Invoke(new Action(invoker.ApplyTargetStatusToAll));
            return invoker.ChangedCount;
        }

        /// <summary>
        /// By default nothing is excluded (Nada) and no source status is required (null). Both
        /// values are passed through to the invoker unchanged.
        /// </summary>
        public int QueryFlagWithDefaultOnUi(FlagStatus flag, FlagStatus flagExcluido = FlagStatus.Nada, FlagStatus? flagOrigen = null)
        {
            var invoker = new FlagQueryWithDefaultInvoker
            {
                Race = this,
                FromStatus = flagOrigen,
                ExceptStatus = flagExcluido,
                ToStatus = flag,
                ChangedCount = 0
            };
            Dispatcher.Invoke(new Action(invoker.ApplyStatusChange));
            return invoker.ChangedCount;
        }

        public void ResetRaceOnUi(bool reiniciarGasolinaYNeumaticos = false)
        {
            var context = new RaceResetContext
            {
                Race = this,
                ResetFuelAndTires = reiniciarGasolinaYNeumaticos
            };
            // Blocks until the reset has finished on the UI thread. Fuel and tyres are reset only
            // when the flag is true.
            Dispatcher.Invoke(new Action(context.ResetRace));
        }

        public void RemoveCarOnUi(int cocheId)
        {
            var context = new RemoveCarContext
            {
                Race = this,
                CarId = cocheId
            };
            // Removes the car with the given id on the UI thread and waits until the removal is
            // done.
            Dispatcher.Invoke(new Action(context.RemoveCar));
        }

        public int RemoveOffCarsOnUi()
        {
            var invoker = new CountInvoker
            {
                Race = this,
                RemovedCount = 0
            };
            // Returns the number of rows the invoker removed, read back after the synchronous
            // dispatch.
            Dispatcher.Invoke(new Action(invoker.RemoveOffCars));
            return invoker.RemovedCount;
        }

        public void RemoveRetiredCarsOnUi()
        {
            // Runs RemoveRetiredCars on the UI thread and waits for it.
            Dispatcher.Invoke(new Action(RemoveRetiredCars));
        }

        private void MarkCarOffOnUi(int cocheId)
        {
            var context = new MarkCarOffContext
            {
                Race = this,
                CarId = cocheId
            };
            // Marks the car off on the UI thread and waits for completion.
            Dispatcher.Invoke(new Action(context.MarkCarOff));
        }

        private void SetPositionStatusOnUi(int cocheId, FlagStatus estado)
        {
            var context = new SetCarStatusContext
            {
                Race = this,
                CarId = cocheId,
                TargetStatus = estado
            };
            // Applies the target status to the car with the given id on the UI thread and waits
            // for the change to finish.
            Dispatcher.Invoke(new Action(context.SetCarStatus));
        }

        #endregion
    }
}
