/*
 * Flag states are numbered from zero in declaration order, so inserting a member shifts every
 * later value.
 */
namespace GalveTec.Common
{
    public enum FlagStatus
    {
        /// <summary>
        /// Nada is zero, which makes it the default for unset fields.
        /// </summary>
        Nada,
        Practices,
        Qualify,
        QualifyOk,
        PracticesRacing,
        QualifyRacing,
        Racing,
        Meta1,
        Meta2,
        Meta3,
        Meta,
        PitLane,
        JumpStart,
        Meta1Off, 
        Meta2Off,
        Meta3Off,
        MetaOff,
        JumpStartOff,
        RetiradoOff,
        MandoOff,
        Retirado,
        Descalificado,
        Off,
        Finished
    }
}
