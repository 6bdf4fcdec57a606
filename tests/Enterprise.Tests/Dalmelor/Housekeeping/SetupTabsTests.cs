/*
 * Builds each housekeeping setup tab's view model over the fixture's shared services and settings,
 * drives it through setters and commands as the view would, and then checks the message recorder
 * and the stored settings. Dispenser slots are chosen with a one-based string command parameter
 * but read back from settings at zero-based indexes. The colour harmony test first builds the
 * collections tab, because that tab stores the installed collections as enabled. The printer test
 * creates the label template folder when it is missing and deletes only what it created. The
 * snapshot restores every setting after each test.
 */
using System;
using System.IO;
using System.Linq;
using Dalmelor;
using Dalmelor.Housekeeping;
using Dalmelor.Housekeeping.BarCodes;
using Dalmelor.Housekeeping.ColorHarmony;
using Dalmelor.Housekeeping.ColorMatch;
using Dalmelor.Housekeeping.Dispenser;
using Dalmelor.Housekeeping.Printer;
using EvreRo.Formulation;
using EvreRo.Printer;
using SoldaTix;
using SoldaTix.Utility;
using Xunit;
using Strings = Dalmelor.Properties.Strings;

namespace Enterprise.Tests.Dalmelor
{
    /// <summary>
    /// The housekeeping setup tabs, each built as BuildScreens builds it, on the program's services:
    /// dispensers (tinter stand-in), printer, colour match, colour harmony (MelbeZa on the SQL Server
    /// stand-in), barcodes and colour collections.
    /// </summary>
    [Collection(DalmelorCollection.Name)]
    public class SetupTabsTests : IDisposable
    {
        private readonly DalmelorFixture _fixture;
        private readonly SettingsSnapshot _settings = new SettingsSnapshot();
        private readonly RecordingMessageShower _shower = new RecordingMessageShower();

        public SetupTabsTests(DalmelorFixture fixture)
        {
            _fixture = fixture;
        }

        public void Dispose() => _settings.Dispose();

        /// <summary>
        /// A new view model on every call, over the fixture's single shared dispenser model.
        /// </summary>
        private DispenserSetupViewModel DispenserTab() => new DispenserSetupViewModel(_fixture.Wombat.DispenserSetupModel, _shower, _fixture.Wombat.SettingsWrapper);

        [Fact]
        public void ADispenserIsSetUpForTheTinterStandInAndEnabled()
        {
            var settings = _fixture.Wombat.SettingsWrapper;
            var tab = DispenserTab();
            // The -1 start value means the later assertion proves the event fired, and with index
            // 1.
            var purgeIntervalChanged = -1;
            tab.UpdateDispenserPurgeInterval += index => purgeIntervalChanged = index;

            // Parameter "2" opens the second slot, whose values are read back at index 1 below.
            tab.DispenserSettingsCommand.Execute("2");
            tab.SelectedDispenserBrand = "Simulator";
            // The fixture's folder exists, so this path is accepted when Done runs.
            tab.SelectedDispenserPath = _fixture.Folder;
            tab.PurgeReminderIntervalValue = "48";
            tab.Dispenser2Name = "Back room";
            tab.Dispenser2Enabled = true;
            tab.DoneCommand.Execute(null);

            Assert.Empty(_shower.Shown);
            Assert.Equal(new[] { "Simulator" }, tab.DispenserBrandList);
            Assert.Equal("Simulator", settings.GetDispenserBrandAt(1));
            // Protocol and file were never set by the test, so they come from the chosen brand.
            // The file matches the GetDefaultFile row for the same brand and protocol.
            Assert.Equal("FM - XML", settings.GetDispenserProtocolAt(1));
            Assert.Equal(_fixture.Folder, settings.GetDispenserPathAt(1));
            Assert.Equal("formula.dat", settings.GetDispenserFileAt(1));
            Assert.Equal("48", settings.DispenserPurgeInterval[1]);
            Assert.Equal("Back room", settings.DispenserName[1]);
            Assert.Equal(1, purgeIntervalChanged);
            Assert.True(_fixture.Wombat.TinterUtility.AreTintersAvailable());
        }

        [Fact]
        public void ADispenserFolderThatDoesNotExistIsRefusedAndNotSaved()
        {
            var tab = DispenserTab();
            tab.DispenserSettingsCommand.Execute("1");
            // An existing folder is set first, then replaced by a missing subfolder. Done refuses
            // the missing one, and slot one, stored at index 0, still holds the existing folder.
            tab.SelectedDispenserPath = _fixture.Folder;

            tab.SelectedDispenserPath = Path.Combine(_fixture.Folder, "missing");
            tab.DoneCommand.Execute(null);

            Assert.Equal(new[] { "Error: " + Strings.InvalidPath }, _shower.Shown);
            Assert.Equal(_fixture.Folder, _fixture.Wombat.SettingsWrapper.GetDispenserPathAt(0));
        }

        /// <summary>
        /// 169 lies above the 168-hour limit, 0 below the 1-hour minimum, and the third value is
        /// not a number. Each one is refused in the setter with a single error, and the field then
        /// reads "24".
        /// </summary>
        [Theory]
        [InlineData("169")]
        [InlineData("0")]
        [InlineData("two days")]
        public void APurgeIntervalOutsideOneToOneHundredSixtyEightHoursIsRefused(string hours)
        {
            var tab = DispenserTab();
            tab.DispenserSettingsCommand.Execute("1");

            tab.PurgeReminderIntervalValue = hours;

            Assert.Equal(new[] { "Error: " + Strings.CanisterUnitPurgeIntervalError }, _shower.Shown);
            Assert.Equal("24", tab.PurgeReminderIntervalValue);
        }

        /// <summary>
        /// Each row gives the expected default file for a brand and protocol pair. The same brand
        /// yields different files for different protocols, as the first two rows show.
        /// </summary>
        [Theory]
        [InlineData("Fluid Management", "FM - XML", "formula.xml")]
        [InlineData("Fluid Management", "ColorPro", "formula.ini")]
        [InlineData("TecMec", "Remote", "formula.txt")]
        [InlineData("Ultra", "XML file", "formula.xml")]
        [InlineData("Santint", "Remote", "RemoteFormulaOutput.txt")]
        [InlineData("Simulator", "FM - XML", "formula.dat")]
        public void TheDispenserFileDefaultsFromBrandAndProtocol(string brand, string protocol, string file)
        {
            Assert.Equal(file, _fixture.Wombat.DispenserSetupModel.GetDefaultFile(brand, protocol));
        }

        [Fact]
        public void ThePrinterTabStoresTheChosenTemplateWithItsLabelType()
        {
            // The label designer's template folder, which the program's installation creates.
            var templates = new FileUtils().LabelTemplatesDirectory;
            // If the parent already exists, only the template folder is created and later deleted.
            // Otherwise CreateDirectory also creates the parent, and the parent is what gets
            // deleted.
            var created = Directory.Exists(Path.GetDirectoryName(templates)) ? templates : Path.GetDirectoryName(templates);
            // Recorded before creating, so the finally block removes folders only when this test
            // made them.
            var createdTemplates = !Directory.Exists(templates);
            Directory.CreateDirectory(templates);
            try
            {
                var tab = new PrinterSetupViewModel(new PrinterSetupModel(new PrinterInfo(), _fixture.Wombat.SettingsWrapper), _shower,
                    _fixture.Wombat.SettingsWrapper, _fixture.Wombat.TinterUtility, new LabelTemplateUtility());

                // Entry 0 is the no-printer choice: it stores an empty printer name and disables
                // the template choice, yet the template and its type are still saved.
                tab.Printer = tab.PrinterList[0];
                tab.Template = Strings.WideStandardLabelTemplate;

                Assert.Equal(Strings.None, tab.PrinterList[0]);
                Assert.Equal("", _fixture.Wombat.SettingsWrapper.Printer);
                Assert.False(tab.LabelTemplateEnabled);
                Assert.Equal(Strings.WideStandardLabelTemplate, _fixture.Wombat.SettingsWrapper.LabelTemplateDescription);
                Assert.Equal(ELabelTemplateType.WideStandard, _fixture.Wombat.SettingsWrapper.LabelTemplateType);
                Assert.True(tab.CustomLabelVisible);
            }
            finally
            {
                if (createdTemplates)
                {
                    Directory.Delete(created, true);
                }
            }
        }

        private ColorMatchSetupViewModel ColorMatchTab() =>
            new ColorMatchSetupViewModel(new ColorMatchSetupModel(_fixture.Wombat.SettingsWrapper, _fixture.Wombat.ActivationStatus), _shower);

        [Fact]
        public void TheColorMatchTabStoresTheSearchChoices()
        {
            var tab = ColorMatchTab();
            Assert.Equal(4, tab.FormulaSearchOptions.Count);

            // Choosing formula-only search disables the search criteria and enables base
            // selection, as asserted below.
            tab.FormulaSearchOption = (int)EFormulaSearchOptions.FormulaOnly;
            tab.SearchIncandescent = true;
            // The text is parsed into the float 2.5 in the settings.
            tab.PaletteSearchSearchQualityGood = "2.5";

            var settings = _fixture.Wombat.SettingsWrapper;
            Assert.Equal(EFormulaSearchOptions.FormulaOnly, settings.FormulaSearchOption);
            Assert.False(tab.SearchCriteriaEnabled);
            Assert.True(tab.BaseSelectionEnabled);
            Assert.Equal((int)EPaletteSearchIllumiantSelection.Incadescent, settings.PaletteSearchIlluminant);
            Assert.Equal(2.5f, settings.PaletteSearchSearchQualityGood);
            Assert.Empty(_shower.Shown);
        }

        /// <summary>
        /// Starting from 1, 2 and 3, each row breaks the order. Excellent 2 is not below Good 2,
        /// Good 0.5 falls below Excellent 1, and Acceptable 1.5 falls below Good 2. The last row is
        /// not a number and gets its own message. In every case all three stored values stay 1, 2
        /// and 3.
        /// </summary>
        [Theory]
        [InlineData("Excellent", "2")]
        [InlineData("Good", "0.5")]
        [InlineData("Acceptable", "1.5")]
        [InlineData("Good", "good")]
        public void SearchQualitiesMustStayExcellentBelowGoodBelowAcceptable(string quality, string value)
        {
            var settings = _fixture.Wombat.SettingsWrapper;
            settings.PaletteSearchSearchQualityExcellent = 1;
            settings.PaletteSearchSearchQualityGood = 2;
            settings.PaletteSearchSearchQualityAcceptable = 3;
            var tab = ColorMatchTab();

            // The property is looked up by name, so one test drives any of the three setters.
            typeof(ColorMatchSetupViewModel).GetProperty("PaletteSearchSearchQuality" + quality).SetValue(tab, value);

            Assert.Equal(new[] { "Error: " + (value == "good" ? Strings.SearchQualityNotAValidNumber : Strings.PS_QUALITY_BAD) }, _shower.Shown);
            Assert.Equal(new[] { 1f, 2f, 3f }, new[] { settings.PaletteSearchSearchQualityExcellent, settings.PaletteSearchSearchQualityGood, settings.PaletteSearchSearchQualityAcceptable });
        }

        /// <summary>The collections tab as the program shows it at the start (it saves every installed collection as enabled).</summary>
        private ColorCollectionSetupViewModel CollectionsTab() =>
            new ColorCollectionSetupViewModel(new ColorCollectionSetupModel(_fixture.Wombat.ColorCollectionFactory, _fixture.Wombat.PaintLineFactory, _fixture.Wombat.SettingsWrapper));

        [Fact]
        public void TheColorCollectionTabDisablesAndEnablesTheInstalledCollections()
        {
            var tab = CollectionsTab();
            // Both installed collections start enabled and are compared sorted by name.
            Assert.Equal(new[] { DalmelorFixture.FormulaBookName, DalmelorFixture.FandeckName }, tab.EnabledColorCollectionList.Select(c => c.CollectionName).OrderBy(n => n));

            tab.DisableAllCommand.Execute(null);
            // The view hands its lists back to the view model whenever they change (SaveLists).
            tab.DisabledColorCollectionList = tab.DisabledColorCollectionList;
            tab.EnabledColorCollectionList = tab.EnabledColorCollectionList;

            var settings = _fixture.Wombat.SettingsWrapper;
            Assert.Empty(settings.EnabledColorCollectionColors);
            Assert.Equal(2, settings.DisabledColorCollectionColors.Count);
            // With both collections disabled, the factory's sorted list comes back empty.
            Assert.Empty(_fixture.Wombat.ColorCollectionFactory.GetSortedColorCollections());

            tab.EnableAllCommand.Execute(null);
            // Same self-assignment after enabling all, this time with the enabled list first.
            tab.EnabledColorCollectionList = tab.EnabledColorCollectionList;
            tab.DisabledColorCollectionList = tab.DisabledColorCollectionList;

            Assert.Empty(settings.DisabledColorCollectionColors);
            Assert.Contains(_fixture.Wombat.ColorCollectionFactory.GetSortedColorCollections(), c => c.CollectionName == DalmelorFixture.FormulaBookName);
        }

        [Fact]
        public void TheColorHarmonyTabMakesTheCollectionTheDefaultSourceAndKeepsTheLastHarmonyOn()
        {
            // Built only for its effect of storing the installed collections as enabled, so the
            // harmony model can find the formula book.
            CollectionsTab();
            var tab = new ColorHarmonySetupViewModel(new ColorHarmonySetupModel(_fixture.Wombat.ColorCollectionFactory, _fixture.Wombat.SettingsWrapper,
                _fixture.Wombat.MelbeZaDao), _shower, _fixture.Wombat.SettingsWrapper);

            // Only the formula book is offered as a harmony source, and selecting it stores its
            // part number as the default.
            Assert.Equal(new[] { DalmelorFixture.FormulaBookName }, tab.ColorHarmonySources);
            Assert.Equal(DalmelorFixture.FormulaBookName, tab.SelectedColorHarmonySource);
            Assert.Equal(_fixture.FormulaBook.Part, _fixture.Wombat.SettingsWrapper.DefaultColorHarmonySourcePartNumber);

            var only = Assert.Single(tab.AvailableHarmonies);
            // Deselecting the only available harmony is refused. It stays selected, a warning is
            // shown, and no harmony is stored as disabled.
            only.IsSelected = false;

            Assert.True(only.IsSelected);
            Assert.Equal(new[] { "Warning: " + Strings.LastAvaialableHarmonyDeselected }, _shower.Shown);
            Assert.Empty(_fixture.Wombat.MelbeZaDao.GetDisabledHarmonyList());
        }

        [Fact]
        public void TheBarcodeTabListsTheEnabledPaintLinesAndStoresTheScanningChoices()
        {
            var settings = _fixture.Wombat.SettingsWrapper;
            // The formula book's part is enabled before the tab is built, so the tab's list has
            // exactly one row.
            settings.EnabledPaintLines.Add(_fixture.FormulaBook.Part);
            var tab = new BarCodesSetupViewModel(new BarCodesSetupModel(settings, _fixture.Wombat.PaintLineFactory, _fixture.Wombat.GalsaRio), _shower);

            tab.EnableColorCardBarcodeScanning = true;
            tab.RequireBarCodeScanningWhenTinting = true;
            tab.SendBarcodeToDispenser = true;

            var row = Assert.Single(tab.PaintLineBarCodeList);
            // A row is named "collection name (part)" and starts on the default barcode set.
            Assert.Equal($"{DalmelorFixture.FormulaBookName} ({_fixture.FormulaBook.Part})", row.PaintLineName);
            Assert.Equal(Strings.Default, row.SelectedBarCodeSetValue);
            Assert.True(settings.EnableColorCardBarcodeScanning && settings.RequireBarcodeScanningWhenTinting && settings.SendBarcodeToDispenser);
            Assert.Empty(_shower.Shown);
        }
    }
}
