/*
 * Holds pit-lane timing settings with defaults, and saves or loads them as indented JSON in a
 * GalveTec folder under the user's local application data. Guardar creates the folder if needed
 * and overwrites configPitlane.json. Cargar returns a default instance when the file is missing or
 * contains JSON null. ObtenerTextoPorIndice turns the three INDICE constants into display text.
 */
using System;

namespace GalveTec.Models
{
    public class ConfigPitlaneModel
    {
        public int TiempoCargaGasolinaSegundos { get; set; }
        public int TiempoCargaNeumaticosSegundos { get; set; }

        public int VelocidadPromedioKmh { get; set; } = 8;

        public int VueltasPromedioGasolina { get; set; } = 3;
        public int VueltasPromedioNeumaticos { get; set; } = 5;

        public int IndiceGasolina { get; set; }
        public int IndiceNeumaticos { get; set; }

        // Constantes públicas (sin modificadores adicionales)
        public const int INDICE_DETENER_COCHE = 0;
        public const int INDICE_TIRONES = 1;
        public const int INDICE_NADA = 2;

        /// <summary>
        /// Both times default to 5 seconds, and both indices default to 0, which equals
        /// INDICE_DETENER_COCHE.
        /// </summary>
        public ConfigPitlaneModel()
        {
            TiempoCargaGasolinaSegundos = 5;
            TiempoCargaNeumaticosSegundos = 5;
            IndiceGasolina = 0;
            IndiceNeumaticos = 0;
        }

        public void Guardar()
        {
            try
            {
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);

                string carpeta = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "GalveTec");

                if (!System.IO.Directory.Exists(carpeta))
                {
                    System.IO.Directory.CreateDirectory(carpeta);
                }

                string rutaArchivo = System.IO.Path.Combine(carpeta, "configPitlane.json");
                System.IO.File.WriteAllText(rutaArchivo, json);
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception, and its message is also
                // copied into the new text.
                throw new Exception($"Error al guardar configuración: {ex.Message}", ex);
            }
        }

        public static ConfigPitlaneModel Cargar()
        {
            try
            {
                string rutaArchivo = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "GalveTec",
                    "configPitlane.json");

                if (System.IO.File.Exists(rutaArchivo))
                {
                    string json = System.IO.File.ReadAllText(rutaArchivo);
                    // Newtonsoft runs the parameterless constructor first, so a property missing
                    // from the file keeps its default, such as 5 seconds or 8 km/h.
                    var config = Newtonsoft.Json.JsonConvert.DeserializeObject<ConfigPitlaneModel>(json);
                    return config ?? new ConfigPitlaneModel();
                }

                return new ConfigPitlaneModel();
            }
            catch (Exception ex)
            {
                throw new Exception($"Error al cargar configuración: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Any value outside 0 to 2, such as -1 or 3, gives "Desconocido".
        /// </summary>
        public static string ObtenerTextoPorIndice(int indice)
        {
            return indice switch
            {
                INDICE_DETENER_COCHE => "Detener Coche",
                INDICE_TIRONES => "Simular tirones del coche",
                INDICE_NADA => "Nada",
                _ => "Desconocido"
            };
        }
    }
}
