// Stand-in for the InterData membership web service, which cannot be had. It is a small HTTP
// server on 127.0.0.1 that answers the calls GalveTec's AuthApiClient makes, in the shapes the
// client reads:
//   GET  status.php    the service is up
//   POST api.php       login / re-authentication ("reauth"): always refused, as a licence server;
//                      password reset ("reset_password"): answered for the accounts registered here
//   POST registro.php  registers an account in memory
// Login answers come as an unsigned envelope (payload, payload_canonical, signature), so the
// client's signature check refuses them as well.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace InterDataStandIn
{
    public sealed class InterDataServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, string> _cuentas = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <param name="prefix">For example http://127.0.0.1:5080/</param>
        public InterDataServer(string prefix)
        {
            Prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
            _listener.Prefixes.Add(Prefix);
        }

        public string Prefix { get; }

        public void Start()
        {
            _listener.Start();
            Task.Run(AtenderAsync);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task AtenderAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Responder(ctx));
            }
        }

        private void Responder(HttpListenerContext ctx)
        {
            try
            {
                string ruta = ctx.Request.Url.AbsolutePath;
                JsonObject cuerpo = null;
                if (ctx.Request.HttpMethod == "POST")
                {
                    using var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8);
                    cuerpo = JsonNode.Parse(reader.ReadToEnd()) as JsonObject;
                }

                if (ruta.EndsWith("/status.php") && ctx.Request.HttpMethod == "GET")
                    Escribir(ctx, 200, new JsonObject { ["success"] = true, ["status"] = "up" });
                else if (ruta.EndsWith("/api.php") && cuerpo != null)
                    Escribir(ctx, 200, Api(cuerpo));
                else if (ruta.EndsWith("/registro.php") && cuerpo != null)
                    Escribir(ctx, 200, Registrar(cuerpo));
                else
                    Escribir(ctx, 404, new JsonObject { ["success"] = false, ["message"] = "No encontrado" });
            }
            catch (Exception ex)
            {
                Escribir(ctx, 400, new JsonObject { ["success"] = false, ["message"] = ex.Message });
            }
        }

        private JsonObject Api(JsonObject cuerpo)
        {
            string accion = (string)cuerpo["action"] ?? "login";
            string email = (string)cuerpo["email"] ?? string.Empty;

            if (accion == "reset_password")
            {
                bool existe = _cuentas.ContainsKey(email);
                return new JsonObject
                {
                    ["success"] = existe,
                    ["message"] = existe ? "Solicitud registrada para " + email : "Cuenta no registrada"
                };
            }

            // login and reauth: a licence server stand-in always refuses
            var payload = new JsonObject
            {
                ["success"] = false,
                ["message"] = accion == "reauth" ? "Sesión no válida" : "Credenciales rechazadas",
                ["email"] = email,
                ["locked"] = false,
                ["reauth_required"] = false,
                ["membresia_activa"] = false,
                ["server_time"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")
            };
            return new JsonObject
            {
                ["payload"] = payload.DeepClone(),
                ["payload_canonical"] = payload.ToJsonString(),
                ["signature"] = string.Empty
            };
        }

        private JsonObject Registrar(JsonObject cuerpo)
        {
            string email = ((string)cuerpo["email"] ?? string.Empty).Trim();
            string password = (string)cuerpo["password"] ?? string.Empty;

            if (!email.Contains('@') || password.Length == 0)
                return new JsonObject { ["success"] = false, ["message"] = "Correo o contraseña no válidos" };
            if (!_cuentas.TryAdd(email, password))
                return new JsonObject { ["success"] = false, ["message"] = "La cuenta ya existe" };

            return new JsonObject
            {
                ["success"] = true,
                ["message"] = "Cuenta registrada",
                ["email_enviado"] = false,
                ["usuario_id"] = _cuentas.Count
            };
        }

        private static void Escribir(HttpListenerContext ctx, int estado, JsonObject respuesta)
        {
            byte[] datos = Encoding.UTF8.GetBytes(respuesta.ToJsonString());
            ctx.Response.StatusCode = estado;
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = datos.Length;
            ctx.Response.OutputStream.Write(datos, 0, datos.Length);
            ctx.Response.Close();
        }
    }

    public static class Program
    {
        /// <summary>
        /// dotnet run --project stubs/InterDataServer [-- http://127.0.0.1:5080/]
        /// </summary>
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            using var server = new InterDataServer(prefix);
            server.Start();
            Console.WriteLine("InterData stand-in listening on " + server.Prefix + " (Ctrl+C to stop)");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
