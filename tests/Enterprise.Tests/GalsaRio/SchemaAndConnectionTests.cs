/*
 * Checks two things against the SQL server named in the settings. The first is how
 * SqlSchemaUpdater tells whether a formula book has SQL files and is at schema Version2. The
 * second is how SettingsHelper and SqlConnectionProvider turn the stored connection string and
 * credentials into a server instance, a login and per-database connection strings. The SqlServer
 * collection keeps these tests from running alongside the other tests that change the same static
 * settings. Each test gets its own temp folder, and Dispose deletes it along with any formula book
 * files made in it.
 */
using System;
using System.IO;
using GalsaRio;
using GalsaRio.MelbeZa;
using GalsaRio.ProductNames;
using SoldaTix;
using SoldaTix.ProductNames;
using Xunit;

namespace Enterprise.Tests.GalsaRio
{
    /// <summary>
    /// Which formula books need the schema update, and the connection strings the data code builds
    /// from the program's settings.
    /// </summary>
    [Collection("SqlServer")]
    public class SchemaAndConnectionTests : IDisposable
    {
        /// <summary>
        /// The Guid keeps each test's folder apart from those of other tests and earlier runs.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "galsario-schema-" + Guid.NewGuid().ToString("N"));

        public SchemaAndConnectionTests()
        {
            TestDatabases.UseServer();
        }

        public void Dispose()
        {
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        [Theory]
        [InlineData(EFormulaBookSchema.Version1, true, false)]
        [InlineData(EFormulaBookSchema.Version2, true, true)]
        [InlineData(EFormulaBookSchema.Raima, false, false)]
        public void SchemaUpdaterFindsWhichBooksAreAtSchema2(EFormulaBookSchema schema, bool sqlFilesExist, bool current)
        {
            // A fresh part number for each case gives each case its own SQL database, since the
            // database name is taken from the part.
            var part = "705-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // A Raima book is only described here, not created, so neither check finds SQL files
            // for it. The other two cases get real SQL databases at their schema.
            var database = schema == EFormulaBookSchema.Raima
                ? new Database("Book", _folder, part, "1.0", EDatabaseType.FormulaBook)
                : TestDatabases.CreateFormulaBook(_folder, "Book " + part, part, schema);
            // The updater is built for Version2, so only the Version2 book counts as current. A
            // Version1 book exists in SQL but is not current.
            var updater = new SqlSchemaUpdater(new FormulaBookProductNamesIOFactory(EFormulaBookSchema.Version2, EApplicationType.LDC), TestDatabases.CreateDaoFactory(EFormulaBookSchema.Version2),
                new ProductNameFactory(new ProductNameGenerator(EFormulaBookSchema.Version2, EApplicationType.LDC)));

            Assert.Equal((sqlFilesExist, current), (updater.DoesSqlDatabaseExist(database, EApplicationType.LDC), updater.IsSqlSchemaCurrent(database, EApplicationType.LDC)));
        }

        /// <summary>
        /// The second case has no credentials and only a machine name in Data Source. It expects
        /// the fallback to localhost\melbeza and the sa login.
        /// </summary>
        [Theory]
        [InlineData(@"Data Source=pc1\SHOP;", "User ID=clerk;Password=pw", @"pc1\SHOP", "clerk", "pw")]
        [InlineData(@"Data Source=pc1;", "", @"localhost\melbeza", "sa", "YOUR_PASSWORD")]
        public void SettingsGiveServerInstanceAndLogin(string connectionString, string credentials, string serverInstance, string user, string password)
        {
            // These are static settings that the other tests in the collection share. UseServer in
            // each constructor sets them again before the next test.
            SettingsHelper.ConnectionString = connectionString;
            SettingsHelper.ConnectionCredentials = credentials;

            Assert.Equal((serverInstance, user, password), (SettingsHelper.ConnectionServerInstanceName, SettingsHelper.ConnectionUserName, SettingsHelper.ConnectionPassword));
            // The per-database string is rebuilt from the server instance and the credentials,
            // with Initial Catalog set to the database and pooling on. The credentials text is
            // inserted as given, even when empty.
            Assert.Equal($"Data Source={serverInstance};Initial Catalog=Book;Persist Security Info=True;{credentials};Pooling=true",
                SqlConnectionProvider.GetConnectionStringForDatabase(EApplicationType.ColorDesignerPlus, "Book"));
        }

        [Fact]
        public void ConverterUsesItsOwnInstanceAndOtherTypesAreRefused()
        {
            // ColorDesignerPlus and MRDC each map to a fixed instance name. LDC connects to
            // localhost\MRDC whatever Data Source UseServer stored.
            Assert.Equal(("MELBEZA", "MRDC"), (SqlConnectionProvider.GetServerInstance(EApplicationType.ColorDesignerPlus), SqlConnectionProvider.GetServerInstance(EApplicationType.MRDC)));
            Assert.StartsWith(@"Data Source=localhost\MRDC;Initial Catalog=Book;", SqlConnectionProvider.GetConnectionStringForDatabase(EApplicationType.LDC, "Book"));
            // An enum value with no mapping is refused with ApplicationException instead of
            // falling back to a default instance.
            Assert.Throws<ApplicationException>(() => SqlConnectionProvider.GetConnectionString((EApplicationType)99));
        }
    }
}
