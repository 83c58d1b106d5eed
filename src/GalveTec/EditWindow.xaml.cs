/*
 * Modal dialog that edits a name, prefilled with the current value, and returns it through
 * NuevoNombre only when the entry is not blank.
 */
using System.Windows;
using System.Windows.Input;

namespace GalveTec
{
    /// <summary>
    /// Diálogo para editar el nombre de un Piloto o Coche
    /// </summary>
    public partial class EditWindow : Window
    {
        /// <summary>
        /// Obtiene o establece el nuevo nombre
        /// </summary>
        public string NuevoNombre { get; set; } = string.Empty;
        
        public EditWindow(string nombreActual)
        {
            InitializeComponent();
            nameTextBox.Text = nombreActual;
            nameTextBox.SelectAll();
            nameTextBox.Focus();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(nameTextBox.Text))
            {
                NuevoNombre = nameTextBox.Text;
                // Setting DialogResult on a window shown with ShowDialog closes it, so no explicit
                // Close is needed here.
                DialogResult = true;
            }
            else
            {
                // Blank or whitespace-only text shows a localized message and leaves the dialog
                // open.
                MessageBox.Show(Localization.StringTable.CachedString191());
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void TxtNombre_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter runs the same validation as the OK button, and Escape cancels.
                BtnOk_Click(sender, e);
            }
            else if (e.Key == Key.Escape)
            {
                DialogResult = false;
            }
        }
    }
}
