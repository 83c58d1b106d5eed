/*
 * Holds one user's account and license state, stored as JSON with snake_case keys, plus the
 * request and response shapes for login and registration calls. ActualizarDesdeServidor copies a
 * successful LoginResponse into the record, stamps the verification times and then calls
 * ActualizarFechaSegura to store a hashed safe date. DiasRestantes feeds EstaVigente, which
 * CacheOfflineValido also requires, so an offline cache only counts while license days remain.
 * Every date is kept as a string and read back with DateTime.TryParse; a null, empty or unparsable
 * value gives 0 or false.
 */
using System;
using System.Text.Json.Serialization;

namespace GalveTec.Models
{
    public class UsuarioInterData
    {
        [JsonPropertyName("email")]
        public string? Email { get; set; }

        [JsonPropertyName("password")]
        public string? Password { get; set; }

        [JsonPropertyName("licencia_tipo")]
        public string? InterDataTipo { get; set; }

        [JsonPropertyName("fecha_inicio")]
        public string? FechaInicio { get; set; }

        [JsonPropertyName("fecha_expira")]
        public string? FechaExpira { get; set; }

        [JsonPropertyName("hardware_id")]
        public string? HardwareId { get; set; }

        [JsonPropertyName("nombre_computadora")]
        public string? NombreComputadora { get; set; }

        [JsonPropertyName("ultima_consulta")]
        public string? UltimaConsulta { get; set; }

        [JsonPropertyName("estado")]
        public string? Estado { get; set; }

        [JsonPropertyName("ultima_verificacion_online")]
        public string? UltimaVerificacionOnline { get; set; }

        [JsonPropertyName("dias_cache_restantes")]
        public int DiasCacheRestantes { get; set; }

        [JsonPropertyName("modo_offline_activo")]
        public bool ModoOfflineActivo { get; set; }

        [JsonPropertyName("ultima_verificacion_exitosa")]
        public bool UltimaVerificacionExitosa { get; set; }

        /// <summary>
        /// Written only together with FechaHash by ActualizarFechaSegura; FechaValida recomputes
        /// the hash of this string and compares it with FechaHash.
        /// </summary>
        [JsonPropertyName("ultima_fecha_segura")]
        public string? UltimaFechaSegura { get; set; }

        [JsonPropertyName("fecha_hash")]
        public string? FechaHash { get; set; }

        [JsonPropertyName("verificaciones_offline")]
        public int VerificacionesOffline { get; set; }

        /// <summary>
        /// Only moves forward: ActualizarFechaSegura replaces it just when the current time is
        /// later than the stored value.
        /// </summary>
        [JsonPropertyName("max_fecha_registrada")]
        public string? MaxFechaRegistrada { get; set; }

        [JsonPropertyName("dias_restantes_servidor")]
        public int DiasRestantesServidor { get; set; }

        [JsonPropertyName("cache_servidor_expira")]
        public string? CacheServidorExpira { get; set; }

        [JsonPropertyName("ultima_verificacion_servidor")]
        public string? UltimaVerificacionServidor { get; set; }

        // === CAMPOS DE SESIÓN ÚNICA ===
        [JsonPropertyName("session_token")]
        public string? SessionToken { get; set; }

        // === CAMPOS PARA USUARIOS GRATUITOS ===
        [JsonPropertyName("membresia_activa")]
        public bool MembresiaActiva { get; set; }

        // Método para calcular días restantes
        public int DiasRestantes()
        {
            // No asignar días automáticamente para estado demo
            if (Estado == "DEMO") return 0;
            // An expiry that is null or empty counts as zero days, which also makes EstaVigente
            // false.
            if (string.IsNullOrEmpty(FechaExpira)) return 0;

            if (DateTime.TryParse(FechaExpira, out DateTime expira))
            {
                // Subtracting the date parts counts calendar days, not elapsed time: with expiry
                // at half past midnight tomorrow and the clock at 23:59 today, the result is 1 day
                // although only 31 minutes remain.
                int dias = (expira.Date - DateTime.Now.Date).Days; // Calcular días calendario en lugar de total de horas
                // An expiry already in the past gives a negative difference, which is clamped to 0
                // here.
                return Math.Max(0, dias); // Devolver 0 si ya expiró
            }
            return 0;
        }

        // Método para actualizar con datos del servidor
        public void ActualizarDesdeServidor(LoginResponse response)
        {
            // A null or failed response returns early, so nothing in the record changes, not even
            // the verification timestamps.
            if (response == null || !response.Success) return;

            // A missing server state falls back to "DEMO", and that value makes DiasRestantes
            // return 0 regardless of FechaExpira.
            Estado = response.EstadoInterData ?? "DEMO";

            // Si no hay fecha o días, marcar como sin licencia
            if (string.IsNullOrEmpty(response.FechaExpira) || response.DiasRestantes == 0)
            {
                // A response with DiasRestantes 0 clears the stored expiry even when the server
                // did send a date.
                FechaExpira = null;
                DiasRestantesServidor = 0;
                InterDataTipo = "Sin licencia";
            }
            else
            {
                FechaExpira = response.FechaExpira;
                DiasRestantesServidor = response.DiasRestantes;
                // A null license type from the server keeps whatever type was stored before.
                InterDataTipo = response.InterDataTipo ?? InterDataTipo;
            }

            // Información básica que puede cambiar
            Email = response.Email ?? Email;
            // Email and computer name keep their previous values when the server omits them.
            NombreComputadora = response.NombreComputadora ?? NombreComputadora;
            // Unlike the fields above, this flag is always overwritten, so a missing value in the
            // response turns it false.
            MembresiaActiva = response.MembresiaActiva;

            // Información de sesión única
            if (!string.IsNullOrEmpty(response.SessionToken))
                SessionToken = response.SessionToken;

            // Información de caché
            UltimaVerificacionServidor = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // The same current local time is stored for both the 24-hour server cache check and
            // the 7-day offline cache check.
            UltimaVerificacionOnline = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            UltimaVerificacionExitosa = true;

            // Calcular expiración del caché (24 horas desde ahora)
            CacheServidorExpira = DateTime.Now.AddHours(24).ToString("yyyy-MM-dd HH:mm:ss");

            // Guardar fecha segura para próxima verificación
            ActualizarFechaSegura();
        }

        // Verificar si está vigente
        public bool EstaVigente()
        {
            // Strictly greater than zero, so a license that expires today (0 calendar days left)
            // is already not current.
            return DiasRestantes() > 0;
        }

        // Verificar si el caché offline es válido (7 días)
        public bool CacheOfflineValido()
        {
            if (string.IsNullOrEmpty(UltimaVerificacionOnline))
                return false;

            if (DateTime.TryParse(UltimaVerificacionOnline, out DateTime ultimaVerificacion))
            {
                // Fractional days are kept here: verification 3.5 days ago gives 3.5, within the
                // 7-day window.
                double diasDesdeVerificacion = (DateTime.Now - ultimaVerificacion).TotalDays;

                // ⚠️ PROTECCIÓN ANTI-MANIPULACIÓN: Fecha en el futuro = inválido
                if (diasDesdeVerificacion < 0)
                    return false;

                // Even inside the 7-day window, the cache is rejected once the license itself has
                // no days left.
                return diasDesdeVerificacion <= 7 && EstaVigente();
            }
            return false;
        }

        // Calcular días de caché restantes
        public int DiasCacheRestantesCalculados()
        {
            if (string.IsNullOrEmpty(UltimaVerificacionOnline))
                return 0;

            if (DateTime.TryParse(UltimaVerificacionOnline, out DateTime ultimaVerificacion))
            {
                double diasTranscurridos = (DateTime.Now - ultimaVerificacion).TotalDays;

                // ⚠️ PROTECCIÓN ANTI-MANIPULACIÓN: Fecha futura
                if (diasTranscurridos < 0)
                    return 0;

                // The cast drops the fraction: after 6.9 days it gives 7 - 6 = 1 day left, after
                // 7.5 days it gives 0, and anything later stays clamped at 0.
                return Math.Max(0, 7 - (int)diasTranscurridos);
            }
            return 0;
        }

        // Verificar caché del servidor (24 horas)
        public bool CacheServidorValido()
        {
            if (string.IsNullOrEmpty(UltimaVerificacionServidor))
                return false;

            if (DateTime.TryParse(UltimaVerificacionServidor, out DateTime ultimaVerificacion))
            {
                // TotalHours is fractional, so 24.01 hours after the stamp the server cache no
                // longer counts.
                double horasTranscurridas = (DateTime.Now - ultimaVerificacion).TotalHours;
                return horasTranscurridas <= 24;
            }
            return false;
        }

        public void ActualizarFechaSegura()
        {
            // One DateTime.Now value is reused so that the stored string, its hash and the
            // maximum-date comparison all refer to the same instant.
            DateTime fechaActual = DateTime.Now;
            UltimaFechaSegura = fechaActual.ToString("yyyy-MM-dd HH:mm:ss");

            // The hash covers the exact formatted string, so any edit to UltimaFechaSegura without
            // recomputing FechaHash makes FechaValida return false.
            FechaHash = ComputeHash(UltimaFechaSegura);

            // Registrar la fecha máxima vista
            if (string.IsNullOrEmpty(MaxFechaRegistrada) || (DateTime.TryParse(MaxFechaRegistrada, out DateTime maxActual) && fechaActual > maxActual))
            {
                // When the stored maximum cannot be parsed, TryParse fails and the value is left
                // unchanged rather than overwritten.
                MaxFechaRegistrada = fechaActual.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        /// <summary>
        /// Returns true when either the date or its hash is missing; otherwise it recomputes the
        /// hash and compares.
        /// </summary>
        private bool FechaValida()
        {
            if (string.IsNullOrEmpty(UltimaFechaSegura) || string.IsNullOrEmpty(FechaHash))
                return true; // Primera vez, no hay cómo validar

            return ComputeHash(UltimaFechaSegura) == FechaHash;
        }

        /// <summary>
        /// Appends a constant salt to the text, hashes the UTF-8 bytes with SHA-256 and returns the
        /// 32-byte digest as a 44-character Base64 string.
        /// </summary>
        private string ComputeHash(string text)
        {
            const string salt = "<HASH_SALT_PLACEHOLDER>";
            using (var sha256 = System.Security.Cryptography.SHA256.Create())
            {
                var bytes = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text + salt));
                return Convert.ToBase64String(bytes);
            }
        }
    }

    // === CLASES PARA EL SERVIDOR ===
    public class LoginRequest
    {
        [JsonPropertyName("email")]
        public string? Email { get; set; }

        [JsonPropertyName("password")]
        public string? Password { get; set; }

        [JsonPropertyName("hardware_id")]
        public string? HardwareId { get; set; }

        [JsonPropertyName("nombre_computadora")]
        public string? NombreComputadora { get; set; }

        /// <summary>
        /// Preset to "login", so a request built without setting Action is sent as a login.
        /// </summary>
        [JsonPropertyName("action")]
        public string Action { get; set; } = "login";
    }

    public class LoginResponse
    {
        [JsonPropertyName("success")]
        public bool Success { get; set; }

        [JsonPropertyName("message")]
        public string? Message { get; set; }

        [JsonPropertyName("user_id")]
        public int UserId { get; set; }

        [JsonPropertyName("email")]
        public string? Email { get; set; }

        [JsonPropertyName("licencia_tipo")]
        public string? InterDataTipo { get; set; }

        [JsonPropertyName("fecha_expira")]
        public string? FechaExpira { get; set; }

        [JsonPropertyName("estado_licencia")]
        public string? EstadoInterData { get; set; }

        [JsonPropertyName("dias_restantes")]
        public int DiasRestantes { get; set; }

        [JsonPropertyName("locked")]
        public bool Locked { get; set; }

        [JsonPropertyName("hardware_id")]
        public string? HardwareId { get; set; }

        [JsonPropertyName("nombre_computadora")]
        public string? NombreComputadora { get; set; }

        [JsonPropertyName("primera_activacion")]
        public bool PrimeraActivacion { get; set; }

        [JsonPropertyName("es_app")]
        public bool EsApp { get; set; }

        /// <summary>
        /// ActualizarDesdeServidor reads SessionToken under the key "session_token", not this
        /// "token_sesion" field.
        /// </summary>
        [JsonPropertyName("token_sesion")]
        public string? TokenSesion { get; set; }

        [JsonPropertyName("demo_mode")]
        public bool DemoMode { get; set; }

        // === CAMPOS PARA USUARIOS GRATUITOS ===
        [JsonPropertyName("membresia_activa")]
        public bool MembresiaActiva { get; set; }

        // === CAMPOS PARA SESIÓN ÚNICA ===
        [JsonPropertyName("session_token")]
        public string? SessionToken { get; set; }

        /// <summary>
        /// Parsed from the server reply; ActualizarDesdeServidor does not copy this flag into
        /// UsuarioInterData.
        /// </summary>
        [JsonPropertyName("reauth_required")]
        public bool ReauthRequired { get; set; }

        // === CAMPOS PARA CACHE OFFLINE CONFIGURABLE ===
        [JsonPropertyName("offline_cache_days")]
        public int OfflineCacheDays { get; set; }

        // === CAMPOS PARA VALIDACIÓN ANTI-BACKDATING ===
        [JsonPropertyName("server_time")]
        public string? ServerTime { get; set; }

        [JsonPropertyName("server_timezone")]
        public string? ServerTimezone { get; set; }
    }

    /// <summary>
    /// Holds a login response together with a canonical string form of it and a signature, under
    /// separate JSON keys.
    /// </summary>
    public class SignedLicenseEnvelope
    {
        [JsonPropertyName("payload")]
        public LoginResponse? Payload { get; set; }

        [JsonPropertyName("payload_canonical")]
        public string? PayloadCanonical { get; set; }

        [JsonPropertyName("signature")]
        public string? Signature { get; set; }
    }

    /// <summary>
    /// Registration sends only email and password, with no hardware id or action field as
    /// LoginRequest has.
    /// </summary>
    public class RegistroRequest
    {
        [JsonPropertyName("email")]
        public string? Email { get; set; }

        [JsonPropertyName("password")]
        public string? Password { get; set; }
    }

    public class RegistroResponse
    {
        [JsonPropertyName("success")]
        public bool Success { get; set; }

        [JsonPropertyName("message")]
        public string? Message { get; set; }

        [JsonPropertyName("email_enviado")]
        public bool EmailEnviado { get; set; }

        [JsonPropertyName("usuario_id")]
        public int UsuarioId { get; set; }
    }
}
