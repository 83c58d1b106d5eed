/*
 * Shows a modal picker over the image files of one folder, with an optional default image pinned
 * at the top, and returns the chosen path through ImagenSeleccionada with DialogResult true. The
 * constructor fills the shared imagenes collection from disk, inserts the default item at index 0,
 * then highlights the caller's current image. Every highlight goes through
 * SeleccionarImagenPorRuta, which keeps rutaImagenActualSeleccionada, the IsSelected flags and the
 * delete and accept buttons in step. Adding copies a file into the folder, deleting removes it
 * from disk, and after a FotoWindow dialog the folder is reloaded while the default item is kept.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Localization;
using Microsoft.Win32;
using System.Collections.ObjectModel;

namespace GalveTec
{
    /// <summary>
    /// Lógica de interacción para GaleriaFotos.xaml
    /// </summary>
    public partial class GaleriaFotos : Window
    {
        /// <summary>
        /// Backing field for ImagenSeleccionada. It is filled only when a choice is confirmed, and
        /// set to null on cancel.
        /// </summary>
        private string rutaImagenSeleccionada;
        private ObservableCollection<PhotoItem> imagenes;
        /// <summary>
        /// The folder that is scanned on load, copied into by the add button, and rescanned on
        /// reload.
        /// </summary>
        private string rutaDirectorioImagenes;
        /// <summary>
        /// Path of the highlighted item. For the default item this is the marker string that
        /// AgregarImagenPorDefecto stores as its Ruta. After a delete it is null until something is
        /// highlighted again.
        /// </summary>
        private string rutaImagenActualSeleccionada;
        /// <summary>
        /// Path the caller considers current. It is read only once, by
        /// SeleccionarImagenActualEnLista, to preselect an item.
        /// </summary>
        private string rutaImagenActual;
        private string nombreFoto = string.Empty;
        
        public string ImagenSeleccionada
        {
            get { return rutaImagenSeleccionada; }
            private set { rutaImagenSeleccionada = value; }
        }

        public GaleriaFotos(string nombreFoto, string rutaCarpetaFotos, string rutaImagenActual, 
                            string imagenPorDefecto, BitmapImage imagenDefaultCargada)
        {
            // InitializeComponent must run first, because photoList, countText and pathText are
            // used below.
            InitializeComponent();
            
            // Inicializar la colección
            imagenes = new ObservableCollection<PhotoItem>();
            this.rutaDirectorioImagenes = rutaCarpetaFotos;
            this.nombreFoto = nombreFoto;
            this.rutaImagenActual = rutaImagenActual;

            this.Title = nombreFoto;

            // Configurar binding inicial (vacío)
            photoList.ItemsSource = imagenes;

            // Cargar todas las imágenes de la carpeta
            CargarTodasLasImagenesEnSegundoPlano(rutaCarpetaFotos);

            // ✅ Añadir imagen default si existe
            if (imagenDefaultCargada != null)
            {
                // The default is added after the folder scan so that Insert(0) places it ahead of
                // the newest file rather than being pushed down by later Adds.
                AgregarImagenPorDefecto(imagenPorDefecto, imagenDefaultCargada);
            }

            // Configurar información inicial
            countText.Text = $"{imagenes.Count}" + StringTable.CachedString234();
            pathText.Text = StringTable.CachedString235() + this.nombreFoto +
                StringTable.CachedString57() + rutaDirectorioImagenes;

            // Runs last, after countText has counted the default too (3 files plus a default shows
            // 4), so the item being looked for is already in the list.
            SeleccionarImagenActual();
        }
        /// <summary>
        /// Scans the folder on the calling thread and decodes every image fully before returning.
        /// If the folder is missing it is created and the list stays empty.
        /// </summary>
        private void CargarTodasLasImagenesEnSegundoPlano(string rutaCarpeta)
        {
            try
            {
                if (Directory.Exists(rutaCarpeta))
                {
                    // Filtrar solo archivos de imagen
                    string[] extensionesValidas = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tiff" };
                    // ToLower lets ".JPG" match ".jpg". Files are ordered by creation time, newest
                    // first, so a file created today comes before one from last week.
                    var archivosValidos = Directory.GetFiles(rutaCarpeta)
                    .Where(f => extensionesValidas.Contains(Path.GetExtension(f).ToLower()))
                    .OrderByDescending(f => File.GetCreationTime(f)) // Por fecha
                    .ToList();

                    foreach (string rutaArchivo in archivosValidos)
                    {
                        // Each file gets its own try block, so a corrupt or locked image is
                        // skipped silently and the rest still load.
                        try
                        {
                            // ✅ CARGAR TODAS LAS IMÁGENES (sin límite)
                            var bitmap = new BitmapImage();
                            bitmap.BeginInit();
                            // OnLoad reads the whole file during EndInit and then lets the file
                            // go, which is what allows BtnEliminar_Click to delete it later.
                            bitmap.CacheOption = BitmapCacheOption.OnLoad;
                            bitmap.UriSource = new Uri(rutaArchivo);
                            bitmap.EndInit();
                            // Freezing makes the bitmap read-only, so WPF can share it without
                            // tracking changes.
                            bitmap.Freeze();

                            // Crear item y añadir a colección
                            var item = new PhotoItem
                            {
                                Imagen = bitmap,
                                Ruta = rutaArchivo,
                                NombreArchivo = Path.GetFileName(rutaArchivo),
                                Nombre = Path.GetFileName(rutaArchivo),
                                EsPorDefecto = false,
                                IsSelected = false
                            };

                            imagenes.Add(item);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else
                {
                    // Crear directorio si no existe
                    Directory.CreateDirectory(rutaCarpeta);
                }
            }
            catch (Exception ex)
            {
                // Reached when listing or creating the folder fails, not when a single image
                // fails. The list then stays as it was before the scan.
                MessageBox.Show($"Error al acceder a la carpeta de imágenes: {ex.Message}",
                    StringTable.CachedString19(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Builds the pinned default item. Its Ruta is a fixed marker string rather than a file
        /// path, and its display name is the default file's name without extension plus a suffix.
        /// Because of that marker, the selection and delete code can recognise it by path.
        /// </summary>
        private void AgregarImagenPorDefecto(string rutaImagenDefault, BitmapImage imagenDefault)
        {
            var item = new PhotoItem
            {
                Nombre = Path.GetFileNameWithoutExtension(rutaImagenDefault) + StringTable.CachedString241(),
                Imagen = imagenDefault,
                EsPorDefecto = true,
                IsSelected = false,
                Ruta = StringTable.CachedString242(),
                NombreArchivo = rutaImagenDefault
            };

            // Añadir al inicio
            imagenes.Insert(0, item);
        }
        /// <summary>
        /// Overload used for reloading. It rebuilds the list from rutaDirectorioImagenes while
        /// keeping the existing default item object. It has no Directory.Exists check, so a missing
        /// folder throws into the catch below, and the list has already been cleared by then.
        /// </summary>
        private void CargarTodasLasImagenesEnSegundoPlano()
        {
            try
            {
                // The default is captured before Clear, because it does not come from disk and
                // could not be rebuilt here.
                var itemDefault = imagenes.FirstOrDefault(i => i.EsPorDefecto);

                // ✅ Limpiar colección
                imagenes.Clear();

                // Filtrar solo archivos de imagen
                string[] extensionesValidas = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tiff" };
                var archivosValidos = Directory.GetFiles(rutaDirectorioImagenes)
                   .Where(f => extensionesValidas.Contains(Path.GetExtension(f).ToLower()))
                   .OrderByDescending(f => File.GetCreationTime(f))
                   .ToList();

                // * CARGA TODAS LAS IMÁGENES
                foreach (string rutaArchivo in archivosValidos)
                {
                    try
                    {
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.UriSource = new Uri(rutaArchivo);
                        bitmap.EndInit();
                        bitmap.Freeze();

                        //Crear item y añadir
                        var item = new PhotoItem
                        {
                            Imagen = bitmap,
                            Ruta = rutaArchivo,
                            NombreArchivo = Path.GetFileName(rutaArchivo),
                            Nombre = Path.GetFileName(rutaArchivo),
                            EsPorDefecto = false,
                            IsSelected = false
                        };

                        imagenes.Add(item);

                    }
                    catch (Exception)
                    {
                    }
                }

                // The saved default goes back to index 0, so after a reload it still leads the
                // list.
                if (itemDefault != null)
                {
                    imagenes.Insert(0, itemDefault);
                }

                // The rebuilt items all start with IsSelected false, so no item is highlighted
                // visually until the caller selects one.
                photoList.ItemsSource = imagenes;
                countText.Text = $"{imagenes.Count}" + StringTable.CachedString234();
                pathText.Text = StringTable.CachedString235() + nombreFoto +
                    StringTable.CachedString57() + rutaDirectorioImagenes;
                // The accept button follows the remembered path even though no item is
                // highlighted, so Accept can still return the path chosen before the reload.
                acceptButton.IsEnabled = !string.IsNullOrEmpty(rutaImagenActualSeleccionada);
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringTable.CachedString243() + ex.Message,
                    StringTable.CachedString19(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Does nothing when the caller passed no current image, so the window opens with nothing
        /// selected and both buttons in their XAML state.
        /// </summary>
        private void SeleccionarImagenActual()
        {
            if (string.IsNullOrEmpty(rutaImagenActual)) return;

            // ✅ Usar Dispatcher directamente (sin dispatcher local)
            this.Dispatcher.Invoke(() => {
                SeleccionarImagenActualEnLista();
            });
        }

        /// <summary>
        /// Busca en la lista la imagen actual y la selecciona
        /// </summary>
        private void SeleccionarImagenActualEnLista()
        {
            PhotoItem itemActual = null;
            // A current path equal to the default marker selects the pinned default item.
            if (rutaImagenActual == StringTable.CachedString242())
            {
                itemActual = imagenes.FirstOrDefault(i => i.EsPorDefecto);
            }
            else if (File.Exists(rutaImagenActual))
            {
                // Any other value must exist on disk and match a file item's Ruta exactly,
                // compared case-sensitively. If it doesn't, nothing is preselected.
                itemActual = imagenes.FirstOrDefault(i => !i.EsPorDefecto && i.Ruta == rutaImagenActual);
            }

            if (itemActual != null)
            {
                // Routing through SeleccionarImagenPorRuta keeps the flags, buttons and scroll
                // position consistent with a mouse selection.
                SeleccionarImagenPorRuta(itemActual.Ruta);
            }
        }

        /// <summary>
        /// Selecciona una imagen en la lista por su ruta
        /// </summary>
        /// <param name="ruta">Ruta de la imagen a seleccionar</param>
        private void SeleccionarImagenPorRuta(string ruta)
        {
            // Limpiar selección anterior
            foreach (var item in imagenes)
            {
                // Clearing every flag first keeps at most one item highlighted. If the path is
                // then not found, the list ends up with nothing highlighted, but the remembered
                // path and the buttons stay as they were.
                item.IsSelected = false;
            }

            // Buscar y seleccionar la imagen
            var imagenItem = imagenes.FirstOrDefault(item => item.Ruta == ruta);
            if (imagenItem != null)
            {
                imagenItem.IsSelected = true;
                rutaImagenActualSeleccionada = ruta;
                // The default item can be accepted but not deleted. Window_KeyDown also checks
                // this flag before it handles the Delete key.
                deleteButton.IsEnabled = !imagenItem.EsPorDefecto; // No se puede eliminar la imagen por defecto
                acceptButton.IsEnabled = true;
                // Focus lets Enter and Delete reach the window's key handler without another
                // click. ScrollIntoView brings items far down the list into view.
                photoList.Focus();
                photoList.ScrollIntoView(imagenItem);
            }
        }

        /// <summary>
        /// Confirma la selección actual y cierra la ventana
        /// </summary>
        private void Aceptar_Seleccion()
        {
            // Without a highlighted path, a message is shown and the dialog stays open.
            if (!string.IsNullOrEmpty(rutaImagenActualSeleccionada))
            {
                ImagenSeleccionada = rutaImagenActualSeleccionada;
                // The public property is set before DialogResult, so a caller reading
                // ImagenSeleccionada after ShowDialog returns true gets this path.
                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show(StringTable.CachedString244(),
                              StringTable.CachedString109(),
                              MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void BtnAceptarSeleccion_Click(object sender, RoutedEventArgs e)
        {
            Aceptar_Seleccion();
        }

        /// <summary>
        /// Copies a chosen file into the image folder instead of referencing it in place, so every
        /// file item's Ruta points inside rutaDirectorioImagenes.
        /// </summary>
        private void BtnAñadirImagen_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = StringTable.CachedString245();
            openFileDialog.Title = StringTable.CachedString246();
            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    string rutaOrigen = openFileDialog.FileName;
                    string rutaDestino = Path.Combine(rutaDirectorioImagenes, Path.GetFileName(rutaOrigen));

                    int contador = 1;
                    string nombreSinExtension = Path.GetFileNameWithoutExtension(rutaOrigen);
                    string extension = Path.GetExtension(rutaOrigen);

                    // The first free name wins. If "foto.jpg" and "foto_1.jpg" already exist, the
                    // loop tries "foto_1.jpg" and then settles on "foto_2.jpg". Existing files are
                    // never overwritten.
                    while (File.Exists(rutaDestino))
                    {
                        rutaDestino = Path.Combine(rutaDirectorioImagenes, $"{nombreSinExtension}_{contador}{extension}");
                        contador++;
                    }

                    // The copy happens before decoding. If the image then fails to load, the catch
                    // reports the error, but the copied file stays in the folder and will appear
                    // on the next reload.
                    File.Copy(rutaOrigen, rutaDestino);

                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.UriSource = new Uri(rutaDestino);
                    bitmap.EndInit();
                    bitmap.Freeze();

                    // Crear item y añadir a colección
                    var item = new PhotoItem
                    {
                        Imagen = bitmap,
                        Ruta = rutaDestino,
                        NombreArchivo = Path.GetFileName(rutaDestino),
                        Nombre = Path.GetFileName(rutaDestino),
                        EsPorDefecto = false,
                        IsSelected = false
                    };

                    // The new item is appended at the end, not placed by date, until the next full
                    // reload reorders the list.
                    imagenes.Add(item);

                    // Seleccionar la imagen recién añadida
                    SeleccionarImagenPorRuta(rutaDestino);

                    countText.Text = $"{imagenes.Count}" + StringTable.CachedString234();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(StringTable.CachedString248() + ex.Message,
                        StringTable.CachedString19(), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

        }

        /// <summary>
        /// Opens FotoWindow on the same folder. Only a true result with a non-empty RutaImagen
        /// triggers a reload; any other result leaves the list untouched.
        /// </summary>
        private void BtnAbrirCarpeta_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FotoWindow FW = new FotoWindow
                    (rutaDirectorioImagenes);

                FW.Title = StringTable.CachedString249() + nombreFoto;
                var result = FW.ShowDialog();

                // Refrescar imágenes después de método modal
                if (result == true && !string.IsNullOrEmpty(FW.RutaImagen))
                {
                    // The whole folder is rescanned rather than one item being added, because
                    // which files FotoWindow changed is not known here.
                    CargarTodasLasImagenesEnSegundoPlano();

                    // Seleccionar la imagen nueva
                    if (File.Exists(FW.RutaImagen))
                    {
                        // Selecting after the reload finds the new item object by path. Without
                        // the File.Exists check, the highlight would only be cleared.
                        SeleccionarImagenPorRuta(FW.RutaImagen);
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(StringTable.CachedString250() + ex.Message,
                    StringTable.CachedString19(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnEliminar_Click(object sender, RoutedEventArgs e)
        {
            // The default marker path has no file behind it, so it is rejected before any
            // confirmation is shown.
            if (string.IsNullOrEmpty(rutaImagenActualSeleccionada) ||
                rutaImagenActualSeleccionada == StringTable.CachedString242())
                return;

            var imagenActual = imagenes.FirstOrDefault(i => i.Ruta == rutaImagenActualSeleccionada);
            if (imagenActual != null && imagenActual.EsPorDefecto)
            {
                MessageBox.Show(StringTable.CachedString251(),
                              StringTable.CachedString109(),
                              MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Deleting needs an explicit Yes. Any other answer leaves both the file and the list
            // untouched.
            if (MessageBox.Show(StringTable.CachedString252(),
                              StringTable.CachedString253(),
                              MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                try
                {
                    // If the file is already gone from disk, nothing happens: the item stays
                    // listed and no message is shown.
                    if (File.Exists(rutaImagenActualSeleccionada))
                    {
                        File.Delete(rutaImagenActualSeleccionada);

                        // Eliminar de la colección
                        var itemAEliminar = imagenes.FirstOrDefault(
                            item => item.Ruta == rutaImagenActualSeleccionada);
                        if (itemAEliminar != null)
                        {
                            imagenes.Remove(itemAEliminar);
                        }

                        // The selection is reset before a new one is picked, so if the list has
                        // become empty, both buttons stay disabled.
                        rutaImagenActualSeleccionada = null;
                        deleteButton.IsEnabled = false;
                        acceptButton.IsEnabled = false;

                        // Actualizar contador
                        countText.Text = $"{imagenes.Count}" + StringTable.CachedString234();

                        // After a delete the first file item, which is the newest after a load,
                        // gets the highlight. The default is the fallback only when no files
                        // remain.
                        var primeraImagen = imagenes.FirstOrDefault(i => !i.EsPorDefecto);

                        // Se selecciona otra imagen de la lista
                        if (primeraImagen != null)
                        {
                            SeleccionarImagenPorRuta(primeraImagen.Ruta);
                        }
                        else
                        {
                            var imagenPorDefecto =
                                imagenes.FirstOrDefault(i => i.EsPorDefecto);
                            if (imagenPorDefecto != null)
                            {
                                SeleccionarImagenPorRuta(imagenPorDefecto.Ruta);
                            }
                        }

                        MessageBox.Show(StringTable.CachedString254(),
                                      StringTable.CachedString255(), 
                                      MessageBoxButton.OK, MessageBoxImage.Information);

                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(StringTable.CachedString256() + ex.Message,
                        StringTable.CachedString19(), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling clears the result, so a caller never sees a stale path from an earlier
            // selection.
            ImagenSeleccionada = null;
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Each list entry's Border carries its PhotoItem as DataContext, which is how a click is
        /// mapped back to the item.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border border)
            {
                var itemSeleccionado = border.DataContext as PhotoItem;
                if (itemSeleccionado != null)
                {
                    // ✅ Doble click directo = Selección + Aceptar inmediato
                    if (e.ClickCount == 2)
                    {
                        // A double click confirms the clicked item directly, whatever was
                        // highlighted before, and does not go through Aceptar_Seleccion.
                        rutaImagenActualSeleccionada = itemSeleccionado.Ruta;
                        ImagenSeleccionada = itemSeleccionado.Ruta;
                        DialogResult = true;
                        Close();
                        return;
                    }
                    // ✅ Click simple = Solo seleccionar visualmente
                    else if (e.ClickCount == 1)
                    {
                        // The first press of a double click arrives with ClickCount 1, so the item
                        // is already highlighted when the second press confirms it.
                        SeleccionarImagenPorRuta(itemSeleccionado.Ruta);
                    }
                }
            }
        }

        /// <summary>
        /// Keyboard shortcuts mirror the buttons. Enter accepts, Delete deletes only while the
        /// delete button is enabled, and Escape cancels. Other keys pass through unhandled.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    Aceptar_Seleccion();
                    e.Handled = true;
                    break;
                case Key.Delete:
                    if (deleteButton.IsEnabled)
                    {
                        BtnEliminar_Click(deleteButton, new RoutedEventArgs());
                        e.Handled = true;
                    }
                    break;
                case Key.Escape:
                    BtnCancelar_Click(cancelButton, new RoutedEventArgs());
                    e.Handled = true;
                    break;
            }
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// One entry in the list. Ruta identifies the item: for files it is the full path, and for
        /// the default item it is the marker string. Selection, deletion and lookups all compare
        /// this value.
        /// </summary>
        public class PhotoItem : INotifyPropertyChanged
        {
            private bool isSelected;
            private BitmapImage imagen;
            private string ruta = string.Empty;
            private string nombreArchivo = string.Empty;
            private string nombre = string.Empty;
            private bool esPorDefecto;

            public BitmapImage Imagen
            {
                get { return imagen; }
                set { imagen = value; }
            }

            public string Ruta
            {
                get { return ruta; }
                set { ruta = value; }
            }

            public bool EsPorDefecto
            {
                get { return esPorDefecto; }
                set { esPorDefecto = value; }
            }

            public string NombreArchivo
            {
                get { return nombreArchivo; }
                set { nombreArchivo = value; }
            }
            public string Nombre
            {
                get { return nombre; }
                set { nombre = value; }
            }
            /// <summary>
            /// Only IsSelected raises PropertyChanged, so changing it updates the highlight of an
            /// item that is already bound. Changes to the other properties after binding are not
            /// reflected in the view.
            /// </summary>
            public bool IsSelected
            {
                get { return isSelected; }
                set
                {
                    isSelected = value;
                    OnPropertyChanged(StringTable.gio());
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
