/*
 * Runs the SqlUpdate program through SqlUpdateProgram, with /anyall: pointing at a folder holding
 * the legality list Any.All and /path: at a tree of part folders. Each test then checks the exit
 * code, crawler_log.csv, the detailed log text and what is left on SQL Server. The tests share the
 * SqlServer collection, so xUnit never runs them in parallel with each other or other tests of
 * that collection.
 */
using System.IO;
using System.IO.Compression;
using Enterprise.Tests.GalsaRio;
using GalsaRio;
using SoldaTix;
using Xunit;

namespace Enterprise.Tests.SqlUpdate
{
    /// <summary>
    /// SqlUpdate /anyall: /path: crawls a tree of part folders, one zipped formula book in each, and
    /// writes what it did with each into crawler_log.csv (details in its log, ColorDesignerPlusSQLUpdate.log).
    /// In the SqlServer collection: the crawl converts on the SQL Server stand-in (localhost\MRDC), in one
    /// work folder of the machine's ColorDesigner data folder.
    /// </summary>
    [Collection("SqlServer")]
    public class CrawlerTests
    {
        /// <summary>
        /// The content of name.dat: the part number on the first line, then 1.0 and a book name.
        /// </summary>
        private const string NameDat = "{0}\n1.0\nTest Book\n";

        [Fact]
        public void CrawlLogsEveryPartFolderItCannotConvert()
        {
            using (var program = new SqlUpdateProgram())
            {
                // The legality list holds CF705-0001 and CF703-0002. parts/a holds two zips, b a
                // part not in the list, c a zip without name.dat, and d a zip that already has
                // formulabook.mdf.
                program.WriteFile("legality/Any.All", "CF705-0001\nCF703-0002\nXX999-0001\n");
                program.WriteZip("parts/a/one.zip", "name.dat", string.Format(NameDat, "CF705-0001"));
                program.WriteZip("parts/a/two.zip", "name.dat", string.Format(NameDat, "CF705-0001"));
                program.WriteZip("parts/b/book.zip", "name.dat", string.Format(NameDat, "CF705-0009"));
                program.WriteZip("parts/c/book.zip", "readme.txt", "no name.dat");
                program.WriteZip("parts/d/book.zip", "name.dat", string.Format(NameDat, "CF703-0002"), "formulabook.mdf", "converted before");

                var exitCode = program.Run($"/anyall:{program.PathOf("legality")}", $"/path:{program.PathOf("parts")}");

                // Failed folders leave the exit code at 0. Parts that are not legal are logged by
                // part number and failures by zip path. parts/a, with its two zips, appears only
                // in the detailed log, not in the CSV.
                Assert.Equal(0, exitCode);
                Assert.Equal(new[]
                {
                    "Crawler started. More detailed information can be found in ColorDesignerPlusSQLUpdate.log",
                    "CF705-0009,NO,Not in Legality",
                    program.PathOf("parts/c/book.zip") + ",FAIL,Name.dat not found",
                    program.PathOf("parts/d/book.zip") + ",FAIL,Already proccessed"
                }, File.ReadAllLines(program.PathOf("crawler_log.csv")));
                Assert.Contains($"Error processing: {program.PathOf("parts/a")} message: Doesn't contain 1 zip file, invalid",
                    program.LogText);
            }
        }

        /// <summary>
        /// A legal part's zipped formula book (its Raima files) is converted to a schema 2 SQL database,
        /// which goes into the zip as formulabook.mdf; the crawl drops it from the server afterwards.
        /// </summary>
        [Fact]
        public void CrawlConvertsALegalPartIntoTheSqlDatabaseOfItsZip()
        {
            using (var program = new SqlUpdateProgram())
            {
                program.WriteFile("legality/Any.All", "CF705-0001\n");
                program.WriteZip("parts/a/book.zip", "name.dat", string.Format(NameDat, "CF705-0001"), "formdata.dat", "", "formbook.dbd", "");

                var exitCode = program.Run($"/anyall:{program.PathOf("legality")}", $"/path:{program.PathOf("parts")}");

                Assert.Equal(0, exitCode);
                Assert.Contains("CF705-0001,SUCCESS,", File.ReadAllLines(program.PathOf("crawler_log.csv")));
                var master = SqlConnectionProvider.GetConnectionString(EApplicationType.MRDC);
                // The server database, named after the part number without its dash, must be gone
                // once the crawl ends.
                Assert.Null(TestDatabases.Scalar(master, "SELECT name FROM sys.databases WHERE name = 'CF7050001'"));
                var mdf = program.PathOf("formulabook.mdf");
                // The mdf is taken out of the zip and attached as CrawledBook, so the part number
                // stored inside it can be read.
                using (var zip = ZipFile.OpenRead(program.PathOf("parts/a/book.zip")))
                {
                    zip.GetEntry("formulabook.mdf").ExtractToFile(mdf);
                }
                TestDatabases.Execute(master, $"CREATE DATABASE CrawledBook ON (FILENAME = N'{mdf}') FOR ATTACH");
                try
                {
                    Assert.Equal("CF705-0001", TestDatabases.Scalar(SqlConnectionProvider.GetConnectionStringForDatabase(EApplicationType.MRDC, "CrawledBook"),
                        "SELECT DatabasePartNumber FROM MELBEZADATABASE"));
                }
                finally
                {
                    // Dropping it in finally keeps a failed assertion from leaving CrawledBook
                    // attached on the server.
                    TestDatabases.Execute(master, "DROP DATABASE CrawledBook");
                }
            }
        }

        [Theory]
        [InlineData("missing", "AnyAll path dosn't exist")]
        [InlineData("empty", "AnyAll wasn't found at")]
        public void CrawlNeedsTheLegalityList(string legalityFolder, string message)
        {
            using (var program = new SqlUpdateProgram())
            {
                // Only empty is created; missing never is. Both runs fail before crawling, with
                // exit code 1, a message on the error output and no crawler_log.csv.
                Directory.CreateDirectory(program.PathOf("empty"));
                Directory.CreateDirectory(program.PathOf("parts"));

                var exitCode = program.Run($"/anyall:{program.PathOf(legalityFolder)}", $"/path:{program.PathOf("parts")}");

                Assert.Equal(1, exitCode);
                Assert.Contains(message, program.Error);
                Assert.False(File.Exists(program.PathOf("crawler_log.csv")));
            }
        }
    }
}
