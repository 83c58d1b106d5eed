using System.Windows;
using System.Windows.Media;

namespace GalveTec
{
    /// <summary>
    /// Splash window shown by App at start for two seconds. Its art is not in the project:
    /// it is a blank placeholder window.
    /// </summary>
    public class SplashWindow : Window
    {
        public SplashWindow()
        {
            Width = 480;
            Height = 270;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowInTaskbar = false;
            Background = Brushes.White;
        }
    }
}
