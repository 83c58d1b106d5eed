using System;
using System.Threading.Tasks;
using System.Windows.Media;

namespace Bluetooth
{
    /// <summary>
    /// Evento para reportar estado de conexión BLE
    /// </summary>
    
    public class StatusMessageEventArgs : EventArgs
    {
        public string Texto { get; }
        public Brush Color { get; }
        // Estado completo sin recortar (para la UI de diagnóstico)
        public string EstadoCompleto { get; }

        /// <summary>
        /// When no full status text is given, the diagnostic text falls back to the short text.
        /// </summary>
        public StatusMessageEventArgs(string texto, Brush color, string? estadoCompleto = null)
        {
            Texto = texto;
            Color = color;
            EstadoCompleto = estadoCompleto ?? texto;
        }
    }
    
    /// <summary>
    /// Representa un ítem de la cola FIFO
    /// </summary>
    public class QueuedCommand
    {
        public string Comando { get; set; } = string.Empty;
        /// <summary>
        /// Each queued command holds a fresh completion source that the queue consumer completes to
        /// resume the waiting sender.
        /// </summary>
        public TaskCompletionSource<bool> Completion { get; set; } = new TaskCompletionSource<bool>();
        public int PosMem { get; set; }
        public DateTime EnqueueTime { get; set; }
    }
}
