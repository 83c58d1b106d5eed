namespace GalveTec.Common
{
    /// <summary>
    /// State of the race in the race window (Carreras.raceState). Parado is the default: the
    /// window is idle and the lap preview may be rebuilt. Salida is the state in which sensor
    /// passes count laps, and Active the one in which the finish conditions are checked.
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
