/*
 * Partial WPF window code that holds column and camera/general settings types and the async steps
 * for reloading, startup, controller identification, the pilots message and closing panels.
 * Identification reads the Bluetooth link's pending positions and sends the first pending slot,
 * while the pilots message step clears that list. Closing the panels empties PositionGrid, resets
 * isRefreshing and moves EstadoGlobal.EstadoActual back to MCP_Listado. Most steps catch their own
 * exceptions, log the message and update the popup or log instead of rethrowing.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Win32;
using GalveTec.Common;
using GalveTec.Models;
using Localization;
using Bluetooth;

namespace GalveTec
{
    public partial class MandosCochesPilotos : Window
    {
        #region Declaraciones y propiedades
        public class ColumnSpec
		{
			public string Header { get; set; } = string.Empty;
            public int Width { get; set; } = 0;
            public int MinWidth { get; set; } = 60;
            public ColumnKind Type { get; set; }
        }

        public class CameraSettings
        {
            public int SelectedCameraIndex { get; set; } = 0;
            public string PhotoSavePath { get; set; } = StringTable.CachedString34();
            /// <summary>
            /// Starts as a new instance, so a freshly built CameraSettings never has null general
            /// settings unless this is later set to null.
            /// </summary>
            public GeneralSettings AjustesGenerales { get; set; } = new GeneralSettings();
        }

        public class GeneralSettings
        {
            public int VelocidadGeneral { get; set; } = 50;
            public int FrenoGeneral { get; set; } = 50;
            public bool LucesGenerales { get; set; }
            /// <summary>
            /// Takes local time when the object is built, not when it is saved.
            /// </summary>
            public DateTime UltimaActualizacion { get; set; } = DateTime.Now;
        }
        #endregion

        #region Botón Iniciar
        private async Task IniciarRecargaAsync()
        {
            try
            {
                // The reload starts one second after this method is called.
                await Task.Delay(1000);

                // Dispatcher.Invoke starts ReloadAsync on the UI thread and returns its Task, which
                // is awaited here, so a failure inside ReloadAsync is caught by this catch
                // block.
                await Dispatcher.Invoke<Task>(ReloadAsync);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a caller awaiting this method sees it
                // complete normally.
                LogEntry(StringTable.gkj() + ex.Message);
            }
        }

        private async Task EjecutarInicioAsync()
        {
            await StartupAsync();
        }
        #endregion

        #region Identificación de mandos
        private async Task CapturarIdentificacionAsync()
        {
            try
            {
                // The slot list is read once before capture starts, so the counts logged after the
                // capture still describe this snapshot, not anything the capture adds or removes.
                var datosRecopilados = bluetoothLink.GetPendingPositions();

                LogEntry(StringTable.gkl());
                LogEntry($"{StringTable.gkm()}{datosRecopilados.Count}{StringTable.gkn()}");
                LogEntry(StringTable.gko() + string.Join(StringTable.fty(), datosRecopilados));

                LogEntry(StringTable.gkp());
                string mensajeVentana = $"{StringTable.gkq()}{StringTable.gkr()}{datosRecopilados.Count}{StringTable.CachedString189()}{StringTable.gks()}{string.Join(StringTable.fty(), datosRecopilados)}{StringTable.CachedString128()}{StringTable.gkt()}{StringTable.gku()}";

                PopupManager.UpdatePopup(this, mensajeVentana, null, 120, null, null, null, null, null, true, true, null, StringTable.gbs(), true);

                LogEntry(StringTable.gkv());

                // Ejecutar la captura
                await bluetoothLink.SendFirstPendingSlotAsync();

                // The count logged here is the snapshot size, even though only the first pending
                // slot is sent.
                LogEntry($"{StringTable.gkw()}{datosRecopilados.Count}{StringTable.gkx()}");
            }
            catch (Exception ex)
            {
                LogEntry(StringTable.gky() + ex.Message);
                // A failure anywhere in the capture, including the send, ends with this popup
                // update and no rethrow.
                PopupManager.UpdatePopup(this, StringTable.gkz(), null, null, null, null, null, null, null, false, null, null, null, null);
            }
        }

        /// <summary>
        /// Nothing here is awaited, so the body runs synchronously and returns a completed task.
        /// </summary>
        private async Task ShowPilotsMessageAsync()
        {
            try
            {
                LogEntry(StringTable.gla());
                LogEntry(StringTable.glb());
                PopupManager.UpdatePopup(this, StringTable.glc(), null, 90, null, null, null, null, null, true, true, null, StringTable.ggk(), true);
                // Clearing comes after the popup call, so if UpdatePopup throws, the pending
                // positions stay in place.
                bluetoothLink.ClearPendingPositions();
            }
            catch (Exception ex)
            {
                LogEntry(StringTable.gld() + ex.Message);
                PopupManager.UpdatePopup(this, StringTable.gle(), null, null, null, null, null, null, null, false, null, null, null, null);
            }
        }
        #endregion

        #region Cerrar paneles
        private async Task CerrarPanelesAsync()
        {
            // Panels stay visible for three seconds before they are hidden.
            await Task.Delay(3000);

            PopupManager.Hide(this);

            // Children, rows and columns are all cleared, so the next build starts from an empty
            // grid with no leftover layout.
            PositionGrid.Children.Clear();
            PositionGrid.RowDefinitions.Clear();
            PositionGrid.ColumnDefinitions.Clear();

            // This method has no try/catch, so an exception from the hide or the grid clearing
            // skips this reset and the state change, and it reaches the caller.
            isRefreshing = false;

            EstadoGlobal.EstadoActual = EstadoAT.MCP_Listado;

            LogEntry(StringTable.gkk());
        }
        #endregion
    }
}
