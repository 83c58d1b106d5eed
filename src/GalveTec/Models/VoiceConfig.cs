using System;
using System.Text.Json.Serialization;

namespace GalveTec.Models
{
    /// <summary>
    /// Configuración de voz (TTS) para la aplicación
    /// Almacena la voz seleccionada por el usuario y sus preferencias
    /// Incluye propiedades no compatibles con WinRT (Rate, Volume, IsEnabled)
    /// </summary>
    public class VoiceConfig
    {
        /// <summary>
        /// Tasa de velocidad de la voz (1-10, donde 5 es normal)
        /// </summary>
        public int Rate { get; set; }

        /// <summary>
        /// Nombre de la voz seleccionada (ej: "Microsoft David mobile", "Microsoft Zira mobile")
        /// </summary>
        public string VoiceName { get; set; } = string.Empty;

        /// <summary>
        /// Nivel de volumen (0-100)
        /// </summary>
        public int Volume { get; set; } = 100;

        /// <summary>
        /// Indica si la voz está activada
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// Última fecha de modificación de la configuración
        /// </summary>
        public DateTime LastModified { get; set; } = DateTime.Now;
    }
}
