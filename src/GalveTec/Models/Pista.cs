/*
 * Identifies one Pista by Id, Nombre and a MAC string.
 */
namespace GalveTec.Models
{
    public class Pista
    {
        public int Id { get; set; }
        public string Nombre { get; set; } = string.Empty;
        public string MAC { get; set; } = string.Empty;
    }
}
