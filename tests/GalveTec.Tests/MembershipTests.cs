using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Bluetooth;
using GalveTec.Common;
using GalveTec.Helpers;
using GalveTec.Models;
using InterDataStandIn;
using Xunit;

namespace GalveTec.Tests
{
    /// <summary>
    /// Membership: the session manager and its client against the InterData stand-in, started here
    /// on a free loopback port; the client's base-URL setting is pointed at it for each test.
    /// </summary>
    [Collection("InterData")]
    public class MembershipTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "galvetec-membership-" + Guid.NewGuid().ToString("N"));
        private readonly string urlAnterior = InterDataConfig.ApiBaseUrl;

        public MembershipTests()
        {
            Directory.CreateDirectory(folder);
            InterDataConfig.InitializeHardwareId("hw-test");
        }

        public void Dispose()
        {
            InterDataConfig.ApiBaseUrl = urlAnterior;
            Directory.Delete(folder, true);
            // InterDataConfig creates its folder under LocalApplicationData; nothing here writes in it
            if (Directory.Exists(InterDataConfig.FULL_PATH_USUARIO) && Directory.GetFileSystemEntries(InterDataConfig.FULL_PATH_USUARIO).Length == 0)
                Directory.Delete(InterDataConfig.FULL_PATH_USUARIO);
        }

        private static string FreeLoopbackUrl()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        [Fact]
        public async Task LoginAgainstTheStandInIsRefusedAndWritesNoSessionFile()
        {
            using var server = new InterDataServer(FreeLoopbackUrl());
            server.Start();
            InterDataConfig.ApiBaseUrl = server.Prefix;
            string sessionFile = InterDataConfig.USUARIO_FILE_PATH;
            DateTime? before = File.Exists(sessionFile) ? File.GetLastWriteTimeUtc(sessionFile) : null;

            await InterDataNetworkMonitor.Instance.StartAsync();
            Assert.True(InterDataSessionManager.Instance.IsOnline);

            var (success, message) = await InterDataSessionManager.Instance.LoginAsync("ana@example.com", "secreto");

            Assert.False(success);
            Assert.Equal(SecureStrings.Errors.ErrorRequestFailed, message);
            Assert.Null(InterDataSessionManager.Instance.UsuarioActual);
            Assert.False(InterDataSessionManager.Instance.IsInterDataActiva);
            DateTime? after = File.Exists(sessionFile) ? File.GetLastWriteTimeUtc(sessionFile) : null;
            Assert.Equal(before, after);

            // Re-authentication with a saved token is refused the same way
            using var client = new AuthApiClient();
            var reauth = await client.LoginWithReauthAsync("token", "ana@example.com", "hw-test");
            Assert.False(reauth.Success);
            Assert.False(reauth.ReauthRequired);
        }

        [Fact]
        public async Task WithTheServiceDownTheMonitorIsOfflineAndLoginFailsWithoutAnException()
        {
            InterDataConfig.ApiBaseUrl = FreeLoopbackUrl();

            await InterDataNetworkMonitor.Instance.StartAsync();
            Assert.False(InterDataSessionManager.Instance.IsOnline);
            var (success, message) = await InterDataSessionManager.Instance.LoginAsync("ana@example.com", "secreto");
            Assert.False(success);
            Assert.Equal(InterDataConstants.SIN_CONEXION, message);

            using var client = new AuthApiClient();
            var response = await client.LoginAsync("ana@example.com", "secreto", "hw-test");
            Assert.False(response.Success);
            Assert.StartsWith(SecureStrings.Errors.ErrorConnection, response.Message);
        }

        [Fact]
        public void TheVerifierRefusesUnsignedForeignSignedAndUnreadableEnvelopes()
        {
            var payload = new LoginResponse { Success = true, Email = "ana@example.com", MembresiaActiva = true, FechaExpira = "2099-01-01", DiasRestantes = 900 };
            string canonical = JsonSerializer.Serialize(payload);

            var unsigned = new SignedLicenseEnvelope { Payload = payload, PayloadCanonical = canonical, Signature = "" };
            Assert.Null(LicenseSignatureVerifier.VerifyAndExtract(JsonSerializer.Serialize(unsigned)));

            using var foreignKey = RSA.Create(2048);
            byte[] signature = foreignKey.SignData(Encoding.UTF8.GetBytes(canonical), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var foreign = new SignedLicenseEnvelope { Payload = payload, PayloadCanonical = canonical, Signature = Convert.ToBase64String(signature) };
            Assert.Null(LicenseSignatureVerifier.VerifyAndExtract(JsonSerializer.Serialize(foreign)));

            Assert.Null(LicenseSignatureVerifier.VerifyAndExtract(canonical));
            Assert.Null(LicenseSignatureVerifier.VerifyAndExtract("<html>mantenimiento</html>"));
        }

        [Fact]
        public async Task TheSavedUserRoundTripsEncryptedAndOnlyForTheSameHardware()
        {
            string path = Path.Combine(folder, "sub", "usuario.json");
            var user = new UsuarioInterData { Email = "ana@example.com", Password = "secreto", HardwareId = "hw-test", SessionToken = "tok", FechaExpira = "2099-01-01" };

            Assert.True(InterDataEncryptionHelper.Initialize("hw-test"));
            await InterDataEncryptionHelper.EncryptAndSaveAsync(user, path);
            Assert.DoesNotContain("ana@example.com", File.ReadAllText(path, Encoding.Latin1));

            var loaded = await InterDataEncryptionHelper.DecryptAndLoadAsync<UsuarioInterData>(path);
            Assert.Equal("ana@example.com", loaded.Email);
            Assert.Equal("secreto", loaded.Password);
            Assert.Equal("tok", loaded.SessionToken);
            Assert.Equal("2099-01-01", loaded.FechaExpira);

            Assert.True(InterDataEncryptionHelper.Initialize("other-machine"));
            await Assert.ThrowsAnyAsync<CryptographicException>(() => InterDataEncryptionHelper.DecryptAndLoadAsync<UsuarioInterData>(path));
            Assert.True(InterDataEncryptionHelper.Initialize("hw-test"));
        }

        [Fact]
        public async Task ACorruptSessionFileFailsToDecryptAndIsDeleted()
        {
            string path = Path.Combine(folder, "usuario.json");
            Assert.True(InterDataEncryptionHelper.Initialize("hw-test"));
            await InterDataEncryptionHelper.EncryptAndSaveAsync(new UsuarioInterData { Email = "ana@example.com" }, path);
            byte[] bytes = File.ReadAllBytes(path);
            bytes[bytes.Length - 1] ^= 0x5A;
            File.WriteAllBytes(path, bytes);

            await Assert.ThrowsAnyAsync<CryptographicException>(() => InterDataEncryptionHelper.DecryptAndLoadAsync<UsuarioInterData>(path));
            File.WriteAllText(path, "{\"email\":\"plain\"}");
            await Assert.ThrowsAnyAsync<CryptographicException>(() => InterDataEncryptionHelper.DecryptAndLoadAsync<UsuarioInterData>(path));

            InterDataEncryptionHelper.SecureDelete(path);
            Assert.False(File.Exists(path));
        }
    }
}
