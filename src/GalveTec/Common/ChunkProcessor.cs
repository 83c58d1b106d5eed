using System;
using System.Linq;

namespace GalveTec.Common
{
    /// <summary>
    /// Reassembles Bluetooth chunks into whole messages. All fields are static, so every method
    /// shares one cadenaTemp buffer and one receive stream at a time.
    /// </summary>
    public class ChunkProcessor
    {
        #region Miembros de la clase

        private static string ComandoInicio = "";
        private static string cadenaTemp = "";
        private static bool bEsperarSegundoAT = false;
        private static bool bEsperarFinalPARE = false;
        private static bool bEsperarOKPARE = false;
        private static bool bEsperarCRLF = false;
        #endregion

        /// <summary>
        /// Checks at least 109 characters, a '-' and two digits at index 6; a shorter string throws
        /// in Substring and yields false.
        /// </summary>
        public static bool EsCadenaEMPACompleta(string cadena)
        {
            try
            {
                return cadena.StartsWith("&EMPA")
                    && cadena.Length >= 109 // M+EMPA: 10 + 99 = mínimo 109 caracteres
                    && cadena.Contains("-")
                    && cadena.Substring(6, 2).All(char.IsDigit); // Los 2 dígitos después de &EMPA
            }
            catch
            {
                return false;
            }
        }

        #region Métodos de clase

        //recibe la cadena del Parser y concatena a una global
        // y al encontrar la cadena EMPA devuelve la cadena concatenada
        public static string CadenaOKEMPA(string chunk)
        {
            try
            {
                // Limpiar el chunk de espacios en blanco; el ",\r\n" final marca el fin del mensaje
                string chunkLimpio = chunk.Trim(' ');
                
                // Si el chunk está vacío, retornar vacío
                if (string.IsNullOrEmpty(chunkLimpio))
                {
                    return "";
                }
                
                // Concatenar el chunk a la cadena temporal
                cadenaTemp += chunkLimpio;
                
                // Buscar la subcadena &EMPA después de M+ en cualquier parte de la cadena
                int posicionEMPA = cadenaTemp.IndexOf("&EMPA");
                
                // Anything before "&EMPA" stays in the buffer and is cut off only when a message
                // is returned.
                if (posicionEMPA >= 0)
                {
                    // Extraer desde &EMPA hasta el final de la cadena
                    string cadenaEMPA = cadenaTemp.Substring(posicionEMPA);
                    
                    // Verificar si la cadena termina con ",\r\n"
                    if (cadenaEMPA.EndsWith(",\r\n"))
                    {
                        // Limpiar la cadena temporal para la próxima cadena
                        string cadenaCompleta = cadenaEMPA.TrimEnd('\r', '\n');
                        cadenaTemp = "";
                        
                        return cadenaCompleta;
                    }
                    
                    // Si la cadena tiene suficiente longitud y contiene una coma final, considerarla completa
                    if (cadenaEMPA.Contains("-") && cadenaEMPA.Length >= 100)
                    {
                        // Buscar la coma final para determinar el fin de la cadena
                        int posicionFinal = cadenaEMPA.LastIndexOf(',');
                        
                        // Falls back to cutting at the last comma when the CRLF ending never
                        // arrives but the message is already at least 100 characters and ends
                        // with that comma (only a line end may follow it).
                        if (posicionFinal >= 0 && posicionFinal >= 50 && string.IsNullOrWhiteSpace(cadenaEMPA.Substring(posicionFinal + 1))) // Asegurar que la coma esté en una posición válida
                        {
                            string cadenaCompleta = cadenaEMPA.Substring(0, posicionFinal + 1);
                            
                            // Limpiar la cadena temporal
                            cadenaTemp = "";
                            return cadenaCompleta;
                        }
                    }
                }
                else
                {
                    // Si no se encuentra &EMPA pero la cadena se está volviendo muy larga, nos perdimos
                    if (cadenaTemp.Length > 200 && !cadenaTemp.Contains("&EMPA"))
                    {
                        // Without "&EMPA" the buffer is dropped past 200 characters, so stray data
                        // cannot grow it without bound.
                        cadenaTemp = "";
                    }
                }
                return "";// Retornar vacío si no se encontró una cadena completa
            }
            catch (Exception)
            {
                cadenaTemp = ""; // Limpiar en caso de error
                return "";
            }
        }

        /// <summary>
        /// Limpia la cadena temporal de recepción
        /// Útil cuando hay discontinuidad en el stream de datos
        /// </summary>
        public static void ResetCadenaTemp()
        {
            cadenaTemp = "";
        }

        /// <summary>
        /// Expects two AT chunks: the first only arms the flag, and the second, exactly "AT\r\n",
        /// clears the buffer and returns true.
        /// </summary>
        public static bool FinalizaResetPistaConexion(string chunk)
        {
            // Cuando el chunk tiene exactamente "AT" es que he mandando dos en la conexion
            // por lo que se sale para que empiecen a llegar las EMPA
            if (chunk.StartsWith("Cuenta Vueltas"))
                return false;
            if (chunk.StartsWith("ARRANCANDO"))
                return false;
            if (chunk.StartsWith("AT+VERSION"))
                return false;
            // Status and version lines are screened out first because they also begin with "AT" or
            // would arm the flag by mistake.
            if (chunk.StartsWith("AT") && bEsperarSegundoAT == false)
            {
                bEsperarSegundoAT = true;
                return false;
            }
            if (chunk == "AT\r\n" && bEsperarSegundoAT == true)
            {
                // PRIMERO borrar cadena 
                cadenaTemp = "";
                bEsperarSegundoAT = false;
                return true;
            }
            return false;
        }

        // mira si la cadena es AT, lo que indica el reset de la pista al reiniciar la recepcion de
        // chunks
        public static bool FinalizaResetPista(string chunk)
        {

            // Limpiar el chunk PRIMERO
            chunk = chunk.Trim();


            // --- IGNORAR RESPUESTAS DE COMANDOS ---
            
            // Ignorar respuestas de comandos M+
            if (chunk.StartsWith("Cuenta Vueltas"))
                return false;
            if (chunk.StartsWith("ARRANCANDO"))
                return false;
            if (chunk.StartsWith("AT+VERSION"))
                return false;
            if (chunk.StartsWith("AT+NAME?"))
                return false;
             if (chunk.StartsWith("AT+NAMEAdvance"))
                return false;


            // After the earlier Trim, the second AT arrives as plain "AT", which is what the
            // branch that returns true compares against.
            if (chunk.StartsWith("AT+RESET"))
                return false;
            
            // Comando AT de validación BT (llega muchas veces)
            // Solo procesar el primer AT, ignorar los siguientes
            if (chunk == "AT" && bEsperarSegundoAT == false)
            {
                bEsperarSegundoAT = true;
                return false; // No hacer nada, solo activar flag (ya tenemos el nombre del módulo)
            }
            else if (chunk == "AT" && bEsperarSegundoAT == true)
            {
                // Limpiar cadena temporal y resetear flag
                cadenaTemp = "";
                bEsperarSegundoAT = false;
                return true; // Indica que se debe reenviar el nombre guardado del módulo
            }
            else if (chunk.StartsWith("AT ") && bEsperarSegundoAT == true)
            {
                // Continuación del comando AT (por si llega "AT seguido de más datos")
                bEsperarSegundoAT = false;
                return true;
            }
            
            return false;
        }

        //recibe cadenas con información alteradas y las concatena a una cadena
        // y al encontrar una cadena completa,devuelve la cadena concatenada
        public static string FinalizaRecepcionPARE(string chunk)
        {
            // Primero recibo la cadena "Coche 1," se la asigno a una
            // variable temporal global
            if (chunk.StartsWith("Coche 1,") && bEsperarFinalPARE == false)
            {
                // The "Coche 1," chunk starts the buffer; the closing &OK chunk ends it and is not
                // added to the result.
                cadenaTemp = chunk;
                bEsperarFinalPARE = true;
                return "";
            }

            if (chunk.Contains("&OK,[PARE,01]\r\n") && bEsperarFinalPARE == true)
            {
                bEsperarFinalPARE = false;

                string cadenaActual = cadenaTemp;
                cadenaTemp = "";
                return cadenaActual;
            }

            // A chunk that arrives before any "Coche 1," is still appended, so stray data remains
            // until the next start chunk replaces the buffer.
            cadenaTemp += chunk;
            return "";
        }

        /// <summary>
        /// Concatena la cadena que llega al principio del parámetro: "comandoInicio"
        /// Cuando lo encuentra deja de concatenar y devuelve lo concatenado
        /// </summary>
        /// <param name="chunk">Cadena que llega del BT</param>
        /// <param name="comandoInicio">Comando para empezar a concatenar</param>
        /// <returns></returns>
        public static string ConcatenaHasQueLlegueCRLF(
            string chunk,
            string comandoInicio
        )
        {
            // Actualizar comandoInicial en cada llamada para que siempre coincida con el comando actual
            if (!string.IsNullOrEmpty(comandoInicio))
            {
                // An empty comandoInicio keeps the earlier value. While ComandoInicio is still
                // empty, every chunk counts as a start, because StartsWith("") is true.
                ComandoInicio = comandoInicio;
            }
            // Primero recibo la cadena que está en el parámetro de entrada se la asignaya a una
            // variable temporal global
            if (chunk.StartsWith(ComandoInicio) && bEsperarCRLF == false)
            {
                if (chunk.Contains("\r\n"))
                {
                    cadenaTemp = "";
                    return chunk;
                }
                cadenaTemp = chunk;
                bEsperarCRLF = true;
                return "";
            }

            // Unlike the PARE methods, the closing CRLF chunk is included in the returned string.
            if (chunk.Contains("\r\n") && bEsperarCRLF == true)
            {
                bEsperarCRLF = false;

                cadenaTemp += chunk;

                string cadenaActual = cadenaTemp;
                cadenaTemp = "";

                return cadenaActual;
            }

            cadenaTemp += chunk;
            return "";
        }

        /// <summary>
        /// Uses the same bEsperarCRLF flag as ConcatenaHasQueLlegueCRLF, so the two cannot be used
        /// at the same time.
        /// </summary>
        public static string ConcatenaVuelta(string chunk)
        {
            // Primero recibo la cadena que está en el parámetro de entrada se la asignaya a una
            // variable temporal global
            if (chunk.StartsWith("&VUEL[") && bEsperarCRLF == false)
            {
                if (chunk.Contains("\r\n"))
                {
                    cadenaTemp = "";
                    return chunk;
                }
                cadenaTemp = chunk;
                bEsperarCRLF = true;
                return "";
            }

            if (chunk.Contains("\r\n") && bEsperarCRLF == true)
            {
                bEsperarCRLF = false;

                cadenaTemp += chunk;

                string cadenaActual = cadenaTemp;
                cadenaTemp = "";

                return cadenaActual;
            }

            cadenaTemp += chunk;
            return "";
        }

        /// <summary>
        /// Concatena desde la cadena que empieza con "Coche 1,"
        /// Cuando llega "&amp;OK,[PARE,01]" deja de concatenar y devuelve lo concatenado
        /// </summary>
        /// <param name="chunk">Cadena que llega del BT</param>
        /// <returns></returns>
        public static string ConcatenaHasQueLlegueOKPARE(string chunk)
        {
            // Primero recibo la cadena que está en el parámetro de entrada se la asignaya a una
            // variable temporal global
            if (chunk.StartsWith("Coche 1,") && bEsperarOKPARE == false)
            {
                cadenaTemp = chunk;
                bEsperarOKPARE = true;
                return "";
            }

            if (chunk.Contains("&OK,[PARE,01]\r\n") && bEsperarOKPARE == true)
            {
                bEsperarOKPARE = false;

                string cadenaActual = cadenaTemp;
                cadenaTemp = "";
                return cadenaActual;
            }

            cadenaTemp += chunk;
            return "";
        }

        #endregion
    }
}
