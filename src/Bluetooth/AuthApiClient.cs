/*
 * Sends login, reauthentication, registration and password-reset requests as UTF-8 JSON POSTs, and
 * a status check as a GET, all through one HttpClient. Its handler keeps cookies from one response
 * for later calls on the same instance. Each POST reads the body as text whatever the status code.
 * A body starting with a configured prefix becomes a failed result carrying the local-access
 * message. Login results go through LicenseSignatureVerifier.VerifyAndExtract, while registration
 * is plainly deserialized, and every method turns exceptions into return values instead of
 * throwing.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Localization;
using GalveTec.Helpers;
using GalveTec.Models;

namespace Bluetooth;

/// <summary>
/// Servicio para comunicarse con la API
/// </summary>
public class AuthApiClient : IDisposable
{
    /// <summary>
    /// Shared by every request method, so the default headers and the 30-second timeout set in the
    /// constructor apply to each call.
    /// </summary>
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Kept so Dispose can release it; its CookieContainer carries cookies set by one response,
    /// such as a session cookie from login, into later requests.
    /// </summary>
    private readonly HttpClientHandler _handler;

    public AuthApiClient()
    {
        // Redirects are followed automatically, so the body that is read comes from the final
        // location.
        _handler = new HttpClientHandler
        {
            AllowAutoRedirect = true,
            UseCookies = true,
            CookieContainer = new CookieContainer()
        };

        _httpClient = new HttpClient(_handler);
        // A request running past 30 seconds is cancelled, and the resulting exception reaches the
        // general catch, giving an ErrorConnection message.
        _httpClient.Timeout = TimeSpan.FromSeconds(30);
        _httpClient.DefaultRequestHeaders.Add(SecureStrings.Headers.UserAgentKey, SecureStrings.Headers.UserAgentValue);
        _httpClient.DefaultRequestHeaders.Add(SecureStrings.Headers.AcceptKey, SecureStrings.Headers.AcceptValue);
    }

    /// <summary>
    /// Login con email + password + hardware_id
    /// </summary>
    public async Task<LoginResponse> LoginAsync(string email, string password, string hardwareId)
    {
        // Every failure path returns a LoginResponse with Success false, so callers only need to
        // check Success and Message.
        try
        {
            var requestData = new LoginRequest
            {
                Email = email,
                Password = password,
                HardwareId = hardwareId,
                NombreComputadora = Environment.MachineName
            };

            // The content type reuses the configured Accept value, so the request declares the
            // same media type it asks for.
            var content = new StringContent(
                JsonSerializer.Serialize(requestData),
                Encoding.UTF8,
                SecureStrings.Headers.AcceptValue
            );

            var response = await _httpClient.PostAsync($"{SecureStrings.Api.BaseEndpoint}", content);
            // The status code is never checked, so an error status with a JSON body is handled
            // like a success.
            var responseJson = await response.Content.ReadAsStringAsync();

            // Detectar si el servidor devolvió HTML en vez de JSON
            if (!string.IsNullOrEmpty(responseJson) && 
                responseJson.TrimStart().StartsWith(SecureStrings.Strategic.ApiServerStatusPrefix))
            {
                return new LoginResponse
                {
                    Success = false,
                    Message = SecureStrings.Strategic.UseLocalAccessMessage
                };
            }

            // When the verifier yields null, a generic request-failed response is returned in its
            // place.
            var loginResponse = LicenseSignatureVerifier.VerifyAndExtract(responseJson);
            if (loginResponse == null)
            {
                loginResponse = new LoginResponse 
                { 
                    Success = false, 
                    Message = SecureStrings.Errors.ErrorRequestFailed 
                };
            }

            return loginResponse;
        }
        catch (JsonException ex)
        {
            // This catch comes before the general one so parse errors get their own prefix; the
            // message is that prefix followed by the exception text.
            return new LoginResponse
            {
                Success = false,
                Message = SecureStrings.Errors.ErrorJsonParse + ex.Message
            };
        }
        catch (Exception ex)
        {
            return new LoginResponse
            {
                Success = false,
                Message = SecureStrings.Errors.ErrorConnection + ex.Message
            };
        }
    }

    /// <summary>
    /// Login con reautenticación + hardware_id
    /// </summary>
    public async Task<LoginResponse> LoginWithReauthAsync(string key, string email, string hardwareId)
    {
        try
        {
            // An anonymous object with default serializer options keeps the property names exactly
            // as written: key, email, hardware_id and action.
            var requestData = new
            {
                key = key,
                email = email,
                hardware_id = hardwareId,
                action = SecureStrings.Jwt.ReauthAction
            };

            var content = new StringContent(
                JsonSerializer.Serialize(requestData),
                Encoding.UTF8,
                SecureStrings.Headers.AcceptValue
            );

            var apiUrl = $"{SecureStrings.Api.BaseEndpoint}";
            var response = await _httpClient.PostAsync(apiUrl, content);
            var responseJson = await response.Content.ReadAsStringAsync();

            // Detectar si el servidor devolvió HTML en vez de JSON
            if (!string.IsNullOrEmpty(responseJson) && 
                responseJson.TrimStart().StartsWith(SecureStrings.Strategic.ApiServerStatusPrefix))
            {
                return new LoginResponse
                {
                    Success = false,
                    Message = SecureStrings.Strategic.UseLocalAccessMessage
                };
            }

            var loginResponse = LicenseSignatureVerifier.VerifyAndExtract(responseJson);
            if (loginResponse == null)
            {
                // Unlike LoginAsync, this fallback also sets ReauthRequired to false explicitly.
                loginResponse = new LoginResponse 
                { 
                    Success = false, 
                    Message = SecureStrings.Errors.ErrorRequestFailed,
                    ReauthRequired = false
                };
            }

            return loginResponse;
        }
        catch (Exception ex)
        {
            // There is no separate JsonException catch here, so parse errors also carry the
            // ErrorConnection prefix.
            return new LoginResponse
            {
                Success = false,
                Message = SecureStrings.Errors.ErrorConnection + ex.Message
            };
        }
    }

    /// <summary>
    /// Registrar nueva cuenta
    /// </summary>
    public async Task<RegistroResponse> RegisterAsync(string email, string password)
    {
        try
        {
            var requestData = new RegistroRequest
            {
                Email = email,
                Password = password
            };

            var content = new StringContent(
                JsonSerializer.Serialize(requestData),
                Encoding.UTF8,
                SecureStrings.Headers.AcceptValue
            );

            var response = await _httpClient.PostAsync($"{SecureStrings.Api.RegisterEndpoint}", content);
            var responseJson = await response.Content.ReadAsStringAsync();

            // Detectar si el servidor devolvió HTML en vez de JSON
            if (!string.IsNullOrEmpty(responseJson) && 
                responseJson.TrimStart().StartsWith(SecureStrings.Strategic.ApiServerStatusPrefix))
            {
                return new RegistroResponse
                {
                    Success = false,
                    Message = SecureStrings.Strategic.UseLocalAccessMessage
                };
            }

            // Case-insensitive matching lets a field such as "success" fill Success; no signature
            // check is applied to registration results.
            var registroResponse = JsonSerializer.Deserialize<RegistroResponse>(
                responseJson,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            // Deserialize returns null when the body is the JSON literal null.
            if (registroResponse == null)
            {
                registroResponse = new RegistroResponse 
                { 
                    Success = false, 
                    Message = SecureStrings.Errors.ErrorRequestFailed 
                };
            }

            return registroResponse;
        }
        catch (JsonException ex)
        {
            return new RegistroResponse
            {
                Success = false,
                Message = SecureStrings.Errors.ErrorJsonParse + ex.Message
            };
        }
        catch (Exception ex)
        {
            return new RegistroResponse
            {
                Success = false,
                Message = SecureStrings.Errors.ErrorConnection + ex.Message
            };
        }
    }

    /// <summary>
    /// Recuperar contraseña
    /// </summary>
    public async Task<string> ValidateLicenseAsync(string email, string nuevaPassword, string token)
    {
        try
        {
            // The action field is what tells the shared base endpoint to perform the reset.
            var requestData = new
            {
                email = email,
                nueva_password = nuevaPassword,
                token = token,
                action = SecureStrings.Password.ResetAction
            };

            var content = new StringContent(
                JsonSerializer.Serialize(requestData),
                Encoding.UTF8,
                SecureStrings.Headers.AcceptValue
            );

            var response = await _httpClient.PostAsync($"{SecureStrings.Api.BaseEndpoint}", content);
            var responseJson = await response.Content.ReadAsStringAsync();

            // Parse throws on any non-JSON body, an HTML page included, and that ends in the catch
            // below with the fallback string.
            using var doc = JsonDocument.Parse(responseJson);
            var root = doc.RootElement;

            // The server message is returned only when "success" is true; GetBoolean throws if
            // that value is not a boolean, which also leads to the fallback.
            if (root.TryGetProperty("success", out var success) && success.GetBoolean())
            {
                // A missing or null "message" falls back to the same cached string used for
                // failures, so the returned text alone cannot tell such a success from a failure.
                return root.TryGetProperty("message", out var msg) ? msg.GetString() ?? StringTable.CachedString34() : StringTable.CachedString34();
            }

            return StringTable.CachedString34();
        }
        catch (Exception)
        {
            return StringTable.CachedString34();
        }
    }

    /// <summary>
    /// Verificar estado de conexión con la API
    /// </summary>
    public async Task<bool> CheckConnectivityAsync()
    {
        try
        {
            // Any 2xx status counts as reachable, and the response body is not read.
            var response = await _httpClient.GetAsync($"{SecureStrings.Api.StatusEndpoint}");
            return response.IsSuccessStatusCode;
        }
        catch
        {
            // The bare catch turns timeouts, DNS errors and socket errors into false.
            return false;
        }
    }

    /// <summary>
    /// The client is disposed before the handler it was built on; the null-conditional calls skip
    /// any field that is null.
    /// </summary>
    public void Dispose()
    {
        _httpClient?.Dispose();
        _handler?.Dispose();
    }
}
