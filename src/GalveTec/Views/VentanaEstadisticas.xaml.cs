/*
 * Lists the statistics files found in VarGlobal.directorioEstadisticas, newest first, and shows
 * the selected one across summary, lap, standings, per-car and consistency views. Loading clears
 * and refills the file list and selects its first entry, which raises the selection handler; that
 * handler parses the file as JSON into datosCargados, passes it to the view model and then fills
 * each tab in turn. The print exports build FlowDocuments from what the grids and texts currently
 * hold, so they rely on those tabs having been filled first, and then convert those documents to
 * an HTML file that the shell opens. The CSV export instead recomputes the standings from
 * datosCargados. Pilot and car names come from id-keyed caches, and the delete buttons remove
 * files from disk and then reload the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using GalveTec.Models;
using GalveTec.Models.ViewModels;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.Diagnostics;
using GalveTec.Views;
using GalveTec.Common;
using Localization;
using Bluetooth;

namespace GalveTec.Views
{
    public partial class VentanaEstadisticas : Window
    {
        /// <summary>
        /// Bound to FileListBox in the constructor; it is cleared and refilled on each reload, so
        /// the list on screen always follows its contents.
        /// </summary>
        private ObservableCollection<FileEntry> estadisticasArchivos;
        /// <summary>
        /// The file most recently parsed without error; it is set to null when reading or parsing
        /// throws, and every tab builder and both summary exports read it.
        /// </summary>
        private EstadisticasCarrera datosCargados;
        /// <summary>
        /// Set as the DataContext; each parsed file is handed to it through CargarDatos, and it
        /// supplies the consistency metrics.
        /// </summary>
        private EstadisticasViewModel viewModel;
        /// <summary>
        /// Display names keyed by id. Nothing clears these caches, so a name built once is reused
        /// for every file loaded while the window stays open.
        /// </summary>
        private Dictionary<int, string> cachePilotos = new Dictionary<int, string>();
        private Dictionary<int, string> cacheCoches = new Dictionary<int, string>();
        /// <summary>
        /// Header text of the tab last selected, updated by TabControl_SelectionChanged; it starts
        /// from a string-table value.
        /// </summary>
        private string selectedTabHeader = (StringTable.fup());

        public VentanaEstadisticas()
        {
            InitializeComponent();
            viewModel = new EstadisticasViewModel();
            this.DataContext = viewModel; // ASEGURAR DATACONTEXT

            // The collection has to exist and be bound before the first load, because loading adds
            // to it and sets SelectedIndex, which runs the selection handler and shows the newest
            // file while the window is still being built.
            estadisticasArchivos = new ObservableCollection<FileEntry>();
            FileListBox.ItemsSource = estadisticasArchivos;
            CargarArchivosEstadisticas();
        }

        /// <summary>
        /// Rebuilds the file list from disk, updates the two count texts and selects the newest
        /// entry; it is called at startup, by the refresh button and after every delete.
        /// </summary>
        private void CargarArchivosEstadisticas()
        {
            try
            {
                // Clearing first keeps a refresh from adding the same files a second time.
                estadisticasArchivos.Clear();

                string directorioEstadisticas = VarGlobal.directorioEstadisticas;

                // A missing directory is not treated as an error: both texts get string-table
                // messages and the method returns, leaving the list empty.
                if (!Directory.Exists(directorioEstadisticas))
                {
                    StatusText.Text = StringTable.fuq();
                    FileCountText.Text = StringTable.fur();
                    return;
                }

                // Files matching the string-table pattern are turned into entries that carry their
                // creation time, which sets the order and also supplies the display text.
                var archivos = Directory.GetFiles(directorioEstadisticas, StringTable.fus())
                                       .Select(f =>
                                       {
                                           DateTime fechaCreacion = File.GetCreationTime(f);
                                           return new FileEntry
                                           {
                                               RutaCompleta = f,
                                               NombreArchivo = Path.GetFileName(f),
                                               Fecha = fechaCreacion,
                                               FechaDisplay = fechaCreacion.ToString(StringTable.fuz())
                                           };
                                       })
                                       .OrderByDescending(f => f.Fecha)
                                       .ToList();

                foreach (var archivo in archivos)
                {
                    estadisticasArchivos.Add(archivo);
                }

                StatusText.Text = $"{StringTable.fut()}{estadisticasArchivos.Count}{StringTable.fuu()}";
                FileCountText.Text = $"{estadisticasArchivos.Count}{StringTable.fuv()}";

                // Setting index 0 raises ListBoxArchivos_SelectionChanged, which loads that file;
                // when there are no files the analysis area is reset instead.
                if (estadisticasArchivos.Any())
                {
                    FileListBox.SelectedIndex = 0;
                }
                else
                {
                    LimpiarInterfazAnalisis();
                }
            }
            catch (Exception ex)
            {
                // Errors from listing the directory or reading creation times end up in the status
                // bar and a cleared analysis area rather than leaving the window.
                StatusText.Text = $"{StringTable.fuw()}{ex.Message}";
                LimpiarInterfazAnalisis();
            }
        }

        /// <summary>
        /// Loads the file of the selected entry and enables the print, export and delete buttons
        /// and the tabs.
        /// </summary>
        private void ListBoxArchivos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FileListBox.SelectedItem is FileEntry archivo)
            {
                CargarYMostrarEstadisticas(archivo.RutaCompleta);

                // Habilitar controles de análisis cuando hay archivo seleccionado
                PrintSummaryButton.IsEnabled = true;
                PrintLapsButton.IsEnabled = true;
                PrintDriversButton.IsEnabled = true;
                ExportButton.IsEnabled = true;
                DeleteButton.IsEnabled = true;
                StatsTabs.IsEnabled = true;
            }
            else
            {
                // With no selection the analysis area is reset and the delete button is disabled
                // as well, which LimpiarInterfazAnalisis does not do on its own.
                LimpiarInterfazAnalisis();
                DeleteButton.IsEnabled = false; // No hay archivo seleccionado
            }
        }

        /// <summary>
        /// Puts the analysis area back to its empty state: the tabs and the print and export
        /// buttons are disabled, the lists lose their item sources and every summary text gets the
        /// same string-table value.
        /// </summary>
        private void LimpiarInterfazAnalisis()
        {
            // Deshabilitar pestañas y botones
            StatsTabs.IsEnabled = false;
            PrintSummaryButton.IsEnabled = false;
            PrintLapsButton.IsEnabled = false;
            PrintDriversButton.IsEnabled = false;
            ExportButton.IsEnabled = false;

            // Limpiar datos de la interfaz
            PodiumItems.ItemsSource = null;
            LapsGrid.ItemsSource = null;
            StandingsGrid.ItemsSource = null;
            CarLapsItems.ItemsSource = null;
            CarComboBox.ItemsSource = null;

            // Limpiar textos
            TrackNameText.Text = StringTable.CachedString34();
            DateText.Text = StringTable.CachedString34();
            SessionTypeText.Text = StringTable.CachedString34();
            DurationText.Text = StringTable.CachedString34();
            LapCountText.Text = StringTable.CachedString34();
            FastestLapTimeText.Text = StringTable.CachedString34();
            FastestLapDriverText.Text = StringTable.CachedString34();
            TopSpeedText.Text = StringTable.CachedString34();
            TopSpeedDriverText.Text = StringTable.CachedString34();
            CarCountText.Text = StringTable.CachedString34();
            TotalLapsText.Text = StringTable.CachedString34();
        }

        private void BtnRefrescar_Click(object sender, RoutedEventArgs e)
        {
            CargarArchivosEstadisticas();
        }

        /// <summary>
        /// Reads and parses one file, then fills each view in turn; the later exports read back
        /// what these steps put on screen.
        /// </summary>
        private void CargarYMostrarEstadisticas(string rutaArchivo)
        {
            try
            {
                string jsonContent = File.ReadAllText(rutaArchivo);
                // A null result from the deserializer skips every update below, so the previous
                // contents and status stay on screen.
                datosCargados = JsonSerializer.Deserialize<EstadisticasCarrera>(jsonContent);

                if (datosCargados != null)
                {
                    // Actualizar ViewModel
                    viewModel.CargarDatos(datosCargados);

                    // Mostrar información en las pestañas
                    MostrarResumenCarrera();
                    // The lap grid and the standings grid filled here are what
                    // GenerarDocumentoDetalleVueltas and GenerarDocumentoResultados later read
                    // back.
                    MostrarDetalleVueltas();
                    MostrarResultadosPilotos();
                    CargarCochesEstrategia();
                    CargarAnalisisConsistencia();
                    StatusText.Text = StringTable.fux();
                }
            }
            catch (Exception ex)
            {
                // Reset so the summary export, which checks datosCargados, finds nothing loaded
                // after a failed read or parse.
                datosCargados = null;
                StatusText.Text = $"{StringTable.fuy()}{ex.Message}";
                LimpiarInterfazAnalisis();
            }
        }

        /// <summary>
        /// Fills the summary tab. Positions come from each car's last flag, and the fastest lap,
        /// top speed and lap count come only from laps with a positive time.
        /// </summary>
        private void MostrarResumenCarrera()
        {
            var carrera = datosCargados.Carrera;
            var vueltas = datosCargados.Vueltas;
            // Laps with a zero or negative time are left out of the lap count, fastest lap and top
            // speed, but positions and the car count still use all laps.
            var vueltasValidas = vueltas.Where(v => v.Tiempo > 0).ToList();

            TrackNameText.Text = carrera.NombrePista;
            DateText.Text = carrera.Fecha.ToString(StringTable.fuz());
            SessionTypeText.Text = carrera.TipoVueltas;
            // Built from the Minutes, Seconds and Milliseconds components of the TimeSpan; for
            // example 1 min 2.003 s gives 1, 2 and 3, each formatted with a string-table pattern.
            DurationText.Text = $"{carrera.DuracionTotal.Minutes.ToString(StringTable.fva())}{StringTable.CachedString30()}{carrera.DuracionTotal.Seconds.ToString(StringTable.fva())}{StringTable.CachedString31()}{carrera.DuracionTotal.Milliseconds.ToString(StringTable.fvb())}";
            LapCountText.Text = vueltasValidas.Count.ToString();

            // Posición de cada coche según su última bandera
            var posiciones = new List<(int CocheId, int Prioridad, double MejorTiempo, int PilotoId)>();
            // Each car id is taken from the laps themselves, so every vueltasCoche list below has
            // at least one lap and First never throws.
            foreach (int cocheId in vueltas.Select(v => v.CocheID).Distinct())
            {
                var vueltasCoche = vueltas.Where(v => v.CocheID == cocheId).ToList();
                var vueltasConTiempo = vueltasCoche.Where(v => v.Tiempo > 0).ToList();
                // The flag of the car's highest-numbered lap decides its place.
                string flagFinal = vueltasCoche.OrderByDescending(v => v.NumeroVuelta).First().FlagStatus;

                // The four recognised flags give priorities 1 to 4; any other flag, null included,
                // gives 99, which sorts last. ObtenerPosicionFinal uses the same ladder.
                int prioridad = flagFinal == StringTable.CachedString62() ? 1
                    : flagFinal == StringTable.CachedString63() ? 2
                    : flagFinal == StringTable.CachedString64() ? 3
                    : flagFinal == StringTable.CachedString65() ? 4
                    : 99;

                // A car with no timed lap gets 0 as its best time.
                double mejorTiempo = vueltasConTiempo.Any() ? vueltasConTiempo.Min(v => v.Tiempo) : 0;
                // The pilot is taken from the car's first lap in file order.
                posiciones.Add((cocheId, prioridad, mejorTiempo, vueltasCoche.First().PilotoID));
            }

            // Only the priority sets the order, and OrderBy is stable, so cars that share a
            // priority keep the order in which their ids first appear in the file. For example,
            // priorities 99, 1, 2, 99 for cars A, B, C, D give the podium B, C, A. The row index
            // picks the position label, and index 2 falls into the default arm.
            var podio = posiciones
                .OrderBy(p => p.Prioridad)
                .Take(3)
                .Select((p, indice) => new LeaderboardRow
                {
                    Posicion = indice switch
                    {
                        0 => StringTable.gaa(),
                        1 => StringTable.fzz(),
                        _ => StringTable.fzy()
                    },
                    NombrePiloto = ObtenerNombrePiloto(p.PilotoId),
                    MejorTiempo = FormatearTiempo(p.MejorTiempo)
                })
                .ToList();
            // GenerarDocumentoResumenCarrera reads this back and uses it only while it is a
            // List<LeaderboardRow>.
            PodiumItems.ItemsSource = podio;

            // The shortest valid lap; OrderBy is stable, so on a tie the one that comes first in
            // the file wins. With no valid lap these texts are not updated.
            var vueltaRapida = vueltasValidas.OrderBy(v => v.Tiempo).FirstOrDefault();
            if (vueltaRapida != null)
            {
                FastestLapTimeText.Text = FormatearTiempo(vueltaRapida.Tiempo);
                FastestLapDriverText.Text = ObtenerNombrePiloto(vueltaRapida.PilotoID);
            }

            // The highest speed is taken from laps with a positive time only.
            var vueltaMasVeloz = vueltasValidas.OrderByDescending(v => v.VelocidadKmh).FirstOrDefault();
            if (vueltaMasVeloz != null)
            {
                TopSpeedText.Text = $"{vueltaMasVeloz.VelocidadKmh.ToString(StringTable.fvc())}{StringTable.CachedString131()}";
                TopSpeedDriverText.Text = ObtenerNombrePiloto(vueltaMasVeloz.PilotoID);
            }

            // Counts the distinct cars with at least one lap carrying one of the four recognised
            // flags on any lap, not just on their last one as the positions use.
            int cochesFinalizados = vueltas
                .Where(v => v.FlagStatus == StringTable.CachedString62() ||
                            v.FlagStatus == StringTable.CachedString63() ||
                            v.FlagStatus == StringTable.CachedString64() ||
                            v.FlagStatus == StringTable.CachedString65())
                .Select(v => v.CocheID)
                .Distinct()
                .Count();

            // Counts every distinct car, including cars that have no timed lap.
            CarCountText.Text = vueltas.Select(v => v.CocheID).Distinct().Count().ToString();
            TotalLapsText.Text = $"{cochesFinalizados}{StringTable.fvd()}";
        }

        /// <summary>
        /// One row for every lap of every car, ordered by lap number. Because OrderBy is stable,
        /// laps with the same number keep their file order, and laps with a zero time are included.
        /// </summary>
        private void MostrarDetalleVueltas()
        {
            var vueltas = datosCargados.Vueltas
                .OrderBy(v => v.NumeroVuelta)
                .Select(v => new LapReading
                {
                    NumeroVuelta = v.NumeroVuelta,
                    NombrePiloto = ObtenerNombrePiloto(v.PilotoID),
                    NombreCoche = ObtenerNombreCoche(v.CocheID),
                    TiempoFormateado = FormatearTiempo(v.Tiempo),
                    VelocidadKmh = v.VelocidadKmh,
                    FlagStatus = TraducirFlag(v.FlagStatus),
                    Timestamp = v.Timestamp
                })
                .ToList();

            // Stored as a List<LapReading> so that GenerarDocumentoDetalleVueltas can read it
            // back.
            LapsGrid.ItemsSource = vueltas;
        }

        /// <summary>
        /// Builds one standings row per car: lap count, best time and average speed come from timed
        /// laps only, the status from the last lap, and the position from ObtenerPosicionFinal.
        /// </summary>
        private void MostrarResultadosPilotos()
        {
            var clasificacion = datosCargados.Vueltas
                .GroupBy(v => v.CocheID)
                .Select(g =>
                {
                    // Only laps with a positive time count; a car without any gets 0 laps, a best
                    // time of 0 and an average speed of 0.
                    var vueltasConTiempo = g.Where(v => v.Tiempo > 0).ToList();
                    return new DriverSummary
                    {
                        NombrePiloto = ObtenerNombrePiloto(g.First().PilotoID),
                        NombreCoche = ObtenerNombreCoche(g.Key),
                        TotalVueltas = vueltasConTiempo.Count,
                        MejorTiempo = vueltasConTiempo.Any() ? vueltasConTiempo.Min(v => v.Tiempo) : 0,
                        VelocidadPromedio = vueltasConTiempo.Any() ? vueltasConTiempo.Average(v => v.VelocidadKmh) : 0,
                        FlagStatusFinal = TraducirFlag(g.OrderByDescending(v => v.NumeroVuelta).First().FlagStatus),
                        PosicionFinal = ObtenerPosicionFinal(g.Key)
                    };
                })
                .OrderBy(p => p.PosicionFinal)
                .ToList();

            // The formatted best time is filled in after the projection, so a car with no timed
            // lap shows FormatearTiempo(0).
            foreach (var piloto in clasificacion)
            {
                piloto.MejorTiempoFormateado = FormatearTiempo(piloto.MejorTiempo);
            }

            // Stored as a List<DriverSummary> so that GenerarDocumentoResultados can read it back.
            StandingsGrid.ItemsSource = clasificacion;
        }

        /// <summary>
        /// Fills the car selector with one entry per car id, named after the pilot of that car's
        /// first lap.
        /// </summary>
        private void CargarCochesEstrategia()
        {
            var coches = datosCargados.Vueltas
                .Select(v => new { v.PilotoID, v.CocheID })
                .GroupBy(x => x.CocheID)
                .Select(g => new CarEntry
                {
                    NombrePiloto = ObtenerNombrePiloto(g.First().PilotoID),
                    CocheId = g.Key
                })
                .ToList();

            CarComboBox.ItemsSource = null;
            CarComboBox.ItemsSource = coches;

            if (coches.Any())
            {
                // Selecting the first car raises CmbCocheAnalisis_SelectionChanged, which fills
                // the per-car lap list.
                CarComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Shows every lap of the chosen car by lap number, zero-time laps included. When the
        /// selector has no item, as after a reset, the lap list is left as it is.
        /// </summary>
        private void CmbCocheAnalisis_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CarComboBox.SelectedItem is CarEntry cocheSeleccionado)
            {
                var vueltasCoche = datosCargados.Vueltas
                    .Where(v => v.CocheID == cocheSeleccionado.CocheId)
                    .OrderBy(v => v.NumeroVuelta)
                    .Select(v => new LapSpeedSample
                    {
                        NumeroVuelta = v.NumeroVuelta,
                        TiempoFormateado = FormatearTiempo(v.Tiempo),
                        VelocidadKmh = v.VelocidadKmh
                    })
                    .ToList();

                CarLapsItems.ItemsSource = vueltasCoche;
            }
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The pattern checks leave the field unchanged when the sender is not a TabControl or
            // the selected item is not a TabItem.
            if (sender is TabControl tabControl && tabControl.SelectedItem is TabItem selectedTab)
            {
                selectedTabHeader = selectedTab.Header.ToString() ?? string.Empty;
            }
        }

        private void BtnExportarPDF_Click(object sender, RoutedEventArgs e)
        {
            // The summary is only built while a file is loaded; with nothing loaded the
            // information message is shown instead.
            FlowDocument documento = datosCargados != null ? GenerarDocumentoResumenCarrera() : null;
            if (documento != null && documento.Blocks.Count > 0)
            {
                AbrirInformeHtml(documento, StringTable.fve());
            }
            else
            {
                MessageBox.Show(StringTable.fvf(), StringTable.CachedString109(),
                       MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void BtnExportarPDFvueltas_Click(object sender, RoutedEventArgs e)
        {
            // Built from whatever LapsGrid currently shows, so after a reset the table holds only
            // its header row.
            FlowDocument documento = GenerarDocumentoDetalleVueltas();
            if (documento != null && documento.Blocks.Count > 0)
            {
                AbrirInformeHtml(documento, StringTable.fvg());
            }
            else
            {
                MessageBox.Show(StringTable.fvf(), StringTable.CachedString109(),
                       MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void BtnExportarPDFclasificacion_Click(object sender, RoutedEventArgs e)
        {
            // Built from whatever StandingsGrid currently shows, so after a reset the table holds
            // only its header row.
            FlowDocument documento = GenerarDocumentoResultados();
            if (documento != null && documento.Blocks.Count > 0)
            {
                AbrirInformeHtml(documento, StringTable.fvh());
            }
            else
            {
                MessageBox.Show(StringTable.fvf(), StringTable.CachedString109(),
                       MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Wraps the converted document in fixed HTML pieces from the string table, writes the
        /// result as UTF-8 to a new file in the temp directory and opens it through the shell.
        /// </summary>
        private void AbrirInformeHtml(FlowDocument documento, string tituloDocumento)
        {
            try
            {
                var html = new StringBuilder();
                html.AppendLine(StringTable.fvi());
                html.AppendLine(StringTable.fvj());
                html.AppendLine(StringTable.fvk());
                html.AppendLine(StringTable.fvl());
                html.AppendLine($"{StringTable.fvm()}{tituloDocumento}{StringTable.fvn()}");
                html.AppendLine(StringTable.fvo());
                html.AppendLine(StringTable.fvp());
                html.AppendLine(StringTable.fvq());
                // The title is written twice: once plainly inside the head pieces, and once here
                // with each CachedString247 occurrence replaced by another table string.
                html.AppendLine($"{StringTable.fvr()}{tituloDocumento.Replace(StringTable.CachedString247(), StringTable.fmu())}{StringTable.fvs()}");

                string contenidoHtml = ConvertirDocumentoAHtml(documento);
                html.AppendLine(contenidoHtml);

                html.AppendLine(StringTable.fvt());
                html.AppendLine(StringTable.fvu());
                html.AppendLine(StringTable.fvv());
                html.AppendLine(StringTable.fvw());
                html.AppendLine(StringTable.fvx());
                html.AppendLine(StringTable.fvy());

                string directorioTemporal = Path.GetTempPath();
                // The name joins a prefix, the title, a separator and the current time formatted
                // with a table pattern, so later exports write new files. Nothing here deletes
                // them.
                string rutaArchivo = Path.Combine(directorioTemporal,
                    $"{StringTable.fvz()}{tituloDocumento}{StringTable.CachedString247()}{DateTime.Now.ToString(StringTable.fwa())}{StringTable.fwb()}");

                File.WriteAllText(rutaArchivo, html.ToString(), Encoding.UTF8);
                // UseShellExecute is needed so the path of a document, rather than a program,
                // opens with its associated application.
                Process.Start(new ProcessStartInfo(rutaArchivo) { UseShellExecute = true });

                StatusText.Text = StringTable.fwc();
            }
            catch (Exception ex)
            {
                // A failed write or launch is reported in a message box, and the status text keeps
                // its previous value.
                MessageBox.Show(StringTable.fwd() + ex.Message, StringTable.CachedString19(),
                               MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Converts only top-level Paragraph, Table and List blocks; other block types are skipped,
        /// and only Run inlines are read, so text inside any other inline is not carried over.
        /// </summary>
        private string ConvertirDocumentoAHtml(FlowDocument documento)
        {
            var resultado = new StringBuilder();

            foreach (Block block in documento.Blocks)
            {
                if (block is Paragraph paragraph)
                {
                    string texto = StringTable.CachedString34();
                    foreach (Inline inline in paragraph.Inlines)
                    {
                        if (inline is Run run)
                        {
                            texto += run.Text;
                        }
                    }

                    // Paragraphs whose collected text is empty or only whitespace produce no
                    // output.
                    if (!string.IsNullOrWhiteSpace(texto))
                    {
                        // Bold paragraphs larger than 14 get the heading markup. This covers the
                        // titles (18 or 20) and section headings (16) of the generated documents,
                        // while table cells keep the default size.
                        if (paragraph.FontWeight == System.Windows.FontWeights.Bold && paragraph.FontSize > 14)
                        {
                            resultado.AppendLine($"{StringTable.fwe()}{texto}{StringTable.fwf()}");
                        }
                        else
                        {
                            resultado.AppendLine($"{StringTable.fwg()}{texto}{StringTable.fwh()}");
                        }
                    }
                }
                else if (block is Table tabla)
                {
                    resultado.AppendLine(StringTable.fwi());
                    // The first row of the table, across all its row groups, gets the header-cell
                    // markup, and every later row gets data cells.
                    bool esEncabezado = true;

                    foreach (TableRowGroup grupo in tabla.RowGroups)
                    {
                        foreach (TableRow fila in grupo.Rows)
                        {
                            resultado.AppendLine(StringTable.fwj());

                            foreach (TableCell celda in fila.Cells)
                            {
                                string textoCelda = StringTable.CachedString34();
                                foreach (Block bloqueCelda in celda.Blocks)
                                {
                                    if (bloqueCelda is Paragraph parrafoCelda)
                                    {
                                        foreach (Inline inlineCelda in parrafoCelda.Inlines)
                                        {
                                            if (inlineCelda is Run runCelda)
                                            {
                                                // Runs from every paragraph in the cell are joined
                                                // with no separator between them.
                                                textoCelda += runCelda.Text;
                                            }
                                        }
                                    }
                                }

                                if (esEncabezado)
                                {
                                    resultado.AppendLine($"{StringTable.fwk()}{textoCelda}{StringTable.fwl()}");
                                }
                                else
                                {
                                    resultado.AppendLine($"{StringTable.fwm()}{textoCelda}{StringTable.fwn()}");
                                }
                            }

                            resultado.AppendLine(StringTable.fwn());
                            esEncabezado = false;
                        }
                    }

                    resultado.AppendLine(StringTable.fwo());
                }
                else if (block is System.Windows.Documents.List lista)
                {
                    resultado.AppendLine(StringTable.fwp());

                    // Each paragraph in each list item becomes one item; unlike top-level
                    // paragraphs, empty text is not filtered out.
                    foreach (ListItem item in lista.ListItems)
                    {
                        foreach (Block bloqueItem in item.Blocks)
                        {
                            if (bloqueItem is Paragraph parrafoItem)
                            {
                                string textoItem = StringTable.CachedString34();
                                foreach (Inline inlineItem in parrafoItem.Inlines)
                                {
                                    if (inlineItem is Run runItem)
                                    {
                                        textoItem += runItem.Text;
                                    }
                                }

                                resultado.AppendLine($"{StringTable.fwq()}{textoItem}{StringTable.fwr()}");
                            }
                        }
                    }

                    resultado.AppendLine(StringTable.fws());
                }
            }

            return resultado.ToString();
        }

        /// <summary>
        /// Builds the printable race summary. The information table comes from datosCargados, while
        /// the podium and highlight lines are copied from what MostrarResumenCarrera last put on
        /// screen.
        /// </summary>
        private FlowDocument GenerarDocumentoResumenCarrera()
        {
            var carrera = datosCargados.Carrera;
            var vueltas = datosCargados.Vueltas;

            FlowDocument documento = new FlowDocument();

            // Título
            documento.Blocks.Add(new Paragraph(new Run(StringTable.fwt()))
            {
                // Size 20 and bold, which ConvertirDocumentoAHtml turns into heading markup.
                FontSize = 20,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(255, 87, 34)),
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 20)
            });

            // Tabla informativa de la carrera
            documento.Blocks.Add(new Paragraph(new Run(StringTable.fwu()))
            {
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new Thickness(0, 10, 0, 5)
            });

            // Fixed column widths of 150 and 300; ConvertirDocumentoAHtml does not carry widths
            // into the HTML.
            var tablaInfo = new Table();
            tablaInfo.Columns.Add(new TableColumn { Width = new GridLength(150) });
            tablaInfo.Columns.Add(new TableColumn { Width = new GridLength(300) });

            tablaInfo.RowGroups.Add(new TableRowGroup());
            // Calls with exactly two strings bind to the two-parameter CrearFilaTabla, because C#
            // prefers the candidate that needs no default arguments.
            tablaInfo.RowGroups[0].Rows.Add(CrearFilaTabla(StringTable.fwv(), carrera.NombrePista));
            tablaInfo.RowGroups[0].Rows.Add(CrearFilaTabla(StringTable.fww(), carrera.Fecha.ToString(StringTable.fuz())));
            tablaInfo.RowGroups[0].Rows.Add(CrearFilaTabla(StringTable.fwx(), carrera.TipoVueltas));
            tablaInfo.RowGroups[0].Rows.Add(CrearFilaTabla(StringTable.fwy(), $"{carrera.DuracionTotal.Minutes.ToString(StringTable.fva())}{StringTable.CachedString30()}{carrera.DuracionTotal.Seconds.ToString(StringTable.fva())}{StringTable.CachedString31()}{carrera.DuracionTotal.Milliseconds.ToString(StringTable.fvb())}"));
            // Counts all laps, unlike LapCountText on screen, which counts only laps with a
            // positive time.
            tablaInfo.RowGroups[0].Rows.Add(CrearFilaTabla(StringTable.fwz(), vueltas.Count.ToString()));

            documento.Blocks.Add(tablaInfo);

            // Clasificación final
            documento.Blocks.Add(new Paragraph(new Run(StringTable.fxa()))
            {
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new Thickness(0, 20, 0, 5)
            });

            // Crear una lista visible del podio
            var podiumList = new System.Windows.Documents.List();
            // If the podium was cleared or holds another type, the list stays empty but is still
            // added.
            if (PodiumItems.ItemsSource is List<LeaderboardRow> podiumData)
            {
                foreach (var item in podiumData)
                {
                    podiumList.ListItems.Add(new System.Windows.Documents.ListItem(
                        new Paragraph(new Run($"{item.Posicion}{StringTable.CachedString57()}{item.NombrePiloto}{StringTable.fxb()}{item.MejorTiempo}"))
                    ));
                }
            }
            documento.Blocks.Add(podiumList);

            // Estadísticas destacadas
            documento.Blocks.Add(new Paragraph(new Run(StringTable.fxc()))
            {
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new Thickness(0, 20, 0, 5)
            });

            // Crear una lista con el texto real de los textBlocks de estadísticas
            var statsList = new System.Windows.Documents.List();
            // The highlight lines reuse the on-screen text blocks, so they match the summary tab
            // word for word.
            statsList.ListItems.Add(new System.Windows.Documents.ListItem(
                new Paragraph(new Run(StringTable.fxd() + FastestLapTimeText.Text + StringTable.CachedString57() + FastestLapDriverText.Text))
            ));
            statsList.ListItems.Add(new System.Windows.Documents.ListItem(
                new Paragraph(new Run(StringTable.fxe() + TopSpeedText.Text + StringTable.CachedString57() + TopSpeedDriverText.Text))
            ));
            statsList.ListItems.Add(new System.Windows.Documents.ListItem(
                new Paragraph(new Run($"{StringTable.fxf()}{CarCountText.Text}{StringTable.flp()}{TotalLapsText.Text}{StringTable.CachedString341()}"))
            ));

            documento.Blocks.Add(statsList);

            return documento;
        }

        /// <summary>
        /// Builds the lap report: a title, then a table with a header row and one row per
        /// LapReading currently in LapsGrid.
        /// </summary>
        private FlowDocument GenerarDocumentoDetalleVueltas()
        {
            FlowDocument documento = new FlowDocument();

            // Título
            documento.Blocks.Add(new Paragraph(new Run(StringTable.fxg()))
            {
                FontSize = 18,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(255, 87, 34)),
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 15)
            });

            var tabla = new Table();
            tabla.Columns.Add(new TableColumn { Width = new GridLength(50) });   // Vuelta
            tabla.Columns.Add(new TableColumn { Width = new GridLength(150) });  // Piloto
            tabla.Columns.Add(new TableColumn { Width = new GridLength(120) });  // Coche
            tabla.Columns.Add(new TableColumn { Width = new GridLength(80) });   // Tiempo
            tabla.Columns.Add(new TableColumn { Width = new GridLength(80) });   // Velocidad
            tabla.Columns.Add(new TableColumn { Width = new GridLength(100) });  // Estado

            // Encabezados
            var filaEncabezados = new TableRow();
            // Cell font weight does not affect the HTML output; ConvertirDocumentoAHtml marks
            // header cells only by their row being the first one.
            filaEncabezados.Cells.Add(new TableCell(new Paragraph(new Run(StringTable.CachedString169()))) { FontWeight = System.Windows.FontWeights.Bold });
            filaEncabezados.Cells.Add(new TableCell(new Paragraph(new Run(StringTable.fmz()))) { FontWeight = System.Windows.FontWeights.Bold });
            filaEncabezados.Cells.Add(new TableCell(new Paragraph(new Run(StringTable.flx()))) { FontWeight = System.Windows.FontWeights.Bold });
            filaEncabezados.Cells.Add(new TableCell(new Paragraph(new Run(StringTable.CachedString60()))) { FontWeight = System.Windows.FontWeights.Bold });
            filaEncabezados.Cells.Add(new TableCell(new Paragraph(new Run(StringTable.fxh()))) { FontWeight = System.Windows.FontWeights.Bold });
            filaEncabezados.Cells.Add(new TableCell(new Paragraph(new Run(StringTable.fxi()))) { FontWeight = System.Windows.FontWeights.Bold });

            tabla.RowGroups.Add(new TableRowGroup());
            tabla.RowGroups[0].Rows.Add(filaEncabezados);

            // Datos
            if (LapsGrid.ItemsSource is List<LapReading> vueltas)
            {
                foreach (var vuelta in vueltas)
                {
                    var fila = new TableRow();
                    fila.Cells.Add(new TableCell(new Paragraph(new Run(vuelta.NumeroVuelta.ToString()))));
                    fila.Cells.Add(new TableCell(new Paragraph(new Run(vuelta.NombrePiloto))));
                    fila.Cells.Add(new TableCell(new Paragraph(new Run(vuelta.NombreCoche))));
                    fila.Cells.Add(new TableCell(new Paragraph(new Run(vuelta.TiempoFormateado))));
                    fila.Cells.Add(new TableCell(new Paragraph(new Run($"{vuelta.VelocidadKmh.ToString(StringTable.fvc())}{StringTable.CachedString131()}"))));
                    fila.Cells.Add(new TableCell(new Paragraph(new Run(vuelta.FlagStatus))));

                    tabla.RowGroups[0].Rows.Add(fila);
                }
            }

            documento.Blocks.Add(tabla);

            return documento;
        }

        /// <summary>
        /// Builds the standings report from StandingsGrid in the same way: a title, then a header
        /// row and one row per DriverSummary.
        /// </summary>
        private FlowDocument GenerarDocumentoResultados()
        {
            FlowDocument documento = new FlowDocument();

            // Título
            documento.Blocks.Add(new Paragraph(new Run(StringTable.fxj()))
            {
                FontSize = 18,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(255, 87, 34)),
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 15)
            });

            var tabla = new Table();
            tabla.Columns.Add(new TableColumn { Width = new GridLength(50) });   // Posición
            tabla.Columns.Add(new TableColumn { Width = new GridLength(150) });  // Piloto
            tabla.Columns.Add(new TableColumn { Width = new GridLength(120) });  // Coche
            tabla.Columns.Add(new TableColumn { Width = new GridLength(70) });   // Vueltas
            tabla.Columns.Add(new TableColumn { Width = new GridLength(90) });   // Mejor Tiempo
            tabla.Columns.Add(new TableColumn { Width = new GridLength(100) });  // Velocidad media
            tabla.Columns.Add(new TableColumn { Width = new GridLength(100) });  // Estado

            // Encabezados
            var filaEncabezados = new TableRow();
            filaEncabezados.Cells.Add(new TableCell(new Paragraph(new Run(StringTable.fxk()))) { FontWeight = System.Windows.FontWeights.Bold });
            filaEncabezados.Cells.Add(new TableCell(new Paragraph(new Run(StringTable.fmz()))) { FontWeight = System.Windows.FontWeights.Bold });
            filaEncabezados.Cells.Add(new TableCell(new Paragraph(new Run(StringTable.flx()))) { FontWeight = System.Windows.FontWeights.Bold });
            filaEncabezados.Cells.Add(new TableCell(new Paragraph(new Run(StringTable.CachedString59()))) { FontWeight = System.Windows.FontWeights.Bold });
            filaEncabezados.Cells.Add(new TableCell(new Paragraph(new Run(StringTable.fxl()))) { FontWeight = System.Windows.FontWeights.Bold });
            filaEncabezados.Cells.Add(new TableCell(new Paragraph(new Run(StringTable.fxm()))) { FontWeight = System.Windows.FontWeights.Bold });
            filaEncabezados.Cells.Add(new TableCell(new Paragraph(new Run(StringTable.fxn()))) { FontWeight = System.Windows.FontWeights.Bold });

            tabla.RowGroups.Add(new TableRowGroup());
            tabla.RowGroups[0].Rows.Add(filaEncabezados);

            // Datos
            if (StandingsGrid.ItemsSource is List<DriverSummary> clasificacion)
            {
                foreach (var piloto in clasificacion)
                {
                    var fila = new TableRow();
                    fila.Cells.Add(new TableCell(new Paragraph(new Run(piloto.PosicionFinal.ToString()))));
                    fila.Cells.Add(new TableCell(new Paragraph(new Run(piloto.NombrePiloto))));
                    fila.Cells.Add(new TableCell(new Paragraph(new Run(piloto.NombreCoche))));
                    fila.Cells.Add(new TableCell(new Paragraph(new Run(piloto.TotalVueltas.ToString()))));
                    fila.Cells.Add(new TableCell(new Paragraph(new Run(piloto.MejorTiempoFormateado))));
                    fila.Cells.Add(new TableCell(new Paragraph(new Run($"{piloto.VelocidadPromedio.ToString(StringTable.fvc())}{StringTable.CachedString131()}"))));
                    fila.Cells.Add(new TableCell(new Paragraph(new Run(piloto.FlagStatusFinal))));

                    tabla.RowGroups[0].Rows.Add(fila);
                }
            }

            documento.Blocks.Add(tabla);

            return documento;
        }

        private void BtnExportarCSV_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // DefaultExt is added when the user types a name without an extension, and the
                // suggested name is a prefix plus the current time in a table pattern.
                var saveFileDialog = new SaveFileDialog
                {
                    Filter = StringTable.fxo(),
                    DefaultExt = StringTable.fxp(),
                    FileName = $"{StringTable.fxq()}{DateTime.Now.ToString(StringTable.fwa())}"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    // The success message appears only when writing returns without throwing; any
                    // exception, from the dialog or the writer, ends in the error box below.
                    ExportarResumenCarreraAArchivo(saveFileDialog.FileName);
                    MessageBox.Show(StringTable.fxr() + saveFileDialog.FileName, StringTable.fxs(),
                                   MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringTable.fxt() + ex.Message, StringTable.CachedString19(),
                               MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes three sections separated by blank lines: race details, standings and per-lap
        /// detail, each list section with its own heading rows from the string table.
        /// </summary>
        private void ExportarResumenCarreraAArchivo(string rutaArchivo)
        {
            // The using declaration disposes the writer at the end of the method, which flushes
            // it; false overwrites an existing file, and Encoding.UTF8 makes the writer put a
            // byte-order mark first.
            using var writer = new StreamWriter(rutaArchivo, false, Encoding.UTF8);
            // The same separator joins the fields and is passed to EscaparCampoCsv, so the quoting
            // matches the delimiter in use.
            string separador = StringTable.fyb();

            // Encabezado
            writer.WriteLine(StringTable.fxu());
            writer.WriteLine($"{StringTable.fxv()}{EscaparCampoCsv(datosCargados.Carrera.NombrePista, separador)}");
            writer.WriteLine($"{StringTable.fxw()}{datosCargados.Carrera.Fecha.ToString(StringTable.fuz())}");
            writer.WriteLine($"{StringTable.fxx()}{EscaparCampoCsv(datosCargados.Carrera.TipoVueltas, separador)}");
            // The TimeSpan's default text is written here rather than the on-screen form; for
            // example 1 min 2.003 s becomes 00:01:02.0030000.
            writer.WriteLine($"{StringTable.fxy()}{datosCargados.Carrera.DuracionTotal}");
            writer.WriteLine();

            // Clasificación
            writer.WriteLine(StringTable.fxz());
            writer.WriteLine(StringTable.fya());

            // Like the standings tab, only laps with a positive time count for the lap total, the
            // best time and the average speed.
            var clasificacion = datosCargados.Vueltas
                .GroupBy(v => v.CocheID)
                .Select(g =>
                {
                    // The same rules as MostrarResultadosPilotos, worked out again from
                    // datosCargados rather than read from the grid.
                    var vueltasConTiempo = g.Where(v => v.Tiempo > 0).ToList();
                    return new
                    {
                        Posicion = ObtenerPosicionFinal(g.Key),
                        NombrePiloto = ObtenerNombrePiloto(g.First().PilotoID),
                        NombreCoche = ObtenerNombreCoche(g.Key),
                        TotalVueltas = vueltasConTiempo.Count,
                        MejorTiempo = vueltasConTiempo.Any() ? vueltasConTiempo.Min(v => v.Tiempo) : 0,
                        VelocidadPromedio = vueltasConTiempo.Any() ? vueltasConTiempo.Average(v => v.VelocidadKmh) : 0,
                        EstadoFinal = TraducirFlag(g.OrderByDescending(v => v.NumeroVuelta).First().FlagStatus)
                    };
                })
                .OrderBy(p => p.Posicion)
                .ToList();

            // Each row holds the position, pilot, car, lap count, raw and formatted best time,
            // average speed and final status; numbers whose culture-formatted text contains the
            // separator are quoted too.
            foreach (var piloto in clasificacion)
            {
                // Text fields are escaped, so a name containing the separator stays one column.
                writer.WriteLine($"{piloto.Posicion}{separador}{EscaparCampoCsv(piloto.NombrePiloto, separador)}{separador}{EscaparCampoCsv(piloto.NombreCoche, separador)}{separador}" +
                                $"{piloto.TotalVueltas}{separador}{EscaparCampoCsv(piloto.MejorTiempo.ToString(StringTable.fpj()), separador)}{separador}{EscaparCampoCsv(FormatearTiempo(piloto.MejorTiempo), separador)}{separador}" +
                                $"{EscaparCampoCsv(piloto.VelocidadPromedio.ToString(StringTable.fvc()), separador)}{separador}{EscaparCampoCsv(piloto.EstadoFinal, separador)}");
            }

            writer.WriteLine();
            writer.WriteLine(StringTable.fyc());
            writer.WriteLine(StringTable.fyd());

            // Lap detail covers every lap, including those with a zero time, ordered by lap number
            // with file order kept on ties, and the time of day comes from Timestamp in a table
            // pattern.
            var detalleVueltas = datosCargados.Vueltas
                .OrderBy(v => v.NumeroVuelta)
                .Select(v => new
                {
                    NumeroVuelta = v.NumeroVuelta,
                    NombrePiloto = ObtenerNombrePiloto(v.PilotoID),
                    NombreCoche = ObtenerNombreCoche(v.CocheID),
                    Tiempo = v.Tiempo,
                    TiempoFormateado = FormatearTiempo(v.Tiempo),
                    VelocidadKmh = v.VelocidadKmh,
                    Estado = TraducirFlag(v.FlagStatus),
                    Hora = v.Timestamp.ToString(StringTable.fsg())
                });

            foreach (var vuelta in detalleVueltas)
            {
                writer.WriteLine($"{vuelta.NumeroVuelta}{separador}{EscaparCampoCsv(vuelta.NombrePiloto, separador)}{separador}{EscaparCampoCsv(vuelta.NombreCoche, separador)}{separador}" +
                                $"{EscaparCampoCsv(vuelta.Tiempo.ToString(StringTable.fpj()), separador)}{separador}{EscaparCampoCsv(vuelta.TiempoFormateado, separador)}{separador}" +
                                $"{EscaparCampoCsv(vuelta.VelocidadKmh.ToString(StringTable.fvc()), separador)}{separador}{EscaparCampoCsv(vuelta.Estado, separador)}{separador}{EscaparCampoCsv(vuelta.Hora, separador)}");
            }
        }

        /// <summary>
        /// Quotes a CSV field that holds the separator, a quote or a line break, doubling its
        /// quotes; any other field is written as it is.
        /// </summary>
        private static string EscaparCampoCsv(string campo, string separador)
        {
            // Null or empty is returned unchanged, and interpolation then writes nothing for it.
            if (string.IsNullOrEmpty(campo))
                return campo;

            // With an empty separator only quotes and line breaks cause quoting; for example a"b
            // becomes "a""b".
            bool necesitaComillas = (!string.IsNullOrEmpty(separador) && campo.Contains(separador))
                || campo.IndexOfAny(new[] { '"', '\r', '\n' }) >= 0;

            return necesitaComillas ? "\"" + campo.Replace("\"", "\"\"") + "\"" : campo;
        }

        /// <summary>
        /// Keeps a failure in the consistency view to a status message, so the tabs already filled
        /// stay as they are.
        /// </summary>
        private void CargarAnalisisConsistencia()
        {
            try
            {
                MostrarMetricasConsistencia();
            }
            catch (Exception ex)
            {
                StatusText.Text = StringTable.fye() + ex.Message;
            }
        }

        private void MostrarMetricasConsistencia()
        {
            // Without a view model or metrics the grid keeps its previous item source.
            if (viewModel?.ConsistenciaMetrics == null)
                return;

            ConsistencyGrid.ItemsSource = viewModel.ConsistenciaMetrics;
        }

        /// <summary>
        /// Converts seconds with TimeSpan.FromSeconds and uses only the Minutes, Seconds and
        /// Milliseconds components; for example 83.5 gives 1, 23 and 500.
        /// </summary>
        private string FormatearTiempo(double segundos)
        {
            TimeSpan ts = TimeSpan.FromSeconds(segundos);
            return $"{ts.Minutes.ToString(StringTable.fva())}{StringTable.CachedString30()}{ts.Seconds.ToString(StringTable.fva())}{StringTable.CachedString31()}{ts.Milliseconds.ToString(StringTable.fvb())}";
        }

        /// <summary>
        /// Maps raw flag codes to display text. Guards are needed because the codes are method
        /// results, not constants; the first match wins, and an unknown flag, null included, is
        /// returned unchanged.
        /// </summary>
        private string TraducirFlag(string flag)
        {
            return flag switch
            {
                var f when f == StringTable.fyf() => StringTable.fyh(),
                var f when f == StringTable.CachedString62() => StringTable.fyi(),
                var f when f == StringTable.CachedString63() => StringTable.fyj(),
                var f when f == StringTable.CachedString64() => StringTable.fyk(),
                var f when f == StringTable.CachedString65() => StringTable.fyl(),
                var f when f == StringTable.fyg() => StringTable.fym(),
                var f when f == StringTable.CachedString69() => StringTable.CachedString68(),
                var f when f == StringTable.CachedString66() => StringTable.CachedString66(),
                var f when f == StringTable.CachedString67() => StringTable.CachedString66(),
                var f when f == StringTable.CachedString70() => StringTable.fyn(),
                _ => flag
            };
        }

        /// <summary>
        /// Repeats the priority ladder from MostrarResumenCarrera for one car and rescans every lap
        /// on each call. A car with no laps gets a null flag and so 99.
        /// </summary>
        private int ObtenerPosicionFinal(int cocheId)
        {
            string flagFinal = datosCargados.Vueltas
                .Where(v => v.CocheID == cocheId)
                .OrderByDescending(v => v.NumeroVuelta)
                .FirstOrDefault()?.FlagStatus;

            return flagFinal == StringTable.CachedString62() ? 1
                : flagFinal == StringTable.CachedString63() ? 2
                : flagFinal == StringTable.CachedString64() ? 3
                : flagFinal == StringTable.CachedString65() ? 4
                : 99;
        }

        private string ObtenerNombrePiloto(int pilotoId)
        {
            // Names are never looked up anywhere else: the first request builds a table prefix
            // plus the id (id 7 gives the prefix followed by 7) and caches it.
            if (cachePilotos.TryGetValue(pilotoId, out string nombre))
                return nombre;

            nombre = $"{StringTable.ftz()}{pilotoId}";
            cachePilotos[pilotoId] = nombre;
            return nombre;
        }

        private string ObtenerNombreCoche(int cocheId)
        {
            if (cacheCoches.TryGetValue(cocheId, out string nombre))
                return nombre;

            // Built and cached the same way as pilot names, with a different prefix.
            nombre = $"{StringTable.fll()}{cocheId}";
            cacheCoches[cocheId] = nombre;
            return nombre;
        }

        /// <summary>
        /// Prints a copy of the document through the print dialog, so the page settings changed
        /// here never touch the caller's document.
        /// </summary>
        private void ExportarAPDF(FlowDocument documento, string tituloDocumento)
        {
            try
            {
                // Crear copia del documento para no modificar el original
                var documentoCopia = new FlowDocument();
                using (var stream = new MemoryStream())
                {
                    // The copy is made by saving the whole content range as XAML into memory and
                    // loading it into the new document; the position must be rewound before Load.
                    new TextRange(documento.ContentStart, documento.ContentEnd).Save(stream, DataFormats.Xaml);
                    stream.Position = 0;
                    new TextRange(documentoCopia.ContentStart, documentoCopia.ContentEnd).Load(stream, DataFormats.Xaml);
                }

                // Configurar propiedades del documento para el renderizado
                documentoCopia.PageHeight = 0;
                documentoCopia.PageWidth = 0;
                documentoCopia.PagePadding = new Thickness(50);
                documentoCopia.FontFamily = new FontFamily(StringTable.fyo());

                // Imprimir con PrintDialog
                var printDialog = new System.Windows.Controls.PrintDialog();
                printDialog.UserPageRangeEnabled = true;
                printDialog.PageRangeSelection = System.Windows.Controls.PageRangeSelection.AllPages;

                if (printDialog.ShowDialog() == true)
                {
                    // Crear paginador y ajustar tamaño
                    IDocumentPaginatorSource paginatorSource = documentoCopia;
                    var paginator = paginatorSource.DocumentPaginator;

                    // Page size is set to the printable area of the chosen printer before
                    // printing, so the pagination matches it.
                    paginator.PageSize = new Size(
                        printDialog.PrintableAreaWidth,
                        printDialog.PrintableAreaHeight);

                    printDialog.PrintDocument(paginator, tituloDocumento);

                    StatusText.Text = $"{StringTable.fop()}{tituloDocumento}{StringTable.fyp()}";
                }
            }
            catch (Exception ex)
            {
                // The error box shows the exception message followed by its stack trace.
                MessageBox.Show($"{StringTable.fyq()}{ex.Message}{StringTable.CachedString128()}{ex.StackTrace}",
                               StringTable.CachedString19(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds a right-aligned panel with a print button and a close button for the given dialog
        /// window.
        /// </summary>
        private StackPanel CrearBotonesDialogo(Window dialogo, FlowDocument documento, string tituloDocumento)
        {
            var panelBotones = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Margin = new Thickness(0, 10, 10, 10)
            };

            var btnImprimir = new Button
            {
                Content = StringTable.fyr(),
                Width = 100,
                Height = 32,
                Margin = new Thickness(5),
                Background = new SolidColorBrush(Color.FromRgb(255, 87, 34)),
                Foreground = Brushes.White,
                FontWeight = System.Windows.FontWeights.Bold,
                Cursor = System.Windows.Input.Cursors.Hand,
                FontSize = 12
            };
            // Prints the passed document itself, not a copy; the dialog closes and the status
            // updates only when the print dialog is confirmed.
            btnImprimir.Click += (s, e) =>
            {
                var printDialog = new System.Windows.Controls.PrintDialog();
                if (printDialog.ShowDialog() == true)
                {
                    IDocumentPaginatorSource paginatorSource = documento;
                    var paginator = paginatorSource.DocumentPaginator;

                    paginator.PageSize = new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);
                    printDialog.PrintDocument(paginator, tituloDocumento);
                    dialogo.Close();
                    StatusText.Text = $"{StringTable.fop()}{tituloDocumento}{StringTable.fyp()}";
                }
            };

            var btnCerrar = new Button
            {
                Content = StringTable.fys(),
                Width = 100,
                Height = 32,
                Margin = new Thickness(5),
                Background = Brushes.Gray,
                Foreground = Brushes.White,
                FontWeight = System.Windows.FontWeights.Bold,
                Cursor = System.Windows.Input.Cursors.Hand,
                FontSize = 12
            };
            btnCerrar.Click += (s, e) => dialogo.Close();

            panelBotones.Children.Add(btnImprimir);
            panelBotones.Children.Add(btnCerrar);

            return panelBotones;
        }


        /// <summary>
        /// Label in bold and value in plain text, both with the default alignment.
        /// </summary>
        private TableRow CrearFilaTabla(string etiqueta, string valor)
        {
            var fila = new TableRow();
            var celdaEtiqueta = new TableCell(new Paragraph(new Run(etiqueta)))
            {
                FontWeight = System.Windows.FontWeights.Bold
            };
            var celdaValor = new TableCell(new Paragraph(new Run(valor)));

            fila.Cells.Add(celdaEtiqueta);
            fila.Cells.Add(celdaValor);

            return fila;
        }

        /// <summary>
        /// The label is always right-aligned and its bold is optional, while the value's alignment
        /// comes from ConvertirAlineacion.
        /// </summary>
        private TableRow CrearFilaTabla(string etiqueta, string valor, bool negrita = true, HorizontalAlignment alineacion = HorizontalAlignment.Left)
        {
            var fila = new TableRow();
            var celdaEtiqueta = new TableCell(new Paragraph(new Run(etiqueta)));
            if (negrita)
            {
                celdaEtiqueta.FontWeight = System.Windows.FontWeights.Bold;
            }
            celdaEtiqueta.TextAlignment = TextAlignment.Right;

            var celdaValor = new TableCell(new Paragraph(new Run(valor)));
            celdaValor.TextAlignment = ConvertirAlineacion(alineacion);

            fila.Cells.Add(celdaEtiqueta);
            fila.Cells.Add(celdaValor);

            return fila;
        }

        /// <summary>
        /// Center and Right map to the same text alignments, and every other value, Stretch
        /// included, becomes Left.
        /// </summary>
        private TextAlignment ConvertirAlineacion(HorizontalAlignment alineacionWPF)
        {
            return alineacionWPF switch
            {
                HorizontalAlignment.Center => TextAlignment.Center,
                HorizontalAlignment.Right => TextAlignment.Right,
                _ => TextAlignment.Left,
            };
        }

        /// <summary>
        /// A missing or shorter weight array leaves the remaining cells at the default weight.
        /// </summary>
        private TableRow CrearFilaTablaMultiple(string[] valores, FontWeight[] fontWeights = null)
        {
            var fila = new TableRow();
            for (int i = 0; i < valores.Length; i++)
            {
                var celda = new TableCell(new Paragraph(new Run(valores[i])));
                if (fontWeights != null && i < fontWeights.Length)
                {
                    celda.FontWeight = fontWeights[i];
                }
                fila.Cells.Add(celda);
            }
            return fila;
        }

        private void BtnEliminarArchivo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (FileListBox.SelectedItem is FileEntry archivoSeleccionado)
                {
                    // Confirmar eliminación
                    var resultado = MessageBox.Show(
                        StringTable.fyt() + archivoSeleccionado.FechaDisplay + StringTable.ful(),
                        StringTable.CachedString253(),
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning,
                        MessageBoxResult.No);

                    if (resultado == MessageBoxResult.Yes)
                    {
                        try
                        {
                            // Verificar que el archivo existe antes de intentar eliminarlo
                            if (File.Exists(archivoSeleccionado.RutaCompleta))
                            {
                                File.Delete(archivoSeleccionado.RutaCompleta);

                                // Actualizar la interfaz
                                CargarArchivosEstadisticas();

                                StatusText.Text = StringTable.fyu() + archivoSeleccionado.NombreArchivo;
                            }
                            else
                            {
                                StatusText.Text = StringTable.fyv() + archivoSeleccionado.NombreArchivo;
                            }
                        }
                        catch (UnauthorizedAccessException)
                        {
                            MessageBox.Show(StringTable.fyw(),
                                           StringTable.fyx(), MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        catch (IOException ex)
                        {
                            MessageBox.Show(StringTable.fyy() + ex.Message,
                                           StringTable.fyz(), MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(StringTable.fza() + ex.Message,
                                           StringTable.CachedString19(), MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(StringTable.fzb(),
                                   StringTable.fzc(), MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringTable.fzd() + ex.Message,
                               StringTable.CachedString19(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Deletes every listed file after two confirmations that both default to No, counting
        /// successes and failures.
        /// </summary>
        private void BtnLimpiarTodos_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (estadisticasArchivos.Count == 0)
                {
                    MessageBox.Show(StringTable.fze(),
                                   StringTable.fzf(), MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Confirmar eliminación de todos los archivos
                var resultado = MessageBox.Show(
                    $"{StringTable.fzg()}{estadisticasArchivos.Count}{StringTable.fzh()}" + StringTable.fsy(),
                    StringTable.fzi(),
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning,
                    MessageBoxResult.No);

                if (resultado != MessageBoxResult.Yes)
                    return;

                // Confirmación adicional para operación destructiva
                var confirmacionFinal = MessageBox.Show(
                    StringTable.fzj(),
                    StringTable.fzk(),
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning,
                    MessageBoxResult.No);

                if (confirmacionFinal != MessageBoxResult.Yes)
                    return;

                try
                {
                    // Eliminar todos los archivos
                    int archivosEliminados = 0;
                    int archivosConError = 0;

                    // Works on a copy of the entries; a file already gone from disk is skipped and
                    // counted neither as deleted nor as failed.
                    foreach (var archivo in estadisticasArchivos.ToList())
                    {
                        try
                        {
                            if (File.Exists(archivo.RutaCompleta))
                            {
                                File.Delete(archivo.RutaCompleta);
                                archivosEliminados++;
                            }
                        }
                        catch (Exception)
                        {
                            // A failure on one file is counted and the loop goes on with the rest.
                            archivosConError++;
                            // Continuar con los demás archivos
                        }
                    }

                    // Actualizar la interfaz
                    CargarArchivosEstadisticas();

                    // Mostrar resultado
                    if (archivosConError == 0)
                    {
                        // Written after the reload, which would otherwise overwrite it. For
                        // example, 5 files with 1 locked gives 4 deleted, 1 error and a total of 5
                        // in the message.
                        StatusText.Text = $"{StringTable.fop()}{archivosEliminados}{StringTable.fzl()}";

                        MessageBox.Show($"{StringTable.fzm()}{archivosEliminados}{StringTable.fzn()}",
                                       StringTable.fzo(), MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        StatusText.Text = $"{StringTable.fzp()}{archivosEliminados}{StringTable.fzq()}{archivosEliminados + archivosConError}{StringTable.fzr()}{archivosConError}{StringTable.CachedString341()}";

                        MessageBox.Show($"{StringTable.fzm()}{archivosEliminados}{StringTable.fzs()}{StringTable.fzt()}{archivosConError}{StringTable.fzu()}",
                                       StringTable.fzv(), MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(StringTable.fzw() + ex.Message,
                                   StringTable.CachedString19(), MessageBoxButton.OK, MessageBoxImage.Error);
                    // The list is reloaded after an unexpected failure so that it reflects what is
                    // left on disk.
                    CargarArchivosEstadisticas(); // Recargar para mostrar estado actual
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringTable.fzd() + ex.Message,
                               StringTable.CachedString19(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
