namespace GalveTec.Common
{
    /// <summary>
    /// Ten 0xFF bytes written as text.
    /// </summary>
    public class ConstGlobales
    {
        // Valor predeterminado de 10 bytes en hexadecimal
        public const string PATRON_VACIO =
            "0XFF 0XFF 0XFF 0XFF 0XFF 0XFF 0XFF 0XFF 0XFF 0XFF";
    }
}
