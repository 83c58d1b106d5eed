/*
 * Maps the camera frame onto the preview area and runs the asynchronous camera start.
 * UpdateCameraViewport computes where a frame sits when scaled uniformly to fit and centred in
 * viewportContainer. It then places overlayRectangle over the largest centred square of that
 * frame. It also stores the frame size so that ViewportContainer_SizeChanged can repeat the layout
 * on resize. BIniciarCamara shows a loading state, opens the device and, depending on the result,
 * hands back to IniciarVistaCamara, BOcultarCarga or MostrarErrorCargando on the UI thread.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GalveTec
{
    public partial class FotoWindow
    {
        /// <summary>
        /// Updates the camera preview area to match the aspect ratio of the current camera
        /// </summary>
        private void UpdateCameraViewport(int frameWidth = 0, int frameHeight = 0)
        {
            if (overlayRectangle != null && viewportContainer == null)
            {
                return;
            }

            // Called with no sizes, the method changes nothing; the real size comes from the first
            // frame in UpdateCameraFrame or from the stored size on resize.
            if (frameWidth > 0 && frameHeight > 0)
            {
                // The size is stored even when the container has no layout size yet, so a later
                // SizeChanged can complete the placement.
                _CameraWidth = frameWidth;
                _CameraHeight = frameHeight;

                // Use actual camera resolution
                double containerWidth = viewportContainer.ActualWidth;
                double containerHeight = viewportContainer.ActualHeight;

                if (containerWidth > 0 && containerHeight > 0)
                {
                    // Calculate square side length for aspect ratio 1:1
                    int squareSideLength = Math.Min(frameWidth, frameHeight);
                    _SquareSideMinLength = squareSideLength;

                    // Calculate scale factor to fit camera resolution in container
                    double scaleX = containerWidth / frameWidth;
                    double scaleY = containerHeight / frameHeight;
                    // Example: a 1000x600 container with a 640x480 frame gives scaleX 1.5625 and
                    // scaleY 1.25, so scale is 1.25 and the rendered size is 800x600 with offsetX
                    // 100. The square side is 480 with squareLeft 80, so the overlay sits at X
                    // 200, Y 0 with size 600.
                    double scale = Math.Min(scaleX, scaleY);

                    // Calculate the actual rendered size
                    double renderedWidth = frameWidth * scale;
                    double renderedHeight = frameHeight * scale;

                    // Calculate offset to center the preview
                    double offsetX = (containerWidth - renderedWidth) / 2;
                    double offsetY = (containerHeight - renderedHeight) / 2;

                    // Calculate square capture area in actual camera pixels
                    int squareLeft = (frameWidth - squareSideLength) / 2;
                    int squareTop = (frameHeight - squareSideLength) / 2;

                    // Convert to preview coordinates
                    double previewSquareX = squareLeft * scale + offsetX;
                    double previewSquareY = squareTop * scale + offsetY;
                    double previewSquareSize = squareSideLength * scale;

                    // Update the capture square using Canvas positioning
                    overlayRectangle.Width = previewSquareSize;
                    overlayRectangle.Height = previewSquareSize;
                    Canvas.SetLeft(overlayRectangle, previewSquareX);
                    Canvas.SetTop(overlayRectangle, previewSquareY);

                    // Also update the snapshot container if it exists
                    if (snapshotImage != null && snapshotImage.Parent is Border imageContainer)
                    {
                        imageContainer.Width = previewSquareSize;
                        imageContainer.Height = previewSquareSize;
                    }
                }
            }
        }

        private void ViewportContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_CameraWidth > 0 && _CameraHeight > 0)
            {
                UpdateCameraViewport(_CameraWidth, _CameraHeight);
            }
        }

        private async Task BIniciarCamara()
        {
            try
            {
                // BIniciarCamara is started through Task.Run, so UI work is marshalled with
                // Dispatcher.Invoke. The short delay lets the loading indicator render before the
                // device is opened.
                Dispatcher.Invoke(MostrarCargando);
                // Small delay to allow UI to update
                await Task.Delay(100);

                if (BInicializarCamara())
                {
                    Dispatcher.Invoke(IniciarVistaCamara);
                }
                else
                {
                    // Camera failed to initialize
                    Dispatcher.Invoke(BOcultarCarga);
                }
            }
            catch (Exception ex)
            {
                // Show error if loading fails
                Dispatcher.Invoke(() =>
                {
                    MostrarErrorCargando(ex);
                });
            }
        }

        private void MostrarCargando()
        {
            progressBar.Visibility = Visibility.Visible;
            progressText.Text = "Starting camera...";
        }

        /// <summary>
        /// Runs on the UI thread after a successful open and marks the preview live, which makes
        /// bActualizarUI enable Stop and Capture.
        /// </summary>
        private void IniciarVistaCamara()
        {
            vistaCamara = true;
            startButton.Content = "Toma | Pausa";
            startButton.Background = new SolidColorBrush(Color.FromArgb(255, 231, 76, 60));
            UpdateCameraViewport();
            bActualizarUI();
            progressBar.Visibility = Visibility.Collapsed;
            progressText.Text = "Vista Previa Pausada..";
        }

        /// <summary>
        /// Resets vistaCamara after a failed open, so the next toggle click tries to start the
        /// camera again.
        /// </summary>
        private void BOcultarCarga()
        {
            vistaCamara = false;
            progressBar.Visibility = Visibility.Collapsed;
            progressText.Text = "Vista Previa: Pausada.";
        }

        private void MostrarErrorCargando(Exception ex)
        {
            progressBar.Visibility = Visibility.Collapsed;
            progressText.Text = "ERROR: " + ex.Message;
        }

        private void MostrarCamaraNoDisponible()
        {
            MessageBox.Show("No se puede iniciar la camara seleccionada", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            startButton.Content = "Vista Previa | Paused";
            captureButton.IsEnabled = false;
            bActualizarUI();
        }

    }
}
