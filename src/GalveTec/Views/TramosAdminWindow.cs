/*
 * Admin window that lists tramo files from TramoStorage in a grid. The user can import a file
 * chosen in a dialog, delete the selected file after confirming, or open the image folder. Each
 * successful import or delete shows a confirmation and reloads the grid. A failure shows the
 * exception message and leaves the grid as it was.
 */
using System;
using GalveTec.Models;
using Bluetooth;
using Localization;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;

namespace GalveTec.Views
{
    public partial class TramosAdminWindow : Window
    {
        /// <summary>
        /// Created once in the constructor and shared by all handlers.
        /// </summary>
        private readonly TramoStorage _tramosService;

        public TramosAdminWindow()
        {
            InitializeComponent();
            _tramosService = new TramoStorage();
            CargarTramos();
        }

        /// <summary>
        /// Assigning a fresh list replaces the grid's rows entirely.
        /// </summary>
        private void CargarTramos()
        {
            var tramos = _tramosService.ListTramos();
            TramosGrid.ItemsSource = tramos;
        }

        /// <summary>
        /// Imports only if the dialog returns OK; a cancel does nothing.
        /// </summary>
        private void AgregarButton_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog
            {
				Title = StringTable.AdminDialogoAgregarTrazado(),
				Filter = StringTable.FiltroArchivoPlano(),
                FilterIndex = 1
            };

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    _tramosService.ImportTramoFile(openFileDialog.FileName);
					System.Windows.MessageBox.Show(StringTable.AdminTramoAgregadoExito(), 
						StringTable.CachedString255(),
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    CargarTramos();
                }
                catch (Exception ex)
                {
					System.Windows.MessageBox.Show(StringTable.AdminErrorAgregarTramo() + ex.Message, 
						StringTable.CachedString19(),
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void EliminarButton_Click(object sender, RoutedEventArgs e)
        {
            // The cast gives null when nothing is selected or the item is not a TramoItem, which
            // leads to the warning branch.
            var selectedItem = TramosGrid.SelectedItem as TramoItem;
            if (selectedItem != null)
            {
                var result = System.Windows.MessageBox.Show(
					StringTable.AdminConfirmarEliminarTramo() + selectedItem.Archivo + StringTable.AdminPreguntaEliminarForzado(),
					StringTable.CachedString253(),
                    MessageBoxButton.YesNo, MessageBoxImage.Warning);

                // Only Yes deletes; the file is identified by its Archivo value.
                if (result == MessageBoxResult.Yes)
                {
                    try
                    {
						_tramosService.DeleteTramoFile(selectedItem.Archivo);
						System.Windows.MessageBox.Show(StringTable.CachedString254(), StringTable.CachedString255(),
							MessageBoxButton.OK, MessageBoxImage.Information);
						CargarTramos();
                    }
                    catch (Exception ex)
                    {
						System.Windows.MessageBox.Show(StringTable.AdminErrorEliminarTramo() + ex.Message, 
							StringTable.CachedString19(),
                            MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            else
            {
				System.Windows.MessageBox.Show(StringTable.AdminSeleccioneTramoEliminar(), StringTable.CachedString220(),
					MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void AbrirCarpetaButton_Click(object sender, RoutedEventArgs e)
        {
            // If the folder does not exist, the click does nothing and shows no message.
            var carpeta = _tramosService.GetImageFolder();
            if (Directory.Exists(carpeta))
            {
				// Runs the ExplorerCmd command with the folder path as its argument.
				Process.Start(StringTable.ExplorerCmd(), carpeta);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
