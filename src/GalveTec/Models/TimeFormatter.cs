namespace GalveTec.Models
{
    public static class TimeFormatter
    {
        /// <summary>
        /// Seconds as text with two decimals ("12.34s"), as TiempoActual shows them; 0 or less is
        /// empty.
        /// </summary>
        public static string FormatTime(double seconds)
        {
            return seconds > 0 ? $"{seconds:F2}s" : "";
        }
    }
}
