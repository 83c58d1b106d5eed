/*
 * Shows live camera frames and manages the camera list for the photo window. ConfigTimer wires a
 * DispatcherTimer to UpdateCameraFrame, which pulls one frame per tick into _ImagenActual and
 * shows it as a frozen BitmapImage. bListarCamarasDisponibles probes device indices, fills the
 * combo box and preselects the saved or first working camera. bActualizarUI derives the status
 * text, brushes and button states from _cActualCam and vistaCamara, so it has to run after either
 * one changes. The shared state is the videoCapture opened elsewhere in the class and the
 * _ImagenActual frame, which the class owns.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using OpenCvSharp;
using Bluetooth;

namespace GalveTec
{
    public partial class FotoWindow
    {

        private void ConfigTimer()
        {
            // Replaces the timer built in the constructor, and only this instance gets the Tick
            // handler, so every later Start and Stop acts on the instance created here during
            // Loaded.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(33); // ~30 FPS
            timer.Tick += UpdateCameraFrame;
        }

        /// <summary>
        /// Lists all available cameras on the system
        /// </summary>
        private void bListarCamarasDisponibles()
        {
            // Both lists are rebuilt from scratch, so calling this again does not duplicate
            // entries.
            _aCamaras.Clear();
            cameraComboBox.Items.Clear();

            // If loading returns null, default settings are used, so the preferred index becomes
            // the default value of SelectedCameraIndex.
            AppSettings configuracionLeida = AppSettings.LoadFromFile(_RutaConfigGalveTec);
            if (configuracionLeida == null) { configuracionLeida = new AppSettings(); }
            int indiceCamara = configuracionLeida.SelectedCameraIndex;

            // Check cameras from 0 to 9
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    // Each index is opened only to probe it. An index that opens is listed as
                    // available. One that throws is listed as unavailable. One that simply fails
                    // to open is not listed at all.
                    using var testCapture = new OpenCvSharp.VideoCapture(i, OpenCvSharp.VideoCaptureAPIs.ANY);
                    if (testCapture.IsOpened())
                    {
                        var camera = new CameraInfo
                        {
                            Index = i,
                            Name = $"Camera {i}",
                            IsAvailable = true,
                            Resolution = $"{testCapture.FrameWidth}x{testCapture.FrameHeight}"
                        };
                        _aCamaras.Add(camera);
                        // Frees the probed device at once so it is not held while later indices
                        // are probed; the using declaration disposes it as well.
                        testCapture.Release();
                    }
                }
                catch (Exception)
                {
                    _aCamaras.Add(new CameraInfo
                    {
                        Index = i,
                        Name = $"Camera {i} (No disponible)",
                        IsAvailable = false,
                        Resolution = "\u2022DESCONECTADA"
                    });
                }
            }

            foreach (var camera in _aCamaras)
            {
                cameraComboBox.Items.Add(camera);
            }

            CameraInfo selectedCam = null;
            if (indiceCamara >= 0)
            {
                // The saved index is honoured only if that camera opened during probing. Example:
                // with saved index 2 and cameras 0 and 2 open, camera 2 is selected. With saved
                // index 5, the fallback below selects camera 0.
                selectedCam = _aCamaras.FirstOrDefault(c => c.Index == indiceCamara && c.IsAvailable);
            }

            if (selectedCam != null)
            {
                cameraComboBox.SelectedItem = selectedCam;
            }
            else // Probar si hay alguna cámara disponible
            {
                var availableCam = _aCamaras.FirstOrDefault(c => c.IsAvailable);
                if (availableCam != null)
                {
                    cameraComboBox.SelectedItem = availableCam;
                }
            }

            // _cActualCam is assigned only in BOnCameraChanged, so this reflects whatever that
            // handler has set by now.
            bActualizarUI();
        }

        private void bActualizarUI()
        {
            // Update UI based on whether camera is selected
            if (_cActualCam != null)
            {
                statusText.Text = _cActualCam.Name;
                statusLabel.Text = vistaCamara ? "EN VIVO" : "DETENIDO";
                statusLabel.Foreground = vistaCamara ?
                    new SolidColorBrush(Color.FromArgb(255, 39, 174, 96)) :
                    new SolidColorBrush(Color.FromArgb(255, 231, 76, 60));

                // Update indicador color
                if (statusIndicator != null)
                {
                    statusIndicator.Fill = vistaCamara ?
                        new SolidColorBrush(Color.FromArgb(255, 39, 174, 96)) :
                        new SolidColorBrush(Color.FromArgb(255, 231, 76, 60));
                }

                // Update buttons
                startButton.IsEnabled = _cActualCam.IsAvailable;
                // Stop is enabled only while the preview is live on an available camera, and
                // capture only while it is live.
                stopButton.IsEnabled = _cActualCam.IsAvailable && vistaCamara;
                captureButton.IsEnabled = vistaCamara;
            }
            else
            {
                statusText.Text = "Ninguna cámara seleccionada";
                statusLabel.Text = "DETENIDO";
                statusLabel.Foreground = new SolidColorBrush(Color.FromArgb(255, 231, 76, 60));

                if (statusIndicator != null)
                {
                    statusIndicator.Fill = new SolidColorBrush(Color.FromArgb(255, 231, 76, 60));
                }

                startButton.IsEnabled = false;
                stopButton.IsEnabled = false;
                captureButton.IsEnabled = false;
            }
        }

        private void bActualizarContador()
        {
            // Update photo counter
            countText.Text = $"Historial de fotos: {_aPhotos.Count}";
        }

        /// <summary>
        /// Called on each timer tick. It reads one frame into a fresh Mat, which either becomes
        /// _ImagenActual or is disposed, so each Mat has a single owner.
        /// </summary>
        private void UpdateCameraFrame(object sender, EventArgs e)
        {

            if (videoCapture != null && videoCapture.IsOpened())
            {
                Mat _FrameTemporal = new OpenCvSharp.Mat();
                try
                {
                    if (videoCapture.Read(_FrameTemporal) && !_FrameTemporal.Empty())
                    {
                        // The first good frame after a start gives the real frame size, which
                        // places the overlay square. DetenerVistaCamara clears the flag, so a
                        // restart computes the placement again.
                        if (!_bCamAvailable) // Solo se actualiza con el primer frame tras iniciar la cámara
                        {
                            _bCamAvailable = true;
                            UpdateCameraViewport(_FrameTemporal.Width, _FrameTemporal.Height);
                            overlayRectangle.Visibility = Visibility.Visible;
                        }
                        // The previous frame is freed before the new one is taken, which is why
                        // BTomarFoto clones _ImagenActual instead of holding a reference to it.
                        _ImagenActual?.Dispose();
                        _ImagenActual = _FrameTemporal;

                        // Convert Mat to BitmapSource for display
                        BitmapImage bitmap = BMatToBitmapImage(_ImagenActual);
                        if (bitmap != null)
                        {
                            liveImage.Source = bitmap;
                        }
                    }
                    else
                    {
                        _FrameTemporal.Dispose();
                    }
                }
                catch (Exception)
                {
                    _FrameTemporal.Dispose();
                    // Silent fail
                }
            }
        }

        /// <summary>
        /// Encodes the Mat as JPEG in memory and decodes it as a WPF bitmap. Returns null for a
        /// null or empty Mat, or on any encode or decode failure.
        /// </summary>
        private BitmapImage BMatToBitmapImage(OpenCvSharp.Mat mat)
        {
            if (mat == null || mat.Empty())
            {
                return null;
            }

            try
            {
                // Convert Mat to bytes
                var memoryStream = new MemoryStream(mat.ImEncode(".jpg"));

                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad makes EndInit read the whole stream at once, so the bitmap does not
                // depend on the stream afterwards.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = memoryStream;
                bitmap.EndInit();
                bitmap.Freeze(); // Necesario para transferir a otros threads

                return bitmap;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void TestCamera_Click(object sender, RoutedEventArgs e)
        {
            if (videoCapture != null && videoCapture.IsOpened())
            {
                try
                {
                    // Simple camera info
                    int fourcc = (int)videoCapture.Get(VideoCaptureProperties.FourCC);
                    string backendName = GetBackendName(fourcc);

                    string info = "Informacion de la camara\n" +
                                 $"Resolucion: {videoCapture.FrameWidth}x{videoCapture.FrameHeight}\n" +
                                 $"FPS: {videoCapture.Fps}\n" +
                                 $"Backend: {backendName}";

                    MessageBox.Show(info, "Informacion de la camara", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error obteniendo informacion de la camara " + ex.Message);
                }
            }
        }

        private string GetBackendName(int backendId)
        {
            // Convertir a string para mostrar los 4 caracteres
            try
            {
                // On little-endian machines GetBytes returns the lowest byte first, which is the
                // order FourCC packs its characters; null bytes are then stripped from the text.
                var bytes = BitConverter.GetBytes(backendId);
                return System.Text.Encoding.ASCII.GetString(bytes).Replace("\0", ""); // reemplaza el caracter de terminación \0 por nada
            }
            catch
            {
                return backendId.ToString();
            }
        }
    }
}
