/*
 * A dialog that takes a photo from a selected camera and returns its file path. On Loaded it sets
 * up the frame timer, lists the cameras, hooks resizing and starts the selected camera off the UI
 * thread. The user can toggle the preview or switch cameras, and each switch is saved as the
 * preferred index. Each capture crops the centred square of the latest frame and saves it as a
 * timestamped JPEG in the folder passed to the constructor. Confirm returns the last photo through
 * RutaImagen and DialogResult true, while cancel deletes every photo taken in the session.
 * videoCapture, _ImagenActual and vistaCamara are shared with the other parts of the class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using OpenCvSharp;
using GalveTec.Common;
using Bluetooth;

namespace GalveTec
{
    public partial class FotoWindow : System.Windows.Window
    {
        private int _CameraWidth;
        private int _CameraHeight;
        /// <summary>
        /// Set only on confirm, to the last saved photo path; it is null after cancel. Read it
        /// after the dialog closes.
        /// </summary>
        public string RutaImagen { get; private set; } = null;
        private VideoCapture videoCapture = null;
        /// <summary>
        /// Guards only the swap of videoCapture in BInicializarCamara.
        /// </summary>
        private readonly object _captureLock = new object();
        /// <summary>
        /// The latest frame, owned by the window. It starts as an empty Mat, so BTomarFoto refuses
        /// to save before the first frame arrives.
        /// </summary>
        private Mat _ImagenActual;
        private Mat _FotoAguardar = null;
        private DispatcherTimer timer;
        private bool vistaCamara = false;
        private List<CameraInfo> _aCamaras = new List<CameraInfo>();
        private CameraInfo _cActualCam = null;
        private string _RutaGuardarFoto;
        private List<string> _aPhotos = new List<string>();
        private string _RutaUltimaFoto;
        private string _RutaConfigGalveTec;
        /// <summary>
        /// This initial value is replaced by the frame's shorter side on each viewport update.
        /// </summary>
        private int _SquareSideMinLength = 350;
        /// <summary>
        /// True once the first frame after a start has placed the overlay; cleared on stop.
        /// </summary>
        private bool _bCamAvailable;

        public FotoWindow(string RutaCarpetaHolding)
        {
            InitializeComponent();
            _RutaGuardarFoto = RutaCarpetaHolding;
            _RutaConfigGalveTec = VarGlobal.FullPatchGalveTecConfig;
            _ImagenActual = new OpenCvSharp.Mat();
            // ConfigTimer replaces this instance during Loaded.
            timer = new DispatcherTimer();
            Loaded += RegistroWindow_Loaded;
        }

        private void RegistroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ConfigTimer();
            bListarCamarasDisponibles();
            bGestionEventos_LoadWin();
            bActualizarContador();
            // Only start camera if available
            if (_cActualCam != null && _cActualCam.IsAvailable)
            {
                // The discard marks the start task as not awaited; its outcome is reported through
                // the progress text.
                _ = Task.Run(BIniciarCamara);
            }

            bActualizarUI();
        }
        
        private void bGestionEventos_LoadWin()
        {

            // Handle window resize
            viewportContainer.SizeChanged += ViewportContainer_SizeChanged;
            UpdateCameraViewport();

        }

        /// <summary>
        /// Called from BIniciarCamara on a pool thread. Opens the selected index, requests 640x480
        /// and starts the frame timer. On any failure it shows a message box and returns false.
        /// </summary>
        private bool BInicializarCamara()
        {
            try
            {

                if (_cActualCam == null || !_cActualCam.IsAvailable)
                {
                    MessageBox.Show("Camera not available");
                    return false;
                }


                // A fresh capture replaces any earlier one, which is disposed first.
                lock (_captureLock)
                {
                    videoCapture?.Dispose();
                    videoCapture = new OpenCvSharp.VideoCapture(_cActualCam.Index, OpenCvSharp.VideoCaptureAPIs.ANY);
                }
                
                if (!videoCapture.IsOpened())
                {
                    MessageBox.Show("Error opening camera");
                    return false;
                }

                // Configurar resolución
                videoCapture.Set(OpenCvSharp.VideoCaptureProperties.FrameWidth, 640);
                videoCapture.Set(OpenCvSharp.VideoCaptureProperties.FrameHeight, 480);

                // Iniciar timer cuando el video esté listo
                timer?.Start();
                return true;

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error configurando camara: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Stops the timer before releasing the capture so no tick reads from it during teardown.
        /// Errors are swallowed and the field is nulled, so repeated calls do nothing further.
        /// </summary>
        private void DetenerVistaCamara()
        {
            timer?.Stop();
            _bCamAvailable = false;
            if (videoCapture != null)
            {
                try
                {
                    videoCapture.Release();
                }
                catch (Exception) { }
                finally
                {
                    try { videoCapture.Dispose(); } catch { }
                    videoCapture = null;
                }
            }
            // _ImagenActual is kept; only the displayed image is cleared.
            liveImage.Source = null;
        }

        private void ToggleFotoPrevia(object sender, RoutedEventArgs e)
        {
            if (vistaCamara)
            {
                // Detener previsualización
                DetenerVistaCamara();
                vistaCamara = false;
                startButton.Content = "Vista Previa | Paused";
                startButton.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 39, 174, 96));
                captureButton.IsEnabled = false;
                progressBar.Visibility = Visibility.Collapsed;
                progressText.Text = "Vista Previa Pausada.";
            }
            else
            {
                // vistaCamara becomes true only later in IniciarVistaCamara, so the bActualizarUI
                // call below still shows the stopped state.
                _ = Task.Run(BIniciarCamara);
            }
            bActualizarUI();
        }

        private void BOnCameraChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cameraComboBox.SelectedItem is CameraInfo selectedCamera)
            {
                _cActualCam = selectedCamera;

                // Guardar selección como preferencia
                AppSettings configuracion = AppSettings.LoadFromFile(_RutaConfigGalveTec);
                // Unlike the camera listing, a null load is not replaced by defaults here, so the
                // preference is then not saved.
                if (configuracion != null)
                {
                    configuracion.SelectedCameraIndex = selectedCamera.Index;
                    configuracion.SaveToFile(_RutaConfigGalveTec);
                }

                // Stop current preview if running
                if (vistaCamara)
                {
                    // The old device is released before BIniciarCamara opens the new index.
                    DetenerVistaCamara();
                    vistaCamara = false;
                }

                // Start new camera only if it's available
                if (selectedCamera.IsAvailable)
                {
                    _ = Task.Run(BIniciarCamara);
                    return;
                }

                // Show error state
                Dispatcher.Invoke(MostrarCamaraNoDisponible);
            }
        }
                
        /// <summary>
        /// Crops the centred square of the latest frame and saves it as a JPEG in the holding
        /// folder. It then adds the path to the session history and shows the photo in the snapshot
        /// panel.
        /// </summary>
        private void BTomarFoto(object sender, RoutedEventArgs e)
        {
            if (_cActualCam == null)
            {
                MessageBox.Show("Selecciona una cámara disponible en el dropdown", "Atención", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (_ImagenActual == null || _ImagenActual.Empty())
            {
                MessageBox.Show("Prueba de nuevo. No se capturó imagen por cámara", "Atención", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }


            Mat _ImagenRecortada = null;
            try
            {
                // Capture frame
                _FotoAguardar = _ImagenActual.Clone();

                // Get original frame dimensions
                int originalWidth = _ImagenActual.Width;
                int originalHeight = _ImagenActual.Height;

                // Calculate square region from center (1:1 aspect ratio)
                int squareSideMinLength = Math.Min(originalWidth, originalHeight);
                int squareLeft = (originalWidth - squareSideMinLength) / 2;
                // Example: a 640x480 frame gives side 480, left 80 and top 0, so the crop is
                // Rect(80, 0, 480, 480).
                int squareTop = (originalHeight - squareSideMinLength) / 2;

                // Ensure we don't go out of bounds
                squareLeft = Math.Max(0, Math.Min(squareLeft, originalWidth - squareSideMinLength));
                squareTop = Math.Max(0, Math.Min(squareTop, originalHeight - squareSideMinLength));

                // This Mat is a view into _FotoAguardar's pixels, not a copy; the finally block
                // disposes the view before its parent.
                _ImagenRecortada = new Mat(_FotoAguardar, new OpenCvSharp.Rect(squareLeft, squareTop, squareSideMinLength, squareSideMinLength));

                if (!Directory.Exists(_RutaGuardarFoto))
                {
                    Directory.CreateDirectory(_RutaGuardarFoto);
                }

                // Save image
                string nombreArchivo = $"Foto_Holding_{DateTime.Now:yyyyMMdd_HHmmss}.jpg";
                string rutaArchivo = Path.Combine(_RutaGuardarFoto, nombreArchivo);

                // ImWrite picks the output format from the .jpg extension.
                OpenCvSharp.Cv2.ImWrite(rutaArchivo, _ImagenRecortada);

                // Update history
                _aPhotos.Add(rutaArchivo);
                _RutaUltimaFoto = rutaArchivo;


                // Display in image column
                BitmapImage bitmap = BMatToBitmapImage(_ImagenRecortada);
                // If conversion fails, the file is still saved and listed, but the snapshot panel
                // and confirm button are left as they were.
                if (bitmap != null)
                {
                    snapshotImage.Source = bitmap;
                    snapshotStatusText.Text = $"Último foto: {_aPhotos.Count}";
                    confirmButton.IsEnabled = true;
                }

                // Update counter
                bActualizarContador();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error taking photo: " + ex.Message,
                                "Atención",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
            finally
            {
                // Runs after success or failure, so neither Mat outlives the capture.
                _ImagenRecortada?.Dispose();
                _FotoAguardar?.Dispose();
                _FotoAguardar = null;
            }
        }

        /// <summary>
        /// Confirm returns only the most recent photo; earlier photos from the session stay on
        /// disk.
        /// </summary>
        private void BConfirmarFoto(object sender, RoutedEventArgs e)
        {
            if (_aPhotos.Count > 0 && !string.IsNullOrEmpty(_RutaUltimaFoto))
            {
                RutaImagen = _RutaUltimaFoto;
                DetenerVistaCamara();
                // DialogResult can be set only on a window opened with ShowDialog.
                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show("No hay foto registrada", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Cancel stops the camera, deletes every photo taken in this session and returns with no
        /// path.
        /// </summary>
        private void BCancelarFoto(object sender, RoutedEventArgs e)
        {
            // Clean up
            DetenerVistaCamara();

            // Delete any photos taken this session if user cancels
            BBorrarFotosTomadas();

            // Set result
            RutaImagen = null;
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// An exception on any file stops the loop, leaving the remaining files on disk and the
        /// list uncleared.
        /// </summary>
        private void BBorrarFotosTomadas()
        {
            try
            {
                // Remove all files taken this session
                foreach (var photoPath in _aPhotos)
                {
                    if (File.Exists(photoPath))
                    {
                        File.Delete(photoPath);
                    }
                }
                _aPhotos.Clear();
            }
            catch (Exception)
            {
                // Silent fail
            }
        }

        /// <summary>
        /// Stops the capture and frees the frames when the window closes, including when it closes
        /// without confirm or cancel.
        /// </summary>
        private void RegistroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DetenerVistaCamara();

            // Clean up
            _FotoAguardar?.Dispose();
            _ImagenActual?.Dispose();
            videoCapture?.Dispose();
        }
    }
}
