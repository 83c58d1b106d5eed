/*
 * Five states; Nada comes first, so it is the zero default.
 */
namespace GalveTec.Common
{
    public enum EstadoCompetencia
    {
        Nada,
        SiTiempoNoVueltas,
        NoTiempoSiVueltas,
        SiTiempoSiVueltas,
        NoTiempoNoVueltas
    }
}
