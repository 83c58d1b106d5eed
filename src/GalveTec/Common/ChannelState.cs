namespace GalveTec.Common
{
    /// <summary>
    /// State of the received-data channel (TipoDatoRecibido.datoAT).
    /// </summary>
    public enum ChannelState
    {
    }
}
