/*
 * Restores zipped legacy customer-file stores into a freshly recreated customer database through
 * ManageDatabases. The data access object and direct SQL then check which customers, formulas and
 * colorants arrived. Each restore test builds its zip in the temp folder from small XML builders,
 * one record per line, and deletes it afterwards. The backup theory saves a last-backup time,
 * activates the backup agents and checks that no backup has run yet. All tests share the SqlServer
 * collection, so xUnit runs them one at a time against the same server.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using CustomerFiles;
using Enterprise.Tests.GalsaRio;
using GalsaRio;
using GalsaRio.MelbeZa;
using SoldaTix.Utility;
using Xunit;

namespace Enterprise.Tests.CustomerFiles
{
    /// <summary>
    /// ManageDatabases on the SQL Server stand-in: a legacy customer-file store (a zip of the Raima
    /// store that the MRCustomerFiles stand-in reads) restored into the CUSTOMER database, and the
    /// rules of the automatic backup. The SMO paths (connection test, backup, restore of a SQL
    /// backup, repair, shrink, schema upgrade) are tested with the main program's housekeeping
    /// (006 CustomerFilesHousekeepingTests).
    /// </summary>
    [Collection("SqlServer")]
    public class ManageDatabasesTests
    {
        /// <summary>
        /// The major unit is 1, titled oz, and the minor unit is 48, titled shot, so each pigment
        /// amount is given as whole ounces plus shots.
        /// </summary>
        private const string Delimiters = "<Delimiters><Major><unit>1</unit><Title>oz</Title><prefix></prefix><suffix>Y</suffix></Major>" +
                                          "<Minor><unit>48</unit><Title>shot</Title><prefix></prefix><suffix></suffix></Minor>" +
                                          "<SubMinor><unit>none</unit><Title></Title><prefix></prefix><suffix></suffix></SubMinor>" +
                                          "<SubSubMinor><unit></unit><Title></Title><prefix></prefix><suffix></suffix></SubSubMinor>" +
                                          "<TerminationString>;</TerminationString></Delimiters>";

        /// <summary>
        /// Builds one legacy formula record under the given code. SavedTime is a VariantTime,
        /// counting days as OLE automation dates do, and the pigments go inside the default Gallon
        /// can.
        /// </summary>
        private static string Formula(string code, string savedTime, string colorName, string pigments) =>
            $"<FormulaInfo Code=\"{code}\"><SavedTime VariantTime=\"{savedTime}\"/><Formula><JobID>Kitchen</JobID><ColorID>{colorName}</ColorID><Notes>two coats</Notes>" +
            $"<CanSize default=\"TRUE\"><Name>Gallon</Name><Volume>128</Volume><Barcode>0123</Barcode><Base>Base 1</Base>{pigments}</CanSize></Formula>" +
            $"<DisplayData><ColorName>{colorName}</ColorName><ColorNumber>N-1</ColorNumber><Illuminant>Daylight</Illuminant><OnScreenColorRGB>#336699</OnScreenColorRGB>" +
            $"<Product ID=\"2\">Interior</Product>{Delimiters}</DisplayData></FormulaInfo>";

        /// <summary>
        /// MajorAmount and MinorAmount come back as the COLORANT table's MAJOR and MINOR columns,
        /// as the Colorants check shows.
        /// </summary>
        private static string Pigment(string id, int ounces, int shots) => $"<Pigment ID=\"{id}\"><MajorAmount>{ounces}</MajorAmount><MinorAmount>{shots}</MinorAmount></Pigment>";

        /// <summary>
        /// The index fills both the end of the phone number and RecordIndex.
        /// </summary>
        private static string Customer(string last, string first, string index) =>
            $"<Customer><LastName>{last}</LastName><FirstName>{first}</FirstName><PhoneNumber>555-01{index}</PhoneNumber><Contractor>0</Contractor><RecordIndex>{index}</RecordIndex></Customer>";

        /// <summary>The customer files database of these tests (the program's is CUSTOMER).</summary>
        private const string Catalog = "LegacyRestoreCustomers";

        [Fact]
        public void RestoresALegacyCustomerFileZipIntoTheCustomerDatabase()
        {
            // The test uses its own catalog and recreates the customer tables, so no rows survive
            // from an earlier run.
            TestDatabases.UseServer(Catalog);
            TestDatabases.Recreate(Catalog, TestDatabases.CustomerTables);
            // The same dao is handed to ManageDatabases, so the assertions read exactly what the
            // restore wrote.
            var dao = TestDatabases.CreateDaoFactory(EFormulaBookSchema.Version2).CreateCustomerFilesDao(null, null);
            // This customer is absent after the restore, as the asserted customer list shows, so a
            // restore replaces the existing contents rather than adding to them.
            dao.AddNewCustomer("Before", "Restore", "555-0000");
            var zip = Path.Combine(Path.GetTempPath(), "legacy_" + Guid.NewGuid().ToString("N") + ".zip");
            try
            {
                using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                {
                    Write(archive, "CUSTFILE.DBD", "legacy store");
                    // One record per line, starting with C for a customer or F for a formula, and
                    // formulas follow their customer. F-1 appears twice here, yet only one F-1 is
                    // restored.
                    Write(archive, "CUSTFILE.DAT", string.Join("\n",
                        "C " + Customer("Smith", "Ann", "1"),
                        "F " + Formula("F-1", "43831.5", "Sky", Pigment("B", 2, 12) + Pigment("R", 0, 3)),
                        "F " + Formula("F-1", "43831.5", "Sky", Pigment("B", 2, 12) + Pigment("R", 0, 3)),
                        "F " + Formula("F-2", "43832.25", "Sun", Pigment("Y", 1, 0)),
                        "C " + Customer("Jones", "Bob", "2"),
                        "F " + Formula("F-3", "43833", "Sea", Pigment("G", 0, 24))));
                }
                // Stays null unless the completion callback runs, so Assert.True fails if the
                // callback never ran.
                bool? completed = null;
                Exception error = null;
                var manageDatabases = new ManageDatabases("localhost", new FileUtils()) { CustomerFilesDao = dao };

                // The two callbacks record completion and any exception; the second argument is
                // left null.
                manageDatabases.RestoreDatabase(zip, null, ok => completed = ok, e => error = e);

                Assert.Null(error);
                Assert.True(completed);
                // Each legacy customer appears once and no other customer remains. The names are
                // sorted so the check does not depend on storage order.
                Assert.Equal(new[] { "Jones Bob", "Smith Ann" }, dao.GetAllCustomers().Select(c => c.LASTNAME + " " + c.FIRSTNAME).OrderBy(n => n));
                var formulas = dao.FindFormulaCodesLike("F-");
                // Four F records give three codes, because the repeated F-1 is stored once.
                Assert.Equal(new[] { "F-1", "F-2", "F-3" }, formulas.Select(f => f.FORMULACODE).OrderBy(c => c));
                var sky = formulas.Single(f => f.FORMULACODE == "F-1");
                // The .5 fraction of VariantTime 43831.5 is half a day, which gives the 12:00 of
                // the expected DATETIME.
                Assert.Equal(new DateTime(2020, 1, 1, 12, 0, 0), sky.DATETIME);
                // Each pigment becomes a row of ID, ounces and shots, so Pigment("B", 2, 12) reads
                // back as "B 2 12".
                Assert.Equal(new[] { "B 2 12", "R 0 3" }, Colorants(sky.FORMULAID));
            }
            finally
            {
                File.Delete(zip);
            }
        }

        /// <summary>
        /// A customer without formulas in the legacy store is restored, and so are the customers
        /// after it.
        /// </summary>
        [Fact]
        public void RestoresTheCustomersAfterACustomerWithoutFormulas()
        {
            TestDatabases.UseServer(Catalog);
            TestDatabases.Recreate(Catalog, TestDatabases.CustomerTables);
            var dao = TestDatabases.CreateDaoFactory(EFormulaBookSchema.Version2).CreateCustomerFilesDao(null, null);
            var zip = Path.Combine(Path.GetTempPath(), "legacy_" + Guid.NewGuid().ToString("N") + ".zip");
            try
            {
                using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                {
                    Write(archive, "CUSTFILE.DBD", "legacy store");
                    Write(archive, "CUSTFILE.DAT", string.Join("\n",
                        "C " + Customer("Smith", "Ann", "1"),
                        "C " + Customer("Jones", "Bob", "2"),
                        "F " + Formula("F-3", "43833", "Sea", Pigment("G", 0, 24))));
                }

                // Both callbacks are null, and the restore must still complete without throwing.
                new ManageDatabases("localhost", new FileUtils()) { CustomerFilesDao = dao }.RestoreDatabase(zip, null, null, null);

                // Smith has no formulas, yet both Smith and Jones (who comes after him) are
                // present, and F-3 is the only formula.
                Assert.Equal(new[] { "Jones Bob", "Smith Ann" }, dao.GetAllCustomers().Select(c => c.LASTNAME + " " + c.FIRSTNAME).OrderBy(n => n));
                Assert.Equal(new[] { "F-3" }, dao.FindFormulaCodesLike("F-").Select(f => f.FORMULACODE));
            }
            finally
            {
                File.Delete(zip);
            }
        }

        /// <summary>
        /// Reads the restored colorants of one formula straight from the test catalog. Rows are
        /// ordered by PIGMENTID so that the array comparison is stable.
        /// </summary>
        private static string[] Colorants(Guid formulaId)
        {
            using (var connection = new SqlConnection(SqlConnectionProvider.GetConnectionStringForDatabase(TestDatabases.Application, Catalog)))
            using (var command = new SqlCommand("SELECT PIGMENTID, MAJOR, MINOR FROM COLORANT WHERE FORMULAID = @id ORDER BY PIGMENTID", connection))
            {
                command.Parameters.AddWithValue("@id", formulaId);
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    var rows = new List<string>();
                    while (reader.Read()) rows.Add($"{reader[0]} {reader[1]} {reader[2]}");
                    return rows.ToArray();
                }
            }
        }

        /// <summary>
        /// Writes the text into a new zip entry as UTF-8 without a byte order mark, so the entry
        /// begins with its first record letter.
        /// </summary>
        private static void Write(ZipArchive archive, string name, string text)
        {
            using (var writer = new StreamWriter(archive.CreateEntry(name).Open(), new UTF8Encoding(false)))
            {
                writer.Write(text);
            }
        }

        /// <summary>
        /// A backup runs at once only when the last one is older than the interval in days (7 when
        /// the setting is not a number, at most 24 days, the longest a timer can wait); otherwise
        /// the timer waits and the last backup time stays.
        /// </summary>
        [Theory]
        [InlineData("3", 2)]
        [InlineData("not a number", 6)]
        [InlineData("30", 23)]
        public void AutomaticBackupWaitsForTheIntervalInDays(string interval, int daysSinceLastBackup)
        {
            // Each case lies inside its interval: 2 days against 3, 6 against the default 7 for a
            // non-number, and 23 against 30 capped at 24.
            var lastBackup = DateTime.Today.AddDays(-daysSinceLastBackup);
            var settings = new AutoBackupSettings { LastBackupTime = lastBackup };
            // Saved so that ActivateBackupAgents finds this last backup time.
            settings.Save();
            var backupFolder = Path.Combine(Path.GetTempPath(), "autobackup_" + Guid.NewGuid().ToString("N"));
            try
            {
                new ManageDatabases("localhost", new FileUtils()).ActivateBackupAgents(interval, backupFolder);

                // A fresh AutoBackupSettings reads the stored value, which shows that no backup
                // updated it.
                Assert.Equal(lastBackup, new AutoBackupSettings().LastBackupTime);
                // The backup folder is created even though no backup ran.
                Assert.True(Directory.Exists(backupFolder));
            }
            finally
            {
                // Runs even when an assertion fails, and the folder is deleted only if it exists.
                settings.Reset();
                if (Directory.Exists(backupFolder)) Directory.Delete(backupFolder, true);
            }
        }
    }
}
