namespace GalveTec.Models
{
    public class Escuderia
    {
        public int Id { get; set; }
        public string Nombre { get; set; } = string.Empty;
        public string Pais { get; set; } = string.Empty;
        public string LogoPath { get; set; } = string.Empty;
    }
}
