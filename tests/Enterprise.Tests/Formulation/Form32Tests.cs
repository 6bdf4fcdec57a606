/*
 * Drives the 703 formulation engine end to end. Form32Factory writes the engine's ini input into a
 * work folder, Form32Engine runs Form32 on it, and Form32ResultsParser reads results.ini back into
 * an IForm32Result. PaintDatabase703 supplies the database folder, work folder, colorant file and
 * reflectances, and is disposed after each test. Formulator703 is run on the real engine and on a
 * recording engine that shows which base number it asks for. Further tests map engine failure
 * codes to resource messages and check how the parser reads and rejects results files.
 */
using System;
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
using FormulationStrings = Formulation.Properties.Strings;

namespace Enterprise.Tests.Formulation
{
    /// <summary>
    /// The 703 engine path: the input folder Form32Factory writes, the engine (the Form32 stand-in)
    /// run by Form32Engine, results.ini read by Form32ResultsParser, and Formulator703 on top. The
    /// engine, like the program, runs one formulation at a time.
    /// </summary>
    [Xunit.Collection("Form32")]
    public class Form32Tests
    {
        /// <summary>
        /// Can number 1 doubles as the engine's can selection index; the BuildIniFiles test expects
        /// it as Can name code 1 and as 1=128 in CANSIZES.INI.
        /// </summary>
        private static readonly ICanSize Gallon = new CanSize("Gallon", "Gallon", 128, 1);

        /// <summary>
        /// The same Form32 object goes to both the factory and the engine, so they work on one
        /// engine instance; each call builds a fresh one.
        /// </summary>
        private static Form32Engine CreateEngine()
        {
            var form32 = new Form32();
            return new Form32Engine(form32, new Form32Factory(form32), new Form32ResultsParser());
        }

        /// <summary>
        /// Supplies only the formulation directory, pointed at the database's work folder so the
        /// engine files land where the tests read them.
        /// </summary>
        private class WorkFolderSettings : IFormulationSettings
        {
            public string FormulationDirectory { get; set; }
        }

        /// <summary>
        /// Flattens an ini file into key/value pairs, ignoring sections and ; comments. Lines split
        /// at the first '=', so values may hold '='; when sections repeat a key, the first
        /// occurrence wins.
        /// </summary>
        private static Dictionary<string, string> ReadIni(PaintDatabase703 database, string fileName)
        {
            return database.ReadWorkFile(fileName).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Where(line => line.Contains("=") && !line.StartsWith(";"))
                .Select(line => line.Split(new[] { '=' }, 2))
                .GroupBy(pair => pair[0]).ToDictionary(g => g.Key, g => g.First()[1]);
        }

        [Fact]
        public void BuildIniFilesWritesTheEngineInputFolderForATargetColour()
        {
            using (var database = new PaintDatabase703(redInStock: false))
            {
                Directory.CreateDirectory(database.WorkFolder);
                // A stale formula.ini planted before the build; the last assert expects
                // BuildIniFiles to remove it.
                File.WriteAllText(Path.Combine(database.WorkFolder, "formula.ini"), "[Info]");
                var target = PaintDatabase703.Mix(2, 1);

                // Arguments in order: colorant file A.XC, can 1, base selection 0, illuminant 0,
                // shot size 48, and base 1 as an extra disabled base.
                CreateEngine().BuildIniFiles(database.Path, database.WorkFolder, PaintDatabase703.ColorantFile, Gallon.Number, 0, 0, 48, target, new List<int> { 1 });

                var choices = ReadIni(database, "Choices.ini");
                Assert.Equal("A.XC", choices["File name"]);
                Assert.Equal("0", choices["Base selection"]);
                // base 2 is n/a for gallons in BASE_TBL.DAT, base 1 is disabled by the caller
                Assert.Equal("2,1", choices["Disabled bases"]);
                Assert.Equal("1", choices["Can name code"]);
                Assert.Equal("R", choices["Pigment #1"]);
                var config = ReadIni(database, "Config.ini");
                Assert.Equal("48", config["Shot size"]);
                Assert.Equal("8", config["Max formulas"]);
                var refl = ReadIni(database, "refl.ini");
                // Expects sixteen keys, 400 to 700 in steps of 20, in that order; the last key,
                // 400 + 20 × 15 = 700, holds target[15].
                Assert.Equal(Enumerable.Range(0, 16).Select(i => (400 + 20 * i).ToString()), refl.Keys);
                Assert.Equal(target[15].ToString(), refl["700"]);
                // The work copy A.XC must hold exactly the text of the database's A.XCC.
                Assert.Equal(File.ReadAllText(Path.Combine(database.Path, "A.XCC")), database.ReadWorkFile("A.XC"));
                Assert.Contains("1=128", database.ReadWorkFile("CANSIZES.INI"));
                Assert.Contains("[Fluorescent]", database.ReadWorkFile("Trist.ini"));
                Assert.Contains("[Daylight]", database.ReadWorkFile("Cgtrist.ini"));
                Assert.Contains("Maximum pigments=3", database.ReadWorkFile("Form.ini"));
                Assert.False(File.Exists(Path.Combine(database.WorkFolder, "formula.ini")));
            }
        }

        /// <summary>
        /// Each row breaks one input: 15 reflectances instead of 16, an empty colorant file name,
        /// or a colorant file name with no file behind it. The message need only contain the
        /// fragment.
        /// </summary>
        [Theory]
        [InlineData(15, "A.XC", "requires exactly 16 reflectances")]
        [InlineData(16, "", "Colorant File [] is unknown")]
        [InlineData(16, "Missing.XC", "error decompressing Colorant File")]
        public void BuildIniFilesRefusesWhatTheEngineCannotRead(int reflectanceCount, string colorantFile, string message)
        {
            using (var database = new PaintDatabase703())
            {
                var error = Record.Exception(() => CreateEngine().BuildIniFiles(database.Path, database.WorkFolder, colorantFile, Gallon.Number, 0, 0, 48,
                    new double[reflectanceCount], null));
                Assert.Contains(message, error.Message);
            }
        }

        [Fact]
        public void Formulator703FormulatesATargetIntoFormulasInTheDatabaseUnits()
        {
            using (var database = new PaintDatabase703())
            {
                // Traditional base selection and an empty available-bases list; the asserts expect
                // the result on Base 1.
                var formulator = new Formulator703(CreateEngine(), new WorkFolderSettings { FormulationDirectory = database.WorkFolder },
                    new PaintDatabaseDao703((IProductNameGenerator)null), new ColorCombinationsSorter(), new CanSizeIniFactory(), EBaseSelectionMethod.Traditional);
                var target = new ReflectanceSet(PaintDatabase703.Mix(2, 1.25), null, null, EGeometry.Geometry045);

                var results = formulator.Formulate(database.Database, target, new List<string> { "INT" }, "Interior", PaintDatabase703.ColorantFile, Gallon,
                    new BaseSelection(), new IlluminantSelection(), new List<IBase>());

                var best = results.First();
                Assert.True(best.MatchRating < 0.05, "match rating " + best.MatchRating);
                var can = best.FormulaCanResults.Single();
                Assert.Equal("Base 1", can.FormulaBase.Name);
                Assert.Equal(new[] { "B", "R" }, can.PigmentQuantityList.Select(p => p.PigmentName));
                // Amounts round to the mixed 2 and 1.25 ounces. MinorAmount is the part beyond
                // whole ounces, in shots: 2.0 leaves 0, and 1.25 leaves 0.25 × 48 = 12.
                Assert.Equal(new[] { 2.0, 1.25 }, can.PigmentQuantityList.Select(p => Math.Round(p.Amount, 3)));
                Assert.Equal(new[] { 0f, 12f }, can.PigmentQuantityList.Select(p => p.MinorAmount));
            }
        }

        /// <summary>Records the base each formulation asks for; no base can be formulated.</summary>
        private class BaseRecordingEngine : IForm32Engine
        {
            public readonly List<int> Bases = new List<int>();

            public IForm32Result Formulate(string databasePath, string formulationPath, string colorantFile, int canSelectionIndex, int baseSelectionIndex,
                int illuminantSelectionIndex, int effectiveShotSize, double[] reflectances)
            {
                // Records the requested base, then fails with code 2000, so every base attempt
                // fails and Formulate ends in FormulationException.
                Bases.Add(baseSelectionIndex);
                throw new FormulationException("no formula", 2000);
            }

            /// <summary>
            /// Every call except Formulate throws NotSupportedException, so the full-auto test
            /// fails if Formulator703 reaches for one of them.
            /// </summary>
            public IForm32Result Correct(string databasePath, string formulationPath, string colorantFile, int canSelectionIndex, int baseSelectionIndex,
                int illuminantSelectionIndex, int effectiveShotSize, double[] mistintReflectances, double[] targetReflectances) => throw new NotSupportedException();

            public IForm32Result CorrectFromFormula(string databasePath, string formulationPath, string colorantFile, int canSelectionIndex, int baseSelectionIndex,
                int illuminantSelectionIndex, int effectiveShotSize, double[] mistintReflectances, double[] targetReflectances, string[] pigmentNames,
                double[] pigmentAmounts) => throw new NotSupportedException();

            public void BuildIniFiles(string databasePath, string formulationPath, string colorantFile, int canSelectionIndex, int baseSelectionIndex,
                int illuminantSelectionIndex, int effectiveShotSize, double[] reflectances, List<int> extraDisabledBases) => throw new NotSupportedException();

            public IForm32Result FormulateOnly(string formulationPath) => throw new NotSupportedException();
        }

        [Fact]
        public void FullAutoBaseSelectFormulatesEachAvailableBaseByItsOwnNumber()
        {
            using (var database = new PaintDatabase703())
            {
                var engine = new BaseRecordingEngine();
                var formulator = new Formulator703(engine, new WorkFolderSettings { FormulationDirectory = database.WorkFolder },
                    new PaintDatabaseDao703((IProductNameGenerator)null), new ColorCombinationsSorter(), new CanSizeIniFactory(), EBaseSelectionMethod.Full);
                var target = new ReflectanceSet(PaintDatabase703.Mix(2, 1.25), null, null, EGeometry.Geometry045);

                // Base 2 sits first in the available list, yet the engine receives 2: the base's
                // own number, not its list position 0.
                Assert.Throws<FormulationException>(() => formulator.Formulate(database.Database, target, new List<string> { "INT" }, "Interior",
                    PaintDatabase703.ColorantFile, Gallon, new BaseSelection(), new IlluminantSelection(), new List<IBase> { new Base("Base 2", "Base 2", 2) }));

                Assert.Equal(new[] { 2 }, engine.Bases);
            }
        }

        /// <summary>
        /// Each row provokes one failure. The cases are a Form.ini limited to one pigment for a
        /// target the earlier test shows mixes B and R, prefill raised to 99.9 percent, red out of
        /// stock, a colour corrected against itself, and a colorant file cut down to one name line.
        /// </summary>
        [Theory]
        [InlineData("cannot generate", 2000, "FormulaCannotBeGenerated")]
        [InlineData("cannot fit", 2001, "FormulaCannotBeGeneratedCantFitInCan")]
        [InlineData("out of stock", 2002, "FormulaCannotBeGeneratedOutOfStock")]
        [InlineData("colours too close", 47, "ColorsTooCloseForCorrection")]
        [InlineData("unreadable colorant file", 1, "GenericFormulationFailed")]
        public void EngineFailureCodesBecomeTheFormulationMessages(string failure, int code, string messageKey)
        {
            using (var database = new PaintDatabase703(prefillPercent: failure == "cannot fit" ? 99.9 : 96, redInStock: failure != "out of stock"))
            {
                if (failure == "cannot generate") database.Write("Form.ini", "[Formulation]\nMaximum pigments=1\n");
                if (failure == "unreadable colorant file") database.Write("A.XCC", "[Pigment 1]\nName=B\n");
                var target = PaintDatabase703.Mix(2, 1);
                var engine = CreateEngine();

                var error = Record.Exception(() =>
                {
                    if (failure == "colours too close")
                        engine.Correct(database.Path, database.WorkFolder, PaintDatabase703.ColorantFile, Gallon.Number, 1, 0, 48, target, target);
                    else
                        engine.Formulate(database.Path, database.WorkFolder, PaintDatabase703.ColorantFile, Gallon.Number, 0, 0, 48, target);
                });

                var message = FormulationStrings.ResourceManager.GetString(messageKey);
                // Code 1 comes back as a plain exception whose message is the resource format
                // string filled with the code. The other codes come back as FormulationException
                // carrying the code and the unformatted resource text.
                if (code == 1)
                {
                    Assert.IsNotType<FormulationException>(error);
                    Assert.Equal(string.Format(message, code), error.Message);
                }
                else
                {
                    var formulationError = Assert.IsType<FormulationException>(error);
                    Assert.Equal(code, formulationError.ErrorCode);
                    Assert.Equal(message, formulationError.Message);
                }
            }
        }

        /// <summary>
        /// A correction result with two formulas. Formula 2 lacks Original Match Rating, and
        /// Pigment #2 of formula 1 lacks cf, so the parser's defaults show in the asserts.
        /// </summary>
        private const string ResultsIni = @"[Info]
Type=Correct from formula
XC file name=A.XC
Base name=Base 1
Base number=1
Base type=Clear
White top up=Off
Colored top up=On
Effective shot size=48
Primary illuminate=Fluorescent
Date=01/15/2020
Time=10:30:00
L=50
a=10
b=-5
Number of formulas=2
[Formula 1]
L=50.1
a=10.2
b=-5.1
Volume=128
Formula Category=0
Match Rating=3.2
Original Match Rating=2.5
Real DE1=.3
Real DE2=.4
Real DE3=.5
Number of pigments=2
Pigment #1 name=B
Pigment #1 ounces=1
Pigment #1 shots=12
Pigment #1 cf=1.5
Pigment #2 name=R
Pigment #2 ounces=0
Pigment #2 shots=3
[Formula 2]
L=49
a=9
b=-4
Volume=128
Formula Category=1
Match Rating=6
Real DE1=1
Real DE2=2
Real DE3=3
Number of pigments=0
";

        [Fact]
        public void ParseResultsReadsTheEngineResultsFile()
        {
            using (var database = new PaintDatabase703())
            {
                Directory.CreateDirectory(database.WorkFolder);
                File.WriteAllText(Path.Combine(database.WorkFolder, "results.ini"), ResultsIni);

                var result = new Form32ResultsParser().ParseResults(database.WorkFolder);

                // Correct from formula maps to Correction, and Off and On map to false and true.
                // Date and Time, read month first, become one DateTime.
                Assert.Equal(EFormulationType.Correction, result.Type);
                Assert.Equal(EFormulationBaseType.Clear, result.BaseType);
                Assert.False(result.WhiteTopOff);
                Assert.True(result.ColoredTopOff);
                Assert.Equal(EMelbezaIlluminant.Fluorescent, result.PrimaryIlluminant);
                Assert.Equal(new DateTime(2020, 1, 15, 10, 30, 0), result.DateTime);
                Assert.Equal(2, result.Formulas.Count);
                var first = result.Formulas[0];
                // Match Rating is divided by 4 on reading: 3.2 gives 0.8, and formula 2's 6 gives
                // 1.5. Original Match Rating stays 2.5, and .3 parses as 0.3.
                Assert.Equal(0.8, first.MatchRating);
                Assert.Equal(2.5, first.OriginalMatchRating);
                Assert.Equal(new[] { 0.3, 0.4, 0.5 }, new[] { first.RealDE1, first.RealDE2, first.RealDE3 });
                // Pigment #2 has no cf line and formula 2 has no Original Match Rating; both read
                // as -1.
                Assert.Equal(new[] { "B:1:12:1.5", "R:0:3:-1" }, first.PigmentQuantities.Select(p => $"{p.Name}:{p.Ounces}:{p.Shots}:{p.CorrectionFactor}"));
                Assert.Equal(1.5, result.Formulas[1].MatchRating);
                Assert.Equal(-1, result.Formulas[1].OriginalMatchRating);
            }
        }

        /// <summary>
        /// Each row swaps one line: an unknown Type, an empty Base type (treated as absent), an
        /// unknown illuminant, or formula 1's L renamed to X. Replace touches only [Formula 1]
        /// there, because the [Info] line is L=50, not L=50.1.
        /// </summary>
        [Theory]
        [InlineData("Type=Correct from formula", "Type=Colour match", "Unknown 'Type' argument value of 'Colour match'")]
        [InlineData("Base type=Clear", "Base type=", "No 'Base type' argument")]
        [InlineData("Primary illuminate=Fluorescent", "Primary illuminate=Sunset", "Unknown 'Primary illuminate' argument value of 'Sunset'")]
        [InlineData("L=50.1", "X=50.1", "No 'L' argument")]
        public void ParseResultsRefusesAnIncompleteResultsFile(string line, string replacement, string message)
        {
            using (var database = new PaintDatabase703())
            {
                Directory.CreateDirectory(database.WorkFolder);
                File.WriteAllText(Path.Combine(database.WorkFolder, "results.ini"), ResultsIni.Replace(line, replacement));

                var error = Record.Exception(() => new Form32ResultsParser().ParseResults(database.WorkFolder));

                // Every failure is wrapped as Invalid results.ini file, with the specific reason
                // in brackets.
                Assert.Equal($"Invalid results.ini file [{message}]", error.Message);
            }
        }
    }
}
