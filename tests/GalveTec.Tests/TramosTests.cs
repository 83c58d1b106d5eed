using System;
using System.IO;
using System.Linq;
using Bluetooth;
using GalveTec.Common;
using GalveTec.ViewModels;
using Xunit;

namespace GalveTec.Tests
{
    /// <summary>
    /// Track sections as MainWindow runs them: TramosViewModel over TramoStorage, with the section
    /// folders pointed at a temporary folder through made-up markers in the hidden slots.
    /// </summary>
    [Collection("StringTable")]
    public class TramosTests : IDisposable
    {
        private const string Mac = "AA:BB:CC";
        private readonly string folder = Path.Combine(Path.GetTempPath(), "galvetec-tramos-" + Guid.NewGuid().ToString("N"));
        private readonly TextMarkers markers;

        public TramosTests()
        {
            Directory.CreateDirectory(folder);
            markers = TextMarkers.Use((TextMarkers.SectionImageRoot, Path.Combine(folder, "img")), (TextMarkers.SectionImageFolder, "tramos"),
                (TextMarkers.SectionDataFolder, Path.Combine(folder, "data")), (TextMarkers.SectionDataFile, "tramos.json"),
                (TextMarkers.SectionImageGlob, "*.img"), (TextMarkers.SectionSkippedFile, "skip.img"),
                (TextMarkers.SectionNamePattern, @"^(.+)_(\d+)$"));
        }

        public void Dispose()
        {
            markers.Dispose();
            Directory.Delete(folder, true);
        }

        private string Importar(TramoStorage storage, string nombre)
        {
            string source = Path.Combine(folder, nombre);
            File.WriteAllText(source, "");
            storage.ImportTramoFile(source);
            return nombre;
        }

        [Fact]
        public void TotalsAndTrackLengthInMetresComeFromTheTracksSections()
        {
            var storage = new TramoStorage();
            Importar(storage, "Recta_30.img");
            Importar(storage, "Curva_25.img");
            var guardados = storage.GetTramosByMac(Mac);
            guardados.Single(t => t.Centimetros == 30).Cantidad = 4;
            guardados.Single(t => t.Centimetros == 25).Cantidad = 2;
            storage.SaveTramosForMac(Mac, guardados);

            var viewModel = new TramosViewModel { PistaMAC = Mac };
            Assert.Equal(6, viewModel.TotalTramos);
            Assert.Equal(170, viewModel.TotalCentimetros);

            // An edit in the grid recalculates and is saved for this track
            viewModel.Tramos.Single(t => t.Centimetros == 25).Cantidad = 6;
            Assert.Equal(10, viewModel.TotalTramos);
            Assert.Equal(270, viewModel.TotalCentimetros);
            Assert.Equal(6, new TramoStorage().GetTramosByMac(Mac).Single(t => t.Centimetros == 25).Cantidad);

            double anterior = VarGlobal.LongitudPistaMetros;
            try
            {
                viewModel.GuardarTodosLosTramos();
                Assert.Equal(2.7, VarGlobal.LongitudPistaMetros, 6);
            }
            finally
            {
                VarGlobal.LongitudPistaMetros = anterior;
            }
        }

        [Fact]
        public void SectionsImportedOrDeletedInTheAdminShowWhenTheSameTrackIsSetAgain()
        {
            var storage = new TramoStorage();
            string recta = Importar(storage, "Recta_30.img");
            var viewModel = new TramosViewModel { PistaMAC = Mac };
            Assert.Single(viewModel.Tramos);

            // What TramosAdminWindow does, then MainWindow sets the same MAC after it closes
            var admin = new TramoStorage();
            Importar(admin, "Curva_25.img");
            viewModel.PistaMAC = Mac;
            Assert.Equal(new[] { 25, 30 }, viewModel.Tramos.Select(t => t.Centimetros).OrderBy(c => c));

            Assert.True(admin.DeleteTramoFile(recta));
            viewModel.PistaMAC = Mac;
            Assert.Equal(25, Assert.Single(viewModel.Tramos).Centimetros);
        }
    }
}
