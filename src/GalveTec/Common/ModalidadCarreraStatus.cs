/*
 * Five states; Off comes first, so it is the zero default.
 */
namespace GalveTec.Common
{
    public enum ModalidadCarreraStatus
    {
        Off,
        SiHayTiempoNoHayVueltas,
        NoHayTiempoSiHayVueltas,
        SiHayTiempoSiHayVueltas,
        NoHayTiempoNoHayVueltas
    }
}
