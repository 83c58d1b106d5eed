using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using GalveTec.Models;

namespace GalveTec.Helpers
{
    /// <summary>
    /// Comprueba la firma de las respuestas del servicio InterData (SignedLicenseEnvelope) con la
    /// clave pública del editor. Esa clave no forma parte de este código, así que toda respuesta se
    /// rechaza y la membresía no se activa.
    /// </summary>
    public static class LicenseSignatureVerifier
    {
        /// <summary>
        /// Clave pública RSA (PEM) del editor: no disponible
        /// </summary>
        private const string PublisherPublicKeyPem = "";

        /// <summary>
        /// Devuelve la respuesta firmada, o null si el sobre no se puede leer o la firma no es válida
        /// </summary>
        public static LoginResponse? VerifyAndExtract(string responseJson)
        {
            try
            {
                var envelope = JsonSerializer.Deserialize<SignedLicenseEnvelope>(responseJson);
                if (envelope?.Payload == null
                    || string.IsNullOrEmpty(envelope.PayloadCanonical)
                    || string.IsNullOrEmpty(envelope.Signature))
                {
                    return null;
                }

                if (string.IsNullOrEmpty(PublisherPublicKeyPem))
                    return null;

                using var rsa = RSA.Create();
                rsa.ImportFromPem(PublisherPublicKeyPem);
                bool firmaValida = rsa.VerifyData(
                    Encoding.UTF8.GetBytes(envelope.PayloadCanonical),
                    Convert.FromBase64String(envelope.Signature),
                    HashAlgorithmName.SHA256,
                    RSASignaturePadding.Pkcs1);
                if (!firmaValida)
                    return null;

                // Solo vale lo firmado: la respuesta se lee del texto canónico
                return JsonSerializer.Deserialize<LoginResponse>(envelope.PayloadCanonical);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
