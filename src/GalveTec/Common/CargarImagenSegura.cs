using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GalveTec.Common
{
    /// <summary>
    /// Static helper that always yields something to show: an existing file path, a pack URI to a
    /// built-in picture for the type, or a generated grey square.
    /// </summary>
    public static class CargarImagenSegura
    {
        // Mapa de tipos de imágenes a sus archivos por defecto (compartido)
        private static readonly Dictionary<string, string> _mapaImagenesPorDefecto =
            new Dictionary<string, string>
            {
                { "coche", "coche.jpg" },
                { "piloto", "piloto.jpg" },
                { "escuderia", "Escuderia.jpg" },
                { "placeholder", "placeholder.png" },
            };

        /// <summary>
        /// Obtiene la ruta de una imagen, verificando si existe o retornando una ruta para el recurso por defecto
        /// </summary>
        public static string ObtenerRutaORecurso(string rutaImagen, string tipoImagen)
        {
            if (
                !string.IsNullOrWhiteSpace(rutaImagen)
                && File.Exists(rutaImagen)
            )
            {
                return rutaImagen;
            }

            // Retornar ruta desde recursos incrustados
            return ObtenerRutaRecursoPorDefecto(tipoImagen);
        }

        /// <summary>
        /// Always returns the first candidate, a pack URI under Images; the other entries are never
        /// used. A null tipoImagen throws here on ToLower.
        /// </summary>
        private static string ObtenerRutaRecursoPorDefecto(string tipoImagen)
        {
            string tipoNormalizado = tipoImagen.ToLower();
            // Unknown types fall back to the "placeholder" entry, so that key must stay in the
            // map.
            string nombreArchivo = _mapaImagenesPorDefecto.ContainsKey(tipoNormalizado)
                ? _mapaImagenesPorDefecto[tipoNormalizado]
                : _mapaImagenesPorDefecto["placeholder"];

            // Retornar ruta del recurso incrustado (en orden de prioridad)
            // Orden correcto según el proyecto: Images en raíz, Resources como carpeta separada
            return new[]
            {
                $"pack://application:,,,/Images/{nombreArchivo}", // Carpeta Images en la raíz del proyecto
                $"pack://application:,,,/{nombreArchivo}", // En la raíz del proyecto
                $"pack://application:,,,/Resources/Images/{nombreArchivo}", // Alternativa: carpeta Resources
                $"pack://application:,,,/Resources/{nombreArchivo}", // Alternativa: Resources sin subcarpeta
                $"/Images/{nombreArchivo}", // Sin pack://
                $"/Resources/Images/{nombreArchivo}", // Sin pack://
                $"/Resources/{nombreArchivo}", // Sin pack://
                $"Images/{nombreArchivo}", // Relativo: Images en raíz
                $"Resources/Images/{nombreArchivo}", // Relativo sin pack://
                $"Resources/{nombreArchivo}", // Relativo sin pack://
            }[0]; // Usar la primera opción por defecto (Images/ en raíz)
        }

        /// <summary>
        /// Obtiene una ruta URI completa válida para el recurso (sea archivo local o recurso incrustado)
        /// </summary>
        public static string ObtenerRutaORecursoCompleto(
            string rutaImagen,
            string tipoImagen
        )
        {
            // Si la ruta existe y es válida, usarla
            if (
                !string.IsNullOrWhiteSpace(rutaImagen)
                && File.Exists(rutaImagen)
            )
            {
                // Convertir a URI absoluta si es necesario
                try
                {
                    // Si es una ruta de archivo local, convertirla a URI
                    var uri = new Uri(rutaImagen, UriKind.Absolute);
                    // For a relative path that exists, the Absolute constructor throws and the
                    // catch returns the path unchanged.
                    return uri.ToString();
                }
                catch
                {
                    // Si hay error, usar la ruta directamente
                    return rutaImagen;
                }
            }

            // Si no existe o está vacía, retornar ruta del recurso por defecto
            string tipoNormalizado = tipoImagen.ToLower();
            // Same type lookup as ObtenerRutaRecursoPorDefecto; keep both maps in step if the
            // fallback rule changes.
            string nombreArchivo = _mapaImagenesPorDefecto.ContainsKey(tipoNormalizado)
                ? _mapaImagenesPorDefecto[tipoNormalizado]
                : _mapaImagenesPorDefecto["placeholder"];

            // Intentar diferentes formatos de ruta en orden de prioridad
            // Orden correcto según el proyecto: Images en raíz, Resources como carpeta separada
            var rutasPosibles = new[]
            {
                $"pack://application:,,,/Images/{nombreArchivo}", // Carpeta Images en la raíz del proyecto
                $"pack://application:,,,/Resources/Images/{nombreArchivo}", // Alternativa: carpeta Resources
                $"pack://application:,,,/Resources/{nombreArchivo}", // Alternativa: Resources sin subcarpeta
                $"/Images/{nombreArchivo}", // Sin pack://
                $"/Resources/Images/{nombreArchivo}", // Sin pack://
                $"/Resources/{nombreArchivo}", // Sin pack://
                $"Images/{nombreArchivo}", // Relativo: Images en raíz
                $"Resources/Images/{nombreArchivo}", // Relativo sin pack://
                $"Resources/{nombreArchivo}", // Relativo sin pack://
                $"../Images/{nombreArchivo}", // Relativo desde Common
                $"../Resources/Images/{nombreArchivo}", // Relativo desde Common
                $"../Resources/{nombreArchivo}", // Relativo desde Common
            };

            // Retornar la primera ruta válida (preferir pack://)
            foreach (var ruta in rutasPosibles)
            {
                try
                {
                    // Si empieza con pack://, usarla directamente
                    if (ruta.StartsWith("pack://"))
                    {
                        // Verificar que sea una URI válida
                        new Uri(ruta, UriKind.Absolute);
                        return ruta;
                    }
                    // Si empieza con /, usarla directamente (se convertirá cuando se use con BitmapImage)
                    else if (ruta.StartsWith("/"))
                    {
                        return ruta; // Se maneja en ComoBitmapImage
                    }
                    else
                    {
                        // Relative entries get a leading slash so callers treat them as URIs
                        // rather than file paths.
                        return '/' + ruta;
                    }
                }
                catch
                {
                    continue; // Intentar siguiente ruta
                }
            }

            // Si ninguna funciona, retornar la primera con pack://
            return $"pack://application:,,,/Images/{nombreArchivo}";
        }

        /// <summary>
        /// Obtiene una ruta para imagen de piloto (con fallback desde Resources incrustados).
        /// </summary>
        public static string ObtenerRutaOPiloto(string fotoPath)
        {
            return ObtenerRutaORecursoCompleto(fotoPath, "piloto");
        }

        /// <summary>
        /// Obtiene una ruta para imagen de coche (con fallback desde Resources incrustados).
        /// </summary>
        public static string ObtenerRutaOCoche(string fotoPath)
        {
            return ObtenerRutaORecursoCompleto(fotoPath, "coche");
        }

        /// <summary>
        /// Obtiene una ruta para imagen de escudería (con fallback desde Resources incrustados).
        /// </summary>
        public static string ObtenerRutaOEscuderia(string fotoPath)
        {
            return ObtenerRutaORecursoCompleto(fotoPath, "escuderia");
        }

        /// <summary>
        /// Obtiene el nombre del archivo por defecto según el tipo de imagen
        /// </summary>
        public static string ObtenerNombreRecursoPorDefecto(string tipoImagen)
        {
            string tipoNormalizado = tipoImagen.ToLower();
            return _mapaImagenesPorDefecto.ContainsKey(tipoNormalizado)
                ? _mapaImagenesPorDefecto[tipoNormalizado]
                : _mapaImagenesPorDefecto["placeholder"];
        }

        /// <summary>
        /// Carga una imagen en un control Image con fallback a recurso incrustado.
        /// Es segura y no lanza excepciones - siempre carga algo fallback.
        /// </summary>
        public static void EnControl(
            System.Windows.Controls.Image controlImagen,
            string rutaImagen,
            string tipoImagen
        )
        {
            if (controlImagen == null)
                return;

            try
            {
                string rutaFinal = ObtenerRutaORecursoCompleto(rutaImagen, tipoImagen);
                
                // Cargar imagen desde la ruta resultante (puede ser archivo o pack://)
                BitmapImage imagenBitmap;
                
                // The check order matters: URI forms are tested before File.Exists so a
                // "/Images/..." string is not read as a disk path.
                if (rutaFinal.StartsWith("pack://") || rutaFinal.StartsWith("/"))
                {
                    // Es una ruta relativa o de recurso incrustado
                    imagenBitmap = CargarDesdeUri(rutaFinal);
                    if (imagenBitmap == null)
                    {
                        imagenBitmap = CrearPlaceholder();
                    }
                }
                else if (File.Exists(rutaFinal))
                {
                    // Es una ruta de archivo local
                    imagenBitmap = DesdeRuta(rutaFinal);
                    if (imagenBitmap == null)
                    {
                        imagenBitmap = CrearPlaceholder();
                    }
                }
                else
                {
                    // Intentar como URI
                    try
                    {
                        var uri = new Uri(rutaFinal, UriKind.RelativeOrAbsolute);
                        imagenBitmap = CargarDesdeUri(rutaFinal);
                        if (imagenBitmap == null)
                        {
                            imagenBitmap = CrearPlaceholder();
                        }
                    }
                    catch
                    {
                        imagenBitmap = CrearPlaceholder();
                    }
                }

                // Asignar la imagen en el UI thread
                if (controlImagen.Dispatcher.CheckAccess())
                {
                    // Ya estamos en el UI thread
                    controlImagen.Source = imagenBitmap;
                }
                else
                {
                    // Ejecutar en el UI thread
                    controlImagen.Dispatcher.InvokeAsync(
                        () => controlImagen.Source = imagenBitmap,
                        System.Windows.Threading.DispatcherPriority.Background
                    );
                }
            }
            catch (Exception)
            {
                // En caso de cualquier error, cargar el placeholder
                CargarPlaceholderEnControl(controlImagen);
            }
        }

        /// <summary>
        /// Carga una imagen desde una URI y la retorna como BitmapImage
        /// Función mejorada para cargar desde recursos o rutas relativas
        /// </summary>
        private static BitmapImage CargarDesdeUri(string uriString)
        {
            // Returns null instead of throwing so callers can swap in the grey placeholder.
            try
            {
                Uri uri;
                
                // Manejar diferentes formatos de ruta
                if (uriString.StartsWith("pack://") || uriString.StartsWith("file://"))
                {
                    // URI absoluta del tipo pack:// o file://
                    uri = new Uri(uriString, UriKind.Absolute);
                }
                else if (uriString.StartsWith("/"))
                {
                    // Ruta relativa que empieza con /
                    uri = new Uri(uriString, UriKind.Relative);
                }
                else
                {
                    // Intentar como ruta relativa o absoluta
                    try
                    {
                        uri = new Uri(uriString, UriKind.Absolute);
                    }
                    catch
                    {
                        uri = new Uri(uriString, UriKind.Relative);
                    }
                }

                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = uri;
                // OnLoad decodes now, so the bitmap holds no open handle on its source after
                // EndInit.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache; // No reutilizar la caché de imágenes
                bitmapImage.EndInit();

                // Hacer freeze para mejor rendimiento
                if (bitmapImage.CanFreeze)
                {
                    // Freezing lets the bitmap cross to the UI thread, which EnControl relies on
                    // when it assigns from another thread.
                    bitmapImage.Freeze();
                }

                return bitmapImage;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Convierte una ruta de imagen a BitmapImage con fallback a recurso incrustado
        /// </summary>
        public static BitmapImage ComoBitmapImage(
            string rutaImagen,
            string tipoImagen
        )
        {
            try
            {
                string rutaFinal = ObtenerRutaORecursoCompleto(rutaImagen, tipoImagen);
                
                // Si es una URI (pack:// o /), usar directamente
                if (rutaFinal.StartsWith("pack://") || rutaFinal.StartsWith("/"))
                {
                    return CargarDesdeUri(rutaFinal) ?? CrearPlaceholder();
                }
                
                // Si es una ruta de archivo local, cargar desde archivo
                if (File.Exists(rutaFinal))
                {
                    return DesdeRuta(rutaFinal) ?? CrearPlaceholder();
                }
                
                // Si no es ni archivo ni URI válida, intentar cargar como URI
                return CargarDesdeUri(rutaFinal) ?? CrearPlaceholder();
            }
            catch (Exception)
            {
                // En caso de error, retornar placeholder
                return CrearPlaceholder();
            }
        }

        /// <summary>
        /// Convierte una ruta de imagen a ImageSource con fallback a recurso incrustado
        /// </summary>
        public static ImageSource ComoImageSource(
            string rutaImagen,
            string tipoImagen
        )
        {
            return ComoBitmapImage(rutaImagen, tipoImagen);
        }

        /// <summary>
        /// Returns null when the path is empty, missing or unreadable; callers replace null with
        /// the placeholder.
        /// </summary>
        private static BitmapImage DesdeRuta(string rutaImagen)
        {
            try
            {
                if (
                    !string.IsNullOrEmpty(rutaImagen)
                    && File.Exists(rutaImagen)
                )
                {
                    var bitmap = new BitmapImage();
                    // The stream is disposed right after EndInit; this works only because
                    // CacheOption is OnLoad, which reads all bytes first.
                    using (
                        var stream = new FileStream(
                            rutaImagen,
                            FileMode.Open,
                            FileAccess.Read
                        )
                    )
                    {
                        bitmap.BeginInit();
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.StreamSource = stream;
                        bitmap.EndInit();
                    }

                    // Hacer freeze para mejor rendimiento
                    if (bitmap.CanFreeze)
                    {
                        bitmap.Freeze();
                    }

                    return bitmap;
                }
            }
            catch (Exception)
            {
                // Si hay algún error, retornar null
            }

            return null;
        }

        /// <summary>
        /// Builds a 100x100 opaque grey square in memory, so the fallback needs no file or
        /// resource.
        /// </summary>
        private static BitmapImage CrearPlaceholder()
        {
            try
            {
                // Crear una imagen simple de placeholder (gris)
                int width = 100;
                int height = 100;

                var writeableBitmap = new WriteableBitmap(
                    width,
                    height,
                    96,
                    96,
                    System.Windows.Media.PixelFormats.Bgra32,
                    null
                );
                // Bgra32 uses 4 bytes per pixel: 100 * 100 * 4 = 40000 bytes; the stride is 100 *
                // 4 = 400.
                byte[] pixels = new byte[width * height * 4];

                // Llenar con color gris
                for (int i = 0; i < pixels.Length; i += 4)
                {
                    pixels[i] = 200; // B
                    pixels[i + 1] = 200; // G
                    pixels[i + 2] = 200; // R
                    pixels[i + 3] = 255; // A
                }

                writeableBitmap.WritePixels(
                    new System.Windows.Int32Rect(0, 0, width, height),
                    pixels,
                    width * 4,
                    0
                );

                // Convertir WriteableBitmap a BitmapImage
                var bitmapImage = new BitmapImage();
                // The WriteableBitmap is re-encoded as PNG so the method can return a BitmapImage
                // like the other loaders.
                using (var memoryStream = new MemoryStream())
                {
                    var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                    encoder.Frames.Add(
                        System.Windows.Media.Imaging.BitmapFrame.Create(
                            writeableBitmap
                        )
                    );
                    encoder.Save(memoryStream);
                    memoryStream.Seek(0, SeekOrigin.Begin);

                    bitmapImage.BeginInit();
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.StreamSource = memoryStream;
                    bitmapImage.EndInit();
                }

                // Hacer freeze para mejor rendimiento
                if (bitmapImage.CanFreeze)
                {
                    bitmapImage.Freeze();
                }

                return bitmapImage;
            }
            catch (Exception)
            {
                // En caso de error total, retornar BitmapImage vacío
                return new BitmapImage();
            }
        }

        /// <summary>
        /// Used only when EnControl itself throws; any failure here is swallowed so the UI keeps
        /// running without a picture.
        /// </summary>
        private static void CargarPlaceholderEnControl(System.Windows.Controls.Image controlImagen)
        {
            try
            {
                var placeholder = CrearPlaceholder();
                
                // Asignar en UI thread
                if (controlImagen.Dispatcher.CheckAccess())
                {
                    controlImagen.Source = placeholder;
                }
                else
                {
                    controlImagen.Dispatcher.InvokeAsync(
                        () => controlImagen.Source = placeholder,
                        System.Windows.Threading.DispatcherPriority.Background
                    );
                }
            }
            catch
            {
                // Si incluso el placeholder falla, no hacer nada crítico
                // La UI seguirá funcionando sin la imagen
            }
        }
        }
}
