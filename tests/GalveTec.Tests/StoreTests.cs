using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bluetooth;
using GalveTec.Models;
using Xunit;

namespace GalveTec.Tests
{
    [Collection("StringTable")]
    public class StoreTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "galvetec-stores-" + Guid.NewGuid().ToString("N"));

        public StoreTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void DataFileStoreKeepsAllRecordsAcrossAReloadAndFindsACarBySlot()
        {
            using (TextMarkers.ForDataFileStore())
            {
                string path = Path.Combine(folder, "sub", "vinculos.json");
                var store = new DataFileStore(path);
                Assert.True(store.AddMando(new Mando { Identificador = "m1", Nombre = "Mando 1", PosMem = 2 }).Success);
                Assert.True(store.AddPiloto(new Piloto { Nombre = "Ana", Dorsal = "7" }).Success);
                Assert.True(store.AddEscuderia(new Escuderia { Nombre = "Roja", Pais = "ES" }).Success);
                Assert.True(store.AddCoche(new Coche { Identificador = "c1", Nombre = "Coche 1", PosMem = 3, PilotoID = 1, EscuderiaID = 1 }).Success);
                Assert.True(store.AddCoche(new Coche { Identificador = "c2", Nombre = "Coche 2", PosMem = 5 }).Success);

                var reloaded = new DataFileStore(path);
                var data = reloaded.LoadData();
                Assert.Equal("M1", Assert.Single(data.Mandos).Identificador);
                Assert.Equal("Ana", Assert.Single(data.Pilotos).Nombre);
                Assert.Equal("Roja", Assert.Single(data.Escuderias).Nombre);
                Assert.Equal(new[] { 1, 2 }, data.Coches.Select(c => c.Id));
                Assert.Equal(2, data.UltimoIdCoche);
                Assert.Equal("Coche 2", reloaded.FindCocheByPosMem(5).Nombre);
                Assert.Equal(1, reloaded.FindCocheByPosMem(3).PilotoID);
                Assert.Null(reloaded.FindCocheByPosMem(9));
                Assert.Equal("Mando 1", reloaded.FindMandoByPosMem(2).Nombre);
            }
        }

        [Fact]
        public void DataFileStoreRefusesADuplicateIdentifierAndSpendsNoId()
        {
            using (TextMarkers.ForDataFileStore())
            {
                var store = new DataFileStore(Path.Combine(folder, "vinculos.json"));
                Assert.True(store.AddCoche(new Coche { Identificador = "ab|c" }).Success);
                Assert.False(store.AddCoche(new Coche { Identificador = " abc " }).Success);
                Assert.True(store.AddMando(new Mando { Identificador = "x" }).Success);
                Assert.False(store.AddMando(new Mando { Identificador = "X" }).Success);
                Assert.Single(store.GetCoches());
                Assert.Equal(1, store.LoadData().UltimoIdCoche);
            }
        }

        [Fact]
        public void DataFileStoreReadsAMissingFileAsEmptyAndLeavesACorruptOneUntouched()
        {
            var missing = new DataFileStore(Path.Combine(folder, "none.json"));
            Assert.Empty(missing.GetCoches());

            string corrupt = Path.Combine(folder, "corrupt.json");
            File.WriteAllText(corrupt, "{ \"Coches\": [ {");
            var store = new DataFileStore(corrupt);
            Assert.ThrowsAny<Exception>(() => store.LoadData());
            Assert.ThrowsAny<Exception>(() => store.AddCoche(new Coche { Identificador = "abc" }));
            Assert.Equal("{ \"Coches\": [ {", File.ReadAllText(corrupt));
        }

        [Fact]
        public void TrackDataStoreAddsFindsByMacAndRenamesATrack()
        {
            string path = Path.Combine(folder, "pistas.json");
            var store = new TrackDataStore(path);
            Assert.True(store.AddTrack(new Pista { MAC = "AA:BB", Nombre = "Pista 1" }).Success);
            Assert.False(store.AddTrack(new Pista { MAC = "AA:BB", Nombre = "Otra" }).Success);
            Assert.True(store.UpdateTrack(new Pista { MAC = "AA:BB", Nombre = "Circuito" }).Success);
            Assert.False(store.UpdateTrack(new Pista { MAC = "CC:DD", Nombre = "Nada" }).Success);

            var reloaded = new TrackDataStore(path);
            Pista pista = reloaded.FindTrackByMac("AA:BB");
            Assert.Equal("Circuito", pista.Nombre);
            Assert.Equal(1, pista.Id);
            Assert.Equal(8, reloaded.FindSectionByMac("AA:BB").Piezas.Count);
            Assert.NotNull(reloaded.FindPitlaneByMac("AA:BB"));
            Assert.Null(reloaded.FindTrackByMac("CC:DD"));

            File.WriteAllText(path, "not json");
            Assert.Null(new TrackDataStore(path).FindTrackByMac("AA:BB"));
        }

        [Fact]
        public void TramoStorageSavesAndReloadsATracksSections()
        {
            string marker = "galvetec-test-" + Guid.NewGuid().ToString("N");
            string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), marker);
            string imageRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, marker);
            try
            {
                using (TextMarkers.Use((TextMarkers.SectionImageRoot, marker), (TextMarkers.SectionImageFolder, "tramos"),
                    (TextMarkers.SectionDataFolder, marker), (TextMarkers.SectionDataFile, "tramos.json"),
                    (TextMarkers.SectionImageGlob, "*.img"), (TextMarkers.SectionSkippedFile, "skip.img"),
                    (TextMarkers.SectionNamePattern, @"^(.+)_(\d+)$")))
                {
                    var storage = new TramoStorage();
                    string source = Path.Combine(folder, "Curva_30.img");
                    File.WriteAllText(source, "");
                    Assert.True(storage.ImportTramoFile(source));
                    File.WriteAllText(Path.Combine(folder, "bad name.img"), "");
                    Assert.ThrowsAny<Exception>(() => storage.ImportTramoFile(Path.Combine(folder, "bad name.img")));

                    var tramos = storage.GetTramosByMac("AA:BB");
                    var curva = Assert.Single(tramos);
                    Assert.Equal("Curva", curva.Descripcion);
                    Assert.Equal(30, curva.Centimetros);
                    curva.Cantidad = 4;
                    storage.SaveTramosForMac("AA:BB", tramos);

                    var reloaded = new TramoStorage();
                    Assert.Equal(4, Assert.Single(reloaded.GetTramosByMac("AA:BB")).Cantidad);
                    Assert.Equal(0, Assert.Single(reloaded.GetTramosByMac("CC:DD")).Cantidad);

                    string dataFile = Path.Combine(dataFolder, "tramos.json");
                    File.WriteAllText(dataFile, "not json");
                    Assert.ThrowsAny<Exception>(() => storage.SaveTramosForMac("AA:BB", tramos));
                    Assert.Equal("not json", File.ReadAllText(dataFile));
                }
            }
            finally
            {
                if (Directory.Exists(dataFolder)) Directory.Delete(dataFolder, true);
                if (Directory.Exists(imageRoot)) Directory.Delete(imageRoot, true);
            }
        }
    }
}
