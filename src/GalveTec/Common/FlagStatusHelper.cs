namespace GalveTec.Common
{
    /// <summary>
    /// Groups of FlagStatus values that the race window treats alike.
    /// </summary>
    public static class FlagStatusHelper
    {
        /// <summary>
        /// True for a car that is switched off: Off and every status with the Off suffix.
        /// </summary>
        public static bool EsEstadoOff(FlagStatus status)
        {
            switch (status)
            {
                case FlagStatus.Off:
                case FlagStatus.Meta1Off:
                case FlagStatus.Meta2Off:
                case FlagStatus.Meta3Off:
                case FlagStatus.MetaOff:
                case FlagStatus.JumpStartOff:
                case FlagStatus.RetiradoOff:
                case FlagStatus.MandoOff:
                    return true;
                default:
                    return false;
            }
        }
    }
}
