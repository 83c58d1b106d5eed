using System;

namespace GalveTec.Models
{
    /// <summary>
    /// Race settings of the race window, saved to VarGlobal.CompetenciaConfigPath when the
    /// starting grid is prepared and applied again when the window opens.
    /// </summary>
    public class CompetenciaConfig
    {
        public bool PitlaneOnOff { get; set; }
        public int NumeroDeVueltas { get; set; }
        public int Horas { get; set; }
        public int Minutos { get; set; }
        public int Segundos { get; set; }
        public int Milisegundos { get; set; }
        public DateTime LastModified { get; set; } = DateTime.Now;
    }
}
