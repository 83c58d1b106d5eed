using Bluetooth;
using OpenCvSharp;
using GalveTec;
using System;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Windows;

namespace Bluetooth
{
    /// <summary>
    /// Configuración de cámara y ruta de fotos
    /// </summary>
    public class AppSettings
    {
        /// <summary>
        /// -1 marks that no camera has been chosen yet.
        /// </summary>
        public int SelectedCameraIndex { get; set; } = -1;
        public string PhotoSavePath { get; set; } = string.Empty;
        /// <summary>
        /// The other settings of GalveTecConfig.json (the general car values the handset window
        /// saves there), kept as read so that saving the camera choice does not drop them.
        /// </summary>
        [System.Text.Json.Serialization.JsonExtensionData]
        public System.Collections.Generic.Dictionary<string, JsonElement> OtrosAjustes { get; set; }

        // Método para cargar configuración
        public static AppSettings LoadFromFile(string ruta)
        {
            try
            {
                // A missing file is not an error: defaults are returned without a message.
                if (File.Exists(ruta))
                {
                    string json = File.ReadAllText(ruta);
                    // A file holding only "null" deserializes to null, so a default instance is
                    // returned instead.
                    return JsonSerializer.Deserialize<AppSettings>(json) ?? new AppSettings();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error al cargar " + ex.Message);
            }
            return new AppSettings();
        }

        // Método para guardar configuración
        public void SaveToFile(string ruta)
        {
            try
            {
                var opciones = new JsonSerializerOptions { WriteIndented = true };
                string json = JsonSerializer.Serialize(this, opciones);
                // Overwrites any existing file at the path; a failed write only shows a message,
                // so the caller cannot tell it failed.
                File.WriteAllText(ruta, json);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error al guardar " + ex.Message);
            }
        }
    }
}
