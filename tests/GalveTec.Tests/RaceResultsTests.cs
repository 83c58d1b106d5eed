using System;
using System.Linq;
using System.Runtime.CompilerServices;
using GalveTec.Common;
using GalveTec.Models;
using GalveTec.Models.ViewModels;
using Xunit;

namespace GalveTec.Tests
{
    /// <summary>
    /// The race itself runs in the race window (Carreras and its nested contexts), a WPF window
    /// that a test here cannot load; these tests take the parts of a race that live outside it. The statistics file shares its folder with
    /// EstadisticasTests, hence the collection.
    /// </summary>
    [Collection("EstadisticasArchivos")]
    public class RaceResultsTests
    {
        /// <summary>
        /// A race as the race window records it (StartRaceStatistics, RecordLap, a timed pit lap,
        /// and SaveRaceStatistics: final flag on each car's last lap, a closing record for a car
        /// without laps, end time and duration) is written by EstadisticasHelper into
        /// Documents\GalveTec\Estadisticas\Stats_yyyy-MM-dd_HH-mm-ss.json and reads back into the
        /// statistics model the way the statistics window reads it.
        /// </summary>
        [Fact]
        public void TheSavedRaceReadsBackIntoTheStatisticsModel()
        {
            DateTime inicio = new DateTime(2026, 3, 1, 18, 0, 0);
            var carrera = new EstadisticasCarrera
            {
                Carrera = new TbCarrera
                {
                    ID = Guid.NewGuid().ToString(),
                    Fecha = inicio,
                    NombrePista = "Pista de carrera",
                    TiempoLimite = TimeSpan.FromMinutes(3),
                    VueltasTotales = null,
                    TipoVueltas = "Tiempo",
                    HoraInicio = inicio,
                    HoraFin = inicio.AddSeconds(190.25),
                    DuracionTotal = TimeSpan.FromSeconds(190.25)
                }
            };
            // Car 1: two laps and a pit lap timed from its last pass, then the winner's flag on its
            // last lap. Car 2: one lap, retired. Car 3 never passed the line: closing record only.
            Vuelta(carrera, 1, 1, 4.0, "Racing");
            Vuelta(carrera, 1, 2, 9.5, "Racing");
            Vuelta(carrera, 1, 3, 3.8, "Meta1");
            Vuelta(carrera, 2, 1, 4.4, "Retirado");
            Vuelta(carrera, 3, 1, 0.0, "Descalificado");

            var leida = EstadisticasTests.GuardarYLeer(carrera);

            Assert.Equal(TimeSpan.FromMinutes(3), leida.Carrera.TiempoLimite);
            Assert.Null(leida.Carrera.VueltasTotales);
            Assert.Equal("Tiempo", leida.Carrera.TipoVueltas);
            Assert.Equal(TimeSpan.FromSeconds(190.25), leida.Carrera.DuracionTotal);
            Assert.Equal(inicio.AddSeconds(190.25), leida.Carrera.HoraFin);
            Assert.Equal(new[] { "Meta1", "Retirado", "Descalificado" },
                leida.Vueltas.GroupBy(v => v.CocheID).Select(g => g.OrderBy(v => v.NumeroVuelta).Last().FlagStatus));

            var vm = new EstadisticasViewModel();
            vm.CargarDatos(leida);
            // The pit lap is a valid lap of car 1; the closing record of car 3 is not.
            var coche1 = vm.ConsistenciaMetrics.Single(m => m.CocheID == 1);
            Assert.Equal(3, coche1.VueltasValidas);
            Assert.Equal(9.5, coche1.TiempoMaximo);
            Assert.DoesNotContain(vm.ConsistenciaMetrics, m => m.CocheID == 3);
        }

        /// <summary>
        /// The personal best the race keeps on each sensor lap (ActualizarMejorTiempoPersonal with
        /// the track length): the fastest valid lap and its speed, slower and empty laps ignored.
        /// The row model sets WPF brushes in its initialisers, so it is created without them.
        /// </summary>
        [Fact]
        public void TheBestLapAndItsSpeedFollowTheTrackLength()
        {
            var coche = (PosicionPistaModel)RuntimeHelpers.GetUninitializedObject(typeof(PosicionPistaModel));

            foreach (double vuelta in new[] { 5.0, 4.0, 4.5, 0.0 })
            {
                coche.ActualizarMejorTiempoPersonal(vuelta, 12.0);
            }
            coche.ActualizarMejorTiempoPersonal(3.0, 0.0);

            Assert.Equal(4.0, coche.MejorTiempoPersonal);
            Assert.Equal(3.0, coche.MejorVelocidadPersonalMs, 9);
            Assert.Equal(10.8, coche.MejorVelocidadPersonalKmh, 9);
        }

        private static void Vuelta(EstadisticasCarrera carrera, int coche, int numero, double tiempo, string bandera)
        {
            carrera.Vueltas.Add(new TbVuelta
            {
                ID = Guid.NewGuid().ToString(),
                CarreraID = carrera.Carrera.ID,
                CocheID = coche,
                PilotoID = coche,
                NumeroVuelta = numero,
                Tiempo = tiempo,
                VelocidadKmh = tiempo > 0 ? 4.8 / tiempo * 3.6 : 0,
                FlagStatus = bandera,
                Timestamp = carrera.Carrera.HoraInicio.AddSeconds(numero * 5),
                EsVueltaValida = tiempo > 0
            });
        }
    }
}
