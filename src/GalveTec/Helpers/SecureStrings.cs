using GalveTec.Common;

namespace GalveTec.Helpers
{
    /// <summary>
    /// Direcciones, cabeceras, acciones y mensajes que usa AuthApiClient con el servicio InterData
    /// </summary>
    public static class SecureStrings
    {
        public static class Api
        {
            /// <summary>
            /// Sale de InterDataConfig.ApiBaseUrl, así una ejecución local apunta al servicio de pruebas
            /// </summary>
            public static string BaseEndpoint => InterDataConfig.ApiBaseUrl + "api.php";
            public static string RegisterEndpoint => InterDataConfig.ApiBaseUrl + "registro.php";
            public static string StatusEndpoint => InterDataConfig.ApiBaseUrl + "status.php";
        }

        public static class Headers
        {
            public const string UserAgentKey = "User-Agent";
            public const string UserAgentValue = "GalveTec/1.0";
            public const string AcceptKey = "Accept";
            public const string AcceptValue = "application/json";
        }

        public static class Jwt
        {
            public const string ReauthAction = "reauth";
        }

        public static class Password
        {
            public const string ResetAction = "reset_password";
        }

        public static class Strategic
        {
            /// <summary>
            /// Una respuesta que empieza así es una página HTML, no JSON
            /// </summary>
            public const string ApiServerStatusPrefix = "<";
            public const string UseLocalAccessMessage = "El servidor no respondió como se esperaba. Se sigue con el acceso local.";
        }

        public static class Errors
        {
            public const string ErrorRequestFailed = "El servidor no aceptó la solicitud.";
            public const string ErrorJsonParse = "Respuesta no válida del servidor: ";
            public const string ErrorConnection = "Error de conexión: ";
        }
    }
}
