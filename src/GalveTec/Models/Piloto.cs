namespace GalveTec.Models
{
    public class Piloto
    {
        public int Id { get; set; }
        public string Nombre { get; set; } = string.Empty;
        public string Dorsal { get; set; } = string.Empty;
        public string Nacionalidad { get; set; } = string.Empty;
        public string FotoPath { get; set; } = string.Empty;
    }
}
