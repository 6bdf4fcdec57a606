/*
 * Reads and writes several file formats and checks both the data and the error reporting: CRF
 * formula books, MIF colour files, colorant combination rule files and base barcode files. Each
 * test writes its input into a per-test temporary folder, runs the reader, writer or sorter, and
 * compares the result with hand-traced values. Some tests write a file and read it back to prove
 * the two sides agree. The CRF tests also count discarded records and logged errors through the
 * shared recording logger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using EvreRo.BaseBarcode;
using EvreRo.Crf;
using EvreRo.Dao;
using EvreRo.Formulation;
using EvreRo.Formulation.CombinationRules;
using EvreRo.Mif;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Fandeck;
using SoldaTix.Formulation;
using SoldaTix.MVVM;
using SoldaTix.Paint;
using SoldaTix.ProductNames;
using Xunit;

namespace Enterprise.Tests.EvreRo
{
    /// <summary>CRF formula books, MIF colour files, combination rules and base barcodes.</summary>
    public class FileFormatTests : IDisposable
    {
        private readonly TestFolder _folder = new TestFolder();

        public void Dispose() => _folder.Dispose();

        /// <summary>
        /// Builds one quoted CRF record with seven colorant slots of five fields each, padding the
        /// slots that are not given. For example, "R,1,24,0,0,B,0,6,1,0" has 10 fields, so 10/5 = 2
        /// slots are used and ",,,,," is appended 7 - 2 = 5 times. The record then ends with ",0"
        /// and the optional tail.
        /// </summary>
        private static string CrfLine(string name, string number, string use, string canCode, string baseName, string colorants, string tail = "") =>
            $"\"{name}\",\"{number}\",\"{use}\",\"FLAT\",\"\",\"\",{canCode},\"{baseName}\"," + colorants + string.Concat(Enumerable.Repeat(",,,,,", 7 - colorants.Split(',').Length / 5)) + ",0" + tail;

        [Fact]
        public void ReadsCrfFormulaBookAndDiscardsBadRecords()
        {
            // Only the first record is valid. Can code 7 has no match among the two can sizes, the
            // third record has an empty base name, and the fourth repeats the name and number of
            // the first, so three records are expected to be dropped.
            var file = _folder.Write("book.crf", string.Join("\n",
                CrfLine("Sky", "S-1", "INT", "1", "Base 1", "R,1,24,0,0,B,0,6,1,0"),
                CrfLine("Sea", "S-2", "INT", "7", "Base 1", "R,1,0,0,0"),
                CrfLine("Sun", "S-3", "INT", "0", "", "R,1,0,0,0"),
                CrfLine("Sky", "S-1", "INT", "0", "Base 2", "R,2,0,0,0")) + "\n");
            // The reader fills this object. Can codes are matched against the Quart/Gallon list,
            // and the unit counts used to convert colorant amounts come from MinorUnit,
            // SubMinorUnit and SubSubMinorUnit.
            var data = new MelbezaDatabaseConverterData
            {
                CanNameVolumeList = new SmartObservableCollection<CanNameVolume> { new CanNameVolume("Quart", 32), new CanNameVolume("Gallon", 128) },
                MinorUnit = 48, SubMinorUnit = 2, SubSubMinorUnit = 0,
                ColorantList = new List<string>(), CustomMessages = new List<string>(), MelbezaDatabaseColors = new List<MelbezaDatabaseConverterDataItem>()
            };
            var logger = new RecordingLogger();
            int discarded;

            // The discarded count comes back through the out parameter. The BackgroundWorker must
            // allow progress reports for the reader to run.
            new CrfReader().ReadAllRecords(new BackgroundWorker { WorkerReportsProgress = true }, file, data, false, logger, null, false, false, out discarded);

            // Single() also proves that the rejected records, including the duplicate Sky, did not
            // produce entries.
            var sky = data.MelbezaDatabaseColors.Single().FormulaColorItem;
            Assert.Equal("Gallon", sky.CanSize);
            Assert.Equal(new[] { "R", "B" }, sky.PigmentQuantityList.Select(p => p.PigmentName));
            Assert.Equal(new[] { 1f, 24f, 0f }, new[] { sky.PigmentQuantityList[0].MajorAmount, sky.PigmentQuantityList[0].MinorAmount, sky.PigmentQuantityList[0].SubMinorAmount });
            // The colorants in the record are in the order R, B, but the collected colorant list
            // is expected to be sorted.
            Assert.Equal(new[] { "B", "R" }, data.ColorantList);
            Assert.Equal(3, discarded);
            // Each of the three rejected records must log an error with its own message text, so
            // the count checks that each rejection reason was reported once.
            Assert.Equal(3, logger.Errors.Count(e => e.Contains("Can Size Code") || e.Contains("Base name is missing") || e.Contains("Duplicate")));
        }

        [Fact]
        public void CrfFractionalSubMinorAmountBecomesSubSubMinorUnits()
        {
            var file = _folder.Write("book.crf", CrfLine("Sky", "S-1", "INT", "0", "Base 1", "R,1,0,0.5,0") + "\n");
            var data = new MelbezaDatabaseConverterData
            {
                CanNameVolumeList = new SmartObservableCollection<CanNameVolume> { new CanNameVolume("Quart", 32), new CanNameVolume("Gallon", 128) },
                MinorUnit = 48, SubMinorUnit = 2, SubSubMinorUnit = 4,
                ColorantList = new List<string>(), CustomMessages = new List<string>(), MelbezaDatabaseColors = new List<MelbezaDatabaseConverterDataItem>()
            };
            int discarded;

            new CrfReader().ReadAllRecords(new BackgroundWorker { WorkerReportsProgress = true }, file, data, false, new RecordingLogger(), null, false, false, out discarded);

            var red = data.MelbezaDatabaseColors.Single().FormulaColorItem.PigmentQuantityList.Single();
            // With SubSubMinorUnit set to 4, a sub-minor amount of 0.5 is expected to become 0.5 ×
            // 4 = 2 sub-sub-minor units, with the sub-minor field left at 0.
            Assert.Equal(new[] { 1f, 0f, 0f, 2f }, new[] { red.MajorAmount, red.MinorAmount, red.SubMinorAmount, red.SubSubMinorAmount });
        }

        [Fact]
        public void ReadsMifAndWritesItBack()
        {
            // Builds 31 reflectance values from 0.10 to 0.70 in steps of 0.02, formatted with a
            // point as the decimal separator whatever the machine's culture.
            var values = string.Join(" ", Enumerable.Range(0, 31).Select(i => (0.1 + i * 0.02).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)));
            // Two standards and one sample. The second standard has an all-zero curve, and the
            // sample points back to the first standard through PNAME. The expected colour list
            // holds only the standards.
            var file = _folder.Write("in.mif", "[FILE INFO]\nVERSION=Version 2000\n[STANDARD]\nNAME=Red 1\nDESC=R001\n[MEASUREMENT]\nANGL=In " + values +
                                              "\nTAGS=Use for Search & Correct\n[STANDARD]\nNAME=No curve\nDESC=N001\n[MEASUREMENT]\nANGL=In " +
                                              string.Join(" ", Enumerable.Repeat("0", 31)) + "\n[SAMPLE]\nNAME=Trial\nPNAME=Red 1\n[MEASUREMENT]\nANGL=In " + values + "\n");
            var reader = new MifReader();
            reader.Open(file);

            Assert.Equal(new[] { "Red 1", "No curve" }, reader.Colors.Select(c => c.Name));
            var red = reader.Colors[0];
            Assert.True(red.UseForSearchAndCorrect);
            // An all-zero measurement is expected to leave the 16-point reflectance as null rather
            // than an array of zeros.
            Assert.Null(reader.Colors[1].Reflectance16);

            var output = Path.Combine(_folder.Path, "out.mif");
            // The same 16-point curve fills all three reflectance arguments, so the file written
            // here can be compared with the one that was read.
            new MifWriter(output, new List<FandeckColor> { new FandeckColor(red.Name, red.Description, 0, red.Geometry, red.Reflectance16, red.Reflectance16, red.Reflectance16, null, null, System.Drawing.Color.White) }).Write();
            reader.Open(output);

            var written = reader.Colors.Single();
            Assert.Equal("R001", written.Description);
            Assert.Equal(red.Geometry, written.Geometry);
            // The check covers all 16 points and allows three decimal places, since writing and
            // reading back text can round the last digits.
            for (var i = 0; i < 16; i++) Assert.Equal(red.Reflectance16[i], written.Reflectance16[i], 3);
        }

        [Fact]
        public void MifColorLineWithoutValueIsRefused()
        {
            // The NAME line has no '=' and so no value, which must stop Open with the reader's own
            // exception type.
            var file = _folder.Write("bad.mif", "[STANDARD]\nNAME Red\n");
            Assert.Throws<MifReaderException>(() => new MifReader().Open(file));
        }

        /// <summary>
        /// Builds a result holding one Gallon can in Base 1, each named pigment at amount 1. The
        /// sorter compares these pigment names against the rule tables.
        /// </summary>
        private static FormulationResult Result(string id, params string[] pigments)
        {
            var result = new FormulationResult(id, 1, 0.5, 0.5, 0.5, null, 0, 1, EMelbezaIlluminant.Daylight);
            result.AddFormulaCanResult(new FormulaCanResult(true, new CanSize("Gallon", "Gallon", 128, 1), new Base("Base 1", "Base 1", 1), "", 0, 128,
                pigments.Select(p => (IPigmentQuantity)new PigmentQuantity { PigmentName = p, Amount = 1 }).ToList()));
            return result;
        }

        [Fact]
        public void SortsFormulasByLegacyCombinationRules()
        {
            _folder.Write("combinations.xml",
                "<CombinatorSerializationData><AvailableBases><string>Line-A|Base 1</string></AvailableBases><BaseAssignments><string>T1</string></BaseAssignments>" +
                "<Tables><Table><Name>T1</Name><Database><NoFormulas><Recipe><string>Red</string><string>Black</string></Recipe></NoFormulas>" +
                "<AvoidFormulas><Recipe><string>Red</string></Recipe></AvoidFormulas></Database></Table></Tables>" +
                "<Messages><AvoidActive>true</AvoidActive><AvoidMessage>Avoid this</AvoidMessage><NoMessage>Never</NoMessage></Messages></CombinatorSerializationData>");

            // The rule table forbids the Red plus Black recipe and advises against Red on its own.
            // White matches no rule, so the expected order is 2, then 3, then 1, each with the
            // matching popup message.
            var sorted = new ColorCombinationsSorter().SortFormulationResults(_folder.Path, "A.XC", new List<FormulationResult> { Result("1", "Red", "Black"), Result("2", "White"), Result("3", "Red") });

            Assert.Equal(new[] { "2", "3", "1" }, sorted.Select(r => r.ID));
            Assert.Equal(new[] { "", "Avoid this", "Never" }, sorted.Select(r => r.PopupMessage ?? ""));
        }

        [Fact]
        public void ReadsCombinationRulesFileAndFallsBackToNoRules()
        {
            var rules = new CombinatorSerializationData
            {
                AvailableBases = new[] { "Line-B|Base 9" }, BaseAssignments = new[] { "T9" },
                Tables = new[] { new TableSerializationData { Name = "T9", Database = new TableSerializationData.ColorMixDatabaseData() } }
            };
            // The rules are written with the same XmlSerializer type the factory reads, so this
            // test checks the file name and the read, not the XML shape.
            using (var stream = File.Create(Path.Combine(_folder.Path, "CombinationRules.xml")))
            {
                new XmlSerializer(typeof(CombinatorSerializationData)).Serialize(stream, rules);
            }

            Assert.Equal("T9", new global::EvreRo.Formulation.CombinationRules.ColorantCombinationsFactory().GetColorantCombinations(_folder.Path).Tables.Single().Name);
            // A folder without the rules file is expected to give empty rules rather than an
            // exception.
            Assert.Empty(new global::EvreRo.Formulation.CombinationRules.ColorantCombinationsFactory().GetColorantCombinations(Path.Combine(_folder.Path, "none")).AvailableBases);
        }

        [Fact]
        public void WritesBaseBarcodesAndReadsThemBack()
        {
            // One base with two can-size barcodes. The can index passed to GetBarcodeFor chooses
            // among them, so index 1 should return "0002".
            var item = new BaseBarcodeItem("INT", "FL", "PRO", "Base 1");
            item.CanSizeBarcodes.Add(new CansizeBarcode(0, "0001"));
            item.CanSizeBarcodes.Add(new CansizeBarcode(1, "0002"));
            new BaseBarcodeWriter().WriteFile(new[] { item }, _folder.Path);

            var reader = new BaseBarcodeReaderFactory().CreateXMLBaseBarCodeReader(Path.Combine(_folder.Path, "BaseBarcodes.xml"));

            Assert.Equal("0002", reader.GetBarcodeFor(new List<string> { "INT", "FL", "PRO" }, "Base 1", 1, false));
            Assert.Equal("", reader.GetBarcodeFor(new List<string> { "INT", "FL", "PRO" }, "Base 2", 1, false));
            // GetBarcodes is expected to return one entry per can-size barcode, so the count is 2
            // and not the single base item.
            Assert.Equal(2, reader.GetBarcodes().Count());
        }

        [Fact]
        public void ReadsBarcodeDatOfA703Database()
        {
            var text = "703-0001\n1.0\nTest Paint\nshot size=48\nhalf shot=0\n";
            _folder.Write("NAME.DAT", text);
            // The same text is written under both an upper-case and a lower-case name. On a
            // case-sensitive file system these are two separate files, so the database finds the
            // file whichever spelling it opens.
            _folder.Write("name.dat", text);
            _folder.Write("OPTIONS.DAT", "OPTIONS\n1\n0,2,0,0,Use,INT,Interior,EXT,Exterior\n0,A.XC\n1,A.XC\nA.XC,11,0,Base 1,Base 2\n");
            _folder.Write("barcode.dat", "[A.XC]\nPL=INT\nBASE=Base 1,0001,0002\nBASE=Base 2,0003,n/a\n");
            // Database takes the name, folder, number and version that match the NAME.DAT lines
            // above.
            var database = new Database("Test Paint", _folder.Path, "703-0001", "1.0");

            var reader = new PaintDatabaseDao703((IProductNameGenerator)null).GetBaseBarcodeReader(database, "Default");

            // The barcode for Base 1 and can index 1 is the second value on its BASE line. The
            // expected text keeps a trailing newline.
            Assert.Equal("0002\n", reader.GetBarcodeFor(new List<string> { "INT" }, "Base 1", 1, false));
            // A product line and base missing from barcode.dat give an empty string, not an
            // exception.
            Assert.Equal("", reader.GetBarcodeFor(new List<string> { "EXT", "", "" }, "Base 3", 1, false));
        }
    }
}
