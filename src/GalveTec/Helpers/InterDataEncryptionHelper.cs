using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using GalveTec.Common;

namespace GalveTec.Helpers
{
    /// <summary>
    /// Guarda y lee archivos cifrados con AES-GCM; la clave se deriva del HardwareId del equipo
    /// </summary>
    public static class InterDataEncryptionHelper
    {
        private const int NonceSize = 12;
        private const int TagSize = 16;
        private static byte[]? _key;

        /// <summary>
        /// Deriva la clave (PBKDF2-SHA256) del HardwareId y la sal de InterDataConfig
        /// </summary>
        public static bool Initialize(string hardwareId)
        {
            try
            {
                if (string.IsNullOrEmpty(hardwareId))
                    return false;

                _key = Rfc2898DeriveBytes.Pbkdf2(
                    Encoding.UTF8.GetBytes(hardwareId),
                    Encoding.UTF8.GetBytes(InterDataConfig.ENCRYPTION_SALT),
                    100000,
                    HashAlgorithmName.SHA256,
                    32);
                return true;
            }
            catch (Exception)
            {
                _key = null;
                return false;
            }
        }

        /// <summary>
        /// Serializa el objeto y lo guarda cifrado: nonce + tag + datos
        /// </summary>
        public static async Task EncryptAndSaveAsync<T>(T data, string filePath)
        {
            byte[] key = _key ?? throw new InvalidOperationException("InterDataEncryptionHelper no inicializado");
            byte[] plano = JsonSerializer.SerializeToUtf8Bytes(data);
            byte[] nonce = RandomNumberGenerator.GetBytes(NonceSize);
            byte[] tag = new byte[TagSize];
            byte[] cifrado = new byte[plano.Length];

            using (var aes = new AesGcm(key, TagSize))
            {
                aes.Encrypt(nonce, plano, cifrado, tag);
            }

            byte[] archivo = new byte[NonceSize + TagSize + cifrado.Length];
            nonce.CopyTo(archivo, 0);
            tag.CopyTo(archivo, NonceSize);
            cifrado.CopyTo(archivo, NonceSize + TagSize);

            Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
            await File.WriteAllBytesAsync(filePath, archivo);
        }

        /// <summary>
        /// Lee y descifra el archivo; un archivo alterado o de otro equipo lanza CryptographicException
        /// </summary>
        public static async Task<T?> DecryptAndLoadAsync<T>(string filePath)
        {
            byte[] key = _key ?? throw new InvalidOperationException("InterDataEncryptionHelper no inicializado");
            byte[] archivo = await File.ReadAllBytesAsync(filePath);
            if (archivo.Length < NonceSize + TagSize)
                throw new CryptographicException("Archivo cifrado incompleto");

            byte[] plano = new byte[archivo.Length - NonceSize - TagSize];
            using (var aes = new AesGcm(key, TagSize))
            {
                aes.Decrypt(
                    archivo.AsSpan(0, NonceSize),
                    archivo.AsSpan(NonceSize + TagSize),
                    archivo.AsSpan(NonceSize, TagSize),
                    plano);
            }

            return JsonSerializer.Deserialize<T>(plano);
        }

        /// <summary>
        /// Sobrescribe el archivo con bytes aleatorios antes de borrarlo
        /// </summary>
        public static void SecureDelete(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                    return;

                long largo = new FileInfo(filePath).Length;
                File.WriteAllBytes(filePath, RandomNumberGenerator.GetBytes((int)largo));
                File.Delete(filePath);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error borrando {filePath}: {ex.Message}");
            }
        }
    }
}
