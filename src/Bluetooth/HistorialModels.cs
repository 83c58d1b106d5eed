/*
 * Plain data holders for race history: saved files, leaderboard rows, per-lap readings, per-driver
 * summaries, per-lap speed samples and driver-to-car pairs. They only store values and do no
 * calculation. String properties start as empty rather than null, though a caller can still assign
 * null.
 */
using System;

namespace Bluetooth
{
    public class FileEntry
    {
        public string RutaCompleta { get; set; } = string.Empty;
        public string NombreArchivo { get; set; } = string.Empty;
        private DateTime _fecha;
        /// <summary>
        /// The accessors pass the value straight to and from _fecha with no check or conversion.
        /// </summary>
        public DateTime Fecha
        {
            get => _fecha;
            set => _fecha = value;
        }
        /// <summary>
        /// Nothing here derives this text from Fecha, so whoever sets Fecha must also set this.
        /// </summary>
        public string FechaDisplay { get; set; } = string.Empty; // Para mostrar fecha legible
    }

    public class LeaderboardRow
    {
        public string Posicion { get; set; } = string.Empty;
        public string NombrePiloto { get; set; } = string.Empty;
        public string MejorTiempo { get; set; } = string.Empty;
    }

    public class LapReading
    {
        public int NumeroVuelta { get; set; }
        public string NombrePiloto { get; set; } = string.Empty;
        public string NombreCoche { get; set; } = string.Empty;
        public string TiempoFormateado { get; set; } = string.Empty;
        public double VelocidadKmh { get; set; }
        public string FlagStatus { get; set; } = string.Empty;
        public DateTime Timestamp { get; set; }
    }

    public class DriverSummary
    {
        public string NombrePiloto { get; set; } = string.Empty;
        public string NombreCoche { get; set; } = string.Empty;
        public int TotalVueltas { get; set; }
        /// <summary>
        /// Nothing ties this number to MejorTiempoFormateado, so both must be set together to stay
        /// consistent.
        /// </summary>
        public double MejorTiempo { get; set; }
        public string MejorTiempoFormateado { get; set; } = string.Empty;
        public double VelocidadPromedio { get; set; }
        public string FlagStatusFinal { get; set; } = string.Empty;
        public int PosicionFinal { get; set; }
    }

    public class LapSpeedSample
    {
        public int NumeroVuelta { get; set; }
        public string TiempoFormateado { get; set; } = string.Empty;
        public double VelocidadKmh { get; set; }
    }

    public class CarEntry
    {
        public string NombrePiloto { get; set; } = string.Empty;
        public int CocheId { get; set; }
    }
}
