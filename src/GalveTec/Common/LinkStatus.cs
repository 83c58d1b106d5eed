namespace GalveTec.Common
{
    /// <summary>
    /// State of the race in the race window (Carreras.raceState). Parado is the default: the
    /// window is idle and the lap preview may be rebuilt. Salida is the race from lights out:
    /// sensor passes count laps and the finish conditions are checked. CarreraFinalizada and
    /// Finished end it; CarreraCancelada is a start stopped before the lights went out, which
    /// saves nothing.
    /// </summary>
    public enum LinkStatus
    {
        Parado,
        Iniciado,
        Pausado,
        Salida,
        ConteoVueltas,
        CarreraFinalizada,
        CarreraCancelada,
        Stopped,
        Paused,
        Active,
        Finished,
        Disconnected,
        Connected
    }
}
