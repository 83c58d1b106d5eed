namespace GalveTec
{
    /// <summary>
    /// Textos fijos del cronómetro (CronometroControl).
    /// </summary>
    public static class Recursos
    {
        public const string Cronometro_Formato = @"hh\:mm\:ss";
        public const string Cronometro_DisplayDefault = "00:00:00";
        public const string Cronometro_Tooltip_Ascendente = "ascendente";
        public const string Cronometro_Tooltip_Regresivo = "regresivo";
        public const string Cronometro_Tooltip_Instruccion_Principal = "Clic para cambiar el modo del cronómetro: ";
        public const string Cronometro_Tooltip_Instruccion_Espejo = "Cronómetro espejo, modo ";
        public const string Cronometro_Titulo_Ascendente = "TIEMPO";
        public const string Cronometro_Titulo_Descendente = "TIEMPO RESTANTE";
        public const string Cronometro_Estado_Listo = "Listo";
        public const string Cronometro_Estado_Corriendo = "En marcha";
        public const string Cronometro_Estado_Pausa = "Pausa";
        public const string Cronometro_Estado_Finalizado = "Finalizado";
    }
}
