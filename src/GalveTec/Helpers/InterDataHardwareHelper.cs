using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace GalveTec.Helpers
{
    /// <summary>
    /// Identificador del equipo con el que se liga la cuenta InterData
    /// </summary>
    public static class InterDataHardwareHelper
    {
        /// <summary>
        /// Huella SHA-256 del procesador, la placa base y el nombre del equipo
        /// </summary>
        public static string GetHardwareId()
        {
            string datos = Environment.MachineName
                           + LeerWmi("Win32_Processor", "ProcessorId")
                           + LeerWmi("Win32_BaseBoard", "SerialNumber");

            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(datos));
            return Convert.ToHexString(hash, 0, 16);
        }

        private static string LeerWmi(string clase, string propiedad)
        {
            try
            {
                using var searcher = new ManagementObjectSearcher($"SELECT {propiedad} FROM {clase}");
                foreach (ManagementBaseObject obj in searcher.Get())
                {
                    return obj[propiedad]?.ToString()?.Trim() ?? string.Empty;
                }
            }
            catch (Exception)
            {
                // Sin WMI (otro sistema o servicio detenido) se usa solo el nombre del equipo
            }
            return string.Empty;
        }
    }
}
