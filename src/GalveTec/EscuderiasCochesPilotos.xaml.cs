/*
 * Partial WPF window logic that edits the names and dorsal numbers of handsets (Mando), cars
 * (Coche) and pilots, and picks a pilot or team for the car at a slot position (PosMem), saving
 * the shared dataModel after each accepted change. It also redraws a single grid row for a slot
 * and sizes PositionGrid to the viewport after placing the window on a monitor. An import pass
 * reads the Bluetooth link's PARE listing, clears every PosMem to 0, then relinks or creates
 * Mandos and Coches by identifier and saves. A cleanup pass drops duplicate and unpaired slots
 * before the grid is reloaded.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Bluetooth;
using GalveTec.Helpers;
using GalveTec.Models;

namespace GalveTec
{
    public partial class MandosCochesPilotos : Window
    {
        /// <summary>
        /// Opens EditWindow prefilled with the shown name, owned by the window that holds tb and
        /// placed next to tb. Only an accepted dialog changes anything: the new name goes to both
        /// the TextBlock and the Mando, and then the whole model is saved. A cancelled or closed
        /// dialog leaves both untouched.
        /// </summary>
        private void EditMandoName(TextBlock tb, Mando mando)
        {
            var dialogo = new EditWindow(tb.Text) { Owner = Window.GetWindow(tb) };
            MonitorHelper.PositionDialogSmart(tb, dialogo);

            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as a cancel.
            if (dialogo.ShowDialog() == true)
            {
                tb.Text = dialogo.NuevoNombre;
                mando.Nombre = dialogo.NuevoNombre;
                SaveDataModel();
            }
        }

        /// <summary>
        /// Same flow as EditMandoName, applied to a Coche's Nombre: the label and the model change
        /// together and are saved only on an accepted dialog.
        /// </summary>
        private void EditCocheName(TextBlock tb, Coche coche)
        {
            var dialogo = new EditWindow(tb.Text) { Owner = Window.GetWindow(tb) };
            MonitorHelper.PositionDialogSmart(tb, dialogo);

            if (dialogo.ShowDialog() == true)
            {
                tb.Text = dialogo.NuevoNombre;
                coche.Nombre = dialogo.NuevoNombre;
                SaveDataModel();
            }
        }

        private void EditCocheNumber(TextBlock tb, Coche coche)
        {
            // The dorsal dialog is given the car's Id and the whole dataModel along with the
            // current text and a localized string, so it has the model and knows which record is
            // being edited.
            var dialogo = new EditDorsalDialog(tb.Text, Localization.StringTable.CachedString88(), coche.Id, dataModel) { Owner = Window.GetWindow(tb) };
            MonitorHelper.PositionDialogSmart(tb, dialogo);

            if (dialogo.ShowDialog() == true)
            {
                tb.Text = dialogo.NuevoDorsal;
                coche.Dorsal = dialogo.NuevoDorsal;
                SaveDataModel();
            }
        }

        /// <summary>
        /// A null piloto, as for a car with no pilot, makes this a no-op with no dialog. Otherwise
        /// it follows the same accept, update, save flow as EditCocheNumber, writing to
        /// Piloto.Dorsal.
        /// </summary>
        private void EditPilotoNumber(TextBlock tb, Piloto piloto)
        {
            if (piloto != null)
            {
                var dialogo = new EditDorsalDialog(tb.Text, Localization.StringTable.CachedString83(), piloto.Id, dataModel) { Owner = Window.GetWindow(tb) };
                MonitorHelper.PositionDialogSmart(tb, dialogo);

                if (dialogo.ShowDialog() == true)
                {
                    tb.Text = dialogo.NuevoDorsal;
                    piloto.Dorsal = dialogo.NuevoDorsal;
                    SaveDataModel();
                }
            }
        }

        /// <summary>
        /// Opens the "Pilotos" list preselected with the car's current PilotoID. On accept, the
        /// chosen id is applied through the car's slot position. On cancel, the model is still
        /// reloaded from storage and the grid is rebuilt, so any unsaved in-memory edits are
        /// dropped either way.
        /// </summary>
        private void ChoosePilot(Coche coche, int position)
        {
            var lista = new PlantillaListado("Pilotos", coche.PilotoID);
            if (lista.ShowDialog() == true)
            {
                AssignPilot(position, lista.IdSeleccionado);
            }
            else
            {
                LoadDataModel();
                ReloadGridAsync();
            }
        }

        /// <summary>
        /// Reloads the model first so the change lands on fresh data, then finds the car again by
        /// PosMem rather than using an earlier Coche reference. If no car holds that slot, it
        /// returns without a redraw. It saves only when the id really changes. For example, picking
        /// PilotoID 5 for a car that already has 5 skips the save but still reloads and redraws.
        /// </summary>
        private void AssignPilot(int position, int newPilotoId)
        {
            LoadDataModel();
            var cocheActual = dataModel.Coches.FirstOrDefault(x => x.PosMem == position);
            if (cocheActual == null) return;

            if (cocheActual.PilotoID != newPilotoId)
            {
                cocheActual.PilotoID = newPilotoId;
                SaveDataModel();
            }

            LoadDataModel();
            ReloadGridAsync();
        }

        /// <summary>
        /// Same flow as ChoosePilot, but over the "Escuderias" list, preselected with the car's
        /// EscuderiaID.
        /// </summary>
        private void ChooseTeam(Coche coche, int position)
        {
            var lista = new PlantillaListado("Escuderias", coche.EscuderiaID);
            if (lista.ShowDialog() == true)
            {
                AssignTeam(position, lista.IdSeleccionado);
            }
            else
            {
                LoadDataModel();
                ReloadGridAsync();
            }
        }

        /// <summary>
        /// Mirrors AssignPilot for EscuderiaID: it reloads, looks the car up by PosMem, saves only
        /// on a real change, then reloads and redraws.
        /// </summary>
        private void AssignTeam(int position, int newEscuderiaId)
        {
            LoadDataModel();
            var cocheActual = dataModel.Coches.FirstOrDefault(x => x.PosMem == position);
            if (cocheActual == null) return;

            if (cocheActual.EscuderiaID != newEscuderiaId)
            {
                cocheActual.EscuderiaID = newEscuderiaId;
                SaveDataModel();
            }

            LoadDataModel();
            ReloadGridAsync();
        }

        /// <summary>
        /// Rebuilds the single grid row for a slot instead of reloading the whole grid. Both a
        /// Mando and a Coche must share the position, otherwise it returns quietly without
        /// redrawing. If no row holds a button tagged with the position, or if anything throws, it
        /// falls back to a full ReloadGridAsync.
        /// </summary>
        public void PlaceCarInSlot(int position)
        {
            try
            {
                var mando = dataModel.Mandos.FirstOrDefault(m => m.PosMem == position);
                var coche = dataModel.Coches.FirstOrDefault(c => c.PosMem == position);

                if (mando == null || coche == null) return;

                // The row is found by the position stored in a button's Tag; a result of -1 means
                // no row shows this slot yet.
                int filaSlot = FindFreeRow(position);
                if (filaSlot == -1)
                {
                    ReloadGridAsync();
                    return;
                }

                // Either lookup may yield null when the car's id has no match; AddCellsToRow takes
                // both as nullable.
                var pilotoActual = dataModel.Pilotos.FirstOrDefault(p => p.Id == coche.PilotoID);
                var escuderiaActual = dataModel.Escuderias.FirstOrDefault(e => e.Id == coche.EscuderiaID);

                // Eliminar fila antigua
                ClearRowElements(filaSlot);
                // The row background was removed with the cells, so it is laid again first.
                AddRowBackground(filaSlot);
                // Crear nueva fila
                AddCellsToRow(filaSlot, mando, coche, pilotoActual, escuderiaActual, position);
            }
            catch (Exception)
            {
                ReloadGridAsync();
            }
        }

        /// <summary>
        /// Searches rows from index 1 upward, so row 0 is never matched. For each row it looks for
        /// a Button placed in that row whose Tag equals the position, and returns the first such
        /// row, or -1. A Button whose Tag is not a boxed int throws InvalidCastException, which
        /// PlaceCarInSlot turns into a full reload.
        /// </summary>
        private int FindFreeRow(int position)
        {
            // Buscar fila que contenga un botón con esta posición
            for (int i = 1; i < PositionGrid.RowDefinitions.Count; i++)
            {
                var celda = PositionGrid.Children.OfType<Button>()
                    .FirstOrDefault(b => Grid.GetRow(b) == i && (int)b.Tag == position);

                if (celda != null) return i;
            }
            return -1;
        }

        /// <summary>
        /// The matching children are copied to a list before removal, because removing from
        /// PositionGrid.Children while enumerating it would break the enumeration. Every element
        /// whose Grid.Row is this row goes, the row background included.
        /// </summary>
        private void ClearRowElements(int row)
        {
            var elementos = PositionGrid.Children.Cast<UIElement>()
                .Where(el => Grid.GetRow(el) == row)
                .ToList();

            foreach (var el in elementos)
                PositionGrid.Children.Remove(el);
        }

        /// <summary>
        /// Creates one cell per entry in columnSpecs and places each at its column in the given
        /// row. A null from CreateCell leaves that column empty. ZIndex 1 draws the cells above
        /// children with a lower ZIndex, such as a background laid in the same row.
        /// </summary>
        private void AddCellsToRow(int row, Mando mando, Coche coche, Piloto? piloto, Escuderia? escuderia, int position)
        {
            for (int col = 0; col < columnSpecs.Count; col++)
            {
                var celda = CreateCell(col, mando, coche, piloto, escuderia, position);

                if (celda == null) continue;

                Grid.SetColumn(celda, col);
                Grid.SetRow(celda, row);
                Panel.SetZIndex(celda, 1);

                PositionGrid.Children.Add(celda);
            }
        }

        /// <summary>
        /// Detaches the four link handlers so the Bluetooth link no longer calls into the closed
        /// window or holds a reference to it. It then closes this window's popup and clears the
        /// brush cache. Errors are swallowed, and the finally block makes sure base.OnClosed always
        /// runs.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            try
            {
                if (bluetoothLink != null)
                {
                    bluetoothLink.NotificacionPistaPresento -= HandleTrackOn;
                    bluetoothLink.NotificacionPistaApagado -= HandleTrackOff;
                    bluetoothLink.NotificacionPARE_Update -= RunBackgroundWork;
                    bluetoothLink.ConnectionStateChanged -= OnConnectionStateChanged;
                }

                PopupManager.Close(this);

                // Limpiar recursos
                brushCache?.Clear();
            }
            catch (Exception)
            {
                // Ignorar errores
            }
            finally
            {
                base.OnClosed(e);
            }
        }

        /// <summary>
        /// Click handler; Close raises the closing sequence that ends in OnClosed above.
        /// </summary>
        private void CloseWindow(Object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Only updates a popup that is already visible for this window and never opens a new one.
        /// Errors are written to the log instead of being thrown.
        /// </summary>
        private void ShowInitialNotice()
        {
            try
            {
                if (PopupManager.IsVisible(this))
                {
                    PopupManager.UpdatePopup(this, "No hay cambios que guardar",
                null,
                30);
                }
            }
            catch (Exception ex)
            {
                LogEntry($"ERROR: {ex.Message}");
            }
        }

        /// <summary>
        /// Shows the saved-configuration message through the popup manager for this window, with a
        /// "Guardar" caption.
        /// </summary>
        private void ShowInfoDialog()
        {
            PopupManager.UpdatePopup(this, "¡Configuración guardada correctamente!", "Guardar", 100);
        }

        /// <summary>
        /// Runs on the UI dispatcher. It moves the window onto a monitor, shifted up by the
        /// detected title-bar height, and sets Title to the target resolution whether or not the
        /// move succeeded. On success, gridWidth becomes ActualWidth minus 20, so 1920 gives 1900.
        /// UpdateGridWidth is then queued after 100 ms from a pool thread, giving layout time to
        /// size the ScrollViewer viewport first.
        /// </summary>
        private void SynchronizeOnDispatcher()
        {
            Dispatcher.Invoke(async () =>
            {
                try
                {
                    var titleBar = MonitorHelper.DetectTitleBarHeight(this);
                    var moveResult = await MonitorHelper.PositionWindowOnMonitorAsync(this, 0, -titleBar);

                    // Actualizar el Title para que incluya la resolución
                    Title = $"{moveResult.TargetResolution.Width} x {moveResult.TargetResolution.Height}";

                    if (moveResult.Success)
                    {
                        gridWidth = ActualWidth - 20;
                        _ = Task.Run(async () =>
                        {
                            await Task.Delay(100);
                            Dispatcher.BeginInvoke(() => UpdateGridWidth());
                        });
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"[APPDATA] Window_Loaded error: {ex.Message}");
                }
            });
        }

        /// <summary>
        /// The grid width is max(viewport - 40, gridWidth), so the grid is never narrower than
        /// gridWidth. For example, a viewport of 1500 with gridWidth 1900 gives 1900. A viewport of
        /// 0, before layout, gives -40, which falls back to gridWidth.
        /// </summary>
        private void UpdateGridWidth()
        {
            // Obtener el ancho disponible en el ScrollViewer (restar padding y márgenes)
            double availableWidth = GridScrollViewer.ViewportWidth - 40; // 20px de cada lado

            if (availableWidth <= 0)
            {
                // Usar el ancho actual de la ventara si el ScrollViewer no está renderizado
                availableWidth = gridWidth;
            }

            // Establecer el ancho del Grid al ancho disponible, como mínimo gridWidth
            PositionGrid.Width = Math.Max(availableWidth, gridWidth);
        }

        /// <summary>
        /// Works on the in-memory collections only and leaves saving to the caller. For every
        /// PosMem shared by more than one Mando, the first in collection order is kept and the rest
        /// are removed. PosMem 0 is grouped as well, so several records at 0 shrink to one. Coches
        /// are handled the same way, and then unpaired non-zero slots are dropped. For example,
        /// Mandos at 2, 2 and 5 with one Coche at 2 lose the second Mando at 2 and the Mando at 5,
        /// returning 2. On an exception it returns 0, but any removals already made stay.
        /// </summary>
        private int RemoveDuplicates()
        {
            int removedCount = 0;
            int removedMandos = 0;
            int removedCoches = 0;

            try
            {
                EnsureCollectionsInitialized();

                // Limpiar duplicados en la colección en memoria
                // Mandos duplicados (mismo PosMem)
                foreach (var grupo in dataModel.Mandos.GroupBy(m => m.PosMem).Where(g => g.Count() > 1))
                {
                    // Skip(1) keeps the first record of the group, and every later copy at the
                    // same PosMem is removed.
                    foreach (var mando in grupo.Skip(1).ToList())
                    {
                        _ = dataModel.Mandos.Remove(mando);
                        removedCount++;
                        removedMandos++;
                        LogEntry($"Mando duplicado eliminado: {mando.Nombre} (PosMem: {mando.PosMem}, ID: {mando.Id})");
                    }
                }

                // Coches duplicados (mismo PosMem)
                foreach (var grupo in dataModel.Coches.GroupBy(c => c.PosMem).Where(g => g.Count() > 1))
                {
                    foreach (var coche in grupo.Skip(1).ToList())
                    {
                        _ = dataModel.Coches.Remove(coche);
                        removedCount++;
                        removedCoches++;
                        LogEntry($"Coche duplicado eliminado: {coche.Nombre} (PosMem: {coche.PosMem}, ID: {coche.Id})");
                    }
                }

                // Eliminar huérfanos (sin pareja en la misma PosMem)
                // Mandos huérfanos: sin Coche en su PosMem
                var mandosHuerfanos = dataModel.Mandos.Where(IsUnplacedMando).ToList();
                // Orphans are computed after deduplication, and Mandos go before Coches. Removing
                // an orphan Mando cannot orphan a Coche, because that Mando had no Coche at its
                // slot.
                foreach (var mando in mandosHuerfanos)
                {
                    _ = dataModel.Mandos.Remove(mando);
                    removedCount++;
                    LogEntry($"Mando huérfano eliminado (PosMem clear cero) :{mando.Nombre} (PosMem: {mando.PosMem})");
                }

                // Coches huérfanos: sin Mando en su PosMem
                var cochesHuerfanos = dataModel.Coches.Where(IsUnplacedCoche).ToList();
                foreach (var coche in cochesHuerfanos)
                {
                    _ = dataModel.Coches.Remove(coche);
                    removedCount++;
                    LogEntry($"Coche huérfano eliminado (PosMem clear cero): {coche.Nombre} (PosMem: {coche.PosMem})");
                }

                // Mostrar resumen
                if (removedCount > 0)
                {
                    // The orphan count is not tracked directly; it is derived as the total minus
                    // both duplicate counts.
                    LogEntry($"Limpieza completada. Duplicados de Mando: {removedMandos}\nDuplicados de Coche: {removedCoches}\nHuérfanos: {removedCount - removedMandos - removedCoches}\nTotal eliminados: {removedCount}");
                }
                else
                {
                    LogEntry("No se encontraron duplicados ni huérfanos para eliminar.");
                }

                return removedCount;
            }
            catch (Exception ex)
            {
                LogEntry("Error durante la limpieza de duplicados y huérfanos: " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// A Mando at PosMem 0 is never unplaced here, so records cleared by the import survive
        /// cleanup. Only a non-zero slot with no Coche at the same PosMem returns true; for
        /// example, PosMem 4 with no car at 4 is true.
        /// </summary>
        private bool IsUnplacedMando(Mando m)
        {
            return m.PosMem != 0 && !dataModel.Coches.Any(c => c.PosMem == m.PosMem);
        }

        /// <summary>
        /// The mirror of IsUnplacedMando: a Coche counts only when its PosMem is non-zero and no
        /// Mando shares it.
        /// </summary>
        private bool IsUnplacedCoche(Coche c)
        {
            return c.PosMem != 0 && !dataModel.Mandos.Any(m => m.PosMem == c.PosMem);
        }

        /// <summary>
        /// Rebuilds slot assignments from the link's PARE listing and returns the number of updated
        /// plus created records. Every PosMem is cleared to 0 first, so any record not named in the
        /// listing ends up unplaced, and cleanup then leaves it alone because of the zero. With an
        /// empty listing it returns 0 right after the reset, without saving.
        /// </summary>
        private int ImportFromText()
        {
            int entradasActualizadas = 0;
            int entradasCreadas = 0;

            try
            {
                LogEntry("Iniciando carga de datos desde ListaPARE.memo (JSON)...");
                EnsureCollectionsInitialized();

                LogEntry("Reseteando PosMem a 0 en todos los Mandos y Coches...");
                foreach (var mando in dataModel.Mandos)
                    mando.PosMem = 0;
                foreach (var coche in dataModel.Coches)
                    coche.PosMem = 0;

                var cadenaPARE = bluetoothLink.CadenaCompletaPARE;
                if (string.IsNullOrWhiteSpace(cadenaPARE))
                {
                    LogEntry("La lista de registros PARE está vacía. No hay datos para cargar.");
                    return 0;
                }

                // Accepts either CRLF or LF line endings; empty entries are dropped here and blank
                // ones are skipped after trimming.
                var lineas = cadenaPARE.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                LogEntry($"Líneas PARE recibidas: {lineas.Length}");

                foreach (var lineaRaw in lineas)
                {
                    var linea = lineaRaw.Trim();
                    if (string.IsNullOrWhiteSpace(linea)) continue;

                    // --- INTERCEPTAR COMANDO DE ESTADO ---
                    // The link's listing (CadenaCompletaPARE) holds one record a line, starting
                    // with its car or handset token, as NormalizeResponse joins them.
                    if (linea.StartsWith("SET STATE") || linea.StartsWith("SET  STATE") || linea.StartsWith(Localization.StringTable.fll()) || linea.StartsWith(Localization.StringTable.CachedString90()))
                    {
                        // Lines beginning with "SET STATE etapa" are skipped entirely, even though
                        // they pass the prefix test above.
                        if (!linea.StartsWith("SET STATE etapa"))
                        {
                            // Extraer el chip después de la coma
                            var partes = linea.Split(',');
                            // A line needs exactly one comma, as in "<kind> <slot>,<id>" (after
                            // the SET STATE prefix, if any). The text before the space is the kind
                            // and the number after it is the slot. Any other shape is skipped
                            // silently.
                            if (partes.Length == 2)
                            {
                                // For a "SET" line, the kind starts right after "STATE", whatever
                                // spacing comes before it. For example, "SET STATE chip 3,X1"
                                // gives partes[0] = "SET STATE chip 3"; IndexOf("STATE") + 5 is 9,
                                // and trimming " chip 3" leaves "chip 3". The id is "X1". Lines
                                // matched by the localized prefixes are read from their first
                                // character.
                                var chipPart = partes[0].Substring(linea.StartsWith("SET") ? partes[0].IndexOf("STATE") + 5 : 0).Trim();
                                var idTexto = partes[1].Trim();

                                // Extraer la posición del chip
                                var spaceIndex = chipPart.IndexOf(' ');
                                // spaceIndex > 0 requires a non-empty kind before the space; a
                                // line with the space at index 0 or no space at all is skipped.
                                if (spaceIndex > 0)
                                {
                                    var tipo = chipPart.Substring(0, spaceIndex);
                                    // A slot number that does not parse skips the line. Lines
                                    // whose id part is "play", or the link's empty-slot state, are
                                    // only logged and never touch a Mando or Coche.
                                    if (int.TryParse(chipPart.Substring(spaceIndex + 1), out int respPos))
                                    {
                                        if (idTexto == "play" || idTexto == Localization.StringTable.fln())
                                        {
                                            LogEntry($"Chip en posición {respPos} ({tipo}) está jugando");
                                            continue;
                                        }

                                        // Both lookups below compare Identificador with this
                                        // normalized form rather than with the raw id text.
                                        var identificador = dataRepository.NormalizeIdentifier(idTexto);

                                        // Only the kinds "chip" and "car", and the link's handset
                                        // and car tokens, are handled. Any other kind is parsed
                                        // and then dropped without a log entry.
                                        if (tipo == "chip" || tipo == Localization.StringTable.flr())
                                        {
                                            // Buscar Mando por identificador
                                            var mandoPuck = dataModel.Mandos.FirstOrDefault(m => m.Identificador == identificador);

                                            // A known handset only has its slot moved. If the same
                                            // identifier appears on several lines, the last line
                                            // read sets its PosMem.
                                            if (mandoPuck != null)
                                            {
                                                // Actualizar posición del Mando vinculado
                                                mandoPuck.PosMem = respPos;
                                                LogEntry($"Mando '{mandoPuck.Nombre}' actualizado a posición {respPos}");
                                                // Updates of either kind are counted in
                                                // entradasActualizadas and creations in entradasCreadas.
                                                // The summary below labels these counters "COCHE"
                                                // and "MANDO" anyway.
                                                entradasActualizadas++;
                                            }
                                            else
                                            {
                                                // Crear Mando si no existe con la posición guardada
                                                var colorPuck = dataRepository.GenerateRandomColor();
                                                // The generated name and the random colour come from
                                                // the store's helpers, so the store decides what a
                                                // new handset is called.
                                                var nombrePuck = dataRepository.NextMandoName();
                                                var nuevoMando = new Mando
                                                {
                                                    PosMem = respPos,
                                                    Identificador = identificador,
                                                    Nombre = nombrePuck,
                                                    Color = colorPuck
                                                };

                                                // The store gives the new Mando its Id and saves
                                                // it; it is also added to dataModel, with the
                                                // store's counter, so the save at the end keeps it
                                                // and later lines of this pass find it.
                                                var resultado = dataRepository.AddMando(nuevoMando);
                                                if (resultado.Success)
                                                {
                                                    dataModel.Mandos.Add(nuevoMando);
                                                    dataModel.UltimoIdMando = nuevoMando.Id;
                                                    LogEntry($"Mando '{nombrePuck}' creado en posición {respPos}");
                                                    entradasCreadas++;
                                                }
                                                else
                                                {
                                                    LogEntry("Error al crear Mando: " + resultado.Message);
                                                }
                                            }
                                        }
                                        else if (tipo == "car" || tipo == Localization.StringTable.flx())
                                        {
                                            // Buscar Coche por identificador
                                            var cocheCar = dataModel.Coches.FirstOrDefault(c => c.Identificador == identificador);

                                            if (cocheCar != null)
                                            {
                                                // Actualizar posición del Coche vinculado
                                                cocheCar.PosMem = respPos;
                                                LogEntry($"Coche '{cocheCar.Nombre}' actualizado a posición {respPos}");
                                                entradasActualizadas++;
                                            }
                                            else
                                            {
                                                // Generar valores únicos diferentes del Mando
                                                var nombrePiloto = dataRepository.NextPilotoName();
                                                // A new car gets its own freshly created Piloto and
                                                // Escuderia. Both are added to the store and to
                                                // dataModel before the car, and the Ids read back
                                                // after each add are what the car links to.
                                                var pilotoSimulado = new Piloto
                                                {
                                                    Nombre = nombrePiloto,
                                                    Nacionalidad = "Global",
                                                    FotoPath = ""
                                                };
                                                // The Id is read from pilotoSimulado just after this
                                                // call, and the car links to that value.
                                                dataRepository.AddPiloto(pilotoSimulado);
                                                dataModel.Pilotos.Add(pilotoSimulado);
                                                dataModel.UltimoIdPiloto = pilotoSimulado.Id;
                                                var pilotoIdVinculado = pilotoSimulado.Id;

                                                var nombreEscuderia = dataRepository.NextEscuderiaName();
                                                var escuderiaSimulada = new Escuderia
                                                {
                                                    Nombre = nombreEscuderia,
                                                    Pais = "Global",
                                                    LogoPath = ""
                                                };
                                                // As with the pilot, the car takes the Id read from
                                                // escuderiaSimulada after this call.
                                                dataRepository.AddEscuderia(escuderiaSimulada);
                                                dataModel.Escuderias.Add(escuderiaSimulada);
                                                dataModel.UltimoIdEscuderia = escuderiaSimulada.Id;
                                                var escuderiaIdVinculada = escuderiaSimulada.Id;

                                                var nombreCoche = dataRepository.NextCocheName();
                                                // New cars start with fixed defaults for speed,
                                                // brake and lights, plus the auto-created pilot and
                                                // team.
                                                var nuevoCoche = new Coche
                                                {
                                                    PosMem = respPos,
                                                    Identificador = identificador,
                                                    Nombre = nombreCoche,
                                                    Velocidad = 100,
                                                    Freno = 50,
                                                    Luces = true,
                                                    PilotoID = pilotoIdVinculado,
                                                    EscuderiaID = escuderiaIdVinculada,
                                                    FullPatchFoto = ""
                                                };

                                                // As with Mandos, the new car joins dataModel, and
                                                // the Coche counter is advanced, only when the store
                                                // reports success. Otherwise the error is logged and
                                                // the line adds nothing.
                                                var resultado = dataRepository.AddCoche(nuevoCoche);
                                                if (resultado.Success)
                                                {
                                                    dataModel.Coches.Add(nuevoCoche);
                                                    dataModel.UltimoIdCoche = nuevoCoche.Id;
                                                    LogEntry($"Coche '{nombreCoche}' creado en posición {respPos}");
                                                    LogEntry($"Piloto '{nombrePiloto}' y Escuderia '{nombreEscuderia}' creados automáticamente.");
                                                    entradasCreadas++;
                                                }
                                                else
                                                {
                                                    LogEntry("Error al crear Coche: " + resultado.Message);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // One save after all lines persists the PosMem reset along with every update.
                // Created records were already written by the store as each was added.
                SaveDataModel();
                int total = entradasActualizadas + entradasCreadas;
                LogEntry("----------------------------------------");
                LogEntry("Carga desde memo JSON completada:");
                LogEntry($"- Tipo COCHE: {entradasActualizadas}");
                LogEntry($"- Tipo MANDO: {entradasCreadas}");
                LogEntry($"- TOTAL: {total}");
                return total;
            }
            catch (Exception ex)
            {
                // Any exception ends the pass with 0. Changes made in memory before the failure
                // remain but are not saved by this method.
                LogEntry($"Error en función MemoToDb (JSON): {ex.Message}");
                LogEntry($"Stack Trace: {ex.StackTrace}");
                return 0;
            }
        }

        /// <summary>
        /// Dispatcher.Invoke returns as soon as the async lambda reaches its first await, and the
        /// returned task is discarded. Callers therefore continue at once, and the reload runs on
        /// the UI thread about 400 ms later, after two 200 ms delays. ReloadOnDispatcher is also
        /// called from the catch, so it still runs if the delays throw.
        /// </summary>
        private void ApplyOnDispatcher()
        {
            // Ejecutar en el hilo de UI
            _ = Application.Current.Dispatcher.Invoke(async () =>
            {
                try
                {
                    // Esperar 200ms para que la BD se cargue
                    await Task.Delay(200);

                    // Esperar 200ms para asegurar carga completa
                    await Task.Delay(200);

                    // Ejecutar la función original
                    ReloadOnDispatcher();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"Error al inicializar datos: {ex.Message}");
                    ReloadOnDispatcher();
                }
            });
        }

        /// <summary>
        /// Removes duplicates and orphans, saves the model whether or not anything was removed,
        /// yields for 10 ms, then rebuilds the grid from the PosMem values. Like ApplyOnDispatcher,
        /// it returns to the caller once the lambda reaches its first await.
        /// </summary>
        private void ReloadOnDispatcher()
        {
            // Lógica específica para MandosCochesPilotos (se ejecuta en el hilo de UI)
            _ = Application.Current.Dispatcher.Invoke(async () =>
            {
                try
                {
                    // The removed count is only logged inside RemoveDuplicates; this caller does
                    // not use it.
                    _ = RemoveDuplicates();

                    SaveDataModel();

                    await Task.Delay(10);

                    // Reposicionar Mandos y Coches usando PosMem
                    ReloadGridAsync();
                }
                catch (Exception ex)
                {
                    LogEntry("Error al aplicar posiciones: " + ex.Message);
                }
            });
        }
    }
}
