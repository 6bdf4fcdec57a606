/*
 * Builds a product-line database with its folder on the test SQL Server for formulation tests, and
 * removes both on Dispose. The constructor writes the folder's formula display file, then creates
 * the database with the writer's two scripts. It fills the tables with one product, base, can
 * size, colorant, colour and formula, and stores an IFS text whose reflectances come from Flat.
 * Tests reach the result through Database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Enterprise.Tests.GalsaRio;
using GalsaRio;
using GalsaRio.CustomerFiles;
using GalsaRio.MelbeZa;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.DatabaseUtils;

namespace Enterprise.Tests.Dalmelor.FormulaJobs
{
    /// <summary>
    /// A 903 paint line that supports formulation, on the SQL Server stand-in: the product Interior
    /// in Base A for gallons, and its IFS file (in the GMMathEngine stand-in's form: masstone
    /// reflectances) with the base, a flat 88 % white, and one colorant, Black, a flat 5 %. Dropped
    /// on Dispose.
    /// </summary>
    internal sealed class CorrectionPaintLine : IDisposable
    {
        public const string Name = "Correction Paint";

        public CorrectionPaintLine(string folder, string part)
        {
            // FormulaDisplay.xml marks Black as in stock for this paint line.
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "FormulaDisplay.xml"),
                "<FormulaDisplay><AvailablePigments><Pigment ID=\"Black\"><InStock>true</InStock></Pigment></AvailablePigments></FormulaDisplay>");
            Database = new Database(Name, folder, part, "1.0", EDatabaseType.ProductLineDatabase);
            // The create scripts and Dispose both derive the database name from the part number,
            // so they address the same database.
            var databaseName = DatabaseUtility.GetDatabaseNameFromPartNumber(Database.Part);
            var writerFactory = new MelbezaDatabaseWriterFactory();
            // The plain script runs before the version 2 script. Each is given the database name
            // and a paintline path inside the folder.
            foreach (var script in new[] { writerFactory.GetCreateMelbezaSqlDatabaseScript(), writerFactory.GetCreateSqlDatabaseVersion2Script() })
            {
                TestDatabases.Execute(SqlConnectionProvider.GetConnectionString(TestDatabases.Application), string.Format(script, databaseName, Path.Combine(folder, "paintline")));
            }
            // The IFS units match the DELIMITERS row inserted below: OUNCE=1 and SHOT=48
            // correspond to oz 1 and shot 48.
            var ifs = "[Info]\nszProductName=Interior\nnShotDisplayType=0\nOunceName=oz\nShotName=shot\nFractionName=half\nOUNCE=1\nSHOT=48\nFRACTION=2\n" +
                      "bFullCombinatorial=1\neOpacityControl=0\nfContrastRatio=0\nfFileGloss=5\nFilterwheel=1\nSortedResinIDs=1\nCAN1=Gallon\n" +
                      $"[Colorant]\nID=Base A\nIDNumber=1\nUniqueID=ba01\nReflectance={Flat(88)}\n[Ratio]\nCAN1=128,112,112,140,M\n" +
                      $"[Colorant]\nID=Black\nIDNumber=2\nUniqueID=bk01\nReflectance={Flat(5)}\n[NWSettings]\n";
            // Each 1 in BaseId, ColorId, NativeCanSizeId, ProductLineId and FormulaId is taken as
            // the id of the single row inserted earlier into that fresh table.
            TestDatabases.Execute(Database.GetSqlServerConnectionString(TestDatabases.Application),
                "INSERT INTO DELIMITERS (MajorTitle, MajorUnit, MinorTitle, MinorUnit, SubMinorUnit, SubSubMinorUnit, TerminationString) VALUES ('oz', 1, 'shot', 48, 0, 0, '')\n" +
                "INSERT INTO COLORANTS (ColorantName, R, G, B) VALUES ('Black', 0, 0, 0)\n" +
                $"INSERT INTO FORMULATIONINFOFILES (Filename, FileContents) VALUES ('interior.ifs', '{ifs}')\n" +
                "INSERT INTO BASES (BaseName, DisplayName, CalsetName) VALUES ('Base A', 'Base A', 'interior.ifs')\n" +
                "INSERT INTO PRODUCTLINES (Option1, ProductName, BaseId) VALUES ('Interior', 'Interior', 1)\n" +
                "INSERT INTO CANSIZES (CanName, ShortName, CanVolume, CanIndex) VALUES ('Gallon', 'GAL', 128, 0)\n" +
                // The can sizes and bases of a product are those its formulas allow.
                "INSERT INTO COLORS (ColorName, ColorNumber) VALUES ('White', 'W-1')\n" +
                "INSERT INTO FORMULAS (ColorId, NativeCanSizeId, ProductLineId) VALUES (1, 1, 1)\n" +
                "INSERT INTO ALLOWEDCANSIZES (FormulaId, CanSizeId) VALUES (1, 1)");
        }

        public IDatabase Database { get; }

        /// <summary>
        /// The database is dropped before the folder is deleted recursively, and IF EXISTS keeps
        /// the drop from failing when the database is absent.
        /// </summary>
        public void Dispose()
        {
            TestDatabases.Execute(SqlConnectionProvider.GetConnectionString(TestDatabases.Application),
                $"DROP DATABASE IF EXISTS [{DatabaseUtility.GetDatabaseNameFromPartNumber(Database.Part)}]");
            Directory.Delete(Database.Path, true);
        }

        /// <summary>
        /// Returns 31 equal values; for example, Flat(5) gives "5.0" 31 times, joined by commas.
        /// The invariant culture keeps the decimal point, because a decimal comma would split each
        /// value in two.
        /// </summary>
        private static string Flat(double percent) => string.Join(",", Enumerable.Repeat(percent.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture), 31));
    }
}
