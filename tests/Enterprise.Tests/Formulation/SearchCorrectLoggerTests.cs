/*
 * Checks the tab-separated search-and-correct log. WriteLog turns the static SearchCorrectLogger
 * on for a log folder under the test database and feeds it the same search limit, sample, product
 * and single search candidate every time. It then lets the test add corrections, writes the
 * results, always turns the logger off, and reads the one CSV back as rows of tab-split cells. The
 * first test adds a real correction by running Formulator703.CorrectFromFormula. The second adds a
 * correction error and a correction for a color that was never a candidate. Tests in the Form32
 * collection run one after another under xUnit.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ColorLibWrapper.ColorSpace;
using EvreRo.Dao;
using EvreRo.Formulation;
using Formulation;
using Formulation.Formulation703;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Formulation;
using SoldaTix.Paint;
using SoldaTix.ProductNames;
using Xunit;

namespace Enterprise.Tests.Formulation
{
    /// <summary>
    /// The search-and-correct log: the search settings, the sample and its candidates as the
    /// search gives them, and the corrections Formulator703.CorrectFromFormula adds.
    /// </summary>
    [Xunit.Collection("Form32")]
    public class SearchCorrectLoggerTests
    {
        /// <summary>
        /// Smallest IFormulationSettings the formulator accepts; it carries only the work folder,
        /// which the first test sets to the test database's WorkFolder.
        /// </summary>
        private class WorkFolderSettings : IFormulationSettings
        {
            public string FormulationDirectory { get; set; }
        }

        /// <summary>
        /// Returns the written log as rows of cells, so assertions can address a cell as
        /// rows[row][column]; addCorrections runs after the candidate is added and before the
        /// write.
        /// </summary>
        private static string[][] WriteLog(PaintDatabase703 database, System.Action addCorrections)
        {
            var logFolder = Path.Combine(database.Path, "log");
            // "Ocean" is the sample name; it shows up in the log file name matched below and as
            // the second cell of the sample row.
            SearchCorrectLogger.TurnOnLogger(logFolder, "Ocean");
            try
            {
                // This limit is the value later read back as the text "2.5" in the second cell of
                // the second row.
                SearchCorrectLogger.SetPaletteSearchDELimit(2.5);
                SearchCorrectLogger.AddSampleInfo(PaintDatabase703.Mix(2, 1.5), new Lab(50, 10, -5));
                SearchCorrectLogger.AddSampleProductInformation("Interior", "Base 1", 128);
                SearchCorrectLogger.AddSearchCandidate("Fandeck", "FD-1", "Ocean Blue", "OB1", 1.25, new List<string> { "B", "R" }, new List<double> { 2, 1 });
                // Corrections are added after the candidate so the logger can match them to the
                // candidate whose color name is "Ocean Blue".
                addCorrections();
                SearchCorrectLogger.WriteSearchCorrectResults();
            }
            finally
            {
                // Runs even when a correction throws, so a failing test does not leave the static
                // logger on.
                SearchCorrectLogger.TurnOffLogger();
            }
            // Single fails the test if the write produced no file, or more than one, matching this
            // sample name.
            var file = Directory.GetFiles(logFolder, "SearchCorrectLog_Ocean_*.csv").Single();
            return File.ReadAllLines(file).Select(line => line.Split('\t')).ToArray();
        }

        [Fact]
        public void CorrectionsOfTheSearchCandidatesAreWrittenToTheLog()
        {
            using (var database = new PaintDatabase703())
            {
                var form32 = new Form32();
                // The formulator gets the Form32 engine, the test work folder, a DAO with no
                // product name generator and the traditional base selection.
                var formulator = new Formulator703(new Form32Engine(form32, new Form32Factory(form32), new Form32ResultsParser()),
                    new WorkFolderSettings { FormulationDirectory = database.WorkFolder }, new PaintDatabaseDao703((IProductNameGenerator)null),
                    new ColorCombinationsSorter(), new CanSizeIniFactory(), EBaseSelectionMethod.Traditional);
                // The same recipe as the logged candidate (B 2, R 1), so the correction belongs to
                // that candidate.
                var recipe = new List<IPigmentQuantity> { new PigmentQuantity { PigmentName = "B", Amount = 2 }, new PigmentQuantity { PigmentName = "R", Amount = 1 } };

                // The corrections are added inside WriteLog, so whatever CorrectFromFormula logs
                // ends up in the same file as the candidate.
                var rows = WriteLog(database, () => formulator.CorrectFromFormula("Ocean Blue", database.Database,
                    new ReflectanceSet(PaintDatabase703.Mix(2, 1), null, null, EGeometry.Geometry045),
                    new ReflectanceSet(PaintDatabase703.Mix(2, 1.5), null, null, EGeometry.Geometry045), new List<string> { "INT" }, "Interior",
                    PaintDatabase703.ColorantFile, new CanSize("Gallon", "Gallon", 128, 1), new BaseSelection(new Base("Base 1", "Base 1", 1)),
                    new IlluminantSelectionFactory().CreateIlluminantSelection(EMelbezaIlluminant.Daylight), recipe));

                Assert.Equal("2.5", rows[1][1]);
                // The sample row starts with an empty cell, then sample name, product line, base,
                // can volume and the Lab values 50, 10, -5; sixteen more cells follow these eight.
                Assert.Equal(new[] { "", "Ocean", "Interior", "Base 1", "128", "50", "10", "-5" }, rows[3].Take(8));
                Assert.Equal(8 + 16, rows[3].Length);
                // The candidate row lists source, id, name, number and the 1.25 difference, then
                // colorant/amount pairs B 2, R 1, then an empty cell and 0.
                Assert.Equal(new[] { "", "Fandeck", "Ocean Blue", "OB1", "1.25", "B", "2", "R", "1", "", "0" }, rows[5].Take(11));
                var correction = rows[7];
                Assert.Equal(new[] { "", "Ocean Blue", "0" }, correction.Take(3));
                // From the eighth cell on, the correction lists colorant entries; the R entry
                // reads "0.5" then "1".
                Assert.Equal(new[] { "R", "0.5", "1" }, correction.Skip(7).Take(3));
            }
        }

        [Fact]
        public void CorrectionErrorsAndCorrectionsOfUnknownColoursAreLogged()
        {
            using (var database = new PaintDatabase703())
            {
                var rows = WriteLog(database, () =>
                {
                    // An error for the known candidate's color ends up as the last row: color
                    // name, error code, then four zeros.
                    SearchCorrectLogger.AddCorrectionError("Ocean Blue", 2001);
                    // "Sea Green" was never added as a search candidate, so the logger puts a
                    // warning naming it into the first cell of the log.
                    SearchCorrectLogger.AddCorrectionResult("Sea Green", 1, 1, 1, 1, new List<string> { "B" }, new List<double> { 1 }, new List<double> { 1 });
                });

                Assert.Contains("~~WARNING~~:  There was not a matching Search Candidate for the Correction that has Sea Green as the original color name.", rows[0][0]);
                Assert.Equal(new[] { "", "Ocean Blue", "2001", "0", "0", "0", "0" }, rows.Last());
            }
        }
    }
}
