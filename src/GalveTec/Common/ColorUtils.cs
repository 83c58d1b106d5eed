using System;
using System.Windows.Media;

namespace GalveTec.Common
{
    public static class ColorUtils
    {
        /// <summary>
        /// Calcula el color de contraste apropiado (blanco o negro) para un color de fondo dado
        /// basado en el brillo percibido del color
        /// </summary>
        /// <param name="backgroundColor">Color de fondo</param>
        /// <returns>Color de texto con buen contraste</returns>
        public static Color GetContrastingTextColor(Color backgroundColor)
        {
            // Calcular el brillo percibido usando la fórmula: 0.299*R + 0.587*G + 0.114*B
            double brightness =
                (0.299 * backgroundColor.R
                    + 0.587 * backgroundColor.G
                    + 0.114 * backgroundColor.B)
                / 255.0;

            // Si el brillo es mayor a 0.5, usar texto negro, si no, usar blanco
            return brightness > 0.5 ? Colors.Black : Colors.White;
        }

        /// <summary>
        /// Convierte una cadena de color hexadecimal a un objeto Color
        /// </summary>
        /// <param name="hexColor">Color en formato hexadecimal (ej: "#FF0000")</param>
        /// <returns>Objeto Color</returns>
        public static Color HexToColor(string hexColor)
        {
            // Strings without a leading '#' become gray and never reach ColorConverter, so color
            // names such as "Red" are rejected.
            if (string.IsNullOrEmpty(hexColor) || !hexColor.StartsWith("#"))
            {
                return Colors.Gray;
            }

            try
            {
                return (Color)ColorConverter.ConvertFromString(hexColor);
            }
            catch
            {
                return Colors.Gray;
            }
        }

        /// <summary>
        /// Obtiene el color de texto con buen contraste para un color de fondo hexadecimal
        /// </summary>
        /// <param name="hexBackgroundColor">Color de fondo en formato hexadecimal</param>
        /// <returns>Color de texto con buen contraste</returns>
        public static Color GetTextColorForBackground(string hexBackgroundColor)
        {
            Color backgroundColor = HexToColor(hexBackgroundColor);
            return GetContrastingTextColor(backgroundColor);
        }
    }
}
