/*
 * On startup, shows a splash window that a dispatcher timer closes two seconds later, runs the
 * base startup, then creates the image subfolders under VarGlobal.directorioImagenes. Errors in
 * either step are swallowed, so startup continues without a splash or folders.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Bluetooth;
using GalveTec.Common;

namespace GalveTec
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The splash is shown before base.OnStartup. Its close timer ticks on the UI
            // dispatcher, so it only fires once the message loop runs.
            ShowSplash();
            base.OnStartup(e);
            EnsureImageDirectories();
        }

        // Muestra la ventana inicial durante dos segundos
        private void ShowSplash()
        {
            try
            {
                var splashWindow = new SplashWindow();
                splashWindow.Show();

                var closeTimer = new DispatcherTimer();
                closeTimer.Interval = TimeSpan.FromSeconds(2);
                closeTimer.Tick += (sender, args) =>
                {
                    // Stopping first makes the tick run once, so Close is not called again on an
                    // already closed window.
                    closeTimer.Stop();
                    splashWindow.Close();
                };
                closeTimer.Start();
            }
            catch (Exception)
            {
            }
        }

        // Crea las carpetas de imágenes si no existen
        private void EnsureImageDirectories()
        {
            try
            {
                // The three subfolders are created only when the root folder is missing.
                // CreateDirectory also builds the root as a parent. If the root already exists,
                // missing subfolders are not recreated.
                if (!Directory.Exists(VarGlobal.directorioImagenes))
                {
                    Directory.CreateDirectory(Path.Combine(VarGlobal.directorioImagenes, "Subcarpeta1"));
                    Directory.CreateDirectory(Path.Combine(VarGlobal.directorioImagenes, "Subcarpeta2"));
                    Directory.CreateDirectory(Path.Combine(VarGlobal.directorioImagenes, "Subcarpeta3"));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
