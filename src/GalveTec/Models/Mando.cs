/*
 * Describes one Mando by Id, Identificador, Color, PosMem and Nombre; strings default to empty.
 */
namespace GalveTec.Models
{
    public class Mando
    {
        public int Id { get; set; }
        public string Identificador { get; set; } = string.Empty;
        public string Color { get; set; } = string.Empty;
        public int PosMem { get; set; }
        public string Nombre { get; set; } = string.Empty;
    }
}
