/*
 * Writes a CxF file of two measurements where the Capsure model looks for it, then drives the
 * model, the list view model and the novice listener as the program's screens would. The
 * constructor creates that folder and remembers whether it already existed, so Dispose removes the
 * file and only the folders this class made. Each test writes its own file before opening the
 * list, and OpenList checks that the model sees measurements first. The tests cover listing and
 * sorting, handing a measurement on to the lookup and palette search screens, the closest-colours
 * option, the no-measurements message, and the text and audio tags.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Dalmelor;
using Dalmelor.Capsure;
using Dalmelor.LookupColor;
using Dalmelor.MeasureColor;
using Dalmelor.Navigation;
using Dalmelor.Novice;
using Dalmelor.PaletteSearch;
using Enterprise.Tests.Dalmelor.CustomerFiles;
using Xunit;
using Strings = Dalmelor.Properties.Strings;

namespace Enterprise.Tests.Dalmelor.Capsure
{
    /// <summary>
    /// The handheld reader's last-measurements CxF file (written here where the program reads it,
    /// and removed afterwards), read by the Capsure model, listed by its view model and handed on
    /// as the novice screens' listener hands it: Get Formulas to the lookup screen, Find Closest
    /// Colors to the palette search screen.
    /// </summary>
    [Collection(DalmelorCollection.Name)]
    public class CapsureTests : IDisposable
    {
        /// <summary>
        /// The CxF core namespace, which holds the measured objects, their colour values and the
        /// resource sections.
        /// </summary>
        private static readonly XNamespace Core = "http://colorexchangeformat.com/CxF3-core";
        /// <summary>
        /// The matches extension namespace, which ties each object to a fandeck, a date and its
        /// tags.
        /// </summary>
        private static readonly XNamespace Matches = "http://colorexchangeformat.com/CxF-RM200-Matches-1.0";
        private readonly Screens _screens;
        private readonly CapsureMVVMFactory _factory;
        private readonly string _folder;
        /// <summary>
        /// Read before the constructor's CreateDirectory, so Dispose knows whether to remove the
        /// folder and possibly its parent.
        /// </summary>
        private readonly bool _folderExisted;

        public CapsureTests(DalmelorFixture fixture)
        {
            _screens = new Screens(fixture);
            _factory = new CapsureMVVMFactory(fixture.Wombat.SettingsWrapper, fixture.Wombat.LinkedColorCollections);
            // The model gives the path with backslashes; swapping them for the platform separator
            // lets the test create and delete the folder on any OS.
            _folder = _factory.CreateModel().CapsureAppDataPath.Replace('\\', Path.DirectorySeparatorChar);
            _folderExisted = Directory.Exists(_folder);
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // File.Delete does nothing when the file is absent, as in the test case that writes no
            // file.
            File.Delete(CxFFile);
            if (!_folderExisted)
            {
                Directory.Delete(_folder);
                var parent = Path.GetDirectoryName(_folder);
                // The parent is removed too once it is empty, since CreateDirectory may have
                // created it as well.
                if (!Directory.EnumerateFileSystemEntries(parent).Any()) Directory.Delete(parent);
            }
            _screens.Dispose();
        }

        private string CxFFile => Path.Combine(_folder, "LastMeasurements.cxf");

        /// <summary>
        /// Two measurements: Sand (a flat 60 % reflectance, L* 81.84) measured first on the formula
        /// book's card with a text and an audio tag, and Snow (L* 96.0) measured later on an unknown card.
        /// </summary>
        private void WriteLastMeasurements()
        {
            // Builds a Standard object from L* alone; a* and b* are zero, so each colour is a
            // neutral grey.
            XElement Color(string id, string name, double l) => new XElement(Core + "Object", new XAttribute("ObjectType", "Standard"),
                new XAttribute("Name", name), new XAttribute("Id", id), new XElement(Core + "CreationDate", "2024-03-04T10:00:00Z"),
                new XElement(Core + "ColorValues", new XElement(Core + "ColorCIELab",
                    new XElement(Core + "L", l), new XElement(Core + "A", "0.0"), new XElement(Core + "B", "0.0"))));
            // Sand (c1) matches fandeck f1, which is named after the formula book so Get Formulas
            // can find its collection, and carries the text and audio tags. Snow (c2) matches f2,
            // with a later date and no tags.
            new XDocument(new XElement(Core + "CxF",
                new XElement(Core + "Resources", new XElement(Core + "ObjectCollection", Color("c1", "Sand", 81.84), Color("c2", "Snow", 96.0))),
                new XElement(Core + "CustomResources", new XElement(Matches + "MatchData",
                    new XElement(Matches + "Fandecks",
                        new XElement(Matches + "Fandeck", new XAttribute("Id", "f1"), new XAttribute("GUID", Guid.NewGuid()), new XElement(Matches + "Name", DalmelorFixture.FormulaBookName)),
                        new XElement(Matches + "Fandeck", new XAttribute("Id", "f2"), new XElement(Matches + "Name", "Other Card"))),
                    new XElement(Matches + "Matches",
                        new XElement(Matches + "Match", new XElement(Matches + "Color", new XAttribute("ObjectId", "c1"), new XAttribute("FandeckId", "f1")),
                            new XElement(Matches + "Date", "2024-03-04T10:00:00Z"), new XElement(Matches + "Text", "Kitchen wall"),
                            new XElement(Matches + "Audio", new XAttribute("Source", "tag1.wav"))),
                        new XElement(Matches + "Match", new XElement(Matches + "Color", new XAttribute("ObjectId", "c2"), new XAttribute("FandeckId", "f2")),
                            new XElement(Matches + "Date", "2024-03-05T09:30:00Z"))))))).Save(CxFFile);
        }

        private CapsureViewModel OpenList()
        {
            var model = _factory.CreateModel();
            // Confirms the file just written is free and holds measurements before a view model is
            // made from the model.
            Assert.False(model.CxFFileInUse);
            Assert.True(model.HasMeasurements);
            return (CapsureViewModel)_factory.CreateViewModel(model, _screens.Shower);
        }

        [Fact]
        public void ListsTheLastMeasurementsThenGetsTheFormulaAndTheClosestColors()
        {
            var w = _screens.Fixture.Wombat;
            WriteLastMeasurements();
            // This helper uses the lookup constants; the palette formulation helper below gets its
            // own helper built with the palette search constants.
            var helper = new LookupColorModelHelper(w.DaoFactory, w.PaintLineFactory, w.Linker, w.FormulatorFactory, w.SettingsWrapper, new FandeckLookupModelConstants());
            var lookupColorModel = new LookupColorModel(w.DaoFactory, w.ColorCollectionFactory, helper, w.SettingsWrapper, _screens.FormulaResultsModel, w.PaintLineFactory);
            var paletteSearchModel = new PaletteSearchModel(w.DaoFactory, w.ColorCollectionFactory, w.Linker, w.ColorLib,
                new PaletteSearchHelper(w.ColorMath, w.ColorLib, w.SettingsWrapper), new PaletteSearchLookupFormulaModelHelper(w.DaoFactory.CreateFormulaBookDao()), helper,
                _screens.FormulaResultsModel, w.SettingsWrapper, new ReflectanceSetFactory(),
                new PaletteFormulationHelper(new LookupColorModelHelper(w.DaoFactory, w.PaintLineFactory, w.Linker, w.FormulatorFactory, w.SettingsWrapper, new PaletteSearchModelConstants()),
                    w.DaoFactory.CreateGalsaRio(true), w.PaintLineFactory, w.Linker, w.SettingsWrapper));
            // The listener switches navigation to the chosen screen and hands the measurement to
            // that screen's model.
            var listener = new NoviceModeCapsureListener(w.NavigationModel, lookupColorModel, paletteSearchModel);

            // The list: newest first, with the tags, the card and the colour of each measurement.
            var list = OpenList();
            Assert.Equal(new[] { "Snow", "Sand" }, list.CapsureMeasurements.Select(m => m.ColorName));
            var sand = list.CapsureMeasurements[1];
            // Sand's L* of 81.84 gives Y = ((81.84 + 16) / 116) cubed = 0.60, which the sRGB curve
            // turns into 203, hex CB, on each channel.
            Assert.Equal((DalmelorFixture.FormulaBookName, "Kitchen wall", "tag1.wav", "#CBCBCB"), (sand.FandeckName, sand.TextTag, sand.AudioFile, sand.ARGB));
            // ColorID follows the selected measurement, which starts as the first row, Snow.
            Assert.Equal("Snow", list.ColorID);
            Assert.True(list.FindCloseColorsAvailable);

            // Get Formulas: the lookup screen searches the measured colour's name in its card's collection.
            list.SelectedMeasurementItem = sand;
            // The command stores the selection as GetFormulasCapsureMeasurement, and the test then
            // passes that to the listener itself.
            list.GetFormulaCommand.Execute(null);
            listener.CapsureMeasurementSelected(list.GetFormulasCapsureMeasurement);
            Assert.Equal(ENavigationMode.LookupColor, w.NavigationModel.CurrentMode);
            // This is true here because the measurement's card names the formula book's
            // collection.
            Assert.True(lookupColorModel.SetSelectedColorCollectionListItemForCapsureMeasurementValue(lookupColorModel.CapsureMeasurementValue));
            lookupColorModel.SearchColorCollectionItems(lookupColorModel.CapsureMeasurementValue.ColorName);
            Assert.Equal(DalmelorFixture.FormulaBookName, lookupColorModel.SelectedColorCollection.CollectionName);
            // Distinct allows Sand to appear more than once, but the search must return no other
            // colour.
            Assert.Equal(new[] { "Sand" }, lookupColorModel.FilteredColorCollectionItems.Select(c => c.Name).Distinct());

            // Find Closest Colors: the palette search screen searches from the measured L*a*b*.
            list = OpenList();
            list.SelectedMeasurementItem = list.CapsureMeasurements.Single(m => m.ColorName == "Sand");
            list.GetClosestMatchCommand.Execute(null);
            paletteSearchModel.InitializeNavigationMode();
            listener.FindClosestColorsSelected(list.GetClosestColorsCapsureMeasurement);
            Assert.Equal(ENavigationMode.PaletteSearch, w.NavigationModel.CurrentMode);
            paletteSearchModel.PerformPaletteSearch();
            // The result with the smallest DE is Sand itself, found from its L*a*b* alone.
            Assert.Equal("Sand", paletteSearchModel.Results.OrderBy(c => c.DE).First().Name);
        }

        [Theory]
        [InlineData(0, "Snow", "Sand")]
        [InlineData(1, "Sand", "Snow")]
        [InlineData(2, "Sand", "Snow")]
        [InlineData(3, "Snow", "Sand")]
        public void SortsTheListByDateColorCardOrTextTag(int sortBy, string first, string second)
        {
            WriteLastMeasurements();
            var list = OpenList();

            // Each index of SortByList must produce the stated order. Index 0 gives the same
            // newest-first order as the opened list, and after sorting the first row becomes the
            // selection.
            list.SelectedSortBy = list.SortByList[sortBy];

            Assert.Equal(new[] { first, second }, list.CapsureMeasurements.Select(m => m.ColorName));
            Assert.Equal(first, list.SelectedMeasurementItem.ColorName);
        }

        [Theory]
        [InlineData(EFormulaSearchOptions.FormulaOnly, false)]
        [InlineData(EFormulaSearchOptions.SearchUsingFormulaWhenFails, true)]
        public void OffersClosestColorsUnlessColorsAreOnlyFormulated(EFormulaSearchOptions searchOption, bool offered)
        {
            WriteLastMeasurements();
            // The setting is changed on the fixture before OpenList, and the view model's flag
            // must follow it.
            _screens.Fixture.Wombat.SettingsWrapper.FormulaSearchOption = searchOption;

            Assert.Equal(offered, OpenList().FindCloseColorsAvailable);
        }

        /// <summary>
        /// Without a readable file of measurements the launcher says so and opens no list.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("not a CxF file")]
        [InlineData("<cc:CxF xmlns:cc=\"http://colorexchangeformat.com/CxF3-core\"><cc:Resources /></cc:CxF>")]
        public void ReportsNoMeasurementsWithoutAReadableFile(string content)
        {
            // The null case writes no file. The other two cases write text that is not CxF and a
            // CxF file with no objects.
            if (content != null) File.WriteAllText(CxFFile, content);
            // No list opens, so the listener needs no lookup or palette search model.
            var listener = new NoviceModeCapsureListener(_screens.Fixture.Wombat.NavigationModel, null, null);

            new CapsureRetrieverLauncher(_factory, _screens.Shower).LaunchCapsureMeasurementListWindow(listener);

            // The only message is NoCapsureMeasurements, so nothing else was shown along the way.
            Assert.Equal(new[] { Strings.NoCapsureMeasurements }, _screens.Shower.Messages);
        }

        /// <summary>
        /// The audio tag's Play (run first by Listen, before its player window opens) warns when
        /// the tag's file is not in the sync folder.
        /// </summary>
        [Fact]
        public void ShowsTheTextTagAndWarnsOfAMissingAudioTag()
        {
            WriteLastMeasurements();
            var list = OpenList();
            list.SelectedMeasurementItem = list.CapsureMeasurements.Single(m => m.ColorName == "Sand");
            // Both tag buttons are enabled because Sand carries a text tag and an audio tag.
            Assert.True(list.ViewTextTagEnabled && list.ListenAudioEnabled);

            list.ViewTextTagCommand.Execute(null);
            // tag1.wav exists only as a name in the CxF file and no audio file is written, so Play
            // must report it missing.
            list.PlayCommand.Execute(null);

            // Viewing the text tag gives exactly one message, containing the tag text, and Play
            // gives exactly one error.
            Assert.Contains("Kitchen wall", Assert.Single(_screens.Shower.Messages));
            Assert.Equal(Strings.UnableToPlayAudio + ": " + Strings.TheAudioFileIsMissing, Assert.Single(_screens.Shower.Errors));
        }
    }
}
