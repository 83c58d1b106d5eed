/*
 * Shows a WPF dialog that lists either drivers or teams from the shared JSON data file, lets the
 * user create, rename, renumber, re-image and delete entries, and returns the chosen entry through
 * IdSeleccionado and NombreSeleccionado. The constructor loads the file into _items as Driver or
 * Team copies, and AplicarFiltro then projects them into sorted, filtered ListItem rows that the
 * list binds to. Each edit changes the object in _items and then calls GuardarDatos, which
 * re-reads the file and replaces only the driver or team list before writing it back. Entries that
 * a car refers to are found by reading the file's car list, and they cannot be deleted. Choosing a
 * row with Enter, a double click or a select button saves the data and closes the window with
 * DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Bluetooth;
using Newtonsoft.Json;
using GalveTec.Common;
using GalveTec.Models;

namespace GalveTec
{
    public partial class PlantillaListado : Window
    {
        #region Propiedades públicas

        /// <summary>
        /// Id of the row the dialog reports as chosen. It is kept in step with the list selection,
        /// so after the window closes with DialogResult true it holds the row that was picked.
        /// </summary>
        public int IdSeleccionado { get; private set; }

        /// <summary>
        /// Name that goes with IdSeleccionado. It is updated together with IdSeleccionado, and also
        /// when the selected entry is renamed in place.
        /// </summary>
        public string NombreSeleccionado { get; private set; } = string.Empty;

        /// <summary>
        /// Column header text for the detail column. It holds the nationality label when showing
        /// drivers and the country label when showing teams.
        /// </summary>
        public string DetalleHeader { get; set; } = string.Empty;

        #endregion
        #region Modelo de presentación

        /// <summary>
        /// Row model bound by the list. AplicarFiltro builds a fresh set of these each time it
        /// runs, so editing a ListItem never changes _items or the file.
        /// </summary>
        private class ListItem
        {
            public int Id { get; set; }
            public string Nombre { get; set; } = string.Empty;
            public string Dorsal { get; set; } = string.Empty;
            public string Detalle { get; set; } = string.Empty;
            public BitmapImage? ImageSource { get; set; }
            /// <summary>
            /// False when a car refers to the entry. Both the delete button and the Delete key read
            /// this flag and show ToolTipEliminar instead of deleting.
            /// </summary>
            public bool BotonEliminarHabilitado { get; set; }
            public string ToolTipEliminar { get; set; } = string.Empty;
            /// <summary>
            /// AplicarFiltro sets this to true for every row.
            /// </summary>
            public bool PuedeEditar { get; set; }
        }

        #endregion
        /// <summary>
        /// The selection kind passed to the constructor. It is compared with
        /// VarGlobal.SeleccionPilotos and VarGlobal.SeleccionEscuderias throughout, and any other
        /// value gives an empty list.
        /// </summary>
        private string _tipoSeleccion = string.Empty;
        /// <summary>
        /// Folder for this kind's images. It stays empty when the kind matches neither lowercase
        /// text, and in that case no folder is created.
        /// </summary>
        private string _directorioImagenes = string.Empty;

        /// <summary>
        /// Maps a key to the resource name of the default image. CargarImagenPorTipoDesdeRuta and
        /// Imagen_MouseDown look up _tipoSeleccion here and fall back to
        /// VarGlobal.RUTA_IMAGEN_PORDEFECTO when it is not a key.
        /// </summary>
        private readonly Dictionary<string, string> _imagenPorDefectoPorDirectorio = new()
        {
            { VarGlobal.DirectorioEscuderias, VarGlobal.NombreRecursoEscuderiaPorDefecto },
            { VarGlobal.DirectorioPilotos, VarGlobal.NombreRecursoPilotoPorDefecto }
        };

        /// <summary>
        /// Working copy of the entries. It holds only Driver objects when showing drivers and only
        /// Team objects when showing teams, and GuardarDatos casts every element to that type.
        /// </summary>
        private List<object> _items = new();
        private int _idSelected;
        private string _nombreSelected = string.Empty;

        /// <summary>
        /// The id passed in becomes IdSeleccionado straight away, even if no entry has it.
        /// AplicarFiltro then selects that row if it exists, or the first row if it does not.
        /// </summary>
        public PlantillaListado(string tipoSeleccion, int idSeleccionado)
        {
            InitializeComponent();
            _tipoSeleccion = tipoSeleccion;
            _idSelected = idSeleccionado;
            IdSeleccionado = idSeleccionado;

            // Set before DataContext is assigned, so the first binding pass already reads the
            // right header.
            DetalleHeader = _tipoSeleccion == VarGlobal.SeleccionPilotos ? Textos.NacionalidadPiloto : Textos.PaisEscuderia;
            DataContext = this;

            // Runs before the first AplicarFiltro, so the image folder exists before any row image
            // is loaded.
            ConfigurarImagenesConfiguracion();
            CargarDatos();

            // Selección inicial
            var selected = _items?.FirstOrDefault(item => ObtenerId(item) == _idSelected);
            // When no entry matches, selected is null and ObtenerNombre returns an empty string.
            _nombreSelected = ObtenerNombre(selected) ?? Textos.CadenaVacia;
            NombreSeleccionado = _nombreSelected;
            AplicarFiltro(Textos.CadenaVacia);
        }

        private void ConfigurarImagenesConfiguracion()
        {
            // The kind is compared in lowercase against the lowercase texts, while the rest of the
            // class compares _tipoSeleccion exactly.
            string minuscula = _tipoSeleccion.ToLower();

            if (minuscula == Textos.PilotosMin)
                _directorioImagenes = Path.Combine(VarGlobal.directorioImagenes, VarGlobal.DirectorioPilotos);
            else if (minuscula == Textos.EscuderiasMin)
                _directorioImagenes = Path.Combine(VarGlobal.directorioImagenes, VarGlobal.DirectorioEscuderias);

            // Creates the folder on first use so image dialogs opened later have a folder to work
            // in.
            if (!string.IsNullOrEmpty(_directorioImagenes) && !Directory.Exists(_directorioImagenes))
                Directory.CreateDirectory(_directorioImagenes);
        }

        /// <summary>
        /// Fills _items from the data file. A missing file, a read or parse error, or a kind that
        /// matches neither branch all leave an empty list. An error is also shown in a message box.
        /// </summary>
        private void CargarDatos()
        {
            try
            {
                if (File.Exists(VarGlobal.FullPatchGalveTecVinculos))
                {
                    string jsonContent = File.ReadAllText(VarGlobal.FullPatchGalveTecVinculos);
                    var dataModel = JsonConvert.DeserializeObject<DataModelMandosChoches>(jsonContent);
                    // Starts a fresh list, so entries from an earlier load are never kept.
                    _items = new List<object>();

                    if (_tipoSeleccion == VarGlobal.SeleccionPilotos && dataModel?.Pilotos != null)
                    {
                        foreach (var piloto in dataModel.Pilotos)
                        {
                            _items.Add(new Driver
                            {
                                Id = piloto.Id,
                                Nombre = piloto.Nombre,
                                Dorsal = piloto.Dorsal,
                                Nacionalidad = piloto.Nacionalidad,
                                FotoPath = piloto.FotoPath
                            });
                        }
                    }
                    else if (_tipoSeleccion == VarGlobal.SeleccionEscuderias && dataModel?.Escuderias != null)
                    {
                        foreach (var escuderia in dataModel.Escuderias)
                        {
                            _items.Add(new Team
                            {
                                Id = escuderia.Id,
                                Nombre = escuderia.Nombre,
                                Pais = escuderia.Pais,
                                LogoPath = escuderia.LogoPath
                            });
                        }
                    }
                }
                else
                {
                    _items = new List<object>();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Textos.ErrorCargarDatos + ex.Message);
                _items = new List<object>();
            }
        }

        /// <summary>
        /// Writes the current _items back to the data file. The file is read again rather than
        /// cached, so the other sections (controllers, cars and the list of the other kind) are
        /// written back exactly as they are now on disk. Any failure, including an
        /// InvalidCastException when _items holds the wrong type, is shown to the user and the file
        /// is left as it was.
        /// </summary>
        private void GuardarDatos()
        {
            try
            {
                DataModelMandosChoches dataModel;

                if (File.Exists(VarGlobal.FullPatchGalveTecVinculos))
                {
                    string jsonContent = File.ReadAllText(VarGlobal.FullPatchGalveTecVinculos);
                    // An empty or "null" JSON document deserializes to null, so a new model is
                    // used instead.
                    dataModel = JsonConvert.DeserializeObject<DataModelMandosChoches>(jsonContent) ?? new DataModelMandosChoches();
                }
                else
                {
                    dataModel = new DataModelMandosChoches();
                }

                // Every list is made non-null before serializing, so the written file always
                // contains all four sections, possibly empty.
                dataModel.Mandos ??= new List<Mando>();
                dataModel.Coches ??= new List<Coche>();
                dataModel.Pilotos ??= new List<Piloto>();
                dataModel.Escuderias ??= new List<Escuderia>();

                // Only the list for the current kind is replaced, and it is rebuilt as new Piloto
                // or Escuderia objects copied field by field from _items.
                if (_tipoSeleccion == VarGlobal.SeleccionPilotos)
                    dataModel.Pilotos = _items.Cast<Driver>().Select(p => new Piloto { Id = p.Id, Nombre = p.Nombre, Dorsal = p.Dorsal, Nacionalidad = p.Nacionalidad, FotoPath = p.FotoPath }).ToList();
                else if (_tipoSeleccion == VarGlobal.SeleccionEscuderias)
                    dataModel.Escuderias = _items.Cast<Team>().Select(e => new Escuderia { Id = e.Id, Nombre = e.Nombre, Pais = e.Pais, LogoPath = e.LogoPath }).ToList();

                string json = JsonConvert.SerializeObject(dataModel, Formatting.Indented);
                // Overwrites the whole file in one call, with indented JSON.
                File.WriteAllText(VarGlobal.FullPatchGalveTecVinculos, json);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Textos.ErrorGuardarDatos + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Reports whether any car in the data file has this driver id. The file is read again on
        /// each call, so it reflects changes written by other windows.
        /// </summary>
        private bool EsPilotoUtilizadoEnCoches(int idPiloto)
        {
            try
            {
                if (File.Exists(VarGlobal.FullPatchGalveTecVinculos))
                {
                    string jsonContent = File.ReadAllText(VarGlobal.FullPatchGalveTecVinculos);
                    var dataModel = JsonConvert.DeserializeObject<DataModelMandosChoches>(jsonContent);
                    if (dataModel?.Coches != null)
                        return dataModel.Coches.Any(c => c.PilotoID == idPiloto);
                }
                // A missing file, or a file without a car list, means no car refers to the driver.
                return false;
            }
            catch (Exception)
            {
                // A read or parse failure counts as "in use", so the delete button stays disabled
                // when the data file cannot be checked.
                return true;
            }
        }

        /// <summary>
        /// Same check as EsPilotoUtilizadoEnCoches, against each car's EscuderiaID. A failure also
        /// returns true here, which blocks deletion.
        /// </summary>
        private bool EsEscuderiaUtilizadaEnCoches(int idEscuderia)
        {
            try
            {
                if (File.Exists(VarGlobal.FullPatchGalveTecVinculos))
                {
                    string jsonContent = File.ReadAllText(VarGlobal.FullPatchGalveTecVinculos);
                    var dataModel = JsonConvert.DeserializeObject<DataModelMandosChoches>(jsonContent);
                    if (dataModel?.Coches != null)
                        return dataModel.Coches.Any(c => c.EscuderiaID == idEscuderia);
                }
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// The name comparison ignores case, so "Alonso" and "alonso" clash. excludeId lets a
        /// rename skip its own entry. With the default of 0, no entry is skipped unless one has id
        /// 0.
        /// </summary>
        private bool NombreYaExisteEnLista(string nombre, int excludeId = 0)
        {
            return _items.Any(item => ObtenerId(item) != excludeId &&
                                    string.Equals(ObtenerNombre(item), nombre, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Appends _1, _2 and so on until the name is free. For example, if "Nuevo" and "Nuevo_1"
        /// both exist, the loop tries "Nuevo", then "Nuevo_1", and returns "Nuevo_2".
        /// </summary>
        private string ObtenerNombreUnico(string nombreBase)
        {
            string nombre = nombreBase;
            int contador = 1;

            while (NombreYaExisteEnLista(nombre))
            {
                nombre = $"{nombreBase}_{contador}";
                contador++;
            }

            return nombre;
        }

        /// <summary>
        /// Returns 0 for null or for any type other than Driver and Team, so a failed lookup and an
        /// entry with id 0 look the same.
        /// </summary>
        private int ObtenerId(object? item)
        {
            if (item is Driver piloto) return piloto.Id;
            if (item is Team escuderia) return escuderia.Id;
            return 0;
        }

        private string ObtenerNombre(object? item)
        {
            if (item is Driver piloto) return piloto.Nombre;
            if (item is Team escuderia) return escuderia.Nombre;
            return string.Empty;
        }

        /// <summary>
        /// Changes only the in-memory object. The caller must call GuardarDatos to write the change
        /// to disk.
        /// </summary>
        private void ActualizarNombre(object item, string nuevoNombre)
        {
            if (item is Driver piloto) piloto.Nombre = nuevoNombre;
            else if (item is Team escuderia) escuderia.Nombre = nuevoNombre;
        }

        /// <summary>
        /// For a Driver this returns the photo path, and for a Team it returns the logo path. Other
        /// objects give an empty string.
        /// </summary>
        private string ObtenerFotoPath(object item)
        {
            if (item is Driver piloto) return piloto.FotoPath;
            if (item is Team escuderia) return escuderia.LogoPath;
            return string.Empty;
        }

        private void ActualizarFotoPath(object item, string nuevaRuta)
        {
            if (item is Driver piloto) piloto.FotoPath = nuevaRuta;
            else if (item is Team escuderia) escuderia.LogoPath = nuevaRuta;
        }

        /// <summary>
        /// Loads a row image, passing CargarImagenSegura the default resource that belongs to tipo.
        /// If anything throws, a drawn placeholder is returned, so every row gets an image.
        /// </summary>
        private BitmapImage CargarImagenPorTipoDesdeRuta(string rutaImagen, string tipo)
        {
            try
            {
                if (_imagenPorDefectoPorDirectorio.ContainsKey(tipo))
                {
                    string imagenPorDefecto = _imagenPorDefectoPorDirectorio[tipo];
                    return CargarImagenSegura.ComoBitmapImage(rutaImagen, imagenPorDefecto);
                }

                return CargarImagenSegura.ComoBitmapImage(rutaImagen, VarGlobal.RUTA_IMAGEN_PORDEFECTO);
            }
            catch
            {
                return ImagenFallbackGenerica();
            }
        }

        /// <summary>
        /// Draws a 70 by 70 light gray square with a dark gray X corner to corner. It renders this
        /// at 96 DPI and returns it as a PNG-backed BitmapImage.
        /// </summary>
        private BitmapImage ImagenFallbackGenerica()
        {
            var drawingVisual = new DrawingVisual();
            using (var dc = drawingVisual.RenderOpen())
            {
                dc.DrawRectangle(Brushes.LightGray, null, new Rect(0, 0, 70, 70));
                var pen = new Pen(Brushes.DarkGray, 2);
                dc.DrawLine(pen, new Point(5, 5), new Point(65, 65));
                dc.DrawLine(pen, new Point(65, 5), new Point(5, 65));
            }

            var renderBitmap = new RenderTargetBitmap(70, 70, 96, 96, PixelFormats.Pbgra32);
            renderBitmap.Render(drawingVisual);

            var bitmapImage = new BitmapImage();
            using (var memoryStream = new MemoryStream())
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
                encoder.Save(memoryStream);
                // Rewinds the stream after encoding, so the decoder reads the PNG from its start.
                memoryStream.Seek(0, SeekOrigin.Begin);

                bitmapImage.BeginInit();
                // OnLoad decodes the whole image during EndInit, which is what allows the memory
                // stream to be disposed when the using block ends.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = memoryStream;
                bitmapImage.EndInit();
            }

            // Freezing makes the bitmap read-only and usable from threads other than the one that
            // created it.
            if (bitmapImage.CanFreeze) bitmapImage.Freeze();
            return bitmapImage;
        }

        /// <summary>
        /// Creates a new entry with a unique default name and default field values. It stores the
        /// entry in the data file, adds it to _items, saves, and selects the new row. The sender
        /// may be null because Ctrl+N calls this directly.
        /// </summary>
        private void BtnNuevo_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing the search box first makes sure the new row is not hidden by the
                // current filter.
                SearchBox.Text = string.Empty;
                string nombreBase = _tipoSeleccion == VarGlobal.SeleccionPilotos ? Textos.PilotoNuevo : Textos.EscuderiaNuevo;
                string nombreMostrado = ObtenerNombreUnico(nombreBase);

                // New ids come from the data file's counters: DataFileStore adds the entry and
                // raises its counter, as every other writer of the file does, so an id is never
                // handed out twice.
                var almacen = new DataFileStore(VarGlobal.FullPatchGalveTecVinculos);
                int nuevoId;
                object nuevoItem;
                if (_tipoSeleccion == VarGlobal.SeleccionPilotos)
                {
                    var piloto = new Piloto { Nombre = nombreMostrado, Dorsal = Textos.CadenaVacia, Nacionalidad = Textos.NacionalidadPorDefecto, FotoPath = Textos.CadenaVacia };
                    almacen.AddPiloto(piloto);
                    // The id is read back from the model after AddPiloto, so the Driver copy in
                    // _items gets the same id as the stored entry.
                    nuevoId = piloto.Id;
                    nuevoItem = new Driver
                    {
                        Id = nuevoId,
                        Nombre = nombreMostrado,
                        Dorsal = Textos.CadenaVacia,
                        Nacionalidad = Textos.NacionalidadPorDefecto,
                        FotoPath = Textos.CadenaVacia
                    };
                }
                else
                {
                    var escuderia = new Escuderia { Nombre = nombreMostrado, Pais = Textos.PaisPorDefecto, LogoPath = Textos.CadenaVacia };
                    almacen.AddEscuderia(escuderia);
                    nuevoId = escuderia.Id;
                    nuevoItem = new Team
                    {
                        Id = nuevoId,
                        Nombre = nombreMostrado,
                        Pais = Textos.PaisPorDefecto,
                        LogoPath = Textos.CadenaVacia
                    };
                }

                _items.Add(nuevoItem);
                // GuardarDatos rewrites the whole driver or team list from _items. For that reason
                // the new item must already be in _items here, or the entry just stored would be
                // dropped from the file.
                GuardarDatos();

                AplicarFiltro(Textos.CadenaVacia);

                // The rows are rebuilt by AplicarFiltro, so the new row is looked up by id in the
                // fresh ItemsSource.
                var nuevoElemento = (ItemsList.ItemsSource as IEnumerable<ListItem>)?.FirstOrDefault(x => x.Id == nuevoId);
                if (nuevoElemento != null)
                {
                    ItemsList.SelectedItem = nuevoElemento;
                    ItemsList.ScrollIntoView(nuevoElemento);
                    IdSeleccionado = nuevoElemento.Id;
                    NombreSeleccionado = nuevoElemento.Nombre;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Textos.ErrorCrearNuevo + ex.Message);
            }
        }

        /// <summary>
        /// Opens the image dialog for this kind's folder. If an image is returned and a row is
        /// selected, that image's path is stored on the matching entry. Without a selection, the
        /// list is only refreshed.
        /// </summary>
        private void BtnAgregarFoto_Click(object sender, RoutedEventArgs e)
        {
            string tipoTexto = _tipoSeleccion == VarGlobal.SeleccionPilotos ? Textos.PilotoMin : Textos.EscuderiaMin;
            var ventanaFoto = new FotoWindow(_directorioImagenes)
            {
                Title = Textos.ConfigurarImagenTextoInicio + tipoTexto
            };

            if (ventanaFoto.ShowDialog() == true && !string.IsNullOrEmpty(ventanaFoto.RutaImagen))
            {
                var elementoSeleccionado = ItemsList.SelectedItem as ListItem;
                if (elementoSeleccionado != null)
                {
                    // The selected row is a ListItem copy, so the real entry is found in _items by
                    // id before being changed.
                    var item = _items.FirstOrDefault(i => ObtenerId(i) == elementoSeleccionado.Id);
                    if (item != null)
                    {
                        if (item is Driver piloto) piloto.FotoPath = ventanaFoto.RutaImagen;
                        else if (item is Team escuderia) escuderia.LogoPath = ventanaFoto.RutaImagen;

                        GuardarDatos();
                        AplicarFiltro(SearchBox.Text);
                    }
                }
                else
                {
                    AplicarFiltro(SearchBox.Text);
                }
            }
        }

        private void BtnSeleccionar_Click(object sender, RoutedEventArgs e)
        {
            SeleccionarElemento();
        }

        /// <summary>
        /// Shared end point of every select action. It saves the data, sets IdSeleccionado and
        /// NombreSeleccionado from the selected row, and closes with DialogResult true. With no
        /// selection it only shows a message and the window stays open.
        /// </summary>
        private void SeleccionarElemento()
        {
            var elementoSeleccionado = ItemsList.SelectedItem as ListItem;
            if (elementoSeleccionado != null)
            {
                IdSeleccionado = elementoSeleccionado.Id;
                NombreSeleccionado = elementoSeleccionado.Nombre;
                // Saves before closing, so any in-memory change is on disk when the caller reads
                // the result.
                GuardarDatos();

                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show(Textos.ErrorSeleccionarUnElemento);
            }
        }

        private void BtnSeleccionarFila_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // The button's Tag carries the row id. A Tag that is not a boxed int throws here.
            int idFila = (int)button!.Tag;

            // Selects the clicked row first, because SeleccionarElemento acts on
            // ItemsList.SelectedItem.
            var item = (ItemsList.ItemsSource as IEnumerable<ListItem>)?.FirstOrDefault(i => i.Id == idFila);
            if (item != null)
            {
                ItemsList.SelectedItem = item;
                SeleccionarElemento();
            }
        }

        private void BtnEliminar_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // The Tag holds the row id, as with the select button on each row.
            int idAEliminar = (int)button!.Tag;

            var item = (ItemsList.ItemsSource as IEnumerable<ListItem>)?.FirstOrDefault(i => i.Id == idAEliminar);
            // Entries used by a car are refused here with their tooltip text; the Delete key path
            // below applies the same check.
            if (item != null && !item.BotonEliminarHabilitado)
            {
                MessageBox.Show(item.ToolTipEliminar, Textos.OperacionNoPermitida, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // An id that is not among the shown rows does nothing. Otherwise the user is asked to
            // confirm before EliminarElemento runs.
            if (item != null)
                MostrarAdvertenciaEditarEnCoche(idAEliminar, item.Nombre);
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Rebuilds every row from _items. It keeps entries whose lowercase name contains the
        /// lowercase search text and sorts them by name. Each row also gets its image and its
        /// delete flag. For example, with "al", "Alonso" is kept and "Sainz" is not. Each row calls
        /// one of the "in use" checks, so the data file is read once per shown row.
        /// </summary>
        private void AplicarFiltro(string textoBusqueda = "")
        {
            // Read before the list is replaced, so the selection can be restored to the row that
            // was selected when the method was called.
            int idSeleccionadoActual = IdSeleccionado;

            var resultado = _items
                .Where(item => string.IsNullOrEmpty(textoBusqueda) ||
                             ObtenerNombre(item).ToLower().Contains(textoBusqueda.ToLower()))
                .OrderBy(item => ObtenerNombre(item))
                .Select(item =>
                {
                    var id = ObtenerId(item);
                    bool esBorrable = true;
                    string tooltip = Textos.TooltipEliminar;

                    if (_tipoSeleccion == VarGlobal.SeleccionPilotos)
                    {
                        var enUso = EsPilotoUtilizadoEnCoches(id);
                        esBorrable = !enUso;
                        if (enUso) tooltip = Textos.AvisoPilotoAsociado;
                    }
                    else if (_tipoSeleccion == VarGlobal.SeleccionEscuderias)
                    {
                        var enUso = EsEscuderiaUtilizadaEnCoches(id);
                        esBorrable = !enUso;
                        if (enUso) tooltip = Textos.AvisoEscuderiaAsociada;
                    }

                    return new ListItem
                    {
                        Id = id,
                        Nombre = ObtenerNombre(item),
                        Dorsal = _tipoSeleccion == VarGlobal.SeleccionPilotos ? ((Driver)item).Dorsal : Textos.CadenaVacia,
                        Detalle = _tipoSeleccion == VarGlobal.SeleccionPilotos ? ((Driver)item).Nacionalidad : ((Team)item).Pais,
                        ImageSource = CargarImagenPorTipoDesdeRuta(ObtenerFotoPath(item), _tipoSeleccion),
                        BotonEliminarHabilitado = esBorrable,
                        ToolTipEliminar = tooltip,
                        PuedeEditar = true
                    };
                }).ToList();

            // Assigning a new ItemsSource replaces the whole list. Any earlier ListItem held by a
            // caller no longer belongs to it.
            ItemsList.ItemsSource = resultado;
            ActualizarContador();

            if (resultado.Any())
            {
                var elementoRetorno = resultado.FirstOrDefault(x => x.Id == idSeleccionadoActual);

                // Queued at Loaded priority, so the list has generated its item containers before
                // ContainerFromItem is asked for the row to focus. When the remembered id is gone,
                // the first row is selected instead.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (elementoRetorno != null)
                    {
                        ItemsList.SelectedItem = elementoRetorno;
                        ItemsList.ScrollIntoView(elementoRetorno);
                        if (ItemsList.ItemContainerGenerator.ContainerFromItem(elementoRetorno) is ListViewItem containerItem)
                            containerItem.Focus();
                        IdSeleccionado = elementoRetorno.Id;
                        NombreSeleccionado = elementoRetorno.Nombre;
                    }
                    else
                    {
                        ItemsList.SelectedItem = resultado.First();
                        IdSeleccionado = resultado.First().Id;
                        NombreSeleccionado = resultado.First().Nombre;
                    }
                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }
            else
            {
                // With no rows shown, the result is cleared to id 0 and an empty name.
                IdSeleccionado = 0;
                NombreSeleccionado = Textos.CadenaVacia;
                ItemsList.SelectedItem = null;
            }
        }

        private void TxtBuscar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The list is filtered only when the box is empty or has at least two characters.
            // Typing a single "a" leaves the previous rows in place until a second character is
            // typed.
            if (string.IsNullOrEmpty(SearchBox.Text) || SearchBox.Text.Length >= 2)
            {
                AplicarFiltro(SearchBox.Text);
            }
        }

        private void BtnLimpiarFiltro_Click(object sender, RoutedEventArgs e)
        {
            // Runs the filter again with the text as it is, including a single character that
            // TxtBuscar_TextChanged skipped.
            AplicarFiltro(SearchBox.Text);
        }

        /// <summary>
        /// Window-level shortcuts. Ctrl+N creates an entry, Ctrl+L clears the search, Escape closes
        /// without setting DialogResult, Delete asks to delete the selected row, and Enter commits
        /// the text box being edited and then chooses the selected row.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.N && Keyboard.Modifiers == ModifierKeys.Control)
            {
                BtnNuevo_Click(null, null!);
                e.Handled = true;
                return;
            }

            if (e.Key == Key.L && Keyboard.Modifiers == ModifierKeys.Control)
            {
                LimpiarBusqueda(null!, null!);
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Escape)
            {
                // Closing this way leaves DialogResult unset, so ShowDialog returns false to the
                // caller.
                BtnCancelar_Click(null!, null!);
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Delete)
            {
                if (ItemsList.SelectedItem is ListItem elementoSeleccionado)
                {
                    // Applies the same "in use" rule as the delete button.
                    if (!elementoSeleccionado.BotonEliminarHabilitado)
                        MessageBox.Show(elementoSeleccionado.ToolTipEliminar, Textos.OperacionNoPermitida, MessageBoxButton.OK, MessageBoxImage.Information);
                    else
                        MostrarAdvertenciaEditarEnCoche(elementoSeleccionado.Id, elementoSeleccionado.Nombre);
                    e.Handled = true;
                }
                return;
            }

            if (e.Key == Key.Enter)
            {
                if (Keyboard.FocusedElement is TextBox textBoxActual)
                {
                    // The LostFocus handlers are called directly to commit the field. Moving focus
                    // afterwards would also raise LostFocus, which repeats the same validation and
                    // save.
                    if (textBoxActual.Name == "tbcNombre")
                        tbcNombre_LostFocus(textBoxActual, null!);
                    else if (textBoxActual.Name == "tbcDorsal")
                        tbcDorsal_LostFocus(textBoxActual, null!);
                    else if (textBoxActual.Name == "tbcPais")
                        tbcPais_LostFocus(textBoxActual, null!);

                    var request = new TraversalRequest(FocusNavigationDirection.Next);
                    textBoxActual.MoveFocus(request);
                }

                // Queued at Background priority, so it runs after the commit and the focus move
                // above. The row is chosen, and the window closed, only after the edit is saved.
                Dispatcher.BeginInvoke(new Action(SeleccionarElemento), System.Windows.Threading.DispatcherPriority.Background);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clears the box and filters explicitly. Focus then returns to the box so typing can
        /// continue.
        /// </summary>
        private void LimpiarBusqueda(object sender, RoutedEventArgs e)
        {
            SearchBox.Clear();
            AplicarFiltro(Textos.CadenaVacia);
            SearchBox.Focus();
        }

        private void ListaItems_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                SeleccionarElemento();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Asks for confirmation with a Yes/No warning whose default button is No. The entry is
        /// deleted only when the user answers Yes.
        /// </summary>
        private void MostrarAdvertenciaEditarEnCoche(int idElemento, string nombreActual)
        {
            string tipoTexto = _tipoSeleccion == VarGlobal.SeleccionPilotos ? Textos.PilotoMin : Textos.EscuderiaMin;
            string mensaje = string.Format(Textos.AdvertenciaEditarEnCoche, tipoTexto.ToLower(), nombreActual);

            var resultado = MessageBox.Show(
                mensaje,
                Textos.RestaurarTitulo + tipoTexto,
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning,
                MessageBoxResult.No);

            if (resultado == MessageBoxResult.Yes)
            {
                EliminarElemento(idElemento);
            }
        }

        private void ActualizarContador()
        {
            // Any exception while updating the title or counter is swallowed, so it does not
            // propagate to AplicarFiltro.
            try
            {
                // Texto del tipo (Pilotos o Escuderias)
                TitleText.Text = _tipoSeleccion;

                // Cantidad total de elementos en la tabla
                int cantidadTotal = _items.Count;

                // Cantidad de items mostrados (filtrados)
                int cantidadFiltrada = (ItemsList.ItemsSource as IEnumerable<ListItem>)?.Count() ?? 0;

                // Actualizar el texto del contador
                CountText.Text = string.Format(Textos.FormatoContador, cantidadTotal, cantidadFiltrada);
            }
            catch
            {
            }
        }

        /// <summary>
        /// A double click on a row image opens the image gallery for that entry. The image's Tag
        /// holds the entry id. Choosing the default option stores an empty path, and any other
        /// choice stores the path that was picked.
        /// </summary>
        private void Imagen_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                var imagen = sender as Image;
                int idElemento = (int)imagen!.Tag;

                var item = _items.FirstOrDefault(i => ObtenerId(i) == idElemento);
                if (item != null)
                {
                    string fotoPath = ObtenerFotoPath(item);

                    // Obtener la ruta "predeterminada" usando la constante adecuada
                    string tipo = _tipoSeleccion;
                    string directorioPorDefecto = _imagenPorDefectoPorDirectorio.ContainsKey(tipo)
                        ? _imagenPorDefectoPorDirectorio[tipo]
                        : VarGlobal.RUTA_IMAGEN_PORDEFECTO;

                    BitmapImage imagenPorDefecto;

                    // An empty path makes CargarImagenSegura return the default image, which the
                    // gallery shows as the default option.
                    imagenPorDefecto = CargarImagenSegura.ComoBitmapImage(
                        Textos.CadenaVacia,
                        directorioPorDefecto);

                    // Determinar texto a mostrar en el panel de ruta
                    string textoRuta = string.IsNullOrEmpty(fotoPath) ? Textos.RutaPorDefecto : fotoPath;

                    // Obtener el nombre del recurso relativo para backup
                    string? rutaPackPorDefecto = CargarImagenSegura.ObtenerNombreRecursoPorDefecto(directorioPorDefecto);

                    var ventanaGaleria = new GaleriaFotos(_tipoSeleccion, _directorioImagenes, textoRuta, rutaPackPorDefecto!, imagenPorDefecto);
                    if (ventanaGaleria.ShowDialog() == true && ventanaGaleria.ImagenSeleccionada != null)
                    {
                        string rutaSeleccionada = ventanaGaleria.ImagenSeleccionada;
                        try
                        {
                            // The default option is stored as an empty path. The row then shows
                            // the default image again through CargarImagenPorTipoDesdeRuta.
                            if (rutaSeleccionada == Textos.RutaPorDefecto)
                                ActualizarFotoPath(item, string.Empty);
                            else
                                ActualizarFotoPath(item, rutaSeleccionada);

                            GuardarDatos();
                            AplicarFiltro(SearchBox.Text);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(Textos.ErrorCargarDatos + ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the entry with this id from _items and saves. It then selects the entry now at
        /// the same position in _items, or the last one when the removed entry was last. For
        /// example, removing index 2 of 3 selects index 1. Positions are those of _items in load
        /// order, not the sorted view.
        /// </summary>
        private void EliminarElemento(int idElemento)
        {
            var item = _items.FirstOrDefault(i => ObtenerId(i) == idElemento);
            if (item != null)
            {
                int indiceOriginal = _items.IndexOf(item);
                _items.Remove(item);
                // Saves before refreshing, so the rows that are rebuilt match the file.
                GuardarDatos();

                if (_items.Count > 0)
                {
                    int indiceSeleccionar = indiceOriginal < _items.Count ? indiceOriginal : _items.Count - 1;
                    var itemParaSeleccionar = _items[indiceSeleccionar];

                    // AplicarFiltro also queues its own deferred selection at Loaded priority,
                    // which runs after the assignments below.
                    AplicarFiltro(SearchBox.Text);
                    var elementoSeleccionado = (ItemsList.ItemsSource as IEnumerable<ListItem>)
                        ?.FirstOrDefault(x => x.Id == ObtenerId(itemParaSeleccionar));

                    if (elementoSeleccionado != null)
                    {
                        ItemsList.SelectedItem = elementoSeleccionado;
                        IdSeleccionado = elementoSeleccionado.Id;
                        NombreSeleccionado = elementoSeleccionado.Nombre;
                    }
                }
                else
                {
                    AplicarFiltro(SearchBox.Text);
                    IdSeleccionado = 0;
                    NombreSeleccionado = Textos.CadenaVacia;
                }
            }
        }

        /// <summary>
        /// Keeps the returned id and name in step with the list. When the selection becomes empty,
        /// the last values are kept.
        /// </summary>
        private void lsvCuadricula_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selItem = ItemsList.SelectedItem as ListItem;
            if (selItem != null)
            {
                IdSeleccionado = selItem.Id;
                NombreSeleccionado = selItem.Nombre;
            }
        }

        private void Item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ItemsList.SelectedItem is ListItem)
            {
                SeleccionarElemento();
                e.Handled = true;
            }
        }

        #region Validaciones de Entrada

        /// <summary>
        /// Limits typed text to 30 characters, or 20 in the country box. For example, 29 existing
        /// characters plus 2 typed gives 31, so the input is rejected. Pasting does not raise this
        /// event.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is not TextBox textBox) return;

            // Límite máximo de caracteres: 30 para nombres, 20 para pais
            int maxLength = 30;
            if (textBox.Name == "tbcPais")
                maxLength = 20;

            if (textBox.Text.Length + e.Text.Length > maxLength)
                e.Handled = true;
        }

        /// <summary>
        /// Builds the text as it would look after the input: it inserts at the caret and removes
        /// the selected characters that follow. The input is rejected unless that text is a whole
        /// number from 0 to 999. For example, "12" plus "3" gives 123 and is allowed, while "123"
        /// plus "4" gives 1234 and is blocked.
        /// </summary>
        private void TextBoxDorsal_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is not TextBox textBox) return;

            if (!int.TryParse(textBox.Text.Insert(textBox.SelectionStart, e.Text)
                                           .Remove(textBox.SelectionStart + e.Text.Length, textBox.SelectionLength), out int numero))
            {
                e.Handled = true;
                return;
            }

            // Rango permitido: 0 a 999
            if (numero < 0 || numero > 999)
                e.Handled = true;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;

            // Enter pasa al siguiente campo
            if (e.Key == Key.Enter)
            {
                var request = new TraversalRequest(FocusNavigationDirection.Next);
                textBox!.MoveFocus(request);
                e.Handled = true;
                return;
            }

            if (textBox!.Name == "tbcNombre" || textBox.Name == "tbcPais")
            {
                return;
            }

            if (textBox.Name == "tbcDorsal")
            {
                // Editing and navigation keys stay allowed in the number box. Characters typed
                // with digit keys are checked again in TextBoxDorsal_PreviewTextInput.
                if (e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Tab || e.Key == Key.Left ||
                   e.Key == Key.Right || e.Key == Key.Home || e.Key == Key.End || e.Key == Key.Escape)
                    return;

                if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
                    return;

                // Copy, paste, cut and select-all are allowed with Ctrl. OnPreviewKeyDown
                // separately checks pasted text for the number box.
                if (e.Key == Key.C || e.Key == Key.V || e.Key == Key.X || e.Key == Key.A)
                {
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                        return;
                }

                // Any other key, such as a letter or the minus key, is blocked in the number box.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Commits a rename for the entry whose id is in the box's Tag. An empty name, or a name
        /// another entry already has (ignoring case), is rejected and the stored name is put back.
        /// For example, renaming id 3 to "alonso" fails when id 5 is "Alonso".
        /// </summary>
        private void tbcNombre_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null) return;

            int id = Convert.ToInt32(textBox.Tag);
            string nombreIntroducido = textBox.Text.Trim();

            if (string.IsNullOrWhiteSpace(nombreIntroducido))
            {
                MessageBox.Show(Textos.NoPuedeEstarVacio, Textos.ErrorTitulo, MessageBoxButton.OK, MessageBoxImage.Error);
                var itemOriginal = _items.FirstOrDefault(i => ObtenerId(i) == id);
                if (itemOriginal != null) textBox.Text = ObtenerNombre(itemOriginal);
                return;
            }

            if (NombreYaExisteEnLista(nombreIntroducido, id))
            {
                string tipoTexto = _tipoSeleccion == VarGlobal.SeleccionPilotos ? Textos.PilotoMin : Textos.EscuderiaMin;
                MessageBox.Show($"Ya existe un {tipoTexto} con el nombre '{nombreIntroducido}'. Por favor, elige otro nombre.",
                                Textos.ErrorTitulo, MessageBoxButton.OK, MessageBoxImage.Warning);

                var itemOriginal = _items.FirstOrDefault(i => ObtenerId(i) == id);
                if (itemOriginal != null) textBox.Text = ObtenerNombre(itemOriginal);
                return;
            }

            var item = _items.FirstOrDefault(i => ObtenerId(i) == id);
            if (item != null)
            {
                ActualizarNombre(item, nombreIntroducido);
                GuardarDatos();

                // Keeps the returned name correct when the renamed entry is the selected one.
                if (id == IdSeleccionado)
                    NombreSeleccionado = nombreIntroducido;
            }
        }

        /// <summary>
        /// Normalizes and saves a driver's number. Blank or non-numeric text becomes empty, a
        /// negative number becomes NumeroPorDefecto, and a value above 999 becomes DorsalMaximo999.
        /// The normalized text is written back to the box.
        /// </summary>
        private void tbcDorsal_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is not TextBox textBox || _tipoSeleccion != VarGlobal.SeleccionPilotos) return;

            int id = Convert.ToInt32(textBox.Tag);
            string dorsalIntroducido = textBox.Text.Trim();

            if (string.IsNullOrEmpty(dorsalIntroducido))
            {
                dorsalIntroducido = Textos.CadenaVacia;
            }
            else
            {
                if (int.TryParse(dorsalIntroducido, out int numero))
                {
                    if (numero < 0) dorsalIntroducido = Textos.NumeroPorDefecto;
                    else if (numero > 999) dorsalIntroducido = Textos.DorsalMaximo999;
                }
                else
                {
                    dorsalIntroducido = Textos.CadenaVacia;
                }
            }

            // The "as Driver" cast gives null for a Team, in which case nothing is saved.
            var item = _items.FirstOrDefault(i => ObtenerId(i) == id) as Driver;
            if (item != null)
            {
                item.Dorsal = dorsalIntroducido;
                GuardarDatos();
                textBox.Text = dorsalIntroducido;
            }
        }

        /// <summary>
        /// Saves the nationality for drivers or the country for teams. Blank text is refused with a
        /// message, and the stored value is put back into the box.
        /// </summary>
        private void tbcPais_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is not TextBox textBox) return;

            int id = Convert.ToInt32(textBox.Tag);
            string paisIntroducido = textBox.Text.Trim();

            if (string.IsNullOrWhiteSpace(paisIntroducido))
            {
                string tipoTexto = _tipoSeleccion == VarGlobal.SeleccionPilotos ? Textos.NacionalidadPiloto : Textos.PaisEscuderia;
                MessageBox.Show($"El campo País es obligatorio para {tipoTexto}. Por favor, introdúzcalo.", Textos.ErrorTitulo, MessageBoxButton.OK, MessageBoxImage.Error);

                var item = _items.FirstOrDefault(i => ObtenerId(i) == id);
                if (item != null)
                {
                    if (_tipoSeleccion == VarGlobal.SeleccionPilotos)
                        textBox.Text = ((Driver)item).Nacionalidad;
                    else
                        textBox.Text = ((Team)item).Pais;
                }
                return;
            }

            var itemParaGuardar = _items.FirstOrDefault(i => ObtenerId(i) == id);
            if (itemParaGuardar != null)
            {
                if (_tipoSeleccion == VarGlobal.SeleccionPilotos)
                    ((Driver)itemParaGuardar).Nacionalidad = paisIntroducido;
                else
                    ((Team)itemParaGuardar).Pais = paisIntroducido;

                GuardarDatos();
            }
        }

        /// <summary>
        /// Checks Ctrl+V into the number box before the text box handles it. Clipboard text that is
        /// a whole number from 0 to 999 is let through. Anything else is blocked with a warning.
        /// Keys that do not match are passed to the base handler.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.V && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                var focusedElement = Keyboard.FocusedElement;
                if (focusedElement is TextBox textBox)
                {
                    if (textBox.Name == "tbcDorsal" && Clipboard.ContainsText())
                    {
                        string clipboardText = Clipboard.GetText();
                        if (int.TryParse(clipboardText, out int numero))
                        {
                            if (numero >= 0 && numero <= 999)
                            {
                                // An accepted paste returns here without calling the base handler.
                                // The text box still performs the paste.
                                return;
                            }
                        }

                        e.Handled = true;
                        MessageBox.Show(Textos.ErrorRangoDorsal,
                                       Textos.ErrorEntradaTitulo,
                                       MessageBoxButton.OK,
                                       MessageBoxImage.Warning);
                        return;
                    }
                }
            }

            base.OnPreviewKeyDown(e);
        }

        #endregion
    }

}
