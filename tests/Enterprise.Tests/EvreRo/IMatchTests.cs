/*
 * Exercises the iMatch readers: IFSParser queries a colorant file on disk or parsed from memory,
 * and PaintLineParser reads CxF3 fandecks and paint lines, then converts paint-line recipes into
 * formula-book data. The Ifs text and the Cxf and Color builders assemble the inputs, and single
 * Replace calls on Ifs make each variant. RecordingLogger collects warnings and errors so tests
 * can assert on them. Files are written into a TestFolder that Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ColorLibWrapper.ColorSpace;
using EvreRo.Crf;
using EvreRo.Cxf3;
using EvreRo.iMatch;
using SoldaTix;
using SoldaTix.Fandeck;
using SoldaTix.Formulation;
using Xunit;

namespace Enterprise.Tests.EvreRo
{
    /// <summary>Reads iMatch colorant (IFS) files and CxF3 fandecks and paint lines.</summary>
    public class IMatchTests : IDisposable
    {
        /// <summary>
        /// The [Info] section sets ounce, shot and fraction units and lists three cans, with the
        /// third disabled by CAN3Enabled=0. There are two colorants, Base A (IDNumber 1) and Red
        /// (IDNumber 3). The [Ratio] lines under Base A give one comma-separated entry per can.
        /// </summary>
        internal const string Ifs =
            "[Info]\nszProductName=Interior Flat\nnShotDisplayType=0\nOunceName=oz\nShotName=shot\nFractionName=half\n" +
            "OUNCE=1\nSHOT=48\nFRACTION=2\nbFullCombinatorial=1\neOpacityControl=2\nfContrastRatio=0.98\nfFileGloss=5\n" +
            "Filterwheel=1\nSortedResinIDs=1\nCAN1=Quart\nCAN2=Gallon\nCAN3=5 Gallon\nCAN3Enabled=0\n" +
            "[Colorant]\nID=Base A\nIDNumber=1\nUniqueID=ba01\n[Ratio]\nCAN1=100,1,30,0.5,M\nCAN2=400,1,120,0.5,F\nCAN3=2000,1,600,0.5,F\n" +
            "[Colorant]\nID=Red\nIDNumber=3\nUniqueID=rd01\n[NWSettings]\n";

        private readonly TestFolder _folder = new TestFolder();

        public void Dispose() => _folder.Dispose();

        [Fact]
        public void QueriesColorantFile()
        {
            var file = _folder.Write("flat.ifs", Ifs);
            var parser = new IFSParser();

            // A lookup by IDNumber returns the colorant's ID text.
            Assert.Equal("Red", parser.GetNameForColorantId(file, 3));
            // The name match ignores case, so "base a" finds IDNumber 1.
            Assert.Equal(1, parser.GetColorantIdForColorantName(file, "base a"));
            // SortedResinIDs=1 names IDNumber 1, so Base A is the only sorted base.
            Assert.Equal(new[] { "Base A" }, parser.GetSortedBaseNames(file));
            Assert.Equal(2, parser.GetOpacityControl(file));
            Assert.Equal(0.98, parser.GetOpacityContrastRatio(file), 6);
            // For the Gallon can the parser reads CAN2 of [Ratio]. Its first field, 400, becomes
            // the maximum volume, and its trailing F gives Fixed add mode.
            var baseInfo = parser.ParseBaseInfo(file, new global::SoldaTix.Paint.Base("Base A", "Base A", 1), new global::SoldaTix.CanSizes.CanSize("Gallon", "Gallon", 128, 1));
            Assert.Equal(1, baseInfo.ID);
            Assert.Equal(400, baseInfo.MaxFormulationVolumeOz);
            Assert.Equal(global::SoldaTix.Paint.EAddMode.Fixed, baseInfo.AddMode);

            // Parsing the in-memory text splits the cans on CAN3Enabled: Quart and Gallon are
            // enabled and 5 Gallon is disabled.
            var parsed = parser.ParseIFSFiles(new[] { new Cxf3FormulationInfo("flat.ifs", Ifs, "Ci64") }).Single();
            Assert.Equal(new[] { "Quart", "Gallon" }, parsed.GetEnabledCanSizes());
            Assert.Equal(new[] { "5 Gallon" }, parsed.GetDisabledCanSizes());
            // The UniqueIDs are written in lower case, yet the lookups use "BA01" and "RD01". Base
            // A comes back as a base and Red does not.
            Assert.True(parsed.GetColorantForID("BA01").IsBase);
            Assert.False(parsed.GetColorantForID("RD01").IsBase);
        }

        [Fact]
        public void MillilitreColorantFileIsReadInFluidOunces()
        {
            // Only OUNCE (1 to 1.5) and the Gallon ratio's first field (400 to 946.35) change
            // here.
            var file = _folder.Write("metric.ifs", Ifs.Replace("OUNCE=1\n", "OUNCE=1.5\n").Replace("CAN2=400,", "CAN2=946.35,"));
            var baseInfo = new IFSParser().ParseBaseInfo(file, new global::SoldaTix.Paint.Base("Base A", "Base A", 1), new global::SoldaTix.CanSizes.CanSize("Gallon", "Gallon", 128, 1));
            // 946.35 mL is 32 US fluid ounces, and the result must match it to two decimals.
            Assert.Equal(32, baseInfo.MaxFormulationVolumeOz, 2);
        }

        [Fact]
        public void LastColorantOfAFileWithoutATrailingLineIsKept()
        {
            // Removing the final newline and the [NWSettings] header leaves Red's block
            // unterminated, and it must still be parsed as a colorant.
            var ifs = Ifs.Replace("UniqueID=rd01\n[NWSettings]\n", "UniqueID=rd01");
            var parsed = new IFSParser().ParseIFSFiles(new[] { new Cxf3FormulationInfo("flat.ifs", ifs, "Ci64") }).Single();
            Assert.Equal(new[] { "BA01", "RD01" }, parsed.GetColorants().Select(c => c.Id));
        }

        [Fact]
        public void UnknownColorantsAndMissingDataAreReported()
        {
            // 7 matches no colorant's IDNumber, so reading sorted base names must throw
            // InvalidDataException.
            var file = _folder.Write("flat.ifs", Ifs.Replace("SortedResinIDs=1", "SortedResinIDs=7"));
            var parser = new IFSParser();

            // Misses are reported as values rather than exceptions: -1 for an unknown name and an
            // empty string for an unknown id.
            Assert.Equal(-1, parser.GetColorantIdForColorantName(file, "Blue"));
            Assert.Equal("", parser.GetNameForColorantId(file, 9));
            Assert.Throws<InvalidDataException>(() => parser.GetSortedBaseNames(file));
            // An empty list of files throws an exception of exactly type Exception.
            Assert.Throws<Exception>(() => parser.ParseIFSFiles(new Cxf3FormulationInfo[0]));
        }

        /// <summary>
        /// Wraps the given colour objects in a CxF3 document that always adds a Red colorant with
        /// sRGB 200/16/32. It has one spec, CS1, set to D65, a 10 degree observer, 45/0 geometry,
        /// Ci64 and spectra from 400 nm in 10 nm steps. Recipes and IFS files go into
        /// CustomResources.
        /// </summary>
        internal static string Cxf(string colors, string recipes = "", string ifsFiles = "") =>
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
            "<cc:CxF xmlns:cc=\"http://colorexchangeformat.com/CxF3-core\"><cc:Resources><cc:ObjectCollection>" + colors +
            "<cc:Object ObjectType=\"Colorant\" Name=\"Red\" Id=\"RD01\"><cc:ColorValues><cc:ColorSRGB><cc:R>200</cc:R><cc:G>16</cc:G><cc:B>32</cc:B></cc:ColorSRGB></cc:ColorValues></cc:Object>" +
            "</cc:ObjectCollection><cc:ColorSpecificationCollection><cc:ColorSpecification Id=\"CS1\">" +
            "<cc:TristimulusSpec><cc:Illuminant>D65</cc:Illuminant><cc:Observer>10_Degree</cc:Observer><cc:Method>E308_Table6</cc:Method></cc:TristimulusSpec>" +
            "<cc:MeasurementSpec><cc:MeasurementType>Spectrum_Reflectance</cc:MeasurementType><cc:GeometryChoice><cc:SingleAngle>45/0</cc:SingleAngle></cc:GeometryChoice>" +
            "<cc:WavelengthRange StartWL=\"400\" Increment=\"10\" /><cc:Device><cc:Model>Ci64</cc:Model></cc:Device></cc:MeasurementSpec>" +
            "</cc:ColorSpecification></cc:ColorSpecificationCollection>" +
            "<cc:CustomResources>" + recipes + ifsFiles + "</cc:CustomResources></cc:Resources></cc:CxF>";

        /// <summary>
        /// Builds a Standard object with a COLORNUMBER tag, an optional COLORCOLLECTION tag, Lab
        /// 60/5/-3 and 31 reflectances from 0.20 to 0.50. Those values cover 400 to 700 nm on CS1,
        /// formatted with the invariant culture so a comma decimal separator cannot appear.
        /// </summary>
        internal static string Color(string id, string name, string number, bool withCollection = true) =>
            $"<cc:Object ObjectType=\"Standard\" Name=\"{name}\" Id=\"{id}\"><cc:TagCollection><cc:Tag Name=\"COLORNUMBER\" Value=\"{number}\" />" +
            (withCollection ? "<cc:Tag Name=\"COLORCOLLECTION\" Value=\"Fall\" />" : "") + "</cc:TagCollection><cc:ColorValues>" +
            "<cc:ReflectanceSpectrum ColorSpecification=\"CS1\">" + string.Join(" ", Enumerable.Range(0, 31).Select(i => (0.2 + i * 0.01).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture))) +
            "</cc:ReflectanceSpectrum><cc:ColorCIELab ColorSpecification=\"CS1\"><cc:L>60</cc:L><cc:A>5</cc:A><cc:B>-3</cc:B></cc:ColorCIELab></cc:ColorValues></cc:Object>";

        [Fact]
        public void ParsesFandeckColorsFromCxf3()
        {
            var file = _folder.Write("deck.cxf", Cxf(Color("1", "Sky", "S-1") + Color("2", "Sea", "S-2")));
            IList<FandeckColor> colors;
            var discarded = 0;

            // The return value counts the colours read, and discarded is passed by ref so the
            // parser can add to it.
            var count = new PaintLineParser().ParseCxfFandeckColors(file, false, EGeometry.Geometry045, out colors, new RecordingLogger(), ref discarded);

            Assert.Equal(2, count);
            Assert.Equal(new[] { "S-1", "S-2" }, colors.Select(c => c.Number));
            // 0.22 is the sample written at 420 nm (i = 2, 400 + 2 × 10). The assertion ties it to
            // index 1 of the 16-value array for 45/0.
            Assert.Equal(0.22f, colors[0].GetReflectances16(EGeometry.Geometry045)[1], 4);
            Assert.Equal(0, discarded);
        }

        [Fact]
        public void FandeckColorWithoutCollectionTagStopsTheParse()
        {
            // A fandeck colour without the COLORCOLLECTION tag throws Cxf3ParseException instead
            // of being counted as discarded.
            var file = _folder.Write("deck.cxf", Cxf(Color("1", "Sky", "S-1", withCollection: false)));
            IList<FandeckColor> colors;
            var discarded = 0;
            Assert.Throws<Cxf3ParseException>(() => new PaintLineParser().ParseCxfFandeckColors(file, false, EGeometry.Geometry045, out colors, new RecordingLogger(), ref discarded));
        }

        /// <summary>
        /// F1 (ObjectId 1) and F2 (ObjectId 2) line up with the Ids of Sky and Sea. F2 gives Red an
        /// amount of 0.
        /// </summary>
        private const string Recipes =
            "<Recipe ObjectId=\"1\" Name=\"F1\" Product=\"Interior Flat\" ColorSpecification=\"CS1\" Approved=\"1\" Comment=\"Stir well\">" +
            "<Colorant Name=\"Base A\" Id=\"BA01\" Amount=\"90\" /><Colorant Name=\"Red\" Id=\"RD01\" Amount=\"4.5\" /></Recipe>" +
            "<Recipe ObjectId=\"2\" Name=\"F2\" Product=\"Interior Flat\" ColorSpecification=\"CS1\" Approved=\"1\">" +
            "<Colorant Name=\"Base A\" Id=\"BA01\" Amount=\"90\" /><Colorant Name=\"Red\" Id=\"RD01\" Amount=\"0\" /></Recipe>";

        /// <summary>
        /// Writes a paint line with three colours, the two recipes and the Ifs text embedded as
        /// CDATA under the Ci64 model. Each call writes line.cxf again.
        /// </summary>
        private string WritePaintLine()
        {
            var ifs = "<ifs:IFSCollection xmlns:ifs=\"http://colorexchangeformat.com/CxF3-IFSCollectionFile\"><ifs:IFSFile Name=\"flat\" SpectroModel=\"Ci64\"><![CDATA[" + Ifs + "]]></ifs:IFSFile></ifs:IFSCollection>";
            return _folder.Write("line.cxf", Cxf(Color("1", "Sky", "S-1") + Color("2", "Sea", "S-2") + Color("3", "Sun", "S-3"), Recipes, ifs));
        }

        [Fact]
        public void ParsesPaintLineWithRecipesAndIfsFiles()
        {
            var logger = new RecordingLogger();

            // Only Red is returned as a colorant, and the cans are the two enabled in Ifs.
            var cansAndColorants = new PaintLineParser().ParseColoriMatchPaintLine(WritePaintLine(), EGeometry.Geometry045, logger);

            Assert.Equal(new[] { "Quart", "Gallon" }, cansAndColorants.Cans);
            Assert.Equal(new[] { "Red" }, cansAndColorants.Colorants.Select(c => c.Name));
            // 200, 16 and 32 in hex are C8, 10 and 20.
            Assert.Equal("#C81020", cansAndColorants.Colorants[0].RGB);
            // Sun (Id 3) has no recipe, and the logger must record a warning naming it.
            Assert.Contains(logger.Warnings, w => w.Contains("Sun"));
            // The file's single spec is 45/0, so asking for sphere-included geometry throws
            // Cxf3ParseException.
            Assert.Throws<Cxf3ParseException>(() => new PaintLineParser().ParseColoriMatchPaintLine(WritePaintLine(), EGeometry.GeometrySphereIncluded, logger));
        }

        [Fact]
        public void ConvertsPaintLineFormulasForTheFormulaBook()
        {
            var logger = new RecordingLogger();
            var parser = new PaintLineParser();
            var cansAndColorants = parser.ParseColoriMatchPaintLine(WritePaintLine(), EGeometry.Geometry045, logger);

            int recordsDiscarded, basesDiscarded;
            var cans = new List<CanNameVolume> { new CanNameVolume { Name = "Quart", Volume = 32 }, new CanNameVolume { Name = "Gallon", Volume = 128 } };
            // Can volumes are passed in ounces, 32 for Quart and 128 for Gallon.
            var data = parser.GetConverterData(cansAndColorants.Colorants, cans, false, false, logger, out recordsDiscarded, out basesDiscarded, true, false, logger);
            var sky = data.MelbezaDatabaseColors.Single(c => c.FormulaColorItem.ColorCollectionItem.Name == "Sky").FormulaColorItem;
            Assert.Equal("Base A", sky.BaseDisplayName);
            Assert.Equal("Quart", sky.CanSize);
            // Sky comes from F1, and its one pigment, Red, must convert to 1.5 to three decimals.
            Assert.Equal(1.5, sky.PigmentQuantityList.Single().Amount, 3);
        }

        [Fact]
        public void IfsFilesOfDifferentSpectrophotometersAreRefused()
        {
            // IFS files in one set must share a spectrophotometer model, so mixing Ci64 and SP64
            // throws Cxf3ParseException.
            Assert.Throws<Cxf3ParseException>(() => new Cxf3Parser().GetIFSContents(new[]
            {
                new Cxf3FormulationInfo("a.ifs", Ifs, "Ci64"), new Cxf3FormulationInfo("b.ifs", Ifs, "SP64")
            }));
        }
    }

    /// <summary>
    /// Keeps messages only, dropping line numbers and line text. LogInfo is ignored, and tests read
    /// Warnings and Errors directly.
    /// </summary>
    internal class RecordingLogger : IConversionLogger
    {
        public readonly List<string> Warnings = new List<string>();
        public readonly List<string> Errors = new List<string>();
        public void LogInfo(string msg) { }
        public void LogError(string msg, int lineNumber, string lineText) => Errors.Add(msg);
        public void LogWarning(string msg, int lineNumber, string lineText) => Warnings.Add(msg);
        public void LogWarning(string msg) => Warnings.Add(msg);
        public void LogError(string msg) => Errors.Add(msg);
    }
}
