using System;
using System.IO;
using System.Text.Json;
using GalveTec.Models;

namespace GalveTec.Common
{
    /// <summary>
    /// Per-user file locations and shared session values. Only BaseDirectory is created here; the
    /// image and statistics folders are not.
    /// </summary>
    public class VarGlobal
    {
        /// <summary>
        /// Directorio base LocalApplicationData/GalveTec.
        /// </summary>
        public static string BaseDirectory { get; }

        /// <summary>
        /// Archivo con la configuración TTS del usuario.
        /// </summary>
        public static string VoiceConfigPath { get; }

        /// <summary>
        /// Archivo con la configuración de competencia del usuario.
        /// </summary>
        public static string CompetenciaConfigPath { get; }

        /// <summary>
        /// Archivo con la configuración de playlist del usuario.
        /// </summary>
        public static string PlaylistPath { get; }

        /// <summary>
        /// Archivo con la configuración del GalveTec.
        /// </summary>
        public static string FullPatchGalveTecConfig { get; }

        /// <summary>
        /// Archivo con la configuración de Vinculos de GalveTec.
        /// </summary>
        public static string FullPatchGalveTecVinculos { get; }

        /// <summary>
        /// Archivo con la configuración de Pistas de GalveTec.
        /// </summary>
        public static string RutaArchivoPistas { get; }



        /// <summary>
        /// Inicializar el directorio imagenes.
        /// </summary>
        public static string directorioImagenes { get; }


        /// <summary>
        /// Obtiene el directorio donde se guardarán los archivos de estadísticas
        /// </summary>
        public static string directorioEstadisticas { get; }

        /// <summary>
        /// Tiempo de los intentos de respuestas
        /// </summary>
        public static int intTiempoRespuestaBT = 100;
        /// <summary>
        /// Tiempo necesario desde que comienzo a medir hasta que lo comienzo a dar por malo (TIMEOUT)
        /// </summary>
        public static double dblTtiempoInicioMedicionRespuesta { get; set; } = 300;

        public static bool PitLaneExiste { get; set; }

        /// <summary>
        /// Indicador de si la interfaz gráfica de InterData está activa
        /// </summary>
        public static bool IsInterDataActiva = false;

        public static string PistaTituloValor { get; set; } = string.Empty;

        public static string identificadorMandoTem { get; set; } = string.Empty;
        public static string identificadorCocheTem { get; set; } = string.Empty;

        public static int MandosTotal { get; set; }

        public static Mando MandoTem { get; set; }
        public static Coche CocheTem { get; set; }

        public static int posMemTem { get; set; }

        public static int contChunckReset { get; set; } = 0;

        // Selection kinds of PlantillaListado, and the image subfolders and default pictures for them.
        public const string SeleccionPilotos = "Pilotos";
        public const string SeleccionEscuderias = "Escuderias";
        public const string DirectorioPilotos = "Pilotos";
        public const string DirectorioEscuderias = "Escuderias";
        public const string NombreRecursoPilotoPorDefecto = "piloto";
        public const string NombreRecursoEscuderiaPorDefecto = "escuderia";
        public const string RUTA_IMAGEN_PORDEFECTO = "placeholder";
        public static string PistaNombre = "";

        /// <summary>
        /// Longitud de la pista en metros.
        /// </summary>
        private static double _longitudPistaMetros = 0;
        /// <summary>
        /// Obtiene o establece la longitud de la pista en metros.
        /// Solo se asigna si el valor es mayor que 0.
        /// </summary>
        public static double LongitudPistaMetros
        {
            get => _longitudPistaMetros;
            // Values of 0 or less are dropped silently, so once set, the length cannot be reset to
            // unconfigured.
            set
            {
                if (value > 0)
                {
                    _longitudPistaMetros = value;
                }
            }
        }

        /// <summary>
        /// Verifica si la longitud de la pista ha sido configurada (mayor que 0).
        /// </summary>
        /// <returns>True si la longitud está configurada, false en caso contrario.</returns>
        public static bool LongitudPistaConfigurada => LongitudPistaMetros > 0;

        static VarGlobal()
        {
            BaseDirectory = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData
                ),
                "GalveTec"
            );

            VoiceConfigPath = Path.Combine(BaseDirectory, "locutor.json");
            CompetenciaConfigPath = Path.Combine(
                BaseDirectory,
                "competencia.json"
            );
            PlaylistPath = Path.Combine(BaseDirectory, "playlist.json");
            FullPatchGalveTecConfig = Path.Combine(
                BaseDirectory,
                "GalveTecConfig.json"
            );

            FullPatchGalveTecVinculos = Path.Combine(
                BaseDirectory,
                "GalveTecVinculos.json"
            );

            RutaArchivoPistas = Path.Combine(
                BaseDirectory,
                "GalveTecPistas.json"
            );

            // Inicializar el directorio de las imágenes de los pilotos, coches y escuderías
            directorioImagenes = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.MyDocuments
                ),
                "GalveTec",
                "Imagenes"
            );
            directorioEstadisticas = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.MyDocuments
                ),
                "GalveTec",
                "Estadisticas"
            );

            Directory.CreateDirectory(BaseDirectory);
        }
    }
}
