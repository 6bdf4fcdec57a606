using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Dalmelor.Dispensers;
using Dalmelor.Formula;
using Dalmelor.Housekeeping.Dispenser;
using Dalmelor.Properties;
using Dalmelor.Tinter;
using Dalmelor.Tinter.BaseBarcodeScan;
using EvreRo.BaseBarcode;
using SoldaTix;
using MR_PRINTERLib;
using SoldaTix.MessageBox;
using Xunit;

namespace Enterprise.Tests.Dalmelor.FormulaJobs
{
    /// <summary>
    /// Dispense: the formula screen's Tint (DispenseViewModel on the formula
    /// screen's FormulaModel, as ApplicationLoader wires it) for a formula entered on the manual
    /// entry screen (a quart of the fixture's book: KX 2 oz 24 shots, YE 1 oz), to the tinter
    /// stand-in's simulated tinter (brand Simulator, which writes each job to the dispenser's file)
    /// with the label printed on the printer stand-in; the base barcode scan; and the dispenser
    /// maintenance screen's commands, for an Italtinto dispenser driven through the tinter stand-in.
    /// (FAST&amp;Fluid IDD dispensers cannot be made here: EvreRo's Dispenser2Wrapper subscribes to the
    /// dispenser's events through ComAwareEventInfo, which Mono does not implement.)
    /// </summary>
    [Collection(DalmelorCollection.Name)]
    public class DispenseTests : IDisposable
    {
        private readonly DalmelorFixture _fixture;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dalmelor-dispenser-" + Guid.NewGuid().ToString("N"));
        private readonly SettingsChange _settings;
        private readonly NoviceFormulaScreen _screen;
        private readonly GetBasebarcodeReaderHandler _barcodeReader = FormulaModel.GetBaseBarcodeReader;

        public DispenseTests(DalmelorFixture fixture)
        {
            _fixture = fixture;
            Directory.CreateDirectory(_folder);
            // Dispenser 1 as the dispenser setup screen stores it, with the stand-in's brand and protocol.
            _settings = new SettingsChange()
                .Set("ENABLED_PAINT_LINES", new StringCollection { fixture.FormulaBook.Part })
                .Set("DISPENSER_ENABLED", new StringCollection { "True", "False", "False", "False" })
                .Set("DISPENSER_BRAND", new StringCollection { "Simulator", "", "", "" })
                .Set("DISPENSER_PROTOCOL", new StringCollection { fixture.Wombat.Tinter.GetProtocolsForBrand("Simulator").Single(), "", "", "" })
                .Set("DISPENSER_PATH", new StringCollection { _folder, "", "", "" })
                .Set("DISPENSER_FILE", new StringCollection { "tint.txt", "", "", "" })
                .Set("DISPLAY_DISPENSER_CONFIRMATION", "True")
                .Set("PrintWhenTinting", true)
                .WithLabelPrinter();
            _screen = new NoviceFormulaScreen(fixture, new ScreenUser()).WithManualEntry();
            _screen.ManualEntryModel.InitializeNavigationMode();
        }

        public void Dispose()
        {
            FormulaModel.GetBaseBarcodeReader = _barcodeReader;
            _settings.Dispose();
            Directory.Delete(_folder, true);
        }

        private string TintJob => Path.Combine(_folder, "tint.txt");

        private void EnterQuartFormula()
        {
            _screen.EnterFormula(DalmelorFixture.FormulaBookName, new[] { "Interior", "Flat", "Quart", "Base A" }, ("KX", "2", "24"), ("YE", "1", "0"));
        }

        /// <summary>The formula screen's Tint button, as ApplicationLoader.BuildScreens makes it.</summary>
        private DispenseViewModel NewTintButton()
        {
            var w = _fixture.Wombat;
            return new DispenseViewModel(new DispenseModel(w.TinterUtility, w.SettingsWrapper, _screen.FormulaModel), w.TinterSelection, w.LabelPrinterLauncher, _screen.User);
        }

        [Fact]
        public void TintSendsTheDisplayedFormulaToTheTinterAndPrintsItsLabel()
        {
            EnterQuartFormula();
            var tint = NewTintButton();
            Assert.True(tint.DispenseVisible && tint.TintCommandEnabled);
            var printed = DymoEL60.Printed.Count;

            tint.TintCommand.Execute(null);

            Assert.Empty(_screen.User.Errors);
            Assert.Contains(Strings.QuestionSendToDispenser, _screen.User.Messages);
            var job = File.ReadAllLines(TintJob);
            Assert.Contains("CanSize=Quart", job);
            Assert.Contains("Product0=Interior/Flat", job);
            Assert.Contains("Colorant 0=KX;2.5", job);
            Assert.Contains("Colorant 1=YE;1", job);
            var label = DymoEL60.Printed.Skip(printed).Single().Root.Element("Formula").Element("CanSize");
            Assert.Equal(new[] { "KX", "YE" }, label.Elements("Pigment").Select(p => p.Attribute("ID").Value));
            Assert.True(tint.TintCommandEnabled);
        }

        [Theory]
        [InlineData(MessageBoxResult.No, true)]
        [InlineData(MessageBoxResult.Yes, false)]
        public void NothingIsTintedWithoutAnEnabledDispenserOrTheUsersYes(MessageBoxResult answer, bool dispenserEnabled)
        {
            using (new SettingsChange().Set("DISPENSER_ENABLED", new StringCollection { dispenserEnabled.ToString(), "False", "False", "False" }))
            {
                EnterQuartFormula();
                _screen.User.Answer = answer;
                var tint = NewTintButton();
                Assert.Equal(dispenserEnabled, tint.DispenseVisible);

                tint.TintCommand.Execute(null);

                Assert.False(File.Exists(TintJob));
            }
        }

        /// <summary>
        /// With base barcode scanning required, Tint first asks for the base's barcode (the base's
        /// barcode file written by the program's writer, read by the program's reader): the scan
        /// dialog takes scans, "?"-framed as the scanner sends them, until one matches or the user
        /// cancels.
        /// </summary>
        [Theory]
        [InlineData(new[] { "?0001?" }, true, 0)]
        [InlineData(new[] { "?9999?", "?0001?" }, true, 1)]
        [InlineData(new[] { "?9999?" }, false, 1)]
        public void TintWaitsForTheBasesBarcodeToBeScanned(string[] scans, bool tinted, int wrongScans)
        {
            var item = new BaseBarcodeItem("Interior", "Flat", "", "Base A");
            item.CanSizeBarcodes.Add(new CansizeBarcode(0, "0001"));
            var barcodes = Directory.CreateDirectory(Path.Combine(_folder, "barcodes")).FullName;
            new BaseBarcodeWriter().WriteFile(new[] { item }, barcodes);
            FormulaModel.GetBaseBarcodeReader = (galsaRio, database) => new BaseBarcodeReaderFactory().CreateXMLBaseBarCodeReader(Path.Combine(barcodes, "BaseBarcodes.xml"));
            using (new SettingsChange().Set("REQUIRE_BARCODE_SCANNING_WHEN_TINTING", true))
            {
                EnterQuartFormula();
                var tint = NewTintButton();
                tint.CreateBarcodeScanner = (barcode, shower) => new BaseBarcodeScanner(barcode, shower)
                {
                    CreateBaseBarcodeScanView = (viewModel, owner) => new Scanning(viewModel, scans),
                    GetMainWindow = () => null
                };

                tint.TintCommand.Execute(null);

                Assert.Equal(tinted, File.Exists(TintJob));
                Assert.Equal(wrongScans, _screen.User.Errors.Count(error => error == Strings.BarcodeNotFound));
            }
        }

        /// <summary>
        /// The maintenance screen (the view model DispenserMaintenanceLauncher opens, on the model the
        /// fly-in menus build) for an Italtinto dispenser, whose canisters are kept in the install
        /// folder's Cache\ItalTinto.xml and whose machine commands go to the tinter server.
        /// </summary>
        [Fact]
        public void MaintenanceShowsTheCanistersRefillsThemAndSendsPurgeAndAgitate()
        {
            var canisterFile = Path.Combine(_fixture.InstallFolder, "Cache", "ItalTinto.xml");
            var canisters = File.ReadAllText(canisterFile);
            string Colorant(string id, string tank, int level) => $"<Colorant><ColorantID>{id}</ColorantID><RGB>#FFFFFF</RGB><TankID>{tank}</TankID><DP>0</DP><OZ>0</OZ>" +
                $"<ColorantLevel>{level}</ColorantLevel><CanisterVolume>100</CanisterVolume><WarningLevel>20</WarningLevel><EmptyLevel>10</EmptyLevel>" +
                "<ColorantSetName>Set</ColorantSetName><DatabasePartNumber /><DatabaseVersionNumber /></Colorant>";
            File.WriteAllText(canisterFile, "<ItalTinto>" + Colorant("KX", "A", 40) + Colorant("YE", "B", 90) + "</ItalTinto>");
            try
            {
                using (new SettingsChange().Set("DISPENSER_BRAND", new StringCollection { "Italtinto", "", "", "" })
                    .Set("DISPENSER_PROTOCOL", new StringCollection { "Direct", "", "", "" }))
                {
                    var w = _fixture.Wombat;
                    var model = new DispenserMaintenanceModel(w.CanisterSettings, w.SettingsWrapper, new DispenserFactory(w.CanisterSettings, w.Tinter, _screen.User));
                    var maintenance = new DispenserMaintenanceViewModel(model, w.SettingsWrapper, _screen.User, w.TinterUtility.GetIndexOfFirstEnabledTinter());
                    Ui.DoEvents();
                    Assert.Equal(new[] { "KX", "YE" }, maintenance.CanisterList.Select(c => c.ColorantName));
                    Assert.False(maintenance.Busy);

                    maintenance.SelectedCanisterIndex = 0;
                    maintenance.FillToMaxCommand.Execute(null);
                    maintenance.PurgeAllCommand.Execute(null);
                    maintenance.AgitateCommand.Execute(null);
                    Ui.DoEvents();

                    var levels = System.Xml.Linq.XDocument.Load(canisterFile).Root.Elements("Colorant").Select(c => float.Parse(c.Element("ColorantLevel").Value, System.Globalization.CultureInfo.InvariantCulture)).ToList();
                    Assert.Equal(100, levels[0], 0);
                    Assert.Equal(90, levels[1], 0);
                    Assert.Contains(Strings.DispenserPurged, _screen.User.Messages);
                    Assert.Contains(Strings.StopAgitation, _screen.User.Messages);
                    Assert.Empty(_screen.User.Errors);
                    Assert.False(maintenance.Busy);
                }
            }
            finally
            {
                File.WriteAllText(canisterFile, canisters);
            }
        }

        /// <summary>Stands in for the scan dialog (BaseBarcodeScanView): each scan as its text box reports it, then Cancel.</summary>
        private sealed class Scanning : IBaseBarcodeScanView
        {
            private readonly IBaseBarcodeScanViewModel _viewModel;
            private readonly string[] _scans;
            private bool _closed;

            public Scanning(IBaseBarcodeScanViewModel viewModel, string[] scans)
            {
                _viewModel = viewModel;
                _scans = scans;
            }

            public bool? DialogResult { get; set; }

            public void Close() => _closed = true;

            public bool? ShowDialog()
            {
                foreach (var scan in _scans.TakeWhile(scan => !_closed))
                {
                    _viewModel.SearchFilter = scan.Replace("?", "");
                    _viewModel.OnSearch();
                }
                if (!_closed)
                {
                    _viewModel.CancelCommand.Execute(null);
                }
                return DialogResult;
            }
        }
    }
}
