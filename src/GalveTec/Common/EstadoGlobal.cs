namespace GalveTec.Common
{
    public enum ModalidadCarreraStatus
    {
        Off, // Modalidad apagada
        On, // Modalidad encendida
    }

    public enum EstadoCompetencia
    {
        Inicio,
        Reanudar,
        Parar,
        Final,
        Nada,
        Off,
    }

    public enum EstadoAT
    {
        /// <summary>
        /// En este estado AT manda preguntar el nombre del módulo Bluetooth
        /// Esto posibilita saber si la conexion esta funcionando 
        /// </summary>
        InicialConexion,
        FinalConexion,
        PreEncendido,
        Encendido,
        Funcionando,
        PreApagado,
        Apagado,
        Pared,
        Emergencia,
        Retirada,
    }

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
