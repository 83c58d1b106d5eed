using System;
using System.Text.RegularExpressions;
using System.Windows;
using Microsoft.Win32;
using Newtonsoft.Json; //instalar Newtonsoft.Json
using GalveTec.Helpers;
using GalveTec.Models;

namespace GalveTec.Common
{
    public class FuncGlobal
    {
        /// <summary>
        /// Returns the first run of digits, so "P12-3" gives 12. A run too long for int makes
        /// int.Parse throw.
        /// </summary>
        public static int ObtenerNumero(string entrada)
        {
            // Verificar si la entrada es nula o vacía
            if (string.IsNullOrWhiteSpace(entrada))
            {
                return 0; // o cualquier valor predeterminado
            }

            // Eliminar espacios en blanco al inicio y final
            entrada = entrada.Trim();

            // Buscar números en la cadena
            Match match = Regex.Match(entrada, @"\d+");

            // Si se encontró un número, convertirlo a entero y devolverlo
            if (match.Success)
            {
                return int.Parse(match.Value);
            }
            else
            {
                return 0; // o cualquier valor predeterminado si no se encuentra un número
            }
        }

        // Método para extraer el número del coche de una cadena de respuesta CMDVigMando
        public static int ObtenerNumeroCoche(string respuesta)
        {
            try
            {
                if (string.IsNullOrEmpty(respuesta))
                    return 0;

                // Buscar patrón: [Mando, X] donde X es el número del coche
                Match match = Regex.Match(respuesta, @"\[[^,]+,\s*(\d+)\]");

                if (match.Success && match.Groups.Count > 1)
                {
                    if (int.TryParse(match.Groups[1].Value, out int numeroCoche))
                    {
                        return numeroCoche;
                    }
                }

                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
