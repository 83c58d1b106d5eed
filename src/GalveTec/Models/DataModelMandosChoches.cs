/*
 * Groups the Mando, Coche, Piloto and Escuderia lists in one object. Each list starts empty rather
 * than null, and each kind has a last-used Id counter starting at 0.
 */
using System.Collections.Generic;

namespace GalveTec.Models
{
    public class DataModelMandosChoches
    {
        public List<Mando> Mandos { get; set; } = new List<Mando>();
        public List<Coche> Coches { get; set; } = new List<Coche>();
        public List<Piloto> Pilotos { get; set; } = new List<Piloto>();
        public List<Escuderia> Escuderias { get; set; } = new List<Escuderia>();

        // Propiedades para manejo de IDs secuenciales
        public int UltimoIdMando { get; set; } = 0;
        public int UltimoIdCoche { get; set; } = 0;
        public int UltimoIdPiloto { get; set; } = 0;
        public int UltimoIdEscuderia { get; set; } = 0;
    }
}
