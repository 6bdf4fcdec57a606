/*
 * Checks that SqlUpdate's /deleteall drops the databases named like part numbers and keeps any
 * other. Four databases are created on the MRDC server, the program is run once from its own
 * working folder, and afterwards exactly one of the four may remain.
 */
using Enterprise.Tests.GalsaRio;
using GalsaRio;
using SoldaTix;
using Xunit;

namespace Enterprise.Tests.SqlUpdate
{
    /// <summary>SqlUpdate /deleteall on the SQL Server stand-in (localhost\MRDC).</summary>
    [Collection("SqlServer")]
    public class DeleteAllTests
    {
        /// <summary>The databases of formula books, fandecks and paint lines go; the others stay.</summary>
        [Fact]
        public void DeleteAllDropsEveryPartNumberDatabase()
        {
            var master = SqlConnectionProvider.GetConnectionString(EApplicationType.MRDC);
            TestDatabases.Execute(master, "CREATE DATABASE CF7051234; CREATE DATABASE CF7061234; CREATE DATABASE CFH9031234; CREATE DATABASE StoreNotes");
            try
            {
                using (var program = new SqlUpdateProgram())
                {
                    // Exit code 0 is required before the databases are counted.
                    Assert.Equal(0, program.Run("/deleteall"));
                }

                // Of the four names only StoreNotes should still exist, so the count must be 1.
                Assert.Equal(1, TestDatabases.Scalar(master,
                    "SELECT COUNT(*) FROM sys.databases WHERE name IN ('CF7051234', 'CF7061234', 'CFH9031234', 'StoreNotes')"));
            }
            finally
            {
                // Only StoreNotes is dropped here, because the other three are expected to be gone
                // already.
                TestDatabases.Execute(master, "DROP DATABASE StoreNotes");
            }
        }
    }
}
