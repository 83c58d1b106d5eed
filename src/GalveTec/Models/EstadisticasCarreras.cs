/*
 * Defines a race record together with its lap records, and writes one snapshot per call to a new
 * JSON file named from the local time under VarGlobal.directorioEstadisticas. GuardarEstadisticas
 * builds the name, finds the path and creates the directory if needed, then serializes with
 * System.Text.Json, all inside one static lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using GalveTec.Common;

namespace GalveTec.Models
{
    public class EstadisticasCarrera
    {
        public TbCarrera Carrera { get; set; }
        public List<TbVuelta> Vueltas { get; set; } = new List<TbVuelta>();
    }

    public class TbCarrera
    {
        public string ID { get; set; } = string.Empty;
        public DateTime Fecha { get; set; }
        public string NombrePista { get; set; } = string.Empty;
        public TimeSpan? TiempoLimite { get; set; }
        public int? VueltasTotales { get; set; }
        public string TipoVueltas { get; set; } = string.Empty;
        public TimeSpan DuracionTotal { get; set; }
        public DateTime HoraInicio { get; set; }
        public DateTime HoraFin { get; set; }
    }

    public class TbVuelta
    {
        public string ID { get; set; } = string.Empty;
        public string CarreraID { get; set; } = string.Empty;
        public int PosicionEnLista { get; set; }
        public int PilotoID { get; set; }
        public int CocheID { get; set; }
        public int EscuderiaID { get; set; }
        public int NumeroVuelta { get; set; }
        public double Tiempo { get; set; }
        public double VelocidadKmh { get; set; }
        public string FlagStatus { get; set; } = string.Empty;
        public DateTime Timestamp { get; set; }
        public bool EsVueltaValida { get; set; }
    }

    // Clase estática helper para manejo de archivos
    public static class EstadisticasHelper
    {
        /// <summary>
        /// Checks for the directory on every call and creates it if missing, so a directory removed
        /// between saves is made again.
        /// </summary>
        public static string ObtenerRutaArchivo(string nombreArchivo)
        {
            string directorio = VarGlobal.directorioEstadisticas;
            if (!Directory.Exists(directorio))
            {
                Directory.CreateDirectory(directorio);
            }
            return Path.Combine(directorio, nombreArchivo);
        }

        public static string GenerarNombreArchivo()
        {
            // Names go down to the second, so a second save in the same second targets the same
            // file, and WriteAllText replaces the earlier one.
            var fechaHora = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            return $"Stats_{fechaHora}.json";
        }

        /// <summary>
        /// The lock only makes saves from threads in this process wait for each other; it doesn't
        /// coordinate with other processes.
        /// </summary>
        private static readonly object _lockObject = new object();

        public static void GuardarEstadisticas(EstadisticasCarrera estadisticas)
        {
            lock (_lockObject)
            {
                try
                {
                    var nombreArchivo = GenerarNombreArchivo();
                    var rutaCompleta = ObtenerRutaArchivo(nombreArchivo);

                    var options = new JsonSerializerOptions
                    {
                        WriteIndented = true,
                        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                    };

                    var json = JsonSerializer.Serialize(estadisticas, options);
                    File.WriteAllText(rutaCompleta, json);
                }
                catch (Exception)
                {   
                    // Error silencioso - no interrumpe la carrera
                    return;
                }
            }
        }
    }
}
