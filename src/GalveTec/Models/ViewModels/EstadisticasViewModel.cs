/*
 * Turns one EstadisticasCarrera into bindable data for a statistics view. CargarDatos stores it,
 * fills the consistency metrics and table through ConsistencyAnalyzer, builds the car list and the
 * comparison of the selected cars, writes the KPI summary line, and finally builds the chart lists
 * and two OxyPlot models. Property setters go through SetProperty, which raises PropertyChanged
 * only when the new value differs by Equals. Each step catches its own exceptions, so a failure
 * can leave that step's data stale or partly filled while the later steps still run.
 * ActualizarComparativa reads the EstaSeleccionado flags in CochesDisponibles and can be called
 * again after they change.
 */
using GalveTec.Models.Analisis;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GalveTec.Models.ViewModels
{
    /// <summary>
    /// ViewModel para la sección de Estadísticas
    /// </summary>
    public class EstadisticasViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Estadísticas actuales de la carrera
        /// </summary>
        private EstadisticasCarrera _estadisticasActuales;
        /// <summary>
        /// Set only by CargarDatos. Every other method reads its Vueltas list, and
        /// ActualizarComparativa does nothing while it is null.
        /// </summary>
        public EstadisticasCarrera EstadisticasActuales
        {
            get => _estadisticasActuales;
            set => SetProperty(ref _estadisticasActuales, value);
        }

        /// <summary>
        /// Colección de métricas de consistencia
        /// </summary>
        private ObservableCollection<ConsistencyMetrics> _consistenciaMetrics = new ObservableCollection<ConsistencyMetrics>();
        /// <summary>
        /// CargarDatos refills this collection in place with Clear and Add rather than assigning a
        /// new one, so a bound view keeps the same instance and receives the collection's item
        /// notifications.
        /// </summary>
        public ObservableCollection<ConsistencyMetrics> ConsistenciaMetrics
        {
            get => _consistenciaMetrics;
            set => SetProperty(ref _consistenciaMetrics, value);
        }

        /// <summary>
        /// Datos de la tabla de consistencia
        /// </summary>
        private ObservableCollection<TablaConsistenciaItem> _tablaConsistencia = new ObservableCollection<TablaConsistenciaItem>();
        public ObservableCollection<TablaConsistenciaItem> TablaConsistencia
        {
            get => _tablaConsistencia;
            set => SetProperty(ref _tablaConsistencia, value);
        }

        /// <summary>
        /// Datos de la comparativa
        /// </summary>
        private DatosComparativa _datosComparativa;
        public DatosComparativa DatosComparativa
        {
            get => _datosComparativa;
            set => SetProperty(ref _datosComparativa, value);
        }

        /// <summary>
        /// Coches disponibles para comparativa
        /// </summary>
        private List<CocheComparativoItem> _cochesDisponibles = new List<CocheComparativoItem>();
        /// <summary>
        /// A plain List. PrepararComparativa clears and refills it in place, which raises no
        /// notification for this property. The items' EstaSeleccionado flags decide which cars
        /// ActualizarComparativa compares.
        /// </summary>
        public List<CocheComparativoItem> CochesDisponibles
        {
            get => _cochesDisponibles;
            set => SetProperty(ref _cochesDisponibles, value);
        }

        /// <summary>
        /// Resumen de KPIs calculados
        /// </summary>
        private string _kpiResumen = string.Empty;
        public string KpiResumen
        {
            get => _kpiResumen;
            set => SetProperty(ref _kpiResumen, value);
        }

        /// <summary>
        /// Series de datos de tiempos optimizadas para WPF Data Visualization
        /// </summary>
        private List<SerieTiempoWPF> _seriesTiemposWPF;
        /// <summary>
        /// Null until a CargarDatos call with laps reaches GenerarDatosWPFDataVisualization.
        /// GenerarModeloTiemposOxyPlot treats null as an empty list.
        /// </summary>
        public List<SerieTiempoWPF> SeriesTiemposWPF
        {
            get => _seriesTiemposWPF;
            set => SetProperty(ref _seriesTiemposWPF, value);
        }

        /// <summary>
        /// Datos de velocidad máxima por coche optimizados para WPF Data Visualization
        /// </summary>
        private List<PuntoVelocidad> _puntosVelocidadWPF;
        /// <summary>
        /// Read by GenerarModeloVelocidadOxyPlot for both the category labels and the bars. Null
        /// there is treated as an empty list.
        /// </summary>
        public List<PuntoVelocidad> PuntosVelocidadWPF
        {
            get => _puntosVelocidadWPF;
            set => SetProperty(ref _puntosVelocidadWPF, value);
        }

        /// <summary>
        /// Datos de consistencia optimizados para WPF Data Visualization
        /// </summary>
        private List<PuntoConsistencia> _puntosConsistenciaWPF;
        public List<PuntoConsistencia> PuntosConsistenciaWPF
        {
            get => _puntosConsistenciaWPF;
            set => SetProperty(ref _puntosConsistenciaWPF, value);
        }

        /// <summary>
        /// Modelo OxyPlot de la gráfica de tiempos
        /// </summary>
        private OxyPlot.PlotModel _modeloTiempos;
        /// <summary>
        /// Replaced by a new PlotModel on every load, built from SeriesTiemposWPF as it stands at
        /// that moment.
        /// </summary>
        public OxyPlot.PlotModel ModeloTiempos
        {
            get => _modeloTiempos;
            set => SetProperty(ref _modeloTiempos, value);
        }

        /// <summary>
        /// Modelo OxyPlot de la gráfica de velocidad
        /// </summary>
        private OxyPlot.PlotModel _modeloVelocidad;
        public OxyPlot.PlotModel ModeloVelocidad
        {
            get => _modeloVelocidad;
            set => SetProperty(ref _modeloVelocidad, value);
        }

        /// <summary>
        /// Constructor del ViewModel
        /// </summary>
        public EstadisticasViewModel()
        {
            // Inicializar colecciones
            ConsistenciaMetrics = new ObservableCollection<ConsistencyMetrics>();
            TablaConsistencia = new ObservableCollection<TablaConsistenciaItem>();
            DatosComparativa = new DatosComparativa();
            // KpiResumen keeps this loading text until CargarDatos reaches CalcularKPIs. A null
            // argument to CargarDatos leaves it unchanged.
            CochesDisponibles = new List<CocheComparativoItem>();

            // Valores por defecto
            KpiResumen = "Cargando datos...";
        }

        /// <summary>
        /// Carga datos en el ViewModel
        /// </summary>
        /// <param name="estadisticas">Estadísticas de la carrera</param>
        public void CargarDatos(EstadisticasCarrera estadisticas)
        {
            try
            {
                // A null argument returns before anything is touched, so every property keeps its
                // previous data.
                if (estadisticas == null)
                {
                    return;
                }

                // Must be set first, because every step below reads EstadisticasActuales.Vueltas.
                EstadisticasActuales = estadisticas;

                // Procesar datos de consistencia
                AnalizarConsistencia();
                // Each consistency step creates its own ConsistencyAnalyzer over the same laps.
                // The chart step at the end needs only EstadisticasActuales, not results of the
                // earlier steps.
                GenerarTablaConsistencia();

                // Preparar datos de comparativa
                PrepararComparativa();

                // Calcular KPIs
                CalcularKPIs();

                // Generar datos específicos para WPF Data Visualization
                GenerarDatosWPFDataVisualization();
            }
            catch (Exception)
            {
                // Error silencioso para mantener la estabilidad
            }
        }

        /// <summary>
        /// Actualiza datos de comparativa cuando se seleccionen coches
        /// </summary>
        public void ActualizarComparativa()
        {
            try
            {
                if (EstadisticasActuales == null)
                {
                    return;
                }

                // Selection order follows CochesDisponibles, which is the order in which car ids
                // first appear in Vueltas. CalcularDeltas pairs cars in this same order.
                var cochesSeleccionados = CochesDisponibles.Where(c => c.EstaSeleccionado).ToList();

                if (!cochesSeleccionados.Any())
                {
                    // With no car selected, the comparison is cleared by assigning an empty
                    // DatosComparativa rather than keeping the previous one.
                    DatosComparativa = new DatosComparativa();
                    return;
                }

                var comparativa = new DatosComparativa();

                // Generar series de tiempo para cada coche seleccionado
                foreach (var coche in cochesSeleccionados)
                {
                    // Recomputed from all laps on every call, so changing the selection needs no
                    // reload of the statistics.
                    var vueltasCoche = EstadisticasActuales.Vueltas
                        .Where(v => v.CocheID == coche.CocheID)
                        .OrderBy(v => v.NumeroVuelta)
                        .ToList();

                    var serie = new SerieTiempoComparativa
                    {
                        Nombre = coche.NombreCoche,
                        Color = coche.Color
                    };

                    // Laps with a Tiempo of zero or below are left out of the line. A car whose
                    // laps are all like that still gets a series, just with no points.
                    foreach (var vuelta in vueltasCoche.Where(v => v.Tiempo > 0))
                    {
                        // Each point is a (lap number, seconds) tuple. For example, lap 3 at 82.4
                        // s adds (3, 82.4).
                        serie.Datos.Add((vuelta.NumeroVuelta, vuelta.Tiempo));
                    }

                    comparativa.SeriesTiempo.Add(serie);
                }

                // Generar tabla comparativa
                GenerarTablaComparativa(cochesSeleccionados, comparativa);

                // Calcular deltas
                CalcularDeltas(cochesSeleccionados, comparativa);

                // The comparison is built on a local instance and assigned once here, after the
                // table and deltas are filled. An exception earlier in the method keeps the
                // previous comparison.
                DatosComparativa = comparativa;
            }
            catch (Exception)
            {
                // Error silencioso para mantener la estabilidad
            }
        }

        /// <summary>
        /// Analiza datos de consistencia
        /// </summary>
        private void AnalizarConsistencia()
        {
            try
            {
                var analyzer = new ConsistencyAnalyzer();
                var metrics = analyzer.CalcularIndices(EstadisticasActuales.Vueltas);

                // Cleared only after CalcularIndices returns, so a throw from the analyzer leaves
                // the earlier metrics in place. A throw while adding would leave a partial list.
                ConsistenciaMetrics.Clear();
                foreach (var metric in metrics)
                {
                    ConsistenciaMetrics.Add(metric);
                }
            }
            catch (Exception)
            {
                // Error silencioso para mantener la estabilidad
            }
        }

        /// <summary>
        /// Genera tabla de consistencia
        /// </summary>
        private void GenerarTablaConsistencia()
        {
            try
            {
                var analyzer = new ConsistencyAnalyzer();
                var tablaData = analyzer.GenerarTablaConsistencia(EstadisticasActuales.Vueltas);

                // Uses the same in-place refill as ConsistenciaMetrics, so the bound collection
                // instance stays the same.
                TablaConsistencia.Clear();
                foreach (var item in tablaData)
                {
                    TablaConsistencia.Add(item);
                }
            }
            catch (Exception)
            {
                // Error silencioso para mantener la estabilidad
            }
        }

        /// <summary>
        /// Prepara datos de comparativa
        /// </summary>
        private void PrepararComparativa()
        {
            try
            {
                // Distinct keeps the order in which each CocheID first appears in Vueltas. That
                // order fixes both the colour each car gets and which three cars are preselected.
                var cocheIds = EstadisticasActuales.Vueltas
                    .Select(v => v.CocheID)
                    .Distinct()
                    .ToList();

                CochesDisponibles.Clear();

                // Colours are assigned by index modulo 8. The ninth car, at i = 8, reuses the
                // first colour.
                var colores = new[] { "#FF0000", "#0000FF", "#00AA00", "#FFFF00", "#FF8800", "#FF00FF", "#00FFFF", "#880000" };

                for (int i = 0; i < cocheIds.Count; i++)
                {
                    var cocheId = cocheIds[i];
                    // Only laps with a positive Tiempo feed the best and average times, matching
                    // the filter used for the comparison series.
                    var vueltas = EstadisticasActuales.Vueltas
                        .Where(v => v.CocheID == cocheId)
                        .Where(v => v.Tiempo > 0)
                        .ToList();

                    // A car with no positive lap time gets 0 for MejorTiempo and TiempoPromedio,
                    // which FormatearTiempo later shows as 00:00.000. Laps of 80.5, 82.0 and 81.5
                    // s give MejorTiempo 80.5 and TiempoPromedio 81.333.
                    var cocheComparativoItem = new CocheComparativoItem
                    {
                        CocheID = cocheId,
                        NombreCoche = $"Coche {cocheId}",
                        Color = colores[i % colores.Length],
                        MejorTiempo = vueltas.Any() ? vueltas.Min(v => v.Tiempo) : 0,
                        TiempoPromedio = vueltas.Any() ? vueltas.Average(v => v.Tiempo) : 0
                    };

                    CochesDisponibles.Add(cocheComparativoItem);
                }

                // Seleccionar los 3 primeros por defecto
                for (int i = 0; i < Math.Min(3, CochesDisponibles.Count); i++)
                {
                    // The list was just refilled with new items, so no earlier selection is
                    // carried over. With only two cars, just those two are selected.
                    CochesDisponibles[i].EstaSeleccionado = true;
                }

                // Rebuilds DatosComparativa straight away, so the preselected cars are compared as
                // soon as the data loads.
                ActualizarComparativa();
            }
            catch (Exception)
            {
                // Error silencioso para mantener la estabilidad
            }
        }

        /// <summary>
        /// Genera tabla comparativa
        /// </summary>
        private void GenerarTablaComparativa(List<CocheComparativoItem> cochesSeleccionados, DatosComparativa comparativa)
        {
            try
            {
                comparativa.TablaComparativa.Clear();

                var analyzer = new ConsistencyAnalyzer();
                // Metrics are computed again over all laps instead of being read from
                // ConsistenciaMetrics. This table therefore does not depend on
                // AnalizarConsistencia having succeeded.
                var metricas = analyzer.CalcularIndices(EstadisticasActuales.Vueltas);

                foreach (var coche in cochesSeleccionados)
                {
                    // Consistencia falls back to 0 when the analyzer yields no entry for this car.
                    var metrica = metricas.FirstOrDefault(m => m.CocheID == coche.CocheID);

                    // TotalVueltas counts only laps with a positive Tiempo, the same laps behind
                    // MejorTiempo and TiempoPromedio.
                    var fila = new FilaComparativa
                    {
                        Coche = coche.NombreCoche,
                        MejorTiempo = FormatearTiempo(coche.MejorTiempo),
                        TiempoPromedio = FormatearTiempo(coche.TiempoPromedio),
                        TotalVueltas = EstadisticasActuales.Vueltas
                            .Where(v => v.CocheID == coche.CocheID && v.Tiempo > 0)
                            .Count(),
                        Consistencia = metrica?.ConsistencyIndex ?? 0
                    };

                    comparativa.TablaComparativa.Add(fila);
                }

                // Calcular deltas en la tabla
                if (comparativa.TablaComparativa.Any())
                {
                    // The reference is the lowest MejorTiempo among the selected cars only. A
                    // selected car with no valid lap has MejorTiempo 0, which makes the reference
                    // 0; each delta then equals the car's own best time and the percentage falls
                    // back to 0.
                    var mejorTiempoGlobal = cochesSeleccionados.Min(c => c.MejorTiempo);

                    foreach (var fila in comparativa.TablaComparativa)
                    {
                        // Names are built from distinct ids as "Coche {id}", so this lookup maps
                        // each row back to its car.
                        var coche = cochesSeleccionados.First(c => c.NombreCoche == fila.Coche);
                        var delta = coche.MejorTiempo - mejorTiempoGlobal;
                        // Example: best times of 80.5 and 82.0 give a reference of 80.5. The
                        // slower car has delta 1.5 and a percentage of 1.5 / 80.5 * 100 = 1.863,
                        // shown as +00:01.500 and +1.86%. The fastest car shows +00:00.000 and
                        // 0.00%.
                        var porcentaje = mejorTiempoGlobal > 0 ? (delta / mejorTiempoGlobal) * 100 : 0;

                        fila.Diferencia = delta >= 0 ? $"+{FormatearTiempo(delta)}" : FormatearTiempo(delta);
                        // The custom format has positive, negative and zero sections. So 1.863
                        // prints as +1.86, and exactly 0 prints as 0.00 with no sign.
                        fila.DiferenciaPorcentaje = $"{porcentaje:+0.00;-0.00;0.00}%";
                    }
                }
            }
            catch (Exception)
            {
                // Error silencioso para mantener la estabilidad
            }
        }

        /// <summary>
        /// Calcula deltas entre coches
        /// </summary>
        private void CalcularDeltas(List<CocheComparativoItem> cochesSeleccionados, DatosComparativa comparativa)
        {
            try
            {
                comparativa.Deltas.Clear();

                // With fewer than two selected cars the delta list stays empty.
                if (cochesSeleccionados.Count < 2)
                {
                    return;
                }

                // Compares neighbours in selection order only, not every pair. Three selected cars
                // A, B and C give two entries: A against B, and B against C.
                for (int i = 0; i < cochesSeleccionados.Count - 1; i++)
                {
                    var coche1 = cochesSeleccionados[i];
                    var coche2 = cochesSeleccionados[i + 1];

                    // A negative value means coche1 has the lower best time. For example, 80.5 −
                    // 82.0 = −1.5 names coche1 in QuienAdelante, while a tie of exactly 0 names
                    // coche2.
                    var deltaMejorTiempo = coche1.MejorTiempo - coche2.MejorTiempo;
                    var deltaPromedio = coche1.TiempoPromedio - coche2.TiempoPromedio;

                    var deltaItem = new DeltaItem
                    {
                        Coche1 = coche1.NombreCoche,
                        Coche2 = coche2.NombreCoche,
                        DeltaMejorTiempo = deltaMejorTiempo,
                        DeltaPromedio = deltaPromedio,
                        QuienAdelante = deltaMejorTiempo < 0 ? coche1.NombreCoche : coche2.NombreCoche
                    };

                    comparativa.Deltas.Add(deltaItem);
                }
            }
            catch (Exception)
            {
                // Error silencioso para mantener la estabilidad
            }
        }

        /// <summary>
        /// Calcula KPIs resumen
        /// </summary>
        private void CalcularKPIs()
        {
            try
            {
                // Two different empty cases each get their own message: no laps at all, and laps
                // whose times are all zero or below.
                if (EstadisticasActuales?.Vueltas == null || !EstadisticasActuales.Vueltas.Any())
                {
                    KpiResumen = "Sin datos de vueltas";
                    return;
                }

                var vueltasValidas = EstadisticasActuales.Vueltas.Where(v => v.Tiempo > 0).ToList();

                if (!vueltasValidas.Any())
                {
                    KpiResumen = "Sin vueltas válidas";
                    return;
                }

                // OrderBy is stable, so when best times are equal the lap listed first in Vueltas
                // is taken. Only its Tiempo is used.
                var mejorVuelta = vueltasValidas.OrderBy(v => v.Tiempo).First();
                var tiempoPromedio = vueltasValidas.Average(v => v.Tiempo);
                // The top speed is taken over the valid laps only, like the best and average.
                var velMaxima = vueltasValidas.Max(v => v.VelocidadKmh);

                // The Carreras figure counts distinct CocheID values over all laps, including laps
                // without a valid time. It can therefore exceed the number of cars drawn in the
                // time chart.
                KpiResumen =
                    $"Carreras: {EstadisticasActuales.Vueltas.Select(v => v.CocheID).Distinct().Count()} | " +
                    $"Mejor: {FormatearTiempo(mejorVuelta.Tiempo)} | " +
                    $"Promedio: {FormatearTiempo(tiempoPromedio)} | " +
                    $"Vel. Máx: {velMaxima:F1} km/h";
            }
            catch (Exception)
            {
                // Any failure replaces the summary with an error message instead of keeping the
                // earlier text.
                KpiResumen = "Error al calcular KPIs";
            }
        }

        /// <summary>
        /// Formatea un tiempo en segundos a formato MM:SS.mmm
        /// </summary>
        private string FormatearTiempo(double segundos)
        {
            // Zero and negative inputs both return the zero string, so this method never produces
            // a sign.
            if (segundos <= 0) return "00:00.000";

            // Example: 125.4567 s gives 2 minutes and 5.4567 s, formatted as 02:05.457. D2 sets
            // only a minimum width, so 6000 s prints as 100:00.000.
            var minutos = (int)(segundos / 60);
            var segundos_restantes = segundos % 60;

            return $"{minutos:D2}:{segundos_restantes:00.000}";
        }

        /// <summary>
        /// Genera datos específicos para WPF Data Visualization
        /// </summary>
        private void GenerarDatosWPFDataVisualization()
        {
            try
            {
                // Every generator below needs the laps. Inside this try the chain stops at the
                // first exception, leaving the remaining lists and models as they were.
                if (EstadisticasActuales?.Vueltas == null)
                {
                    return;
                }

                // Generar series de tiempos optimizadas para líneas
                SeriesTiemposWPF = GenerarSeriesTiemposWPF();

                // Generar puntos para gráfica de velocidad
                PuntosVelocidadWPF = GenerarPuntosVelocidadWPF();

                // Generar puntos para tabla de consistencia
                PuntosConsistenciaWPF = GenerarPuntosConsistenciaWPF();

                // Generar modelos para OxyPlot
                ModeloTiempos = GenerarModeloTiemposOxyPlot();
                // Both models are built after the lists above because they read SeriesTiemposWPF
                // and PuntosVelocidadWPF, not the laps.
                ModeloVelocidad = GenerarModeloVelocidadOxyPlot();
            }
            catch (Exception)
            {
                // Error silencioso para mantener la estabilidad
            }
        }

        /// <summary>
        /// Genera series de tiempos optimizadas para WPF Data Visualization
        /// </summary>
        private List<SerieTiempoWPF> GenerarSeriesTiemposWPF()
        {
            var series = new List<SerieTiempoWPF>();

            // Agrupar por coche
            var cochesIds = EstadisticasActuales.Vueltas
                .Select(v => v.CocheID)
                .Distinct()
                .ToList();

            foreach (var cocheId in cochesIds)
            {
                // Only positive times are kept, ordered by lap number so the line runs left to
                // right. A car whose times are all zero or below gets no series at all.
                var vueltasCoche = EstadisticasActuales.Vueltas
                    .Where(v => v.CocheID == cocheId && v.Tiempo > 0)
                    .OrderBy(v => v.NumeroVuelta)
                    .ToList();

                if (!vueltasCoche.Any()) continue;

                var serie = new SerieTiempoWPF
                {
                    Nombre = $"Coche {cocheId}",
                    Puntos = vueltasCoche.Select(v => new PuntoTiempoVuelta
                    {
                        NumeroVuelta = v.NumeroVuelta,
                        Tiempo = v.Tiempo,
                        NombreCoche = $"Coche {cocheId}"
                    }).ToList()
                };

                series.Add(serie);
            }

            // Sorted by name as text, so Coche 10 comes before Coche 2. This order, not the one
            // from PrepararComparativa, sets each line's colour in the time chart.
            return series.OrderBy(s => s.Nombre).ToList();
        }

        /// <summary>
        /// Genera puntos para gráfica de velocidad optimizados para WPF Data Visualization
        /// </summary>
        private List<PuntoVelocidad> GenerarPuntosVelocidadWPF()
        {
            var puntos = new List<PuntoVelocidad>();

            // Agrupar por coche y obtener velocidad máxima
            var gruposCoche = EstadisticasActuales.Vueltas
                .GroupBy(v => v.CocheID)
                .ToList();

            foreach (var grupo in gruposCoche)
            {
                // Filters on VelocidadKmh > 0 regardless of Tiempo, whereas the KPI top speed uses
                // only laps with a positive time, so the two figures can differ.
                var vueltasCoche = grupo
                    .Where(v => v.VelocidadKmh > 0)
                    .ToList();

                if (!vueltasCoche.Any()) continue;

                var punto = new PuntoVelocidad
                {
                    CocheID = grupo.Key,
                    NombreCoche = $"Coche {grupo.Key}",
                    VelocidadMaxima = vueltasCoche.Max(v => v.VelocidadKmh),
                    VelocidadPromedio = vueltasCoche.Average(v => v.VelocidadKmh)
                };

                puntos.Add(punto);
            }

            // Fastest first. This order becomes the order of both the labels and the bars in the
            // velocity chart.
            return puntos.OrderByDescending(p => p.VelocidadMaxima).ToList();
        }

        /// <summary>
        /// Genera puntos para tabla de consistencia optimizados para WPF Data Visualization
        /// </summary>
        private List<PuntoConsistencia> GenerarPuntosConsistenciaWPF()
        {
            var puntos = new List<PuntoConsistencia>();

            var analyzer = new ConsistencyAnalyzer();
            var metricas = analyzer.CalcularIndices(EstadisticasActuales.Vueltas);
            // The best valid lap of any car. Each point's deviation is measured from it, not from
            // the car's own mean. With no valid lap there are no metrics and no points, so the
            // plot models are still rebuilt (empty) instead of keeping the previous file's.
            var mejorTiempoGlobal = EstadisticasActuales.Vueltas
                .Where(v => v.Tiempo > 0)
                .Select(v => v.Tiempo)
                .DefaultIfEmpty(0)
                .Min();

            // Only cars the analyzer returns metrics for get points. Each such car adds one point
            // per lap with a positive Tiempo.
            foreach (var metrica in metricas)
            {
                var vueltasCoche = EstadisticasActuales.Vueltas
                    .Where(v => v.CocheID == metrica.CocheID && v.Tiempo > 0)
                    .OrderBy(v => v.NumeroVuelta)
                    .ToList();

                foreach (var vuelta in vueltasCoche)
                {
                    // Never below zero, because the reference is the minimum of these same
                    // positive times. Example: reference 80.0, lap 81.0 and a standard deviation
                    // of 1.2 give a deviation of 1.0, which is above 0.6 and at most 1.2, so the
                    // cell is #00FF00.
                    var desviacion = vuelta.Tiempo - mejorTiempoGlobal;
                    var colorCelda = ObtenerColorConsistencia(desviacion, metrica.DesviaciónEstándar);

                    var punto = new PuntoConsistencia
                    {
                        NumeroVuelta = vuelta.NumeroVuelta,
                        NombreCoche = metrica.NombreCoche,
                        Tiempo = vuelta.Tiempo,
                        Desviacion = desviacion,
                        ColorCelda = colorCelda
                    };

                    puntos.Add(punto);
                }
            }

            // Sorted by car name, then by lap, so each car's laps sit together in lap order.
            return puntos.OrderBy(p => p.NombreCoche).ThenBy(p => p.NumeroVuelta).ToList();
        }

        /// <summary>
        /// Obtiene color basado en consistencia
        /// </summary>
        private string ObtenerColorConsistencia(double desviacion, double desvEstandar)
        {
            // The bands are 0.5, 1, 1.5 and 2 standard deviations, each bound inclusive. With a
            // standard deviation of 0, only a deviation of exactly 0 gets the first colour and
            // every other value falls through to #FF0000.
            var desviacionAbsoluta = Math.Abs(desviacion);

            if (desviacionAbsoluta <= desvEstandar * 0.5)
            {
                return "#00AA00"; // Verde oscuro - muy consistente
            }
            else if (desviacionAbsoluta <= desvEstandar)
            {
                return "#00FF00"; // Verde claro - consistente
            }
            else if (desviacionAbsoluta <= desvEstandar * 1.5)
            {
                return "#FFFF00"; // Amarillo - moderadamente consistente
            }
            else if (desviacionAbsoluta <= desvEstandar * 2)
            {
                return "#FF8800"; // Naranja - poco consistente
            }
            else
            {
                return "#FF0000"; // Rojo - muy inconsistente
            }
        }

        /// <summary>
        /// Genera modelo OxyPlot para gráfica de tiempos
        /// </summary>
        private OxyPlot.PlotModel GenerarModeloTiemposOxyPlot()
        {
            // Builds a fresh model on every call, with a dark background and light text. Line
            // colours come from the five-colour list below.
            var model = new OxyPlot.PlotModel
            {
                Title = "Evolución de Tiempos por Vuelta",
                TitleFontSize = 16,
                Background = OxyPlot.OxyColor.FromArgb(255, 30, 30, 30),
                TextColor = OxyPlot.OxyColor.FromArgb(255, 224, 224, 224),
                PlotAreaBackground = OxyPlot.OxyColor.FromArgb(255, 30, 30, 30)
            };

            // Eje X - Vueltas
            var xAxis = new OxyPlot.Axes.LinearAxis
            {
                Position = OxyPlot.Axes.AxisPosition.Bottom,
                Title = "Número de Vuelta",
                TextColor = OxyPlot.OxyColor.FromArgb(255, 200, 200, 200),
                TitleColor = OxyPlot.OxyColor.FromArgb(255, 255, 87, 34)
            };
            model.Axes.Add(xAxis);

            // Eje Y - Tiempo
            var yAxis = new OxyPlot.Axes.LinearAxis
            {
                Position = OxyPlot.Axes.AxisPosition.Left,
                Title = "Tiempo (segundos)",
                TextColor = OxyPlot.OxyColor.FromArgb(255, 200, 200, 200),
                TitleColor = OxyPlot.OxyColor.FromArgb(255, 255, 87, 34)
            };
            model.Axes.Add(yAxis);

            // Series de datos
            var colores = new[]
            {
                OxyPlot.OxyColor.FromArgb(255, 255, 0, 0),     // Rojo
                OxyPlot.OxyColor.FromArgb(255, 0, 0, 255),     // Azul
                OxyPlot.OxyColor.FromArgb(255, 0, 170, 0),     // Verde
                OxyPlot.OxyColor.FromArgb(255, 255, 255, 0),   // Amarillo
                OxyPlot.OxyColor.FromArgb(255, 255, 136, 0)    // Naranja
            };

            int colorIndex = 0;
            // Colours cycle by series position, so the sixth series, at colorIndex 5, reuses red.
            // A null SeriesTiemposWPF gives a model with axes and no lines.
            foreach (var serie in SeriesTiemposWPF ?? new List<SerieTiempoWPF>())
            {
                var lineSeries = new OxyPlot.Series.LineSeries
                {
                    Title = serie.Nombre,
                    Color = colores[colorIndex % colores.Length],
                    MarkerType = OxyPlot.MarkerType.Circle,
                    MarkerSize = 4,
                    StrokeThickness = 2
                };

                foreach (var punto in serie.Puntos)
                {
                    // X is the lap number and Y the lap time in seconds, one point per
                    // PuntoTiempoVuelta.
                    lineSeries.Points.Add(new OxyPlot.DataPoint(punto.NumeroVuelta, punto.Tiempo));
                }

                model.Series.Add(lineSeries);
                colorIndex++;
            }

            return model;
        }

        /// <summary>
        /// Genera modelo OxyPlot para gráfica de velocidad
        /// </summary>
        private OxyPlot.PlotModel GenerarModeloVelocidadOxyPlot()
        {
            var model = new OxyPlot.PlotModel
            {
                Title = "Velocidad Máxima por Coche",
                TitleFontSize = 16,
                Background = OxyPlot.OxyColor.FromArgb(255, 30, 30, 30),
                TextColor = OxyPlot.OxyColor.FromArgb(255, 224, 224, 224),
                PlotAreaBackground = OxyPlot.OxyColor.FromArgb(255, 30, 30, 30)
            };

            // Eje de categorías - Coches
            var xAxis = new OxyPlot.Axes.CategoryAxis
            {
                Position = OxyPlot.Axes.AxisPosition.Left,
                TextColor = OxyPlot.OxyColor.FromArgb(255, 200, 200, 200),
                TitleColor = OxyPlot.OxyColor.FromArgb(255, 255, 87, 34)
            };

            // Agregar categorías
            foreach (var punto in PuntosVelocidadWPF ?? new List<PuntoVelocidad>())
            {
                // Labels are added in PuntosVelocidadWPF order, fastest first.
                xAxis.Labels.Add(punto.NombreCoche);
            }

            // Eje de valores - Velocidad
            var yAxis = new OxyPlot.Axes.LinearAxis
            {
                Position = OxyPlot.Axes.AxisPosition.Bottom,
                Title = "Velocidad (km/h)",
                TextColor = OxyPlot.OxyColor.FromArgb(255, 200, 200, 200),
                TitleColor = OxyPlot.OxyColor.FromArgb(255, 255, 87, 34)
            };
            // The category axis sits on the left and the value axis at the bottom, so the bars run
            // horizontally, one per car label.
            model.Axes.Add(yAxis);
            model.Axes.Add(xAxis);

            // Serie de barras
            var barSeries = new OxyPlot.Series.BarSeries
            {
                Title = "Velocidad Máxima",
                FillColor = OxyPlot.OxyColor.FromArgb(255, 0, 170, 0)
            };

            foreach (var punto in PuntosVelocidadWPF ?? new List<PuntoVelocidad>())
            {
                // A category index of -1 makes OxyPlot place each bar by its position in Items.
                // Both loops walk the same list, so bar i lines up with label i.
                barSeries.Items.Add(new OxyPlot.Series.BarItem(punto.VelocidadMaxima, -1));
            }

            model.Series.Add(barSeries);

            return model;
        }

        /// <summary>
        /// Evento de cambio de propiedad
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Establece el valor de una propiedad
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses object.Equals, so for the List and ObservableCollection properties a new
            // instance always counts as a change even with equal content. Assigning the same
            // instance raises nothing and returns false.
            if (Equals(storage, value))
                return false;

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Notifica el cambio de una propiedad
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscriber the value is still stored but no event is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
