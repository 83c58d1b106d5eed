using System.Windows;

namespace GalveTec.Views
{
    /// <summary>
    /// Cuadros de mensaje de la aplicación
    /// </summary>
    public static class CustomMessageBox
    {
        /// <summary>
        /// Muestra una lista de avisos, uno por línea, bajo el título dado
        /// </summary>
        public static void ShowValidationErrors(string[] errores, string titulo)
        {
            MessageBox.Show(string.Join("\n", errores), titulo, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
