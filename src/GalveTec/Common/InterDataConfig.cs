using System;
using System.IO;
using Newtonsoft.Json; //instalar Newtonsoft.Json

namespace GalveTec.Common
{
    /// <summary>
    /// Configuración centralizada para InterData
    /// </summary>
    public static class InterDataConfig
    {
        // ================== CONFIGURACIÓN BASE ================== //

        public const string BASE_URL =
            "https://www.licencias.example/app/registro/";

        /// <summary>
        /// Dirección del servicio InterData: la variable de entorno INTERDATA_BASE_URL o BASE_URL
        /// </summary>
        public static string ApiBaseUrl { get; set; } =
            Environment.GetEnvironmentVariable("INTERDATA_BASE_URL") ?? BASE_URL;

        /// <summary>
        /// Value is used exactly as written.
        /// </summary>
        public const string ENCRYPTION_SALT =
            "YOUR_ENCRYPTION_SALT";

        #region Miembros de la clase

        private static string _hardwareId;
        public static readonly string FULL_PATH_USUARIO;
        public const string USUARIO_FILE_NAME = "usuario.json";
        public static readonly string USUARIO_FILE_PATH;

        #endregion

        /// <summary>
        /// Hardware ID del dispositivo actual
        /// </summary>
        public static string HardwareId
        {
            get
            {
                if (string.IsNullOrEmpty(_hardwareId))
                {
                    // Fails loudly so any use before InitializeHardwareId is caught, instead of
                    // carrying on with an empty ID.
                    throw new InvalidOperationException(
                        "HardwareId no ha sido inicializado. Llama a InitializeHardwareId() en MainWindow."
                    );
                }
                return _hardwareId;
            }
            private set { _hardwareId = value; }
        }

        /// <summary>
        /// Verifica si el HardwareId ha sido inicializado
        /// </summary>
        public static bool IsHardwareIdInitialized =>
            !string.IsNullOrEmpty(_hardwareId);

        /// <summary>
        /// Constructor estático - inicializa rutas automáticamente
        /// </summary>
        static InterDataConfig()
        {
            // Configurar ruta del archivo usuario.json
            FULL_PATH_USUARIO = Path.Combine(
                System.Environment.GetFolderPath(
                    System.Environment.SpecialFolder.LocalApplicationData
                ),
                "InterData"
            );

            // Crear carpeta si no existe
            if (!Directory.Exists(FULL_PATH_USUARIO))
            {
                // Runs on first use of the class; if the folder cannot be created, the class fails
                // to initialize for the rest of the process.
                Directory.CreateDirectory(FULL_PATH_USUARIO);
            }


            USUARIO_FILE_PATH = Path.Combine(FULL_PATH_USUARIO, USUARIO_FILE_NAME);

            // Nota: El HardwareId se inicializa desde MainWindow usando
            // InitializeHardwareId()
        }

        #region Métodos de clase

        /// <summary>
        /// Inicializa el HardwareId global - debe llamarse una vez en la configuración
        /// </summary>
        /// <param name="hardwareId">ID del hardware a configurar</param>
        public static void InitializeHardwareId(string hardwareId)
        {
            // Both null and empty are rejected, so IsHardwareIdInitialized is true only after a
            // successful call.
            if (string.IsNullOrEmpty(hardwareId))
            {
                throw new ArgumentNullException(
                    nameof(hardwareId),
                    "HardwareId no puede ser nulo o vacío"
                );
            }

            _hardwareId = hardwareId;
        }

        /// <summary>
        /// Reinicia el HardwareId - útil para testing o cambios de configuración
        /// </summary>
        public static void ResetHardwareId()
        {
            _hardwareId = null;
        }

        #endregion
    }
}
