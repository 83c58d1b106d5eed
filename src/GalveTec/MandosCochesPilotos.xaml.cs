/*
 * Runs a WPF window that shows one grid row for each memory position from 1 to 9 that has both a
 * mando and a coche, along with the piloto and escuderia that the coche references by id. The
 * constructor wires up the Bluetooth connection events and loads the persisted
 * DataModelMandosChoches through DataFileStore. It then builds PositionGrid in a fixed order:
 * clear, columns, header at row 0, data rows from row 1. The columnSpecs list and the switch in
 * CreateCell share column indexes, so they must stay in step. Slider and toggle cells write
 * straight into the model objects and save the whole model on each change, while the highlight and
 * scroll helpers find a row again through FindFreeRow and its full-width background Border.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Bluetooth;
using Localization;
using GalveTec.Common;
using GalveTec.Models;

namespace GalveTec
{
    public partial class MandosCochesPilotos : Window
    {
        #region Variables de Clase
        /// <summary>
        /// Servicio de Bluetooth
        /// </summary>
        public BluetoothConnection BluetoothService => bluetoothLink;

        /// <summary>
        /// Vista de datos
        /// </summary>
        private DataModelMandosChoches dataModel = new DataModelMandosChoches();

        private CameraSettings cameraSettings = new CameraSettings();

        /// <summary>
        /// Gestion de Grid anteriores
        /// </summary>
        private Dictionary<int, Brush> brushCache = new Dictionary<int, Brush>();

        /// <summary>
        /// Configuracion de columnas
        /// </summary>
        private readonly List<ColumnSpec> columnSpecs = new List<ColumnSpec>
            {
                new ColumnSpec { Header = StringTable.CachedString313(), Width = 70, MinWidth = 70, Type = ColumnKind.Number },
                new ColumnSpec { Header = StringTable.CachedString314(), Width = 100, MinWidth = 100, Type = ColumnKind.Combo },
                new ColumnSpec { Header = StringTable.CachedString315(), Width = 70, MinWidth = 70, Type = ColumnKind.Image },
                new ColumnSpec { Header = StringTable.CachedString316(), Width = 150, MinWidth = 150, Type = ColumnKind.Combo },
                new ColumnSpec { Header = StringTable.CachedString317(), Width = 50, MinWidth = 50, Type = ColumnKind.Combo },
                new ColumnSpec { Header = StringTable.CachedString318(), Width = 80, MinWidth = 80, Type = ColumnKind.Slider },
                new ColumnSpec { Header = StringTable.CachedString319(), Width = 80, MinWidth = 80, Type = ColumnKind.Slider },
                new ColumnSpec { Header = StringTable.CachedString320(), Width = 60, MinWidth = 60, Type = ColumnKind.Checkbox },
                new ColumnSpec { Header = StringTable.CachedString321(), Width = 70, MinWidth = 70, Type = ColumnKind.Image },
                new ColumnSpec { Header = StringTable.CachedString322(), Width = 50, MinWidth = 50, Type = ColumnKind.Combo },
                new ColumnSpec { Header = StringTable.CachedString323(), Width = 150, MinWidth = 150, Type = ColumnKind.Combo },
                new ColumnSpec { Header = StringTable.CachedString324(), Width = 70, MinWidth = 70, Type = ColumnKind.Image },
                new ColumnSpec { Header = StringTable.CachedString325(), Width = 150, MinWidth = 150, Type = ColumnKind.Combo },
                new ColumnSpec { Header = StringTable.CachedString326(), Width = 70, MinWidth = 70, Type = ColumnKind.Actions }
            };

        /// <summary>
        /// Iconos gestión
        /// </summary>
        private static BitmapImage mandoIcon;
        /// <summary>
        /// Static, so the loaded icons are shared by every instance of this window rather than held
        /// per window.
        /// </summary>
        private static BitmapImage cocheIcon;
        private static BitmapImage pilotoIcon;

        /// <summary>
        /// Three of the keys are the same strings that CreateCell passes as category labels to the
        /// image and dorsal builders (CachedString88, 83 and 85); each key maps to another string
        /// table entry.
        /// </summary>
        private readonly Dictionary<string, string> headerTranslations = new Dictionary<string, string>()
        {
            { StringTable.CachedString88(), StringTable.CachedString327() },
            { StringTable.CachedString83(), StringTable.CachedString328() },
            { StringTable.CachedString85(), StringTable.CachedString329() },
            { StringTable.CachedString330(), StringTable.CachedString331() }
        };

        /// <summary>
        /// Servicios
        /// </summary>
        private BluetoothConnection bluetoothLink;
        /// <summary>
        /// Assigned only in the constructor; LoadDataModel and SaveDataModel both use it without a
        /// null check.
        /// </summary>
        private DataFileStore dataRepository;

        // Estados

        private bool isRefreshing = false;
        private bool isLoaded = false;
        private int retryCount;
        private bool isSaving = false;
        private TaskCompletionSource<bool> readySignal = null;

        private const int MaxSignalValue = 65000;
        private int velocidadGeneral;
        private int brakeValue;
        private bool lucesGenerales = false;
        private bool isInitialized;
        /// <summary>
        /// Starts at 1400, but ComputeGridWidth overwrites it during BuildGrid with the sum of the
        /// column minimum widths plus 40, which is 1260 for the current specs.
        /// </summary>
        private double gridWidth = 1400;
        #endregion

        #region Implementar inicializar componentes
        /// <summary>
        /// The order of the steps matters: the services must be stored before the events are
        /// attached, and the model must be loaded before BuildGrid reads it.
        /// </summary>
        public MandosCochesPilotos(BluetoothConnection bluetoothService, DataFileStore dataPersistenceService)
        {

            // Inicializar componentes
            InitializeComponent();
            PopupManager.Register(this, CustomPopup);

            // Inicializar Variables mondas y Globales
            bluetoothLink = bluetoothService;
            dataRepository = dataPersistenceService;
            EstadoGlobal.EstadoActual = EstadoAT.MCP_Listado;

            // Eventos de BluetoothService
            bluetoothLink.NotificacionPARE_Update += RunBackgroundWork;
            bluetoothLink.NotificacionPistaPresento += HandleTrackOn;
            bluetoothLink.NotificacionPistaApagado += HandleTrackOff;
            // Attaches the state handler and immediately replays the last known state, if there is
            // one.
            this.SubscribeConnection();

            // Inicializacion
            LoadConfig();
            // The enabled state is a snapshot of IsConnected taken at construction time.
            this.UpdateButtonsEnabled();

            // The grid must start empty, because BuildHeaderRow puts the header at row 0 and data
            // rows are numbered from 1. Those numbers only match RowDefinitions indexes on an
            // empty grid.
            ClearGrid();
            StartupAsync();
            // Must run before BuildGrid, because BuildDataRows and BuildRow query the model's
            // lists, which EnsureCollectionsInitialized makes non-null.
            LoadDataModel();
            BuildGrid();
            // Runs last so it sees the columns BuildGrid added; with no columns it does nothing.
            ScheduleLayoutUpdate();
        }
        #endregion

        #region Metodos Muestran los datos

        /// <summary>
        /// Marks a position's row by changing its background Border to light yellow with a 2px
        /// orange border, keeping the previous background so ResetRowHighlight can restore it.
        /// </summary>
        private void HighlightRow(int posMem)
        {
            try
            {
                int gridRowIndex = this.FindFreeRow(posMem);
                // Only indexes above 0 are used, so the header row 0 is never highlighted.
                if (gridRowIndex > 0)
                {
                    // The row's background Border from AddRowBackground is found by its column 0
                    // and a span equal to the column count. Header cells and data cells keep the
                    // default span of 1, so they don't match.
                    var rowBorder = PositionGrid.Children
                        .OfType<Border>()
                        .FirstOrDefault(b => Grid.GetRow(b) == gridRowIndex && Grid.GetColumn(b) == 0 &&
                                Grid.GetColumnSpan(b) == columnSpecs.Count
                        );
                    if (rowBorder != null)
                    {
                        // The original brush is stored only the first time, so highlighting the
                        // same position twice does not replace it with the yellow brush.
                        if (!brushCache.ContainsKey(posMem))
                        {
                            brushCache[posMem] = rowBorder.Background;
                        }

                        rowBorder.Background = new SolidColorBrush(Colors.LightYellow);
                        rowBorder.BorderThickness = new Thickness(2);
                        rowBorder.BorderBrush = Brushes.Orange;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Undoes HighlightRow, restoring the cached background where there is one and the 1px gray
        /// border set by AddRowBackground.
        /// </summary>
        private void ResetRowHighlight(int posMem)
        {
            try
            {
                int gridRowIndex = this.FindFreeRow(posMem);
                if (gridRowIndex > 0)
                {
                    var rowBorder = PositionGrid.Children
                        .OfType<Border>()
                        .FirstOrDefault(b => Grid.GetRow(b) == gridRowIndex && Grid.GetColumn(b) == 0 &&
                                Grid.GetColumnSpan(b) == columnSpecs.Count
                        );
                    if (rowBorder != null)
                    {
                        // The cache entry is kept after the restore, so a later highlight of the
                        // same position reuses the first stored brush.
                        if (brushCache.ContainsKey(posMem))
                        {
                            rowBorder.Background = brushCache[posMem];
                        }
                        else
                        {
                            // Repeats the formula from AddRowBackground: even grid rows get the
                            // faint tint and odd rows stay transparent, so row 2 is tinted and row
                            // 3 is not.
                            Brush alternateBackground = gridRowIndex % 2 == 0
                                ? new SolidColorBrush(Color.FromArgb(15, 240, 240, 240))
                                : Brushes.Transparent;
                            rowBorder.Background = alternateBackground;
                        }

                        rowBorder.BorderThickness = new Thickness(1);
                        rowBorder.BorderBrush = Brushes.Gray;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void ScrollToRow(int posMem)
        {
            try
            {
                int gridRowIndex = this.FindFreeRow(posMem);
                if (gridRowIndex > 0)
                {
                    double scrollPosition = 0;
                    // Summing rows 0 through gridRowIndex inclusive gives the bottom edge of the
                    // target row. With a 40px header and 75px rows, gridRowIndex 2 gives 40 + 75 +
                    // 75 = 190, and the offset becomes 90, so the row ends 100 pixels below the
                    // top of the view. ActualHeight is 0 until layout has run.
                    for (int i = 0; i <= gridRowIndex; i++)
                    {
                        scrollPosition += PositionGrid.RowDefinitions[i].ActualHeight;
                    }

                    GridScrollViewer.ScrollToVerticalOffset(scrollPosition - 100);
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region Eventos de app

        /// <summary>
        /// Replaying UltimoEstadoConexion right after subscribing lets the status text and light
        /// show the current state without waiting for the next change.
        /// </summary>
        private void SubscribeConnection()
        {
            if (bluetoothLink != null)
            {
                bluetoothLink.ConnectionStateChanged += OnConnectionStateChanged;
                if (bluetoothLink.UltimoEstadoConexion != null)
                {
                    OnConnectionStateChanged(bluetoothLink, bluetoothLink.UltimoEstadoConexion);
                }
            }
        }

        private void OnConnectionStateChanged(object sender, StatusMessageEventArgs e)
        {
            // The connection may raise this event off the UI thread. In that case the same update
            // is queued on the dispatcher instead of touching the controls directly.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                // StatusText is checked for null in case the event arrives before the XAML
                // elements exist.
                if (this.StatusText != null)
                {
                    this.StatusText.Text = e.Texto;
                    this.IndicatorLight.Fill = e.Color;
                }
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (this.StatusText != null)
                    {
                        this.StatusText.Text = e.Texto;
                        this.IndicatorLight.Fill = e.Color;
                    }
                }));
            }
        }

        private void UpdateButtonsEnabled()
        {
            // A null link counts as disconnected, so the three buttons are disabled.
            bool isConnected = bluetoothLink?.IsConnected ?? false;

            // Actualizar estado de botones según conexión
            this.AssignPilotButton.IsEnabled = isConnected;
            this.EditCocheNumberButton.IsEnabled = isConnected;
            this.AssignTeamButton.IsEnabled = isConnected;
        }

        /// <summary>
        /// The refresh button opens the link dialog rather than rebuilding the grid.
        /// </summary>
        private void OnRefreshClicked(object sender, RoutedEventArgs e)
        {
            OpenLinkDialog();
        }

        private void OnCloseClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// These handlers are async void, the form WPF event handlers take. Exceptions thrown after
        /// an await surface on the dispatcher, not to a caller.
        /// </summary>
        private async void OnPareClicked(object sender, RoutedEventArgs e)
        {
            await StartPareVerificationAsync();
        }

        private async void OnMemoClicked(object sender, RoutedEventArgs e)
        {
            await StartMemoAsync();
        }

        private async void OnSyncClicked(object sender, RoutedEventArgs e)
        {
            await ConfirmSyncAsync();
        }

        private async void OnApplyToAllClicked(object sender, RoutedEventArgs e)
        {
            await ApplyToAllCarsAsync();
        }
        #endregion

        #region Métodos de inicializacion

        /// <summary>
        /// Replaces the whole in-memory model. If LoadData throws, or returns null so that
        /// EnsureCollectionsInitialized throws on dataModel.Mandos, the error is shown and a new
        /// instance is used instead.
        /// </summary>
        public void LoadDataModel()
        {
            try
            {
                dataModel = dataRepository.LoadData();
                EnsureCollectionsInitialized();
            }
            catch (Exception ex)
            {
                ShowError(StringTable.CachedString332() + ex.Message, StringTable.CachedString19());
                dataModel = new DataModelMandosChoches();
            }
        }

        /// <summary>
        /// Writes the whole model, not just the changed item. A failed result and an exception are
        /// both reported to the user and logged, with different log prefixes. The in-memory change
        /// is kept either way.
        /// </summary>
        public void SaveDataModel()
        {
            try
            {
                var result = dataRepository.SaveData(dataModel);
                if (result.Success)
                {
                    ReservedHook();
                }
                else
                {
                    ShowError(StringTable.CachedString333() + result.Message, StringTable.CachedString19());
                    LogEntry(StringTable.CachedString334() + result.Message);
                }
            }
            catch (Exception ex)
            {
                ShowError(StringTable.CachedString333() + ex.Message, StringTable.CachedString19());
                LogEntry(StringTable.CachedString335() + ex.Message);
            }
        }

        /// <summary>
        /// Replaces null lists with empty ones so the FirstOrDefault lookups in BuildDataRows and
        /// BuildRow can run on any loaded model.
        /// </summary>
        private void EnsureCollectionsInitialized()
        {
            if (dataModel.Mandos == null)
                dataModel.Mandos = new List<Mando>();

            if (dataModel.Coches == null)
                dataModel.Coches = new List<Coche>();

            if (dataModel.Pilotos == null)
                dataModel.Pilotos = new List<Piloto>();

            if (dataModel.Escuderias == null)
                dataModel.Escuderias = new List<Escuderia>();
        }
        #endregion

        #region Métodos de actualizacion

        private void ClearGrid()
        {
            // Limpieza 
            this.PositionGrid.Children.Clear();
            this.PositionGrid.RowDefinitions.Clear();
            this.PositionGrid.ColumnDefinitions.Clear();
        }

        /// <summary>
        /// Columns come first so cells have columns to go in. The header must take row 0 before
        /// BuildDataRows adds rows from index 1.
        /// </summary>
        private void BuildGrid()
        {
            this.BuildColumns();
            this.BuildHeaderRow();
            this.ComputeGridWidth();
            this.BuildDataRows();
        }

        /// <summary>
        /// Each ColumnSpec becomes one fixed-pixel column, in list order, which is the index
        /// CreateCell switches on.
        /// </summary>
        private void BuildColumns()
        {
            foreach (var columnConfig in columnSpecs)
            {
                this.PositionGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition
                {
                    Width = new GridLength(columnConfig.Width),
                    MinWidth = columnConfig.MinWidth
                });
            }
        }

        /// <summary>
        /// The 40px header row is row 0; ScrollToRow includes its ActualHeight in every offset.
        /// </summary>
        private void BuildHeaderRow()
        {
            // Crear filas de encabezado
            this.PositionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            for (int i = 0; i < columnSpecs.Count; i++)
            {
                var headerCell = this.CreateHeaderCell(columnSpecs[i].Header);
                Grid.SetColumn(headerCell, i);
                Grid.SetRow(headerCell, 0);
                this.PositionGrid.Children.Add(headerCell);
            }
        }

        private Border CreateHeaderCell(string headerText)
        {
            var headerBorder = new Border
            {
                Background = Brushes.LightBlue,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(5)
            };

            var headerTextBlock = new TextBlock
            {
                Text = headerText,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap
            };

            headerBorder.Child = headerTextBlock;
            return headerBorder;
        }

        /// <summary>
        /// With the current specs, the minimum widths sum to 1220, so gridWidth becomes 1260.
        /// </summary>
        private void ComputeGridWidth()
        {
            gridWidth = this.columnSpecs.Sum(x => x.MinWidth) + 40;
        }

        /// <summary>
        /// Walks memory positions 1 to 9 and builds a row only where both a mando and a coche use
        /// that position. Rows are packed with no gaps: if positions 1 and 3 are complete and 2 has
        /// no coche, they land in grid rows 1 and 2.
        /// </summary>
        private void BuildDataRows()
        {
            int totalRows = 0;

            // Build rows based on available data
            for (int i = 1; i <= 9; i++)
            {
                // If several items share a PosMem, only the first in list order is shown.
                var mando = dataModel.Mandos.FirstOrDefault(m => m.PosMem == i);
                var coche = dataModel.Coches.FirstOrDefault(c => c.PosMem == i);

                if (mando != null && coche != null)
                {
                    BuildRow(i, mando, coche, totalRows + 1);
                    totalRows++;
                }
            }

            // No complete position at all puts the empty message in row 1 instead.
            if (totalRows == 0)
            {
                this.ShowEmptyMessage();
            }
        }

        /// <summary>
        /// rowNumber is the memory position, passed on to the cells, while normalizadoIndice is the
        /// packed grid row. The piloto and escuderia are null when no item has the coche's id.
        /// </summary>
        private void BuildRow(int rowNumber, Mando mando, Coche coche, int normalizadoIndice)
        {
            // The row is appended here, so its index equals normalizadoIndice, since the header
            // and earlier rows already fill the lower indexes.
            PositionGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(75),
                MinHeight = 75
            });

            var piloto = dataModel.Pilotos.FirstOrDefault(p => p.Id == coche.PilotoID);
            var escuderia = dataModel.Escuderias.FirstOrDefault(e => e.Id == coche.EscuderiaID);

            AddRowBackground(normalizadoIndice);
            this.AddRowCells(normalizadoIndice, mando, coche, piloto, escuderia, rowNumber);
        }

        /// <summary>
        /// Adds the full-width Border behind a data row that gives the alternating shading, and
        /// which the highlight helpers later find and restyle.
        /// </summary>
        private void AddRowBackground(int rowIndex)
        {
            // Color base y color alterno tenue para las filas
            Brush rowBackground = rowIndex % 2 == 0
                ? new SolidColorBrush(Color.FromArgb(15, 240, 240, 240)) // #0F = 15/255 opacidad
                : Brushes.Transparent;

            var backgroundBorder = new Border
            {
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(0),
                Background = rowBackground,
                Margin = new Thickness(0)
            };

            Grid.SetRow(backgroundBorder, rowIndex);
            Grid.SetColumn(backgroundBorder, 0);
            // Spanning every column is what lets HighlightRow and ResetRowHighlight tell this
            // Border apart from the cells.
            Grid.SetColumnSpan(backgroundBorder, columnSpecs.Count);
            PositionGrid.Children.Add(backgroundBorder);
        }

        private void AddRowCells(int actualRow, Mando mando, Coche coche, Piloto piloto, Escuderia escuderia, int rowNumber)
        {
            for (int i = 0; i < columnSpecs.Count; i++)
            {
                var element = CreateCell(i, mando, coche, piloto, escuderia, rowNumber);
                if (element != null)
                {
                    Grid.SetColumn(element, i);
                    Grid.SetRow(element, actualRow);
                    // Z-index 1 keeps the cells above the background Border, which has the default
                    // of 0 and was added to the same row first.
                    Panel.SetZIndex(element, 1);
                    PositionGrid.Children.Add(element);
                }
            }
        }

        /// <summary>
        /// The message is a TextBlock, not a Border, so the highlight helpers never treat it as a
        /// row background.
        /// </summary>
        private void ShowEmptyMessage()
        {
            PositionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            var noDataTextBlock = new TextBlock
            {
                Text = StringTable.CachedString336(),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.Gray,
                TextWrapping = TextWrapping.Wrap
            };
            Grid.SetRow(noDataTextBlock, 1);
            Grid.SetColumn(noDataTextBlock, 0);
            Grid.SetColumnSpan(noDataTextBlock, columnSpecs.Count);
            PositionGrid.Children.Add(noDataTextBlock);
        }

        /// <summary>
        /// Actualiza la altura del contenido para mostrar todas las filas
        /// </summary>
        private void ScheduleLayoutUpdate()
        {
            // No columns means BuildGrid has not run, so there is no layout to adjust yet.
            if (PositionGrid.ColumnDefinitions.Count == 0)
            {
                return;
            }

            // Loaded priority defers UpdateGridWidth until queued layout and render work has run,
            // so it acts on measured sizes.
            this.Dispatcher.BeginInvoke(new Action(UpdateGridWidth), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Maps a column index from columnSpecs to its cell. Editable cells get a setter lambda
        /// that writes into the model object; only the speed, brake and lights cells also call
        /// SaveDataModel.
        /// </summary>
        private UIElement CreateCell(int column, Mando mando, Coche coche, Piloto piloto, Escuderia escuderia, int rowNumber)
        {
            UIElement element;
            switch (column)
            {
                case 0:
                    element = BuildMandoTile(mando);
                    break;
                case 1:
                    element = BuildLapTextBlock(column, mando.Nombre, mando, coche, piloto, escuderia, rowNumber);
                    break;
                case 2:
                    element = BuildImageTile(coche.FullPatchFoto, StringTable.CachedString88(), value => coche.FullPatchFoto = value, coche.Id, null, 0);
                    break;
                case 3:
                    element = BuildLapTextBlock(column, coche.Nombre, mando, coche, piloto, escuderia, rowNumber);
                    break;
                case 4:
                    // The dorsal and image setters only change the property; unlike columns 5 to
                    // 7, nothing here saves the model.
                    element = BuildDorsalButton(coche.Dorsal, StringTable.CachedString88(), value => coche.Dorsal = value, coche.Id, coche, null);
                    break;
                case 5:
                    element = BuildSlider(coche.Velocidad, value => { coche.Velocidad = value; SaveDataModel(); }, coche.Id);
                    break;
                case 6:
                    element = BuildSlider(coche.Freno, value => { coche.Freno = value; SaveDataModel(); }, coche.Id);
                    break;
                case 7:
                    element = BuildToggle(coche.Luces, value => { coche.Luces = value; SaveDataModel(); }, coche.Id);
                    break;
                case 8:
                    // With no piloto, the id passed is 0 and the setter does nothing.
                    element = BuildImageTile(piloto?.FotoPath, StringTable.CachedString83(), value => { if (piloto != null) piloto.FotoPath = value; }, piloto?.Id ?? 0, coche, rowNumber);
                    break;
                case 9:
                    element = BuildDorsalButton(piloto?.Dorsal, StringTable.CachedString83(), value => { if (piloto != null) piloto.Dorsal = value; }, piloto?.Id ?? 0, null, piloto);
                    break;
                case 10:
                    element = BuildLapTextBlock(column, piloto?.Nombre ?? StringTable.CachedString337(), mando, coche, piloto, escuderia, rowNumber);
                    break;
                case 11:
                    element = BuildImageTile(escuderia?.LogoPath, StringTable.CachedString85(), value => { if (escuderia != null) escuderia.LogoPath = value; }, escuderia?.Id ?? 0, null, 0);
                    break;
                case 12:
                    element = BuildLapTextBlock(column, escuderia?.Nombre ?? StringTable.CachedString338(), mando, coche, piloto, escuderia, rowNumber);
                    break;
                case 13:
                    element = BuildCocheButton(rowNumber, mando, coche);
                    break;
                default:
                    // Reached only if more column specs exist than cases, such as a fifteenth
                    // entry.
                    element = new TextBlock { Text = StringTable.CachedString339() };
                    break;
            }
            return element;
        }
        #endregion
    }
}
