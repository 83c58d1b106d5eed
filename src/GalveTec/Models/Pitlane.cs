/*
 * Holds pit-lane settings tied to a PistaMAC: whether it is used, fuel and tyre seconds, and a
 * combo index for each.
 */
namespace GalveTec.Models
{
    public class Pitlane
    {
        public int Id { get; set; }

        // Configuración de la pista
        public string PistaMAC { get; set; } = string.Empty;
        public bool UsarPista { get; set; }

        // Configuración del pitlane
        public int GasolinaSegundos { get; set; }
        public int NeumaticosSegundos { get; set; }

        public int ComboGasolinaIndice { get; set; }
        public int ComboNeumaticosIndice { get; set; }
    }
}
