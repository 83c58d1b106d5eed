namespace GalveTec.Models
{
    public class Coche
    {
        public int Id { get; set; }
        public string Identificador { get; set; } = string.Empty;
        public string Nombre { get; set; } = string.Empty;
        public string FullPatchFoto { get; set; } = string.Empty;
        public string Dorsal { get; set; } = string.Empty;
        public int PosMem { get; set; }
        public int PilotoID { get; set; }
        public int EscuderiaID { get; set; }
        public int Velocidad { get; set; }
        public int Freno { get; set; }
        public bool Luces { get; set; }
    }
}
