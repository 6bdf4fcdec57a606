using System.IO;
using Enterprise.Tests.GalsaRio;
using GalsaRio;
using SoldaTix.DatabaseUtils;
using SoldaTix.Utility;
using Xunit;

namespace Enterprise.Tests.Dalmelor
{
    /// <summary>
    /// The main program's command-line jobs, which App hands to ApplicationLoader before any window:
    /// /restoredb=&lt;part&gt; and /update, on DalmelorFixture's server and install folder.
    /// </summary>
    [Collection(DalmelorCollection.Name)]
    public class CommandLineTests
    {
        private readonly DalmelorFixture _fixture;

        public CommandLineTests(DalmelorFixture fixture)
        {
            _fixture = fixture;
        }

        private static object Scalar(string database, string sql) =>
            TestDatabases.Scalar(SqlConnectionProvider.GetConnectionStringForDatabase(TestDatabases.Application, database), sql);

        /// <summary>
        /// /restoredb=CF705-0409 restores the formula book database CF7050409 from
        /// MTCHRITE-SQL-Backups\CF705-0409\formulabook.mdf.bak of the install folder into its language
        /// folder MTCHRITE\705\0409; without the backup file the restore fails and is only logged.
        /// </summary>
        [Fact]
        public void RestoreDbRestoresTheFormulaBookFromItsBackupInTheInstallFolder()
        {
            var part = new Arguments(new[] { "/restoredb=CF705-0409" })["restoredb"];
            var backupFolder = Path.Combine(_fixture.InstallFolder, "MTCHRITE-SQL-Backups", part);
            var bookFolder = Path.Combine(_fixture.InstallFolder, "MTCHRITE", "705", "0409");
            Directory.CreateDirectory(backupFolder);
            Directory.CreateDirectory(bookFolder);

            _fixture.Loader.RestoreSchema1FormulaBook(part);
            Assert.Null(Scalar("master", "SELECT name FROM sys.databases WHERE name = 'CF7050409'"));

            TestDatabases.Execute(SqlConnectionProvider.GetConnectionString(TestDatabases.Application),
                "CREATE DATABASE CF7050409; USE CF7050409; CREATE TABLE FORMULABOOK (NAME nvarchar(50)); INSERT INTO FORMULABOOK VALUES (N'Backed up'); " +
                $"BACKUP DATABASE CF7050409 TO DISK = N'{Path.Combine(backupFolder, "formulabook.mdf.bak")}'; UPDATE FORMULABOOK SET NAME = N'Changed'");
            try
            {
                _fixture.Loader.RestoreSchema1FormulaBook(part);

                Assert.Equal("Backed up", Scalar("CF7050409", "SELECT NAME FROM FORMULABOOK"));
                Assert.Equal(Path.Combine(bookFolder, "formulabook.mdf"),
                    Scalar("master", "SELECT physical_name FROM sys.master_files WHERE database_id = DB_ID('CF7050409')"));
            }
            finally
            {
                TestDatabases.Execute(SqlConnectionProvider.GetConnectionString(TestDatabases.Application), "DROP DATABASE CF7050409");
            }
        }

        /// <summary>
        /// /update syncs the installed formula books (those CD.DAT lists) with the server: a book
        /// without an SQL database, a Raima book made by an earlier run, is converted from its Raima
        /// files; a book whose files are there but detached is attached again; and a formula book
        /// database that no installed book has is dropped.
        /// </summary>
        [Fact]
        public void UpdateConvertsAndAttachesTheInstalledFormulaBooksAndDropsTheOthers()
        {
            var raimaBook = _fixture.InstallRaimaFormulaBook("Raima Book");
            var book = DatabaseUtility.GetDatabaseNameFromPartNumber(_fixture.FormulaBook.Part);
            var master = SqlConnectionProvider.GetConnectionString(TestDatabases.Application);
            TestDatabases.Execute(master, $"EXEC sp_detach_db N'{book}'; CREATE DATABASE CF7059999");
            try
            {
                _fixture.Loader.UpdateRaimaFormulaBooks();

                Assert.Equal("Sky", Scalar(DatabaseUtility.GetDatabaseNameFromPartNumber(raimaBook.PartNumber), "SELECT ColorName FROM COLORS"));
                Assert.Equal(DalmelorFixture.FormulaBookName, Scalar(book, "SELECT DatabaseName FROM MELBEZADATABASE"));
                Assert.Null(Scalar("master", "SELECT name FROM sys.databases WHERE name = 'CF7059999'"));
            }
            finally
            {
                _fixture.Uninstall(raimaBook);
            }
        }
    }
}
