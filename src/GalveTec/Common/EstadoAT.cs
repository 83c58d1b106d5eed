/*
 * Names states that are numbered from zero in declaration order, since no member sets its own
 * value.
 */
namespace GalveTec.Common
{
    public enum EstadoAT
    {
        /// <summary>
        /// Zero, so this is the default value.
        /// </summary>
        NADA,
        InicialConexion,
        VersionSecuencia,
        PitlaneSecuencia,
        SecuenciaAT,
        MCP_Listado,
        PARE,
        PARE_Paso1,
        PARE_Paso2,
        MEMO,
        EMPA_SI,
        EMPA_Reset,
        EMPA_OK,
        ELIM,
        ModoCarreraListado,
        ModoCarreraPracticas,
        ModoCarreraClasificacion,
        ModoCarreraCompetencia,
    }
}
