using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Bluetooth;
using GalveTec.Common;
using GalveTec.Models;
using Xunit;

namespace GalveTec.Tests
{
    /// <summary>
    /// The track link without a device: what the characteristic delivers is written into the
    /// link's receive channel, and its own pump (buffer of the current state, line channel,
    /// DispatchLineAsync) carries it to the handler of each state. Hidden texts get made-up markers.
    /// </summary>
    [Collection("StringTable")]
    public class BluetoothConnectionTests : IDisposable
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        private readonly string folder = Path.Combine(Path.GetTempPath(), "galvetec-bt-" + Guid.NewGuid().ToString("N"));
        private readonly EstadoAT estadoInicial = EstadoGlobal.EstadoActual;
        private readonly string cocheTem = VarGlobal.identificadorCocheTem, mandoTem = VarGlobal.identificadorMandoTem;
        private readonly int tiempoRespuesta = VarGlobal.intTiempoRespuestaBT;
        private readonly TextMarkers markers;

        public BluetoothConnectionTests()
        {
            Directory.CreateDirectory(folder);
            markers = TextMarkers.Use(
                // Service and characteristic UUIDs, read once when the link type is first used
                (1555, Guid.Empty.ToString()), (1556, Guid.Empty.ToString()),
                (TextMarkers.TempSuffix, ".marker-tmp"), (TextMarkers.IdentifierSpace, "|"), (TextMarkers.IdentifierPattern, "#"),
                // Line terminator (whitespace, as the handlers trim it), OK line, record starts (car, handset), handset and car tokens in
                // both lookups, empty-slot state
                (1360, "\t\t"), (1537, "OK"), (1361, "CH"), (90, "MD"), (1364, "MD"), (1365, "CH"), (1553, "MD"), (1554, "CH"), (1362, "--"),
                // Line prefixes: level, index, car ack, sensor, fuel, reduce, brake, lights x2, stop
                (1542, "LV"), (1543, "IX"), (1544, "IXA"), (1545, "SE"), (1546, "GA"), (1547, "RD"), (1548, "FR"), (1549, "LU"), (1550, "LO"), (1551, "ST"),
                // Frame markers: start, header, pairing block, car/handset separator
                (1686, "<"), (1673, "<H"), (1674, "&"), (1684, "=>"),
                // Version and pit-lane texts: version prefix, pit-lane prefix, yes, no, pit-lane reply
                // Marker sequence that closes a reply: start, end, close
                (1538, "Q<"), (1540, "Q-"), (1541, "Q>"),
                (1675, "v:"), (1677, "pit:"), (1676, "si"), (1587, "no"), (1467, "PL"));
        }

        public void Dispose()
        {
            markers.Dispose();
            EstadoGlobal.EstadoActual = estadoInicial;
            VarGlobal.identificadorCocheTem = cocheTem;
            VarGlobal.identificadorMandoTem = mandoTem;
            VarGlobal.intTiempoRespuestaBT = tiempoRespuesta;
            Directory.Delete(folder, true);
        }

        private BluetoothConnection Link(out DataFileStore store)
        {
            store = new DataFileStore(Path.Combine(folder, "vinculos.json"));
            var link = new BluetoothConnection(new TrackDataStore(Path.Combine(folder, "pistas.json")), store);
            typeof(BluetoothConnection).GetMethod("RunPumpAsync", Private).Invoke(link, null);
            return link;
        }

        // What the characteristic notifications would hand to the link
        private static void Receive(BluetoothConnection link, params string[] chunks)
        {
            var channel = (Channel<string>)typeof(BluetoothConnection).GetField("receivedChunks", Private).GetValue(link);
            foreach (string chunk in chunks)
            {
                channel.Writer.TryWrite(chunk);
            }
        }

        private static T Await<T>(TaskCompletionSource<T> tcs)
        {
            Assert.True(tcs.Task.Wait(5000), "the handler was not reached");
            return tcs.Task.Result;
        }

        [Fact]
        public void SensorLineInARaceReachesTheLapEventAsCarData()
        {
            var link = Link(out _);
            var lap = new TaskCompletionSource<DatosCocheSensor>();
            link.NotificacionPistaVUEL += (s, d) => lap.TrySetResult(d);
            EstadoGlobal.EstadoActual = EstadoAT.ModoCarreraCompetencia;

            Receive(link, "SE[3] L", "1 12,345\t\t");

            DatosCocheSensor datos = Await(lap);
            Assert.Equal(3, datos.PosMem);
            Assert.Equal("L1", datos.Carril);
            Assert.Equal("12,345", datos.Stampa);
            Assert.Equal(12.345, datos.tiempoSensor, 6);
        }

        [Theory]
        [InlineData("[3 L1 1,0", 0, "")]
        [InlineData("[x] L1 1,0", 0, "")]
        [InlineData("[4]L1", 4, "")]
        public void MalformedSensorLineKeepsWhatParsedBeforeTheFault(string linea, int posMem, string carril)
        {
            DatosCocheSensor datos = Link(out _).ParseSensorLine(linea);
            Assert.Equal(posMem, datos.PosMem);
            Assert.Equal(carril, datos.Carril);
            Assert.Equal(0, datos.tiempoSensor);
        }

        [Theory]
        [InlineData(EstadoAT.ModoCarreraPracticas, "LV 4\t\t", "Presento", 4)]
        [InlineData(EstadoAT.ModoCarreraClasificacion, "IX 2\t\t", "Apagado", 2)]
        // The listing drops car acknowledgements and sensor lines before it looks at level and
        // index lines, even one that also starts like an index line.
        [InlineData(EstadoAT.MCP_Listado, "IXA 9\t\tSE[3] L1 1,0\t\tIX 6\t\t", "Apagado", 6)]
        [InlineData(EstadoAT.ModoCarreraCompetencia, "GA [Mando, 5]\t\t", "GASO", 5)]
        public void LineInEachRaceOrListingStateReachesItsEvent(EstadoAT estado, string chunk, string esperado, int valor)
        {
            var link = Link(out _);
            var reached = new TaskCompletionSource<(string, int)>();
            link.NotificacionPistaPresento += v => reached.TrySetResult(("Presento", v));
            link.NotificacionPistaApagado += v => reached.TrySetResult(("Apagado", v));
            link.NotificacionGASO_OK += v => reached.TrySetResult(("GASO", v));
            link.NotificacionPistaVUEL += (s, d) => reached.TrySetResult(("VUEL", d.PosMem));
            EstadoGlobal.EstadoActual = estado;

            Receive(link, chunk);

            Assert.Equal((esperado, valor), Await(reached));
        }

        [Fact]
        public void VersionAndPitLaneRepliesRaiseTheirEventsAndEndInNada()
        {
            var link = Link(out _);
            var version = new TaskCompletionSource<string>();
            var pitLane = new TaskCompletionSource<string>();
            link.OnVersionChanged += v => version.TrySetResult(v);
            link.OnPitLaneChanged += p => pitLane.TrySetResult(p);
            EstadoGlobal.EstadoActual = EstadoAT.VersionSecuencia;

            Receive(link, "V2.1\t\t");
            Assert.Equal("v:V2.1", Await(version));
            Assert.True(SpinWait.SpinUntil(() => EstadoGlobal.EstadoActual == EstadoAT.PitlaneSecuencia, 5000));

            Receive(link, "PL 1\t\t");
            Assert.Equal("pit:si", Await(pitLane));
            Assert.True(SpinWait.SpinUntil(() => EstadoGlobal.EstadoActual == EstadoAT.NADA, 5000));
        }

        [Fact]
        public void PareListingStoresEachSlotAndReportsDone()
        {
            var link = Link(out DataFileStore store);
            var done = new TaskCompletionSource<bool>();
            link.NotificacionPARE_OK += () => done.TrySetResult(true);
            EstadoGlobal.EstadoActual = EstadoAT.PARE;

            Receive(link, "MD 1,AA\t\tCH 2,B", "B\t\tOK,1\t\t");

            Await(done);
            Assert.Equal(1, store.FindMandoByIdentifier("AA").PosMem);
            Assert.Equal(2, store.FindCocheByIdentifier("BB").PosMem);
            Assert.Contains("CH 2,BB", link.CadenaCompletaPARE);
        }

        [Fact]
        public void PareListingWithClashingSlotsResetsThemOneByOne()
        {
            var link = Link(out _);
            var duplicates = new TaskCompletionSource<bool>();
            var cleaned = new TaskCompletionSource<bool>();
            link.NotificacionPARE_DuplicadosEncontrados += () => duplicates.TrySetResult(true);
            link.NotificacionPARE_LimpiezaCompletada += () => cleaned.TrySetResult(true);
            EstadoGlobal.EstadoActual = EstadoAT.PARE;

            Receive(link, "MD 4,AA\t\tMD 2,AA\t\tMD 3,CC\t\tOK,1\t\t");

            Await(duplicates);
            Assert.Equal(new List<int> { 2, 4 }, link.GetPendingPositions());
            Assert.True(SpinWait.SpinUntil(() => EstadoGlobal.EstadoActual == EstadoAT.PARE_Paso1, 5000));

            // Slot 2 was reset with the listing; the reply closing it sends the reset of slot 4,
            // and only the reply closing that one ends the clean-up.
            Receive(link, "Q<\t\t", "Q-\t\t", "Q>\t\t");
            Assert.False(cleaned.Task.Wait(500));
            Receive(link, "Q<\t\t", "Q-\t\t", "Q>\t\t");
            Await(cleaned);

            // The listing asked again after the clean-up has no clash: the round ends and reports
            // the slots that clashed.
            var conflict = new TaskCompletionSource<List<int>>();
            link.NotificacionConflictoVinculacion += l => conflict.TrySetResult(l);
            Assert.True(SpinWait.SpinUntil(() => EstadoGlobal.EstadoActual == EstadoAT.PARE_Paso2, 5000));
            Receive(link, "MD 3,CC\t\tOK,1\t\t");
            Assert.Equal(new List<int> { 2, 4 }, Await(conflict));
        }

        [Fact]
        public void SlotsAreSortedAndClashesFoundPerKind()
        {
            // Handsets 3 and 1 share AA, cars 5 and 4 share BB; car 2 also has AA but is a car,
            // and handset 6 is an empty slot.
            string listado = "MD 3,AA\t\tMD 1,aa\t\tCH 2,AA\t\tCH 5,BB\t\tCH 4,BB\t\tMD 6,--\t\tMD 7,--\t\tOK,1";
            Assert.Equal(new List<int> { 1, 3, 4, 5 }, BluetoothConnection.FindClashingSlots(listado));
        }

        [Fact]
        public void PairingReplyAddsTheHandsetAndCarToTheStore()
        {
            var link = Link(out DataFileStore store);
            var begin = new TaskCompletionSource<bool>();
            var paired = new TaskCompletionSource<bool>();
            link.NotificacionEMPA_Begin += () => begin.TrySetResult(true);
            link.NotificacionPARE_Update += () => paired.TrySetResult(true);
            EstadoGlobal.EstadoActual = EstadoAT.EMPA_SI;

            // The unit accepts the pairing, then sends the car and the handset in chunks.
            Receive(link, "ACK\t\t");
            Await(begin);
            Assert.Equal(EstadoAT.EMPA_OK, EstadoGlobal.EstadoActual);
            string coche = "C-" + new string('1', 48), mando = new string('2', 50);
            Receive(link, "&EMPA,07," + coche.Substring(0, 30), coche.Substring(30) + "=>" + mando + ",\t\t");

            Await(paired);
            Assert.NotNull(store.FindCocheByIdentifier(coche));
            Assert.NotNull(store.FindMandoByIdentifier(mando));
        }

        [Fact]
        public void PairingAHandsetThatHoldsASlotFreesItAndEndsWithTheResetReply()
        {
            var link = Link(out DataFileStore store);
            var reset = new TaskCompletionSource<bool>();
            var paired = new TaskCompletionSource<bool>();
            link.NotificacionEMPA_Reset += () => reset.TrySetResult(true);
            link.NotificacionPARE_Update += () => paired.TrySetResult(true);
            string coche = "C-" + new string('1', 48), mando = new string('2', 50);
            store.AddMando(new Mando { Identificador = mando, Nombre = "M", PosMem = 3 });
            ChunkProcessor.ResetCadenaTemp();
            EstadoGlobal.EstadoActual = EstadoAT.EMPA_OK;

            Receive(link, "&EMPA,07," + coche + "=>" + mando + ",\t\t");
            Await(reset);
            Assert.Equal(0, store.FindMandoByIdentifier(mando).PosMem);
            Assert.True(SpinWait.SpinUntil(() => EstadoGlobal.EstadoActual == EstadoAT.EMPA_Reset, 5000));
            Assert.False(paired.Task.IsCompleted);

            // The reply that closes the slot reset ends the pairing with the car added.
            Receive(link, "Q<\t\t", "Q-\t\t", "Q>\t\t");
            Await(paired);
            Assert.NotNull(store.FindCocheByIdentifier(coche));
            Assert.Equal(EstadoAT.EMPA_SI, EstadoGlobal.EstadoActual);
        }

        [Fact]
        public void MemoAndElimRepliesRaiseTheirEvents()
        {
            var link = Link(out _);
            var begin = new TaskCompletionSource<bool>();
            var resetOk = new TaskCompletionSource<bool>();
            var elim = new TaskCompletionSource<bool>();
            link.NotificacionMEMOBegin += () => begin.TrySetResult(true);
            link.NotificacionMEMOResetOk += () => resetOk.TrySetResult(true);
            link.NotificacionELIM_OK += () => elim.TrySetResult(true);
            EstadoGlobal.EstadoActual = EstadoAT.MEMO;

            Receive(link, "Q<\t\t");
            Await(begin);
            Assert.False(resetOk.Task.IsCompleted);
            Receive(link, "Q-\t\t", "Q>\t\t");
            Await(resetOk);

            EstadoGlobal.EstadoActual = EstadoAT.ELIM;
            Receive(link, "Q<\t\t", "Q-\t\t", "Q>\t\t");
            Await(elim);
        }

        [Fact]
        public void QueueTakesCommandsInTurnAndASlowTurnTimesOut()
        {
            var link = Link(out _);
            VarGlobal.intTiempoRespuestaBT = 1500;
            var reloj = Stopwatch.StartNew();

            // Without a link each command is answered false as soon as the queue takes it; the
            // second has to wait the spacing between commands, longer than its own limit.
            Task<bool> primero = link.SendWithTimeoutAsync("A", 5000);
            Task<bool> segundo = link.SendWithTimeoutAsync("B", 200);

            Assert.False(segundo.Result);
            Assert.True(reloj.ElapsedMilliseconds < 1200);
            Assert.False(primero.Result);
            Assert.True(reloj.ElapsedMilliseconds < 1200);
        }
    }
}
