/*
 * Modal dialog that edits a dorsal of up to three digits for the record given by a type string and
 * an id. Typed input is limited to digits and three characters, and Enter, OK, Escape and Cancel
 * end the dialog. On accept, the trimmed value is checked against the other cars or pilots in the
 * shared data model, depending on the type string. A clash shows an error and keeps the dialog
 * open; otherwise the value goes to NuevoDorsal and DialogResult is true.
 */
using GalveTec.Models;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GalveTec
{
    /// <summary>
    /// Diálogo para editar el dorsal de un Coche o Piloto
    /// </summary>
    public partial class EditDorsalDialog : Window
    {
        /// <summary>
        /// Compared against two localized strings in Aceptar to choose which collection is searched
        /// for duplicates.
        /// </summary>
        private readonly string tipo;
        /// <summary>
        /// Id of the record being edited, excluded from the duplicate search so that keeping the
        /// current dorsal is not flagged.
        /// </summary>
        private readonly int registroId;
        private readonly DataModelMandosChoches datos;
        
        /// <summary>
        /// Obtiene el nuevo dorsal establecido por el usuario
        /// </summary>
        public string NuevoDorsal { get; private set; } = string.Empty;

        public EditDorsalDialog(string dorsalActual, string tipo, int id, DataModelMandosChoches data)
        {
            InitializeComponent();
            
            // Establecer valor inicial
            dorsalTextBox.Text = dorsalActual;
            this.tipo = tipo;
            registroId = id;
            datos = data;
            
            // Seleccionar todo el texto
            Loaded += (s, e) =>
            {
                dorsalTextBox.Focus();
                dorsalTextBox.SelectAll();
            };
        }

        /// <summary>
        /// Acepta el diálogo al pulsar Enter
        /// </summary>
        private void TxtDorsal_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                BtnOk_Click(sender, e);
                e.Handled = true;
            }
        }

        private void TxtDorsal_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Solo permitir dígitos
            if (!IsNumeric(e.Text) || dorsalTextBox.Text.Length - dorsalTextBox.SelectionLength >= 3)
            {
                e.Handled = true;
            }
        }

        private void TxtDorsal_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Limitar a 3 caracteres
            if (dorsalTextBox.Text.Length > 3)
            {
                dorsalTextBox.Text = dorsalTextBox.Text.Substring(0, 3);
                dorsalTextBox.CaretIndex = 3;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
                Close();
                e.Handled = true;
            }
        }

        private bool IsNumeric(string text)
        {
            return text.All(char.IsDigit);
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Aceptar();
        }
        
        private void Aceptar()
        {
            string dorsal = dorsalTextBox.Text.Trim();
            
            // An empty dorsal skips the duplicate check and is accepted as an empty NuevoDorsal.
            if (!string.IsNullOrEmpty(dorsal))
            {
                // Verificar si ya existe ese dorsal (que no sea el mismo registro)
                if (tipo == Localization.StringTable.CachedString88())
                {
                    var existeCoche = datos.Coches.Any(c => c.Dorsal == dorsal && c.Id != registroId);
                    if (existeCoche)
                    {
                        errorText.Text = Localization.StringTable.CachedString194();
                        dorsalTextBox.Focus();
                        dorsalTextBox.SelectAll();
                        return;
                    }
                }
                else if (tipo == Localization.StringTable.CachedString83())
                {
                    var existePiloto = datos.Pilotos.Any(p => p.Dorsal == dorsal && p.Id != registroId);
                    if (existePiloto)
                    {
                        errorText.Text = Localization.StringTable.CachedString195();
                        dorsalTextBox.Focus();
                        dorsalTextBox.SelectAll();
                        return;
                    }
                }
            }
            
            NuevoDorsal = dorsal;
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
