namespace GalveTec.Domain
{
    /// <summary>
    /// Count direction of the chronometer: On is the countdown (Descendente), which needs a time
    /// limit and ends at zero; Off counts up (Ascendente).
    /// </summary>
    public enum ToggleState
    {
        Ascendente,
        Descendente,
        On = Descendente,
        Off = Ascendente,
    }
}
