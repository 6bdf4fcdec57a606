using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ColorLibWrapper;
using ColorLibWrapper.ColorMath16;
using Enterprise.Tests.EvreRo;
using Enterprise.Tests.Shared;
using EvreRo.Dao;
using Enterprise.Tests.GalsaRio;
using GalsaRio;
using GalsaRio.MelbeZa;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Fandeck;
using SoldaTix.Linking;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using VALNEVIKDatabasePackager;
using Xunit;

namespace Enterprise.Tests.SqlUpdate
{
    /// <summary>
    /// Issue 22, job 3, its Raima side: SqlUpdate's sync (no arguments) takes the installed formula
    /// books from CD.DAT (UpdateDb.GetAllFormulaBookDatabases; /json takes the same list) and reads
    /// each through the Raima formula-book DAO, as DatabaseSyncItem does before it writes the SQL
    /// database. The book is made by an earlier run with the program's creator and installed in its
    /// folder under MTCHRITE. (The SQL side goes through SMO.)
    /// </summary>
    [Collection(MachineStateCollection.Name)]
    public class InstalledFormulaBooksTests : IDisposable
    {
        private readonly AuDeployablePart _book = new AuDeployablePart("705-" + Guid.NewGuid().ToString("N").Substring(0, 6), EDatabaseType.FormulaBook, "1.0", "Sync Book");
        private readonly string _cdDat = Path.Combine(new FileUtils().ColorDesignerDatabaseDirectory, "CD.DAT");
        private readonly byte[] _installed;

        public InstalledFormulaBooksTests()
        {
            _installed = File.Exists(_cdDat) ? File.ReadAllBytes(_cdDat) : null;
        }

        public void Dispose()
        {
            if (_installed == null) File.Delete(_cdDat);
            else File.WriteAllBytes(_cdDat, _installed);
            if (Directory.Exists(_book.GetInstallationPath())) Directory.Delete(_book.GetInstallationPath(), true);
        }

        [Fact]
        public void TheSyncReadsTheInstalledFormulaBooks()
        {
            FreshDomain.Run<object>(typeof(TestDatabases), nameof(TestDatabases.CreateRaimaFormulaBook), _book.GetInstallationPath(), _book.PartNumber, "Sync Book");
            new MrUpdate().BuildNewCdDatFile(new List<AuDeployablePart> { _book }, 0);
            // As SqlUpdate's Main makes it.
            IDaoFactory daoFactory = new DaoFactory(new FandeckColorFactory(new ColorLib(), new ColorMath(), default(EColorMath16Illuminant)),
                new Rounding(), EApplicationType.MRDC, EFormulaBookSchema.Schema2, new Cancelable(), null);

            var book = global::SqlUpdate.UpdateDb.GetAllFormulaBookDatabases(daoFactory).Single();
            var colors = daoFactory.CreateFormulaBookRaimaDao().GetColorsItemsFormulasForFormulaBook(book, out var formulas, out var total);

            Assert.Equal(("Sync Book", _book.PartNumber, _book.GetInstallationPath()), (book.Name, book.Part, book.Path));
            Assert.Equal(new[] { "Sky" }, colors.Select(c => c.Name));
            var formula = formulas.Values.Single().Single();
            Assert.Equal(1, total);
            Assert.Equal(("#INT$FLAT", "Base 1", "R", 24f), (formula.ProductLine, formula.BaseName, formula.PigmentQuantities.Single().PigmentName, formula.PigmentQuantities.Single().MinorAmount));
        }

        private class Rounding : IFormulaRoundingSettings
        {
            public bool FormulaRounding { get; set; }
        }
    }
}
