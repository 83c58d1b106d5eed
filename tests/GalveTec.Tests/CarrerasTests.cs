using System;
using System.IO;
using GalveTec.Models;
using Xunit;

namespace GalveTec.Tests
{
    /// <summary>
    /// Pit-lane settings of the race window: the dialog (ConfigPitlaneView) saves them with
    /// Guardar and the race window (LoadPitlaneConfig, ReloadPitlaneConfig) reads them with
    /// Cargar. The file is the user's own, so each test keeps what was there and puts it back.
    /// </summary>
    public class CarrerasPitlaneConfigTests : IDisposable
    {
        private static readonly string Ruta = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GalveTec", "configPitlane.json");

        private readonly string previo;

        public CarrerasPitlaneConfigTests()
        {
            previo = File.Exists(Ruta) ? File.ReadAllText(Ruta) : null;
        }

        public void Dispose()
        {
            if (previo != null)
            {
                File.WriteAllText(Ruta, previo);
            }
            else if (File.Exists(Ruta))
            {
                File.Delete(Ruta);
            }
        }

        [Fact]
        public void PitlaneSavedByTheDialogIsTheOneTheRaceWindowReads()
        {
            new ConfigPitlaneModel
            {
                TiempoCargaGasolinaSegundos = 12,
                TiempoCargaNeumaticosSegundos = 9,
                VelocidadPromedioKmh = 40,
                VueltasPromedioGasolina = 7,
                VueltasPromedioNeumaticos = 11,
                IndiceGasolina = ConfigPitlaneModel.INDICE_TIRONES,
                IndiceNeumaticos = ConfigPitlaneModel.INDICE_NADA
            }.Guardar();

            ConfigPitlaneModel leido = ConfigPitlaneModel.Cargar();

            Assert.Equal(12, leido.TiempoCargaGasolinaSegundos);
            Assert.Equal(9, leido.TiempoCargaNeumaticosSegundos);
            Assert.Equal(40, leido.VelocidadPromedioKmh);
            Assert.Equal(7, leido.VueltasPromedioGasolina);
            Assert.Equal(11, leido.VueltasPromedioNeumaticos);
            Assert.Equal(ConfigPitlaneModel.INDICE_TIRONES, leido.IndiceGasolina);
            Assert.Equal(ConfigPitlaneModel.INDICE_NADA, leido.IndiceNeumaticos);
        }

        [Fact]
        public void MissingOrEmptyFileGivesDefaultsAndABrokenOneThrows()
        {
            // A missing file and a JSON null both give the model's defaults; a broken file throws,
            // and the race window then falls back to a fresh model.
            if (File.Exists(Ruta))
            {
                File.Delete(Ruta);
            }
            AssertDefaults(ConfigPitlaneModel.Cargar());

            Directory.CreateDirectory(Path.GetDirectoryName(Ruta));
            File.WriteAllText(Ruta, "null");
            AssertDefaults(ConfigPitlaneModel.Cargar());

            File.WriteAllText(Ruta, "{ \"VelocidadPromedioKmh\": ");
            Assert.ThrowsAny<Exception>(() => ConfigPitlaneModel.Cargar());
        }

        private static void AssertDefaults(ConfigPitlaneModel config)
        {
            Assert.Equal(5, config.TiempoCargaGasolinaSegundos);
            Assert.Equal(5, config.TiempoCargaNeumaticosSegundos);
            Assert.Equal(8, config.VelocidadPromedioKmh);
            Assert.Equal(3, config.VueltasPromedioGasolina);
            Assert.Equal(5, config.VueltasPromedioNeumaticos);
            Assert.Equal(ConfigPitlaneModel.INDICE_DETENER_COCHE, config.IndiceGasolina);
        }
    }
}
