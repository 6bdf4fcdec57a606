/*
 * Checks which formulation engine FormulatorFactory returns for each database type and part
 * number, that it reuses the 703 engine until the base selection method changes, and that the 903
 * engine formulates and corrects against a paint line created on SQL Server. CreateFactory builds
 * a new DaoFactory and FormulatorFactory for each test. The 903 tests first call CreatePaintLine,
 * which writes FormulaDisplay.xml, recreates the SQL database and stores an IFS file whose
 * colorant reflectances come from the same arrays that Mix blends, so Mix(3, 2) can be matched
 * exactly. Each 903 test deletes its temp folder in finally. The "SqlServer" collection keeps
 * these tests from running in parallel with the other classes in that collection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using ColorLibWrapper;
using ColorLibWrapper.ColorMath16;
using ColorLibWrapper.ColorSpace;
using Formulation;
using Formulation.FensaRel;
using Formulation.Formulation703;
using GalsaRio;
using GalsaRio.MelbeZa;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.DatabaseUtils;
using SoldaTix.Fandeck;
using SoldaTix.Formulation;
using SoldaTix.Paint;
using SoldaTix.Utility;
using Xunit;
using EvreRo.Formulation;
using OldFormulator = EvreRo.Formulation.Formulator;
using EvreRoStrings = EvreRo.Properties.Strings;

namespace Enterprise.Tests.Formulation
{
    /// <summary>
    /// FormulatorFactory as the program builds it (on DaoFactory): the engine each kind of paint
    /// database gets, and the 903 engine (the GMMathEngine stand-in) on a paint line of the SQL
    /// Server stand-in whose IFS file holds the colorants.
    /// </summary>
    [Collection("SqlServer")]
    public class FormulatorFactoryTests
    {
        /// <summary>
        /// Passed to DaoFactory and used to choose the server connection strings in
        /// CreatePaintLine.
        /// </summary>
        private const EApplicationType Application = EApplicationType.ColorDesignerPlus;
        /// <summary>
        /// Fixed part number: DatabaseUtility derives the SQL database name from it, so every run
        /// drops and recreates the same database.
        /// </summary>
        private const string Part = "CF903-4711";

        /// <summary>
        /// Minimal IFormulaRoundingSettings for DaoFactory; FormulaRounding keeps its default of
        /// false.
        /// </summary>
        private class Rounding : IFormulaRoundingSettings
        {
            public bool FormulaRounding { get; set; }
        }

        /// <summary>
        /// Each call builds a new DaoFactory and factory, so no engine cache is shared between
        /// tests; settings903 is the only argument that varies.
        /// </summary>
        private static FormulatorFactory CreateFactory(IGMFormulationSettings settings903)
        {
            var daoFactory = new DaoFactory(new FandeckColorFactory(new ColorLib(), new ColorMath(), default(EColorMath16Illuminant)), new Rounding(),
                Application, EFormulaBookSchema.Version2, new Cancelable(), null);
            // The same Form32 instance goes to both Form32Engine and Form32Factory, so they share
            // it.
            var form32 = new Form32();
            return new FormulatorFactory(daoFactory, settings903, new global::Formulation.Formulation703.FormulationSettings(new FileUtils()),
                new Form32Engine(form32, new Form32Factory(form32), new Form32ResultsParser()));
        }

        /// <summary>
        /// The part number prefix and the database type together pick the engine: the 903 type
        /// expects Formulator903, ColorMatchingDB with a CF703 or CFH703 part expects
        /// Formulator703, and a CF803 part expects the older EvreRo Formulator.
        /// </summary>
        [Theory]
        [InlineData("CF903-0001", EDatabaseType.DATABASE_TYPE_903, typeof(Formulator903))]
        [InlineData("CF703-0001", EDatabaseType.ColorMatchingDB, typeof(Formulator703))]
        [InlineData("CFH703-0002", EDatabaseType.ColorMatchingDB, typeof(Formulator703))]
        [InlineData("CF803-0001", EDatabaseType.ColorMatchingDB, typeof(OldFormulator))]
        public void EachKindOfPaintDatabaseGetsItsEngine(string part, EDatabaseType type, Type formulatorType)
        {
            var factory = CreateFactory(new global::Formulation.FormulationSettings());

            // The folder path does not exist, so the test expects the choice to be made from the
            // part number and type.
            var formulator = factory.GetFormulatorForDatabase(new Database("Paint", "/nowhere", part, "1.0", type));

            Assert.IsType(formulatorType, formulator);
        }

        [Fact]
        public void The703EngineIsRebuiltOnlyWhenTheBaseSelectionMethodChanges()
        {
            // Starts with Traditional so that the later switch to Full counts as a change of base
            // selection method.
            var settings = new global::Formulation.FormulationSettings { BaseSelectionMethod = EBaseSelectionMethod.Traditional };
            var factory = CreateFactory(settings);
            var database = new Database("Paint", "/nowhere", "CF703-0001", "1.0", EDatabaseType.ColorMatchingDB);
            var first = factory.GetFormulatorForDatabase(database);

            // Asking twice without a settings change must return the same cached instance.
            Assert.Same(first, factory.GetFormulatorForDatabase(database));
            factory.UpdateFormulationSettings(new global::Formulation.FormulationSettings { BaseSelectionMethod = EBaseSelectionMethod.Full });
            // After the change, the test expects a new engine instance rather than the cached one.
            Assert.NotSame(first, factory.GetFormulatorForDatabase(database));
        }

        /// <summary>
        /// Converts percent reflectance to K/S as (1 − R)² / 2R, with R as a fraction: 88% gives
        /// 0.0144 / 1.76 ≈ 0.00818. A value of 0% would divide by zero, and none of the arrays
        /// below holds one.
        /// </summary>
        private static double KubelkaMunk(double percent) => (1 - percent / 100) * (1 - percent / 100) / (2 * percent / 100);

        /// <summary>
        /// Inverse of KubelkaMunk: R = 1 + K/S − √((K/S)² + 2·K/S), scaled to percent. For example,
        /// 0.00818 gives ≈ 88.0 again.
        /// </summary>
        private static double Reflectance(double ks) => 100 * (1 + ks - Math.Sqrt(ks * ks + 2 * ks));

        /// <summary>
        /// 31 points per curve: White is flat at 88%, Blue is 40% on the first 12 points and 5%
        /// after, and Yellow is 5% on the first 10 points and 80% after.
        /// </summary>
        private static readonly double[] White = Enumerable.Repeat(88.0, 31).ToArray();
        private static readonly double[] Blue = Enumerable.Range(0, 31).Select(i => i < 12 ? 40.0 : 5.0).ToArray();
        private static readonly double[] Yellow = Enumerable.Range(0, 31).Select(i => i < 10 ? 5.0 : 80.0).ToArray();

        /// <summary>112 oz of base with the ounces of blue and yellow, mixed by Kubelka-Munk.</summary>
        private static ReflectanceSet Mix(double blueOunces, double yellowOunces)
        {
            // K/S is averaged by volume over the base and colorants. For Mix(3, 2) at point 0:
            // (112·0.00818 + 3·0.45 + 2·9.025) / 117 ≈ 0.174, which Reflectance turns into ≈
            // 55.9%.
            var total = 112 + blueOunces + yellowOunces;
            return new ReflectanceSet(Enumerable.Range(0, 31).Select(i =>
                Reflectance((112 * KubelkaMunk(White[i]) + blueOunces * KubelkaMunk(Blue[i]) + yellowOunces * KubelkaMunk(Yellow[i])) / total)).ToArray(),
                null, null, EGeometry.Geometry045);
        }

        /// <summary>
        /// Formats with three decimals in the invariant culture, so a culture whose decimal mark is
        /// a comma cannot break the comma-separated list.
        /// </summary>
        private static string List(IEnumerable<double> values) => string.Join(",", values.Select(v => v.ToString("0.000", CultureInfo.InvariantCulture)));

        /// <summary>
        /// The paint line database: delimiters, colorants and its IFS file (in the engine
        /// stand-in's form: each colorant's masstone reflectances).
        /// </summary>
        private static IDatabase CreatePaintLine(string folder, bool yellowInStock = true)
        {
            // The colorant sections take their Reflectance lists from White, Blue and Yellow, the
            // same arrays Mix blends, so a mix made by Mix can be matched exactly by these
            // colorants.
            var ifs = "[Info]\nszProductName=Interior Flat\nnShotDisplayType=0\nOunceName=oz\nShotName=shot\nFractionName=half\n" +
                      "OUNCE=1\nSHOT=48\nFRACTION=2\nbFullCombinatorial=1\neOpacityControl=0\nfContrastRatio=0\nfFileGloss=5\nFilterwheel=1\nSortedResinIDs=1\n" +
                      "CAN1=Quart\nCAN2=Gallon\n" +
                      $"[Colorant]\nID=Base A\nIDNumber=1\nUniqueID=ba01\nReflectance={List(White)}\n[Ratio]\nCAN1=32,28,28,40,M\nCAN2=128,112,112,140,M\n" +
                      $"[Colorant]\nID=Blue\nIDNumber=3\nUniqueID=bl01\nReflectance={List(Blue)}\n[NWSettings]\n" +
                      $"[Colorant]\nID=Yellow\nIDNumber=4\nUniqueID=ye01\nReflectance={List(Yellow)}\n[NWSettings]\n";
            // FormulaDisplay.xml goes into the folder the returned Database points at; with
            // yellowInStock false, Yellow is marked out of stock for the correction test.
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "FormulaDisplay.xml"), "<FormulaDisplay><AvailablePigments>" +
                "<Pigment ID=\"Blue\"><InStock>true</InStock></Pigment><Pigment ID=\"Yellow\"><InStock>" + (yellowInStock ? "true" : "false") + "</InStock></Pigment></AvailablePigments></FormulaDisplay>");
            var databaseName = DatabaseUtility.GetDatabaseNameFromPartNumber(Part);
            var master = SqlConnectionProvider.GetConnectionString(Application);
            var writerFactory = new MelbezaDatabaseWriterFactory();
            // Drops any database left over from an earlier run, because the name derived from Part
            // is fixed.
            Execute(master, $"IF EXISTS (SELECT name FROM sys.databases WHERE name = N'{databaseName}') DROP DATABASE [{databaseName}]");
            // Runs the two creation scripts in order, each formatted with the database name as {0}
            // and a path inside the temp folder as {1}.
            foreach (var script in new[] { writerFactory.GetCreateMelbezaSqlDatabaseScript(), writerFactory.GetCreateSqlDatabaseVersion2Script() })
            {
                Execute(master, string.Format(script, databaseName, Path.Combine(folder, "paintline")));
            }
            // Adds the oz/shot delimiters (48 shots), the two colorants and the IFS text under the
            // name flat.ifs, which Formulate and Correct are later given. The text goes in as the
            // @ifs parameter, so its contents need no SQL quoting.
            Execute(SqlConnectionProvider.GetConnectionStringForDatabase(Application, databaseName),
                "INSERT INTO DELIMITERS (MajorTitle, MajorUnit, MinorTitle, MinorUnit, SubMinorUnit, SubSubMinorUnit, TerminationString) VALUES ('oz', 1, 'shot', 48, 0, 0, '')\n" +
                "INSERT INTO COLORANTS (ColorantName, R, G, B) VALUES ('Blue', 0, 0, 255)\nINSERT INTO COLORANTS (ColorantName, R, G, B) VALUES ('Yellow', 255, 255, 0)\n" +
                "INSERT INTO FORMULATIONINFOFILES (Filename, FileContents) VALUES ('flat.ifs', @ifs)", ifs);
            // The 903 type and this folder make the factory return Formulator903 for this paint
            // line.
            return new Database("Paint Line", folder, Part, "1.0", EDatabaseType.DATABASE_TYPE_903);
        }

        private static void Execute(string connectionString, string sql, string ifs = null)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                if (ifs != null) command.Parameters.AddWithValue("@ifs", ifs);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        [Fact]
        public void The903EngineFormulatesAndCorrectsFromThePaintLinesColorants()
        {
            Enterprise.Tests.GalsaRio.TestDatabases.UseServer();
            // A GUID in the folder name keeps runs from sharing files; finally removes the folder
            // even when an assertion fails.
            var folder = Path.Combine(Path.GetTempPath(), "formulation903_" + Guid.NewGuid().ToString("N"));
            try
            {
                var paintLine = CreatePaintLine(folder);
                var formulator = CreateFactory(new global::Formulation.FormulationSettings()).GetFormulatorForDatabase(paintLine);
                var gallon = new CanSize("Gallon", "Gallon", 128, 1);
                var baseA = new BaseSelection(new Base("Base A", "Base A", 1));

                // The target is Mix(3, 2), made with the same model as the IFS data, so the
                // expected result is exactly 3 oz Blue and 2 oz Yellow with dE below 0.1.
                var formula = formulator.Formulate(paintLine, Mix(3, 2), new List<string>(), "Interior", "flat.ifs", gallon, baseA, new IlluminantSelection(), new List<IBase>()).First();
                // The first sample has 0.1 oz less yellow than the second, so the only correction
                // colorant expected is Yellow.
                var correction = formulator.Correct(paintLine, Mix(3, 1.9), Mix(3, 2), new List<string>(), "Interior", "flat.ifs", gallon, baseA, new IlluminantSelection()).First();
                // Identical samples must throw FormulationException; Record.Exception captures it
                // so the message can be checked below.
                var tooClose = Assert.IsType<FormulationException>(Record.Exception(() =>
                    formulator.Correct(paintLine, Mix(3, 2), Mix(3, 2), new List<string>(), "Interior", "flat.ifs", gallon, baseA, new IlluminantSelection())));

                Assert.True(formula.MatchRating < 0.1, "dE " + formula.MatchRating);
                // Amounts print as whole numbers, so the match must be exact, not rounded up to
                // it.
                Assert.Equal(new[] { "Blue=3", "Yellow=2" }, formula.FormulaCanResults.Single().PigmentQuantityList.Select(p => $"{p.PigmentName}={p.Amount}"));
                Assert.Equal(new[] { "Yellow" }, correction.FormulaCanResults.Single().PigmentQuantityList.Select(p => p.PigmentName));
                Assert.Equal(EvreRoStrings.CorrectionFailedColorsTooClose, tooClose.Message);
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void The903EngineCorrectsWithoutAnOutOfStockColorant()
        {
            Enterprise.Tests.GalsaRio.TestDatabases.UseServer();
            var folder = Path.Combine(Path.GetTempPath(), "formulation903_" + Guid.NewGuid().ToString("N"));
            try
            {
                // Yellow is out of stock, so a correction may use only Blue.
                var paintLine = CreatePaintLine(folder, yellowInStock: false);
                var formulator = CreateFactory(new global::Formulation.FormulationSettings()).GetFormulatorForDatabase(paintLine);
                var gallon = new CanSize("Gallon", "Gallon", 128, 1);
                var baseA = new BaseSelection(new Base("Base A", "Base A", 1));

                // The first sample is short 0.1 oz of both colorants; with Yellow unavailable,
                // exactly one correction made of Blue alone is expected.
                var corrections = formulator.Correct(paintLine, Mix(2.9, 1.9), Mix(3, 2), new List<string>(), "Interior", "flat.ifs", gallon, baseA, new IlluminantSelection());

                Assert.Equal(new[] { "Blue" }, corrections.Select(c => string.Join("+", c.FormulaCanResults.Single().PigmentQuantityList.Select(p => p.PigmentName))));
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
