using System.Collections.Generic;

namespace GalveTec.Models
{
    public class Tramo
    {
        public int Id { get; set; }
        public string PistaMAC { get; set; } = string.Empty;
        // Indices de piezas en orden (8 piezas por tramo)
        public List<int> Piezas { get; set; } = new List<int>(new int[8]);
    }
}
