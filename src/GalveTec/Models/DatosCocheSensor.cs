/*
 * Carries PosMem, Carril, Stampa and tiempoSensor values; both strings default to empty rather
 * than null.
 */
namespace GalveTec.Models
{
    public class DatosCocheSensor
    {
        public int PosMem { get; set; }
        public string Carril { get; set; } = string.Empty;
        public string Stampa { get; set; } = string.Empty;
        public double tiempoSensor { get; set; }
    }
}
