using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using GalveTec.Common;
using GalveTec.Models;
using GalveTec.Models.Analisis;
using GalveTec.Models.ViewModels;
using OxyPlot.Axes;
using OxyPlot.Series;
using Xunit;

namespace GalveTec.Tests
{
    /// <summary>
    /// VarGlobal fixes the statistics folder under the user's Documents when it is first used.
    /// On Linux, Documents resolves through XDG_DOCUMENTS_DIR (and is empty when the folder is
    /// missing, which turns the path relative), so before any test runs the test process points it
    /// at a temporary folder of its own, removed when the process ends. On Windows the variable has
    /// no effect and each test removes what it wrote.
    /// </summary>
    internal static class CarpetaDocumentosDePrueba
    {
        [ModuleInitializer]
        internal static void Preparar()
        {
            if (OperatingSystem.IsWindows())
                return;

            string carpeta = Path.Combine(Path.GetTempPath(), "galvetec-documents-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(carpeta);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", carpeta);
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                try { Directory.Delete(carpeta, true); } catch (IOException) { }
            };
        }
    }

    /// <summary>
    /// Race statistics: the file the race window saves, read back the way VentanaEstadisticas reads
    /// it, then the view model and the analysis behind the statistics tabs and charts.
    /// GuardarEstadisticas writes into the fixed statistics folder (see CarpetaDocumentosDePrueba);
    /// the test deletes its own file and any folder it created.
    /// </summary>
    [Collection("EstadisticasArchivos")]
    public class EstadisticasTests : IDisposable
    {
        private readonly string carpetaTemporal = Path.Combine(Path.GetTempPath(), "galvetec-stats-" + Guid.NewGuid().ToString("N"));

        public EstadisticasTests()
        {
            Directory.CreateDirectory(carpetaTemporal);
        }

        public void Dispose()
        {
            Directory.Delete(carpetaTemporal, true);
        }

        // Car 1 improves on every valid lap and has a last lap without time (with a speed that
        // must not count); car 2 is steadier but slower at its best.
        private static EstadisticasCarrera CarreraDosCoches()
        {
            return Carrera(
                (1, 1, 82.0, 20), (2, 1, 80.0, 22),
                (1, 2, 81.0, 21), (2, 2, 80.4, 21.5),
                (1, 3, 80.0, 22), (2, 3, 79.8, 22.5),
                (1, 4, 79.5, 23), (2, 4, 80.2, 21.8),
                (1, 5, 79.0, 24),
                (1, 6, 0.0, 99));
        }

        private static EstadisticasCarrera Carrera(params (int Coche, int Vuelta, double Tiempo, double Velocidad)[] vueltas)
        {
            var carrera = new TbCarrera
            {
                ID = Guid.NewGuid().ToString(),
                Fecha = new DateTime(2026, 5, 1, 18, 30, 0),
                NombrePista = "Pista de prueba",
                TipoVueltas = "Vueltas",
                VueltasTotales = 6,
                DuracionTotal = TimeSpan.FromSeconds(565.5)
            };
            return new EstadisticasCarrera
            {
                Carrera = carrera,
                Vueltas = vueltas.Select(v => new TbVuelta
                {
                    ID = Guid.NewGuid().ToString(),
                    CarreraID = carrera.ID,
                    PilotoID = v.Coche + 10,
                    CocheID = v.Coche,
                    NumeroVuelta = v.Vuelta,
                    Tiempo = v.Tiempo,
                    VelocidadKmh = v.Velocidad,
                    EsVueltaValida = v.Tiempo > 0
                }).ToList()
            };
        }

        private static EstadisticasCarrera Leer(string ruta)
        {
            // The same read as VentanaEstadisticas.CargarYMostrarEstadisticas.
            return JsonSerializer.Deserialize<EstadisticasCarrera>(File.ReadAllText(ruta));
        }

        /// <summary>
        /// Saves through the race window's EstadisticasHelper.GuardarEstadisticas, finds the file
        /// by the race ID (Documents\GalveTec\Estadisticas\Stats_yyyy-MM-dd_HH-mm-ss.json), reads it
        /// back and removes what the save added.
        /// </summary>
        internal static EstadisticasCarrera GuardarYLeer(EstadisticasCarrera estadisticas)
        {
            string carpeta = VarGlobal.directorioEstadisticas;
            string padre = Path.GetDirectoryName(carpeta);
            bool padreExistia = Directory.Exists(padre);
            bool carpetaExistia = Directory.Exists(carpeta);
            string archivo = null;
            try
            {
                EstadisticasHelper.GuardarEstadisticas(estadisticas);
                Assert.True(Directory.Exists(carpeta));
                archivo = Directory.GetFiles(carpeta, "Stats_*.json")
                    .FirstOrDefault(f => File.ReadAllText(f).Contains(estadisticas.Carrera.ID));
                Assert.NotNull(archivo);
                Assert.Equal(Path.Combine("GalveTec", "Estadisticas"), Path.Combine(Path.GetFileName(padre), Path.GetFileName(carpeta)));
                string sello = Path.GetFileNameWithoutExtension(archivo).Substring("Stats_".Length);
                Assert.True(DateTime.TryParseExact(sello, "yyyy-MM-dd_HH-mm-ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _));
                return Leer(archivo);
            }
            finally
            {
                if (archivo != null) File.Delete(archivo);
                if (!carpetaExistia) BorrarSiVacia(carpeta);
                if (!padreExistia) BorrarSiVacia(padre);
            }
        }

        private static void BorrarSiVacia(string carpeta)
        {
            try
            {
                if (Directory.Exists(carpeta) && !Directory.EnumerateFileSystemEntries(carpeta).Any())
                    Directory.Delete(carpeta);
            }
            catch (IOException)
            {
                // Another writer put something in it meanwhile: leave it.
            }
        }

        [Fact]
        public void ARaceFileReadBackGivesBestLapAverageConsistencyTrendAndComparison()
        {
            var leida = GuardarYLeer(CarreraDosCoches());
            Assert.Equal("Pista de prueba", leida.Carrera.NombrePista);
            Assert.Equal(TimeSpan.FromSeconds(565.5), leida.Carrera.DuracionTotal);
            Assert.Equal(10, leida.Vueltas.Count);

            var vm = new EstadisticasViewModel();
            vm.CargarDatos(leida);

            // Consistency: the steadier car comes first; invalid laps count in the total only.
            Assert.Equal(new[] { 2, 1 }, vm.ConsistenciaMetrics.Select(m => m.CocheID));
            var coche1 = vm.ConsistenciaMetrics.Single(m => m.CocheID == 1);
            Assert.Equal(79.0, coche1.TiempoMinimo);
            Assert.Equal(82.0, coche1.TiempoMaximo);
            Assert.Equal(80.3, coche1.Promedio, 6);
            Assert.Equal(1.2041594578792296, coche1.DesviaciónEstándar, 9);
            Assert.Equal(99, coche1.ConsistencyIndex);
            Assert.Equal("Muy consistente (F1)", coche1.Rating);
            Assert.Equal(6, coche1.TotalVueltas);
            Assert.Equal(5, coche1.VueltasValidas);
            Assert.Equal(100, vm.ConsistenciaMetrics.Single(m => m.CocheID == 2).ConsistencyIndex);

            // Five laps, each faster than the one before: four steps, all improving.
            var tendencia = new ConsistencyAnalyzer().CalcularTendencia(leida.Vueltas.Where(v => v.CocheID == 1).ToList());
            Assert.Equal(100, tendencia.PorcentajeMejora);
            Assert.Equal(0, tendencia.PorcentajeEmpeora);
            Assert.Equal("↑ MEJORANDO", tendencia.Tendencia);

            // KPIs: best and average over valid laps; the invalid lap's 99 km/h is not the top speed.
            Assert.Contains($"Mejor: 01:{19.0:00.000}", vm.KpiResumen);
            Assert.Contains($"Vel. Máx: {24.0:F1} km/h", vm.KpiResumen);

            // Comparison of the two cars: car 1 is 0.8 s faster at its best.
            var comparativa = vm.DatosComparativa;
            Assert.Equal(new[] { "Coche 1", "Coche 2" }, comparativa.SeriesTiempo.Select(s => s.Nombre));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, comparativa.SeriesTiempo[0].Datos.Select(d => d.NumeroVuelta));
            Assert.Equal(new[] { 5, 4 }, comparativa.TablaComparativa.Select(f => f.TotalVueltas));
            Assert.Equal(new[] { 99, 100 }, comparativa.TablaComparativa.Select(f => f.Consistencia));
            Assert.Equal($"{(0.8 / 79.0) * 100:+0.00;-0.00;0.00}%", comparativa.TablaComparativa[1].DiferenciaPorcentaje);
            var delta = Assert.Single(comparativa.Deltas);
            Assert.Equal(-0.8, delta.DeltaMejorTiempo, 9);
            Assert.Equal("Coche 1", delta.QuienAdelante);
            Assert.Equal($"Coche 1 está {0.8:F2}s más rápido", delta.Resumen);
        }

        [Fact]
        public void TheChartModelsHoldOneSeriesPerCarWithItsValidLaps()
        {
            var vm = new EstadisticasViewModel();
            var cambios = new List<string>();
            vm.PropertyChanged += (s, e) => cambios.Add(e.PropertyName);
            vm.CargarDatos(CarreraDosCoches());

            Assert.Contains(nameof(EstadisticasViewModel.ModeloTiempos), cambios);
            Assert.Contains(nameof(EstadisticasViewModel.ModeloVelocidad), cambios);

            var lineas = vm.ModeloTiempos.Series.Cast<LineSeries>().ToList();
            Assert.Equal(new[] { "Coche 1", "Coche 2" }, lineas.Select(l => l.Title));
            Assert.Equal(new[] { 82.0, 81.0, 80.0, 79.5, 79.0 }, lineas[0].Points.Select(p => p.Y));
            Assert.Equal(new[] { 1.0, 2.0, 3.0, 4.0, 5.0 }, lineas[0].Points.Select(p => p.X));
            Assert.Equal(new[] { 80.0, 80.4, 79.8, 80.2 }, lineas[1].Points.Select(p => p.Y));

            var barras = Assert.Single(vm.ModeloVelocidad.Series.Cast<BarSeries>());
            var categorias = vm.ModeloVelocidad.Axes.OfType<CategoryAxis>().Single();
            Assert.Equal(2, barras.Items.Count);
            Assert.Equal(new[] { "Coche 1", "Coche 2" }, categorias.Labels.OrderBy(l => l));

            // The reference of the consistency points is the best lap of the race (79.0 s), not
            // the average of all laps.
            var punto = vm.PuntosConsistenciaWPF.Single(p => p.NombreCoche == "Coche 2" && p.NumeroVuelta == 1);
            Assert.Equal(1.0, punto.Desviacion, 9);
            Assert.Equal(9, vm.PuntosConsistenciaWPF.Count);
        }

        [Fact]
        public void ARaceWithNoValidLapOrNoLapLeavesNoOldChartBehind()
        {
            var sinVueltaValida = Carrera((1, 1, 0.0, 0), (2, 1, 0.0, 0));
            var sinVueltas = Carrera();
            foreach (var (carrera, kpi) in new[] { (sinVueltaValida, "Sin vueltas válidas"), (sinVueltas, "Sin datos de vueltas") })
            {
                var vm = new EstadisticasViewModel();
                vm.CargarDatos(CarreraDosCoches());
                var tiemposAnteriores = vm.ModeloTiempos;
                var velocidadAnterior = vm.ModeloVelocidad;

                vm.CargarDatos(carrera);

                Assert.NotSame(tiemposAnteriores, vm.ModeloTiempos);
                Assert.NotSame(velocidadAnterior, vm.ModeloVelocidad);
                Assert.Empty(vm.ModeloTiempos.Series);
                Assert.Empty(Assert.Single(vm.ModeloVelocidad.Series.Cast<BarSeries>()).Items);
                Assert.Empty(vm.PuntosConsistenciaWPF);
                Assert.Empty(vm.ConsistenciaMetrics);
                Assert.Equal(kpi, vm.KpiResumen);
            }
        }

        [Fact]
        public void TheComparisonNamesTheFasterCarOfEitherOrderAndNoneOnATie()
        {
            var vm = new EstadisticasViewModel();
            vm.CargarDatos(Carrera((2, 1, 80.0, 20), (1, 1, 81.5, 20), (3, 1, 80.0, 20)));

            // Selection order is first appearance: car 2, car 1, car 3.
            var deltas = vm.DatosComparativa.Deltas;
            Assert.Equal(2, deltas.Count);
            Assert.Equal("Coche 2", deltas[0].QuienAdelante);
            Assert.Equal($"Coche 2 está {1.5:F2}s más rápido", deltas[0].Resumen);
            Assert.Equal("Coche 3", deltas[1].QuienAdelante);
            Assert.Equal($"Coche 3 está {1.5:F2}s más rápido", deltas[1].Resumen);

            vm.CargarDatos(Carrera((1, 1, 80.0, 20), (2, 1, 80.0, 20)));
            var empate = Assert.Single(vm.DatosComparativa.Deltas);
            Assert.Equal(0, empate.DeltaMejorTiempo);
            Assert.DoesNotContain("más rápido", empate.Resumen);
        }

        [Fact]
        public void TrendBridgesInvalidLapsAndNeedsTwoValidLaps()
        {
            var analizador = new ConsistencyAnalyzer();
            var vueltas = Carrera((1, 1, 80.0, 0), (1, 2, 0.0, 0), (1, 3, 79.0, 0), (1, 5, 81.0, 0), (1, 4, 79.0, 0)).Vueltas;

            // Steps 80 -> 79 (better), 79 -> 79 (equal), 79 -> 81 (worse); the lap without time
            // is skipped and the laps are taken in lap order.
            var tendencia = analizador.CalcularTendencia(vueltas);
            Assert.Equal(100.0 / 3, tendencia.PorcentajeMejora, 9);
            Assert.Equal(100.0 / 3, tendencia.PorcentajeEmpeora, 9);
            Assert.Equal("↓ DEGRADANDO", tendencia.Tendencia);

            var unaValida = analizador.CalcularTendencia(Carrera((1, 1, 80.0, 0), (1, 2, 0.0, 0)).Vueltas);
            Assert.Equal((0.0, 0.0, "Sin datos"), unaValida);
        }

        [Fact]
        public void ConsistencyDropsCarsWithoutValidLapsAndClampsAWideSpread()
        {
            var metricas = new ConsistencyAnalyzer().CalcularIndices(
                Carrera((1, 1, 10.0, 0), (1, 2, 200.0, 0), (2, 1, 0.0, 0), (3, 1, 80.0, 0), (3, 2, 86.0, 0)).Vueltas);

            // Car 1: mean 105, deviation 134.35, so the raw index is negative and is held at 0.
            Assert.Equal(new[] { 3, 1 }, metricas.Select(m => m.CocheID));
            Assert.Equal(0, metricas[1].ConsistencyIndex);
            Assert.Equal("Muy inconsistente", metricas[1].Rating);
            // Car 3: mean 83, deviation 4.24, index round(100 - 5.11) = 95.
            Assert.Equal(95, metricas[0].ConsistencyIndex);

            Assert.Empty(new ConsistencyAnalyzer().CalcularIndices(null));
        }

        [Fact]
        public void ACorruptFileFailsToReadAndANullFileKeepsTheLoadedRace()
        {
            string buena = Path.Combine(carpetaTemporal, "Stats_buena.json");
            File.WriteAllText(buena, JsonSerializer.Serialize(CarreraDosCoches()));
            string corrupta = Path.Combine(carpetaTemporal, "Stats_corrupta.json");
            File.WriteAllText(corrupta, File.ReadAllText(buena).Substring(0, 120));
            string nula = Path.Combine(carpetaTemporal, "Stats_nula.json");
            File.WriteAllText(nula, "null");

            // A truncated file throws, which the window catches and reports.
            Assert.ThrowsAny<JsonException>(() => Leer(corrupta));

            var vm = new EstadisticasViewModel();
            var cargada = Leer(buena);
            vm.CargarDatos(cargada);
            var modelo = vm.ModeloTiempos;

            // A file holding null reads as no race; the view model keeps the race it had.
            var vacia = Leer(nula);
            Assert.Null(vacia);
            vm.CargarDatos(vacia);
            Assert.Same(cargada, vm.EstadisticasActuales);
            Assert.Same(modelo, vm.ModeloTiempos);
            Assert.Equal(2, vm.ConsistenciaMetrics.Count);
        }
    }
}
