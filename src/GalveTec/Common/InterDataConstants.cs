namespace GalveTec.Common
{
    /// <summary>
    /// Textos de estado y colores que InterDataSessionManager envía a la interfaz
    /// </summary>
    public static class InterDataConstants
    {
        // ================== ESTADOS DE SESIÓN ================== //

        public const string LOGIN_REQUERIDO = "○ INTERDATA - Inicia sesión";
        public const string USUARIO_ELIMINADO = "○ INTERDATA - Cuenta de otro equipo, inicia sesión";
        public const string SESION_INVALIDA = "○ INTERDATA - Sesión no válida, inicia sesión";
        public const string CUENTA_BLOQUEADA = "○ INTERDATA - Cuenta bloqueada: ";
        public const string INTERDATA_EXPIRADA = "○ INTERDATA - Membresía vencida";
        public const string CUENTA_DEMO = "○ INTERDATA - Cuenta DEMO";
        public const string SIN_CONEXION = "Sin conexión a internet";
        public const string LOGIN_FALLIDO = "No se pudo iniciar sesión";

        // ================== ESTADOS DE INTERNET ================== //

        public const string INTERNET_ONLINE = "● INTERNET";
        public const string INTERNET_OFFLINE = "○ SIN INTERNET";

        // ================== COLORES ================== //

        public const string COLOR_ONLINE = "Green";
        public const string COLOR_OFFLINE = "Red";
    }
}
