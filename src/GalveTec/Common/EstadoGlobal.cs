namespace GalveTec.Common
{
    /// <summary>
    /// Process-wide mutable state with no locking; readers on other threads may see stale values.
    /// </summary>
    public static class EstadoGlobal
    {
        public static EstadoCompetencia EstadoCompetenciaActual { get; set; } =
            EstadoCompetencia.Nada;

        // Estado parseo rovermando
        public static EstadoAT EstadoActual { get; set; } =
            EstadoAT.InicialConexion;

        // Estado de la bandera
        public static FlagStatus EstadoFlag { get; set; } = FlagStatus.Nada;

        // Estado del semáforo
        public static SemaforoStatus EstadoSemaforo { get; set; } =
            SemaforoStatus.Off;

        // Estado de modalidad de carrera
        public static ModalidadCarreraStatus EstadoModalidadCarrera { get; set; } =
            ModalidadCarreraStatus.Off;
    }
}
