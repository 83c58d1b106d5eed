using System;
using System.Collections.Generic;
using System.Linq;

namespace GalveTec.Models.Analisis
{
    /// <summary>
    /// Calcula índices de consistencia y genera datos comparativos
    /// </summary>
    public class ConsistencyAnalyzer
    {
        /// <summary>
        /// Calcula el índice de consistencia para cada coche en un evento
        /// </summary>
        public List<ConsistencyMetrics> CalcularIndices(List<TbVuelta> vueltas)
        {
            try
            {
                // Null or empty input gives an empty list, not an exception.
                if (vueltas == null || !vueltas.Any())
                {
                    return new List<ConsistencyMetrics>();
                }

                // Agrupar por coche
                var vueltasPorCoche = vueltas.GroupBy(v => v.CocheID).ToList();
                var resultados = new List<ConsistencyMetrics>();

                foreach (var grupo in vueltasPorCoche)
                {
                    var cocheId = grupo.Key;
                    var vueltasCoche = grupo.ToList();

                    // The full list is passed so the name lookup can search all laps, not just
                    // this car's.
                    var metricas = CalcularMetricasCoche(cocheId, vueltasCoche, vueltas);

                    if (metricas != null)
                    {
                        resultados.Add(metricas);
                    }
                }

                // Ordenar por consistencia (mayor a menor)
                return resultados.OrderByDescending(m => m.ConsistencyIndex).ToList();
            }
            catch (Exception)
            {
                // Any failure collapses to an empty list, so callers cannot tell an error from no
                // data.
                return new List<ConsistencyMetrics>();
            }
        }

        /// <summary>
        /// Calcula todas las métricas para un coche
        /// </summary>
        private ConsistencyMetrics CalcularMetricasCoche(int cocheId, List<TbVuelta> vueltasCoche, List<TbVuelta> todasLasVueltas)
        {
            try
            {
                // Filtrar vueltas inválidas (tiempo = 0)
                var vueltasValidas = vueltasCoche.Where(v => v.Tiempo > 0).ToList();

                if (!vueltasValidas.Any())
                {
                    // A car with no valid laps yields null and is dropped from the results by the
                    // caller.
                    return null;
                }

                // Obtener tiempos
                var tiempos = vueltasValidas.Select(v => v.Tiempo).ToList();

                // Calcular estadísticas
                var promedio = tiempos.Average();
                var minimo = tiempos.Min();
                var maximo = tiempos.Max();
                var rango = maximo - minimo;

                // Calcular desviación estándar
                var desviacionEstandar = CalcularDesviaciónEstándar(tiempos, promedio);

                // Coeficiente de variación (para normalizar)
                var coeficienteVariación = promedio > 0 ? desviacionEstandar / promedio : 0;

                // Calcular índice de consistencia (0-100)
                // Menor desviación = mayor consistencia
                // Usar coeficiente de variación (más justo)
                var consistency = 100 - (coeficienteVariación * 100);
                // Clamped to 0..100 because a coefficient of variation above 1 would make the raw
                // value negative. Example: mean 80, deviation 2 gives CV 0.025 and index 98;
                // deviation 100 gives -25, clamped to 0.
                var consistencyIndex = Math.Max(0, Math.Min(100, (int)Math.Round(consistency)));

                // Obtener nombre del coche
                var nombreCoche = ObtenerNombreCoche(cocheId, todasLasVueltas);

                var metricas = new ConsistencyMetrics
                {
                    CocheID = cocheId,
                    NombreCoche = nombreCoche,
                    ConsistencyIndex = consistencyIndex,
                    DesviaciónEstándar = desviacionEstandar,
                    Rango = rango,
                    Promedio = promedio,
                    TiempoMinimo = minimo,
                    TiempoMaximo = maximo,
                    TotalVueltas = vueltasCoche.Count,
                    VueltasValidas = vueltasValidas.Count,
                    CoeficienteVariación = coeficienteVariación
                };

                // Must run after ConsistencyIndex is set, because the rating and colour are
                // derived from it.
                metricas.CalcularRating();
                return metricas;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Calcula la desviación estándar (medida de dispersión)
        /// </summary>
        private double CalcularDesviaciónEstándar(List<double> tiempos, double promedio)
        {
            // With zero or one time there is no spread to measure, and n - 1 would be zero, so 0
            // is returned.
            if (tiempos.Count <= 1)
            {
                return 0;
            }

            // Sample standard deviation: divides by n - 1, so times 80 and 82 (mean 81) give
            // sqrt((1 + 1) / 1) ≈ 1.41, not 1.0.
            var sumaDeCuadrados = tiempos.Sum(t => Math.Pow(t - promedio, 2));
            var varianza = sumaDeCuadrados / (tiempos.Count - 1);
            return Math.Sqrt(varianza);
        }

        /// <summary>
        /// Obtiene el nombre del coche a partir de su ID
        /// </summary>
        private string ObtenerNombreCoche(int cocheId, List<TbVuelta> vueltas)
        {
            try
            {
                // The returned name is the same whether or not a lap is found, so the label is
                // always "Coche" plus the ID.
                var vuelta = vueltas.FirstOrDefault(v => v.CocheID == cocheId);
                if (vuelta != null)
                {
                    return $"Coche {cocheId}";
                }

                // Si no existe, retornar con ID
                return $"Coche {cocheId}";
            }
            catch
            {
                return $"Coche {cocheId}";
            }
        }

        // Genera tabla de consistencia lado a lado (Coche vs Coche con ID de vueltas)
        public List<TablaConsistenciaItem> GenerarTablaConsistencia(List<TbVuelta> vueltas)
        {
            try
            {
                if (vueltas == null || !vueltas.Any())
                {
                    return new List<TablaConsistenciaItem>();
                }

                var resultado = new List<TablaConsistenciaItem>();
                var cochesIds = vueltas.Select(v => v.CocheID).Distinct().ToList();

                foreach (var cocheId in cochesIds)
                {
                    // Colours and statistics use only valid laps, but every lap, including
                    // zero-time ones, is stored in the time table.
                    var vuelteCoche = vueltas.Where(v => v.CocheID == cocheId).ToList();
                    var vueltasValidas = vuelteCoche.Where(v => v.Tiempo > 0).ToList();

                    if (!vueltasValidas.Any())
                    {
                        continue;
                    }

                    var promedio = vueltasValidas.Average(v => v.Tiempo);
                    var item = new TablaConsistenciaItem
                    {
                        CocheID = cocheId,
                        NombreCoche = ObtenerNombreCoche(cocheId, vueltas),
                        Promedio = promedio,
                        DesviaciónEstándar = CalcularDesviaciónEstándar(
                            vueltasValidas.Select(v => v.Tiempo).ToList(),
                            promedio
                        )
                    };

                    // Cargar vueltas dinámicamente
                    foreach (var vuelta in vuelteCoche.OrderBy(v => v.NumeroVuelta))
                    {
                        // If two laps share a lap number, the later one in the ordering overwrites
                        // the earlier.
                        item.TiemposPorVuelta[vuelta.NumeroVuelta] = vuelta.Tiempo;

                        if (vuelta.Tiempo > 0)
                        {
                            // Promedio and DesviaciónEstándar are set in the initializer and the
                            // time is stored just above, because ObtenerColorVuelta reads all
                            // three. Zero-time laps get no colour entry.
                            item.ColorPorVuelta[vuelta.NumeroVuelta] = item.ObtenerColorVuelta(vuelta.NumeroVuelta);
                        }
                    }

                    resultado.Add(item);
                }

                // Ordered by average time from highest to lowest.
                return resultado.OrderByDescending(i => i.Promedio).ToList();
            }
            catch (Exception)
            {
                return new List<TablaConsistenciaItem>();
            }
        }

        /// <summary>
        /// Calcula tendencia: ¿mejora o empeora durante la carrera?
        /// </summary>
        public (double PorcentajeMejora, double PorcentajeEmpeora, string Tendencia) CalcularTendencia(List<TbVuelta> vueltasCoche)
        {
            try
            {
                // Laps are ordered by number so each comparison is between consecutive valid laps;
                // invalid laps are skipped, so gaps are bridged.
                var vueltasValidas = vueltasCoche
                    .Where(v => v.Tiempo > 0)
                    .OrderBy(v => v.NumeroVuelta)
                    .ToList();

                // At least two valid laps are needed to form one comparison.
                if (vueltasValidas.Count < 2)
                {
                    return (0, 0, "Sin datos");
                }

                var mejoras = 0;
                var empeora = 0;

                for (int i = 1; i < vueltasValidas.Count; i++)
                {
                    // Equal consecutive times count as neither better nor worse.
                    if (vueltasValidas[i].Tiempo < vueltasValidas[i - 1].Tiempo)
                    {
                        mejoras++;
                    }
                    else if (vueltasValidas[i].Tiempo > vueltasValidas[i - 1].Tiempo)
                    {
                        empeora++;
                    }
                }

                // The denominator is the number of comparisons (count - 1). Example: 5 laps, 3
                // faster, 1 slower gives 75% and 25%.
                var comparaciones = vueltasValidas.Count - 1;
                var porcentajeMejora = (double)mejoras / comparaciones * 100;
                var porcentajeEmpeora = (double)empeora / comparaciones * 100;

                // A tie, including all-equal times, is reported as degrading.
                var tendencia = porcentajeMejora > porcentajeEmpeora ? "↑ MEJORANDO" : "↓ DEGRADANDO";

                return (porcentajeMejora, porcentajeEmpeora, tendencia);
            }
            catch (Exception)
            {
                return (0, 0, "Error");
            }
        }
    }

    /// <summary>
    /// Métricas de consistencia para un coche en un evento
    /// </summary>
    public class ConsistencyMetrics
    {
        public int CocheID { get; set; }
        public string NombreCoche { get; set; } = string.Empty;

        // Índice de consistencia: 0-100
        // Donde 100 = perfectamente consistente (F1 level)
        public int ConsistencyIndex { get; set; }

        // Desviación estándar (en segundos)
        // Menor valor = más consistente
        public double DesviaciónEstándar { get; set; }

        // Rango: Max - Min (en segundos)
        // Qué tan dispersas están las vueltas
        public double Rango { get; set; }

        // Promedio de todos los tiempos
        public double Promedio { get; set; }

        // Mínimo tiempo (mejor vuelta)
        public double TiempoMinimo { get; set; }

        // Máximo tiempo (peor vuelta)
        public double TiempoMaximo { get; set; }

        // Total de vueltas (incluye inválidas)
        public int TotalVueltas { get; set; }

        // Número de vueltas válidas (tiempo > 0)
        public int VueltasValidas { get; set; }

        // Descriptor cualitativo
        public string Rating { get; set; }

        // Coeficiente de variación (desviación estándar / promedio)
        // Indica la consistencia relativa
        // 0 = perfectamente consistente
        public double CoeficienteVariación { get; set; }

        // Color para UI
        public string ColorRating { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ConsistencyMetrics()
        {
            // Defaults stand until CalcularRating runs: index 0 with a grey "no data" label, not
            // the red band that index 0 would otherwise get.
            ConsistencyIndex = 0;
            Rating = "Sin datos";
            ColorRating = "#808080";
        }

        /// <summary>
        /// Calcula el rating cualitativo basado en el índice
        /// </summary>
        public void CalcularRating()
        {
            // Thresholds are checked from highest down, so each band is its lower bound up to the
            // next: 90+, 70-89, 50-69, 30-49, below 30.
            if (ConsistencyIndex >= 90)
            {
                Rating = "Muy consistente (F1)";
                ColorRating = "#00AA00";  // Verde oscuro
            }
            else if (ConsistencyIndex >= 70)
            {
                Rating = "Consistente";
                ColorRating = "#55DD00";  // Verde claro
            }
            else if (ConsistencyIndex >= 50)
            {
                Rating = "Moderadamente consistente";
                ColorRating = "#FFFF00";  // Amarillo
            }
            else if (ConsistencyIndex >= 30)
            {
                Rating = "Inconsistente";
                ColorRating = "#FF8800";  // Naranja
            }
            else
            {
                Rating = "Muy inconsistente";
                ColorRating = "#FF0000";  // Rojo
            }
        }

        /// <summary>
        /// ToString para debugging
        /// </summary>
        public override string ToString()
        {
            return $"{NombreCoche}: {ConsistencyIndex}/100 ({Rating})";
        }
    }

    // Item de tabla de consistencia (lado a lado)
    public class TablaConsistenciaItem
    {
        public int CocheID { get; set; }
        public string NombreCoche { get; set; } = string.Empty;

        // Tiempos por vuelta: Diccionario [NumeroVuelta] = Tiempo
        // Permite vueltas dinámicas sin hardcodear
        public Dictionary<int, double> TiemposPorVuelta { get; set; }

        // Color para cada vuelta basado en desviación
        public Dictionary<int, string> ColorPorVuelta { get; set; }

        public double Promedio { get; set; }
        public double DesviaciónEstándar { get; set; }

        public TablaConsistenciaItem()
        {
            TiemposPorVuelta = new Dictionary<int, double>();
            ColorPorVuelta = new Dictionary<int, string>();
        }

        public string ObtenerColorVuelta(int numeroVuelta)
        {
            // A lap number with no stored time gets white instead of an error.
            if (!TiemposPorVuelta.ContainsKey(numeroVuelta))
                return "#FFFFFF";

            var desviacion = Math.Abs(TiemposPorVuelta[numeroVuelta] - Promedio);

            // Bands are multiples of the car's standard deviation around its mean. Example: mean
            // 80, deviation 2, lap 82.5 gives distance 2.5, which is within 1.5 deviations (3), so
            // yellow. With deviation 0, only laps exactly on the mean are green; any others are
            // red.
            if (desviacion <= DesviaciónEstándar * 0.5)
                return "#00AA00";  // Verde oscuro
            if (desviacion <= DesviaciónEstándar)
                return "#00FF00";  // Verde
            if (desviacion <= DesviaciónEstándar * 1.5)
                return "#FFFF00";  // Amarillo
            if (desviacion <= DesviaciónEstándar * 2.0)
                return "#FF8800";  // Naranja

            return "#FF0000";  // Rojo
        }
    }

    /// <summary>
    /// Datos para análisis comparativo de múltiples coches
    /// </summary>
    public class DatosComparativa
    {
        // Coches seleccionados para comparar
        public List<CocheComparativoItem> CochesSeleccionados { get; set; }

        // Series de tiempo para gráfico
        public List<SerieTiempoComparativa> SeriesTiempo { get; set; }

        // Tabla comparativa con datos
        public List<FilaComparativa> TablaComparativa { get; set; }

        // Deltas: diferencias mejor coche
        public List<DeltaItem> Deltas { get; set; }

        // Constructor
        public DatosComparativa()
        {
            CochesSeleccionados = new List<CocheComparativoItem>();
            SeriesTiempo = new List<SerieTiempoComparativa>();
            TablaComparativa = new List<FilaComparativa>();
            Deltas = new List<DeltaItem>();
        }
    }

    /// <summary>
    /// Item para selección de coches a comparar
    /// </summary>
    public class CocheComparativoItem
    {
        public int CocheID { get; set; }
        public string NombreCoche { get; set; } = string.Empty;
        
        // Si está seleccionado para comparación
        public bool EstaSeleccionado { get; set; }
        
        // Color para el gráfico
        public string Color { get; set; }
        
        // Mejor tiempo del coche
        public double MejorTiempo { get; set; }
        
        // Tiempo promedio
        public double TiempoPromedio { get; set; }
        
        public CocheComparativoItem()
        {
            EstaSeleccionado = false;
            Color = "#808080";
        }
    }

    /// <summary>
    /// Serie de tiempo para comparar un coche vs otro
    /// </summary>
    public class SerieTiempoComparativa
    {
        // Nombre de la serie
        public string Nombre { get; set; } = string.Empty;
        public string Color { get; set; } = string.Empty;
        
        // Puntos (XValue = número de vuelta, YValue = tiempo)
        public List<(int NumeroVuelta, double Tiempo)> Datos { get; set; }
        
        public SerieTiempoComparativa()
        {
            Datos = new List<(int, double)>();
        }
    }

    /// <summary>
    /// Fila en tabla comparativa mostrando todos los datos
    /// </summary>
    public class FilaComparativa
    {
        public string Coche { get; set; } = string.Empty;
        public string MejorTiempo { get; set; } = string.Empty;
        public string TiempoPromedio { get; set; } = string.Empty;
        public string Diferencia { get; set; } = string.Empty;
        public string DiferenciaPorcentaje { get; set; } = string.Empty;
        public int TotalVueltas { get; set; }
        public int Consistencia { get; set; }  // 0-100
    }

    /// <summary>
    /// Delta: diferencia entre dos coches
    /// </summary>
    public class DeltaItem
    {
        public string Coche1 { get; set; } = string.Empty;
        public string Coche2 { get; set; } = string.Empty;
        
        // Diferencia en segundos
        public double DeltaMejorTiempo { get; set; }
        public double DeltaPromedio { get; set; }
        
        // Quién va adelante
        public string QuienAdelante { get; set; } = string.Empty;

        // Resumen textual de la diferencia
        public string Resumen
        {
            get
            {
                // DeltaMejorTiempo is Coche1 minus Coche2, so a negative delta means Coche1 is
                // faster, as in QuienAdelante.
                if (DeltaMejorTiempo < 0)
                {
                    return $"{Coche1} está {Math.Abs(DeltaMejorTiempo):F2}s más rápido";
                }
                else if (DeltaMejorTiempo > 0)
                {
                    return $"{Coche2} está {Math.Abs(DeltaMejorTiempo):F2}s más rápido";
                }
                else
                {
                    return $"{Coche1} y {Coche2} tienen el mismo mejor tiempo";
                }
            }
        }
    }

    // Punto de datos para gráfico: coche+vuelta+tiempo
    public class PuntoTiempoVuelta
    {
        // Nombre del coche
        public string NombreCoche { get; set; } = string.Empty;

        // Número de vuelta en la carrera (X axis)
        public int NumeroVuelta { get; set; }

        // Tiempo de esa vuelta en segundos (Y axis)
        public double Tiempo { get; set; }

        // ToString para debugging
        public override string ToString()
        {
            return $"Vuelta {NumeroVuelta}: {Tiempo:F2}s";
        }
    }

    // Series de tiempo por coche agrupados
    public class SerieTiempoWPF
    {
        // Nombre del coche
        public string Nombre { get; set; } = string.Empty;

        // Puntos de datos a graficar (vuelta -> tiempo)
        public List<PuntoTiempoVuelta> Puntos { get; set; }

        public SerieTiempoWPF()
        {
            Puntos = new List<PuntoTiempoVuelta>();
        }
    }

    // Punto de datos para Velocidad: coche + velocidad máxima
    public class PuntoVelocidad
    {
        // Nombre del coche
        public string NombreCoche { get; set; } = string.Empty;

        // Velocidad máxima alcanzada (km/h)
        public double VelocidadMaxima { get; set; }

        // Velocidad promedio de la carrera (km/h)
        public double VelocidadPromedio { get; set; }

        // ID del coche
        public int CocheID { get; set; }

        // ToString para debugging
        public override string ToString()
        {
            return $"{NombreCoche}: {VelocidadMaxima:F1} km/h";
        }
    }

    // Punto de datos para Consistencia: desviación estándar por vuelta
    public class PuntoConsistencia
    {
        // Nombre del coche
        public string NombreCoche { get; set; } = string.Empty;

        // Número de vuelta
        public int NumeroVuelta { get; set; }

        // Tiempo de la vuelta
        public double Tiempo { get; set; }

        // Desviación respecto al promedio del coche
        public double Desviacion { get; set; }

        // Color para representar consistencia (verde=consistente, rojo=inconsistente)
        public string ColorCelda { get; set; } = string.Empty;

        // ToString para debugging
        public override string ToString()
        {
            return $"V{NumeroVuelta}: {Tiempo:F2}s ({Desviacion:+0.00;-0.00}s)";
        }
    }

    // Punto de datos para Comparativa: linea paralela 3 coches
    public class PuntoComparativa
    {
        // Número de vuelta (X axis)
        public int NumeroVuelta { get; set; }

        // Tiempo coche 1 (Y axis primary)
        public double TiempoCoche1 { get; set; }

        // Tiempo coche 2 (Y axis)
        public double TiempoCoche2 { get; set; }

        // Tiempo coche 3 (Y axis)
        public double TiempoCoche3 { get; set; }

        // Delta entre coche 1 y coche 2
        public double DeltaCoche1vs2 => TiempoCoche1 - TiempoCoche2;
    }

    // Elemento de leyenda para identificar series en los gráficos
    public class ElementoLeyenda
    {
        // Nombre de la serie (ej: "Coche 01", "Coche 02")
        public string Nombre { get; set; } = string.Empty;

        // Color de la serie
        public string Color { get; set; } = string.Empty;

        // Símbolo/marcador (ej: "●", "▲", "■")
        public string Simbolo { get; set; } = string.Empty;

        // ToString para debugging
        public override string ToString()
        {
            return $"{Simbolo} {Nombre}";
        }
    }
}
