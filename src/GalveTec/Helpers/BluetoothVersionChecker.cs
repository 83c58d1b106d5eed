/*
 * Checks that the machine has a switched-on Bluetooth radio and an adapter of version 5.0 or
 * later, collecting the outcome in a BluetoothCheckResult. VerificarAsync first requests radio
 * access and lists the Bluetooth radios, and stops early when access is denied, no radio exists or
 * none is on. It then tries VerificarPorWinRTAsync, which judges adapters by their reported
 * capabilities, and only if that returns false falls back to VerificarPorWmiNombre, which reads a
 * version out of device names. Both helpers write into the same result object, so a later step can
 * overwrite a name or version stored by an earlier failed step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Windows.Devices.Radios;

namespace GalveTec.Helpers
{
    /// <summary>
    /// Mutable result filled step by step by BluetoothVersionChecker; the "Desconocido" default of
    /// NombreAdaptador also marks that no adapter name has been stored yet.
    /// </summary>
    public class BluetoothCheckResult
    {
        public BluetoothEstado Estado { get; set; }
        public bool EsValido => Estado == BluetoothEstado.Cumple;
        public string NombreAdaptador { get; set; } = "Desconocido";
        public string VersionDetectada { get; set; } = "Desconocida";
        public List<string> AdaptadoresEncontrados { get; set; } = new();
        public string MensajeError { get; set; } = string.Empty;
    }

    
    /// Comprueba si el adaptador Bluetooth del equipo cumple >= 5.0.
    
    /// Estrategias en orden de prioridad:
    ///  1. WinRT BluetoothAdapter
    ///  2. WMI por nombre de adaptador — fallback para drivers legacy
   
    public static class BluetoothVersionChecker
    {
        // GUID que identifica la interfaz de adaptador Bluetooth en SetupAPI
        private const string AdapterInterfaceGuid = "{92383B0E-F90E-4AC9-8D44-8C2D0D0EBDA2}";

        public static async Task<BluetoothCheckResult> VerificarAsync()
        {
            var resultado = new BluetoothCheckResult();
            try
            {
                // Without access the check stops here and reports NoInstalado, the same state as
                // having no adapter, but with its own message.
                bool permiso = await Radio.RequestAccessAsync() == RadioAccessStatus.Allowed;
                if (!permiso)
                {
                    resultado.Estado = BluetoothEstado.NoInstalado;
                    resultado.MensajeError = "Sin permiso para acceder al estado del radio Bluetooth.";
                    return resultado;
                }

                // 0. ¿Existe el adaptador y está activo?
                var radios = await Radio.GetRadiosAsync();
                var bluetooth = radios
                    .Where(r => r.Kind == RadioKind.Bluetooth)
                    .ToList();

                // Each Bluetooth radio is listed with its state, such as a name followed by [On]
                // or [Off], before the early returns below, so the list is filled even when those
                // checks fail.
                foreach (var r in bluetooth)
                    resultado.AdaptadoresEncontrados.Add($"{r.Name} [{r.State}]");

                if (bluetooth.Count == 0)
                {
                    resultado.Estado = BluetoothEstado.NoInstalado;
                    resultado.MensajeError = "No se encontró ningún adaptador Bluetooth.";
                    return resultado;
                }

                // One radio switched on is enough; when all are off, the first radio's name is
                // reported with Desactivado and no version check runs.
                bool activo = bluetooth.Any(r => r.State == RadioState.On);
                if (!activo)
                {
                    resultado.Estado = BluetoothEstado.Desactivado;
                    resultado.NombreAdaptador = bluetooth[0].Name;
                    return resultado;
                }

                // 1. WinRT — buscar usando GUID directo con System.Devices.InterfaceClassGuid
                bool resueltoWinRT = await VerificarPorWinRTAsync(resultado);
                // The WMI fallback runs only when WinRT found no passing adapter; on success it
                // sets Estado to Cumple itself.
                if (!resueltoWinRT)
                    VerificarPorWmiNombre(resultado);

                // Si no se logró verificar la versión, se considera insuficiente
                if (resultado.Estado != BluetoothEstado.Cumple)
                    resultado.Estado = BluetoothEstado.VersionInsuficiente;
            }
            catch (Exception ex)
            {
                // An exception anywhere above ends up here: only the message is recorded, and
                // Estado keeps whatever value it had before the failure, so it is not forced to
                // VersionInsuficiente.
                resultado.MensajeError = ex.Message;
            }
            return resultado;
        }

        // WinRT

        private static async Task<bool> VerificarPorWinRTAsync(BluetoothCheckResult resultado)
        {
            // Usar GUID directo de la interfaz de adaptador
            var selector = $"System.Devices.InterfaceClassGuid:=\"{AdapterInterfaceGuid}\"";
            // Looks for device interfaces of the class in AdapterInterfaceGuid; an empty result
            // sends the check to the default adapter instead.
            var dispositivos = await DeviceInformation.FindAllAsync(selector);

            if (dispositivos.Count == 0)
            {
                // Fallback: adaptador predeterminado vía BluetoothAdapter.GetDefaultAsync
                var adaptador = await BluetoothAdapter.GetDefaultAsync();
                // A null default adapter leaves the result untouched and returns false; a failing
                // adapter stores only its version, so the name stays "Desconocido".
                if (adaptador != null)
                {
                    bool isLE = adaptador.IsLowEnergySupported;
                    string version = DeterminarVersionWinRT(adaptador);
                    // Passing requires extended advertising (BT 5.0+), so an adapter reported as
                    // "4.x (sin BT 5.0)" is not marked Cumple.
                    if (isLE && adaptador.IsExtendedAdvertisingSupported)
                    {
                        resultado.Estado = BluetoothEstado.Cumple;
                        resultado.VersionDetectada = version;
                        resultado.NombreAdaptador = "Adaptador predeterminado";
                        return true;
                    }
                    resultado.VersionDetectada = version;
                }
                return false;
            }

            // Adapters are tried in enumeration order, and the first one with both LE and extended
            // advertising wins; ids that yield no adapter are skipped.
            foreach (var device in dispositivos)
            {
                var adaptador = await BluetoothAdapter.FromIdAsync(device.Id);
                if (adaptador == null) continue;

                bool isLE = adaptador.IsLowEnergySupported;
                string version = DeterminarVersionWinRT(adaptador);

                if (isLE && adaptador.IsExtendedAdvertisingSupported)
                {
                    resultado.Estado = BluetoothEstado.Cumple;
                    resultado.VersionDetectada = version;
                    resultado.NombreAdaptador = device.Name;
                    return true;
                }
                else if (resultado.NombreAdaptador == "Desconocido")
                {
                    // Guardar el primero encontrado como fallback de nombre (sin marcar cumple)
                    resultado.VersionDetectada = version;
                    // Only the first failing adapter's name and version are kept, because later
                    // ones find the name already changed from "Desconocido".
                    resultado.NombreAdaptador = device.Name;
                }
            }
            return false;
        }

        // WMI por nombre (fallback)

        // Adaptadores virtuales de Windows que NO son hardware real
        private static readonly string[] _virtuales = new[]
        {
            "Microsoft Bluetooth Enumerator",
            "Enumerador de Bluetooth",
            "Microsoft Bluetooth",
            "Bluetooth Device (RFCOMM",
            "Bluetooth Device (Personal Area",
        };

        /// <summary>
        /// Scans Plug and Play entities of one device class by display name, skipping blank names
        /// and names beginning with a listed virtual prefix, and stops at the first name whose
        /// version starts with "5". Both "5.1" and "5.0 o superior" pass, while "4.2" does not. Any
        /// WMI error is swallowed and returns false with the result unchanged.
        /// </summary>
        private static bool VerificarPorWmiNombre(BluetoothCheckResult resultado)
        {
            try
            {
                using var searcher = new ManagementObjectSearcher(
                    "SELECT Name FROM Win32_PnPEntity WHERE ClassGuid='{E0CBF06C-CD8B-4647-BB8A-263B43F0F974}'");

                foreach (ManagementObject obj in searcher.Get())
                {
                    var nombre = obj["Name"]?.ToString() ?? "";
                    if (string.IsNullOrWhiteSpace(nombre)) continue;
                    if (_virtuales.Any(v => nombre.StartsWith(v, StringComparison.OrdinalIgnoreCase))) continue; // ignorar virtuales

                    var version = ExtraerVersionDelNombre(nombre);
                    // Only a 5.x version found marks Cumple here.
                    if (version != null && version.StartsWith("5", StringComparison.Ordinal))
                    {
                        resultado.Estado             = BluetoothEstado.Cumple;
                        resultado.NombreAdaptador    = nombre;
                        resultado.VersionDetectada   = version;
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Maps free text in a device name to a version label, or null when nothing matches. Checks
        /// run newest first, with exact numbers before generic tags, so "Adapter BT 5.1" gives
        /// "5.1" rather than "5.0 o superior", and a name holding both a 5.x and a 4.x number is
        /// read as 5.x.
        /// </summary>
        private static string? ExtraerVersionDelNombre(string nombre)
        {
            // Buscar versiones >= 5.0 primero
            foreach (var v in new[] { "5.4", "5.3", "5.2", "5.1", "5.0" })
                if (nombre.Contains(v, StringComparison.OrdinalIgnoreCase)) return v;

            // Buscar BT 5
            if (nombre.Contains("Bluetooth 5", StringComparison.OrdinalIgnoreCase) ||
                nombre.Contains("BT 5", StringComparison.OrdinalIgnoreCase) ||
                nombre.Contains("BT5", StringComparison.OrdinalIgnoreCase))
                return "5.0 o superior";

            // Buscar versiones antiguas conocidas
            foreach (var v in new[] { "4.2", "4.1", "4.0" })
                if (nombre.Contains(v, StringComparison.OrdinalIgnoreCase)) return v;

            if (nombre.Contains("Bluetooth 4", StringComparison.OrdinalIgnoreCase) ||
                nombre.Contains("BT 4", StringComparison.OrdinalIgnoreCase) ||
                nombre.Contains("BT4", StringComparison.OrdinalIgnoreCase))
                return "4.0 o superior";

            return null;
        }

        /// <summary>
        /// Returns the label of the strongest capability present; callers decide pass or fail from
        /// the capability flags, not from this text.
        /// </summary>
        private static string DeterminarVersionWinRT(BluetoothAdapter adaptador)
        {
            // IsExtendedAdvertisingSupported requiere BT 5.0+ (Extended Advertising / LE 2M PHY)
            if (adaptador.IsExtendedAdvertisingSupported) return "5.0 o superior";
            if (adaptador.IsLowEnergySupported)           return "4.x (sin BT 5.0)";
            if (adaptador.IsClassicSupported)             return "Clásico (sin BLE)";
            return "Desconocida";
        }
    }
}
