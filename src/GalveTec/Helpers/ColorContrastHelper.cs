/*
 * Picks black or white text for a background by computing the background's WCAG relative luminance
 * and choosing whichever colour gives the higher contrast ratio.
 */
using System;
using System.Windows.Media;

namespace GalveTec.Helpers
{
    public static class ColorContrastHelper
    {
        public static Color GetHighContrastColor(Color backgroundColor)
        {
            double r = backgroundColor.R / 255.0;
            double g = backgroundColor.G / 255.0;
            double b = backgroundColor.B / 255.0;

            // Linearize
            r = (r <= 0.03928) ? r / 12.92 : Math.Pow((r + 0.055) / 1.055, 2.4);
            g = (g <= 0.03928) ? g / 12.92 : Math.Pow((g + 0.055) / 1.055, 2.4);
            b = (b <= 0.03928) ? b / 12.92 : Math.Pow((b + 0.055) / 1.055, 2.4);

            double luminance = 0.2126 * r + 0.7152 * g + 0.0722 * b;

            // White has luminance 1, hence the 1.05. Example: grey 128,128,128 gives a luminance
            // of about 0.216, so white scores about 3.95 and black about 5.32, and black wins.
            // Black wins whenever the luminance is at least about 0.179.
            double contrastWhite = 1.05 / (luminance + 0.05);
            double contrastBlack = (luminance + 0.05) / 0.05;

            // Return black if contrast with black is higher or equal (prefer readable black on bright backgrounds).
            if (contrastBlack >= contrastWhite)
            {
                return Colors.Black;
            }

            return Colors.White;
        }
    }
}
