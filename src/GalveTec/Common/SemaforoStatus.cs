/*
 * Four light states; Off comes first, so it is the default.
 */
namespace GalveTec.Common
{
    public enum SemaforoStatus
    {
        Off,
        Rojo,
        Verde,
        Amarillo
    }
}
