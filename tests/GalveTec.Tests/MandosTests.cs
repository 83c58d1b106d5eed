using System;
using System.IO;
using System.Linq;
using Bluetooth;
using GalveTec.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GalveTec.Tests
{
    /// <summary>
    /// The handset window's saved results (GalveTecVinculos.json through DataFileStore, and
    /// GalveTecConfig.json as AppSettings serializes it), in the order the window writes them.
    /// </summary>
    [Collection("StringTable")]
    public class MandosTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "galvetec-mandos-" + Guid.NewGuid().ToString("N"));

        public MandosTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private DataFileStore StoreWithOnePair(out string path)
        {
            path = Path.Combine(folder, "vinculos.json");
            var store = new DataFileStore(path);
            Assert.True(store.AddMando(new Mando { Identificador = "m1", Nombre = "Mando 1", PosMem = 1 }).Success);
            Assert.True(store.AddPiloto(new Piloto { Nombre = "Ana" }).Success);
            Assert.True(store.AddEscuderia(new Escuderia { Nombre = "Roja" }).Success);
            Assert.True(store.AddCoche(new Coche { Identificador = "c1", Nombre = "Coche 1", PosMem = 1, PilotoID = 1, EscuderiaID = 1 }).Success);
            return store;
        }

        [Fact]
        public void PareImportKeepsTheRecordsItAddsWithTheirIds()
        {
            using (TextMarkers.ForDataFileStore())
            {
                var store = StoreWithOnePair(out string path);

                // ImportFromText: positions are reset in the window's model, an unknown handset
                // and car are added through the store, and the model is saved once at the end.
                var model = store.LoadData();
                model.Mandos.ForEach(m => m.PosMem = 0);
                model.Coches.ForEach(c => c.PosMem = 0);
                model.Mandos[0].PosMem = 2;
                model.Coches[0].PosMem = 2;

                var mando = new Mando { Identificador = "m2", PosMem = 4 };
                Assert.True(store.AddMando(mando).Success);
                model.Mandos.Add(mando);
                model.UltimoIdMando = mando.Id;
                var piloto = new Piloto { Nombre = "Auto" };
                store.AddPiloto(piloto);
                model.Pilotos.Add(piloto);
                model.UltimoIdPiloto = piloto.Id;
                var escuderia = new Escuderia { Nombre = "Auto" };
                store.AddEscuderia(escuderia);
                model.Escuderias.Add(escuderia);
                model.UltimoIdEscuderia = escuderia.Id;
                var coche = new Coche { Identificador = "c2", PosMem = 4, PilotoID = piloto.Id, EscuderiaID = escuderia.Id };
                Assert.True(store.AddCoche(coche).Success);
                model.Coches.Add(coche);
                model.UltimoIdCoche = coche.Id;
                Assert.True(store.SaveData(model).Success);

                var saved = new DataFileStore(path).LoadData();
                Assert.Equal(new[] { (1, 2), (2, 4) }, saved.Mandos.Select(m => (m.Id, m.PosMem)));
                Assert.Equal(new[] { (1, 2), (2, 4) }, saved.Coches.Select(c => (c.Id, c.PosMem)));
                Assert.Equal(2, saved.Coches[1].PilotoID);
                Assert.Equal(2, saved.Coches[1].EscuderiaID);
                Assert.Equal(new[] { 1, 2 }, saved.Pilotos.Select(p => p.Id));

                // The counters went out with the model, so the next record gets a fresh id.
                var next = new Coche { Identificador = "c3" };
                Assert.True(store.AddCoche(next).Success);
                Assert.Equal(3, next.Id);
            }
        }

        [Fact]
        public void AssignedDriverTeamAndCarSettingsAreSavedAndReloaded()
        {
            using (TextMarkers.ForDataFileStore())
            {
                var store = StoreWithOnePair(out string path);
                Assert.True(store.AddCoche(new Coche { Identificador = "c2", PosMem = 2 }).Success);
                Assert.True(store.AddPiloto(new Piloto { Nombre = "Luis" }).Success);
                Assert.True(store.AddEscuderia(new Escuderia { Nombre = "Azul" }).Success);

                // AssignPilot/AssignTeam: reload, change the car of the slot, save.
                var model = store.LoadData();
                var cocheSlot2 = model.Coches.First(c => c.PosMem == 2);
                cocheSlot2.PilotoID = 2;
                cocheSlot2.EscuderiaID = 2;
                Assert.True(store.SaveData(model).Success);

                // ApplyToAllCarsAsync: the general values go to every car, saved once.
                model = store.LoadData();
                foreach (var coche in model.Coches)
                {
                    coche.Velocidad = 70;
                    coche.Freno = 30;
                    coche.Luces = true;
                }
                Assert.True(store.SaveData(model).Success);

                var reloaded = new DataFileStore(path);
                var car = reloaded.FindCocheByPosMem(2);
                Assert.Equal(2, car.PilotoID);
                Assert.Equal(2, car.EscuderiaID);
                Assert.Equal("Luis", reloaded.FindPilotoById(car.PilotoID).Nombre);
                Assert.Equal("Azul", reloaded.FindEscuderiaById(car.EscuderiaID).Nombre);
                Assert.All(reloaded.GetCoches(), c => Assert.Equal((70, 30, true), (c.Velocidad, c.Freno, c.Luces)));
            }
        }

        [Fact]
        public void NewDriverGetsAnIdNoOtherDriverHasHad()
        {
            using (TextMarkers.ForDataFileStore())
            {
                var store = StoreWithOnePair(out string path);
                var segundo = new Piloto { Nombre = "Piloto nuevo" };
                Assert.True(store.AddPiloto(segundo).Success);

                // PlantillaListado.GuardarDatos rewrites the driver list of the file with its own
                // copy and keeps the rest of the file, counters included.
                var file = JsonConvert.DeserializeObject<DataModelMandosChoches>(File.ReadAllText(path));
                file.Pilotos = file.Pilotos.Select(p => new Piloto { Id = p.Id, Nombre = p.Nombre }).ToList();
                File.WriteAllText(path, JsonConvert.SerializeObject(file, Formatting.Indented));
                Assert.True(store.RemovePiloto(segundo.Id).Success);

                var tercero = new Piloto { Nombre = "Piloto nuevo_1" };
                Assert.True(store.AddPiloto(tercero).Success);
                Assert.Equal(3, tercero.Id);
                Assert.Equal(2, store.GetPilotos().Select(p => p.Id).Distinct().Count());
            }
        }

        [Fact]
        public void SavingTheCameraChoiceKeepsTheGeneralCarValues()
        {
            // Written as the handset window saves its CameraSettings. AppSettings.LoadFromFile and
            // SaveToFile run these same System.Text.Json calls (their error paths show a
            // MessageBox, so they are not called here).
            string json = "{ \"SelectedCameraIndex\": 0, \"PhotoSavePath\": \"fotos\", " +
                "\"AjustesGenerales\": { \"VelocidadGeneral\": 80, \"FrenoGeneral\": 20, \"LucesGenerales\": true } }";

            var settings = System.Text.Json.JsonSerializer.Deserialize<AppSettings>(json);
            settings.SelectedCameraIndex = 2;
            var saved = JObject.Parse(System.Text.Json.JsonSerializer.Serialize(settings));

            Assert.Equal(2, (int)saved["SelectedCameraIndex"]);
            Assert.Equal("fotos", (string)saved["PhotoSavePath"]);
            Assert.Equal(80, (int)saved["AjustesGenerales"]["VelocidadGeneral"]);
            Assert.Equal(20, (int)saved["AjustesGenerales"]["FrenoGeneral"]);
            Assert.True((bool)saved["AjustesGenerales"]["LucesGenerales"]);
        }
    }
}
