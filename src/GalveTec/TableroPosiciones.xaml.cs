using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GalveTec.Controls;
using GalveTec.Models;

namespace GalveTec
{
    /// <summary>
    /// Standings board shown on a second monitor. It mirrors the race window: the standings, the
    /// lap label and a mirrored chronometer (TableroPosicionesControl).
    /// </summary>
    public partial class TableroPosiciones : Window
    {
        public TableroPosiciones(Window owner)
        {
            InitializeComponent();
            Owner = owner;
        }

        public void ActualizarTablaPosiciones(IEnumerable<PosicionPistaModel> posiciones)
        {
            // A copy is bound, so the board redraws every row on each call.
            PosicionesItemsControl.ItemsSource = posiciones?.ToList();
        }

        public void ActualizarLabelVuelta(string titulo, string modo, string vuelta)
        {
            TituloTextBlock.Text = titulo;
            ModoTextBlock.Text = modo;
            VueltaTextBlock.Text = vuelta;
        }

        public void ActualizarTiempoMostrado(TimeSpan tiempo)
        {
            TableroPosicionesControl.TimeText.Text = tiempo.ToString(Recursos.Cronometro_Formato);
        }

        /// <summary>
        /// Copies the count direction, the time limit and the shown time of the owner's
        /// chronometer to the mirrored one; its running state is set by the owner.
        /// </summary>
        public void RestaurarEstadoCronometroActual()
        {
            CronometroControl principal = Owner?.FindName("chronometer") as CronometroControl;
            if (principal == null)
            {
                return;
            }
            TableroPosicionesControl.DireccionConteo = principal.DireccionConteo;
            TimeSpan limite = principal.TiempoLimite;
            TableroPosicionesControl.SetTimeFromParts(limite.Hours, limite.Minutes, limite.Seconds, limite.Milliseconds);
            ActualizarTiempoMostrado(principal.TiempoActual);
        }
    }
}
