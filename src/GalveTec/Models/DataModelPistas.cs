/*
 * Holds the Pista, Tramo and Pitlane lists, each initialised empty rather than null, with a
 * last-used Id counter for each, all starting at 0.
 */
using System.Collections.Generic;

namespace GalveTec.Models
{
    public class DataModelPistas
    {
        public List<Pista> Pistas { get; set; } = new List<Pista>();
        public List<Tramo> Tramos { get; set; } = new List<Tramo>();
        public List<Pitlane> Pitlane { get; set; } = new List<Pitlane>();

        public int UltimoIdPista { get; set; } = 0;
        public int UltimoIdTramo { get; set; } = 0;
        public int UltimoIdPitLan { get; set; } = 0;
    }
}
