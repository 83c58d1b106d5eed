/*
 * Holds one program-wide ChannelState value that any code may read or replace.
 */
using Bluetooth;
using GalveTec.Common;

namespace GalveTec.Common
{
    public static class TipoDatoRecibido
    {
        public static ChannelState datoAT { get; set; }
    }
}
