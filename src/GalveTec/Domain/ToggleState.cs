namespace GalveTec.Domain
{
    /// <summary>
    /// Count direction of the chronometer: On counts up (Ascendente), Off counts down (Descendente).
    /// </summary>
    public enum ToggleState
    {
        Ascendente,
        Descendente,
        On = Ascendente,
        Off = Descendente,
    }
}
