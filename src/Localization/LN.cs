using System.Collections.Generic;

namespace Localization
{
    /// <summary>
    /// Textos de interfaz por clave (vista de configuración de pit lane). Una clave desconocida se
    /// devuelve tal cual.
    /// </summary>
    public static class LN
    {
        public static class Translator
        {
            private static readonly Dictionary<string, string> Textos = new Dictionary<string, string>
            {
                ["info_config_pitlane_lista"] = "Configuración lista",
                ["info_config_pitlane_cargada"] = "Configuración cargada",
                ["err_config_pitlane_default"] = "No se pudo cargar la configuración: valores por defecto",
                ["err_tendrecarga_ff_ffff"] = "5",
                ["err_tendrecarga_ffg_fg0t0021"] = "8",
                ["info_tiempo_carga_gas"] = "Tiempo de carga de gasolina: ",
                ["info_tiempo_carga_neu"] = "Tiempo de cambio de neumáticos: ",
                ["info_segundos_por_litro"] = " s",
                ["info_pits_gasolina_cada"] = "Pits de gasolina cada ",
                ["info_pits_neu_cada"] = "Pits de neumáticos cada ",
                ["info_empiezan_al_88"] = " (empiezan al 88%)",
                ["info_velocidad_promedio"] = "Velocidad promedio: ",
                ["err_info_config_pitlane_save"] = "Error al guardar la configuración: ",
                ["info_velocidad_default"] = "25",
                ["culture_id_invariant_fh6e546___fg0t003zcalc_s"] = "0.00",
            };

            public static string GetAll(string key)
            {
                return key != null && Textos.TryGetValue(key, out var texto) ? texto : key;
            }
        }
    }
}
