/*
 * Exercises the customer files DAO against a CUSTOMER database. The constructor recreates that
 * database before every test, because xUnit builds a new class instance per test, so counts always
 * start at zero. AddFormula builds one linked set of color, units, product, formula, can size,
 * colorant and reflectance rows and stores it through CreateColorRecord. It then writes two
 * available can sizes for the product through a table adapter, so can-size and barcode lookups
 * have rows to find. The tests cover searching, counting, updating and deleting by date or
 * customer, and what the DAO returns for ids that do not exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaRio.CustomerFiles;
using GalsaRio.MelbeZa;
using Xunit;

namespace Enterprise.Tests.GalsaRio
{
    using CustomerFiles = global::GalsaRio.CustomerFiles.CustomerFiles;

    /// <summary>
    /// Customer files on a CUSTOMER database of the SQL Server stand-in, through the DAO that
    /// DaoFactory makes for the program.
    /// </summary>
    [Collection("SqlServer")]
    public class CustomerFilesTests
    {
        /// <summary>
        /// Made from a schema Version2 DaoFactory with both arguments null; each test gets its own
        /// instance on a freshly recreated database.
        /// </summary>
        private readonly ICustomerFilesDao _dao;

        public CustomerFilesTests()
        {
            TestDatabases.UseServer("CUSTOMER");
            // Recreating the tables removes whatever earlier tests stored, which is why each test
            // can assert exact counts such as (1, 1).
            TestDatabases.Recreate("CUSTOMER", TestDatabases.CustomerTables);
            _dao = TestDatabases.CreateDaoFactory(EFormulaBookSchema.Version2).CreateCustomerFilesDao(null, null);
        }

        /// <summary>
        /// Stores a formula with its color, product, units, can sizes, colorants and reflectances
        /// the way a restored customer file is stored.
        /// </summary>
        private Guid AddFormula(Guid customerId, string formulaCode, DateTime saved)
        {
            // The rows are only created with New…Row and never added to their tables here;
            // CreateColorRecord receives each of them as a separate argument.
            var files = new CustomerFiles();
            var color = files.COLOR.NewCOLORRow();
            color.COLORID = Guid.NewGuid();
            // The customer id links the color to the customer, so the formula is found through
            // GetFormulasForCustomer and removed along with the customer.
            color.CUSTOMERID = customerId;
            color.R = 10;
            color.G = 20;
            // B is read back as the short 200 through CustomerFormulaView in the first test.
            color.B = 200;
            var units = files.UNITS.NewUNITSRow();
            units.UNITID = Guid.NewGuid();
            units.MAJORTITLE = "oz";
            units.MAJORUNIT = 1;
            units.MINORUNIT = 48;
            var product = files.PRODUCTINFO.NewPRODUCTINFORow();
            product.PRODUCTID = Guid.NewGuid();
            product.UNITID = units.UNITID;
            product.PRODLINE = "Interior";
            product.BASE = "Base A";
            var formula = files.FORMULA.NewFORMULARow();
            formula.FORMULAID = Guid.NewGuid();
            formula.COLORID = color.COLORID;
            formula.PRODUCTID = product.PRODUCTID;
            formula.FORMULACODE = formulaCode;
            formula.AUTOFORMULACODE = false;
            formula.BASEAMT = 128;
            // The saved date is what DeleteCustomerFormulasBeforeDate compares against: ten days
            // ago is deleted, now is kept.
            formula.DATETIME = saved;
            formula.COLORNAME = "Ocean Blue";
            formula.COLORNUMBER = "OB-1";
            formula.DEFAULTCAN = "Gallon";
            var can = files.CANSIZE.NewCANSIZERow();
            can.PRODUCTID = product.PRODUCTID;
            can.CANSIZE = "Gallon";
            can.BASEAMT = 128;
            var colorant = files.COLORANT.NewCOLORANTRow();
            colorant.FORMULAID = formula.FORMULAID;
            colorant.PIGMENTID = "KX";
            colorant.MAJOR = 2;
            colorant.MINOR = 12;
            colorant.SUBMINOR = 0;
            colorant.SUBSUBMINOR = 0;
            var reflectance = files.REFLECTANCES.NewREFLECTANCESRow();
            reflectance.ColorID = color.COLORID;
            reflectance.Wavelength = "R400";
            reflectance.Value = 0.25;
            reflectance.Type = (short)CustomerFiles.ReflectanceType.Reflectance;
            // Asserting the result stops the test at this point if the record could not be stored.
            Assert.True(_dao.CreateColorRecord(files, color, formula, new[] { can }, product, units, new[] { colorant }, new List<CustomerFiles.REFLECTANCESRow> { reflectance }));

            // A second data set holds only the available can sizes; they go through the adapter
            // rather than CreateColorRecord.
            var availableCans = new CustomerFiles();
            // Quart (32) comes before Gallon (128); GetCansizesForFormula returns them in that
            // order, and a lookup for volume 128 gives the Gallon barcode.
            foreach (var (name, volume, barcode) in new[] { ("Quart", 32.0, "0123400032"), ("Gallon", 128.0, "0123400128") })
            {
                var row = availableCans.AVAILABLECANSIZES.NewAVAILABLECANSIZESRow();
                row.AVAILABLECANSIZEID = Guid.NewGuid();
                row.PRODUCTID = product.PRODUCTID;
                row.CANSIZE = name;
                row.BASEAMT = volume;
                row.BARCODE = barcode;
                availableCans.AVAILABLECANSIZES.AddAVAILABLECANSIZESRow(row);
            }
            using (var adapter = new global::GalsaRio.CustomerFiles.CustomerFilesTableAdapters.AVAILABLECANSIZESTableAdapter())
            {
                // Update inserts the rows added to AVAILABLECANSIZES above.
                adapter.Update(availableCans);
            }
            return formula.FORMULAID;
        }

        [Fact]
        public void CustomerWithAFormulaIsFoundUpdatedCountedAndDeletedByDate()
        {
            var customerId = _dao.AddNewCustomer("Smith", "Anna", "555-0101").CUSTOMERID;
            // Saved ten days back, so the delete before yesterday at the end of the test removes
            // it.
            var formulaId = AddFormula(customerId, "AB12", DateTime.Now.AddDays(-10));

            Assert.Equal((1, 1), (_dao.GetCustomerCount(), _dao.GetFormulaCount()));
            // The third search argument takes a pattern in which % matches the rest of the text;
            // all other filters are null.
            Assert.Equal(customerId, _dao.GetCustomers(null, null, "Smi%", null, null, null, null, null, null, null, null).Single().CUSTOMERID);
            // The fourth search argument is the phone number; GetCustomerName gives first name, a
            // space, then last name.
            Assert.Equal("Anna Smith", _dao.GetCustomerName(_dao.GetCustomers(null, null, null, "555-0101", null, null, null, null, null, null, null).Single().CUSTOMERID));
            // "AB" finds the code "AB12", so the lookup matches codes that start with the given
            // text.
            var found = _dao.GetAllFormulasWithFormulaCode("AB").Single();
            Assert.Equal((formulaId, customerId), (found.FormulaID, found.CustomerID));
            Assert.Equal("AB12", _dao.FindFormulaCodesLike("AB").Single().FORMULACODE);

            var customerFiles = new CustomerFiles();
            _dao.GetFormulasForCustomer(customerId, customerFiles);
            var formula = customerFiles.CustomerFormulaView.Single();
            Assert.Equal(("Ocean Blue", "Interior", "Gallon", (short)200), (formula.COLORNAME, formula.PRODLINE, formula.CANSIZE, formula.B));
            Assert.Equal(new[] { "Quart", "Gallon" }, _dao.GetCansizesForFormula(formulaId).Select(c => c.Name));
            // 128f matches the Gallon row's volume, so its barcode is returned.
            Assert.Equal("0123400128", _dao.GetBarcodeForFormula(formulaId, 128f));

            formula.JOBDESC = "Kitchen";
            // UpdateFormulas writes back the job description changed on the view row.
            _dao.UpdateFormulas(formula);
            Assert.Equal("Kitchen", _dao.GetJobDescription(formulaId));

            _dao.DeleteCustomerFormulasBeforeDate(DateTime.Now.AddDays(-1));
            // Deleting the old formula leaves its customer with none, so this second call brings
            // both counts to zero.
            _dao.DeleteCustomersWithoutFormulas();
            Assert.Equal((0, 0), (_dao.GetCustomerCount(), _dao.GetFormulaCount()));
        }

        [Fact]
        public void NewFormulasAreKeptByDeleteBeforeDateAndGoWithTheirCustomer()
        {
            var customerId = _dao.AddNewCustomer("Jones", "Bo", "555-0202").CUSTOMERID;
            AddFormula(customerId, "N1", DateTime.Now);

            // A formula saved now is newer than the cut-off, so one formula remains.
            _dao.DeleteCustomerFormulasBeforeDate(DateTime.Now.AddDays(-1));
            Assert.Equal(1, _dao.GetFormulaCount());

            // Deleting the customer also removes its formula, so both counts drop to zero.
            _dao.DeleteCustomer(customerId);
            Assert.Equal((0, 0), (_dao.GetCustomerCount(), _dao.GetFormulaCount()));
        }

        [Fact]
        public void SameNameTwiceGivesTwoCustomers()
        {
            var first = _dao.AddNewCustomer("Smith", "Anna", "555-0101").CUSTOMERID;
            // Nothing makes name and phone unique, so an identical second call gives a new
            // customer id.
            var second = _dao.AddNewCustomer("Smith", "Anna", "555-0101").CUSTOMERID;

            Assert.NotEqual(first, second);
            Assert.Equal(2, _dao.GetAllCustomers().Count);
        }

        [Fact]
        public void MissingFormulaHasNoTextsNoBarcodeAndCannotBeDeleted()
        {
            var missing = Guid.NewGuid();

            // Lookups for an unknown formula return empty strings, not null; the barcode lookup
            // does the same.
            Assert.Equal(new[] { "", "", "", "", "" }, new[] { _dao.GetFormulaCode(missing), _dao.GetJobDescription(missing), _dao.GetFormulaNotes(missing), _dao.GetColorDescription(missing), _dao.GetBarcodeForFormula(missing, 128f) });
            Assert.Null(_dao.GetCustomerForCustomerID(Guid.Empty));
            // ThrowsAny accepts InvalidOperationException or any type derived from it.
            Assert.ThrowsAny<InvalidOperationException>(() => _dao.DeleteFormula(missing));
        }

        [Fact]
        public void EmptySearchesFindAllCustomersButNoFormulaWithoutCode()
        {
            AddFormula(_dao.AddNewCustomer("Lee", "Kim", "555-0303").CUSTOMERID, "", DateTime.Now);

            // With every filter null the search matches all customers, here the single one.
            Assert.Single(_dao.GetCustomers(null, null, null, null, null, null, null, null, null, null, null));
            // An empty code finds nothing, even though the stored formula has an empty code.
            Assert.Empty(_dao.GetAllFormulasWithFormulaCode(""));
        }
    }
}
