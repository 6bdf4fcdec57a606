/*
 * Backs the save-to-customer-file flow: prefix search over existing customers, creation of a new
 * customer, and storage of the formula handed over by SetFormula under a chosen customer.
 * SetFormula must be called before StoreFormulaToCustomer, which reads Formula and
 * AvailableCanSizes. When the formula's paint-line database, part number and version are all
 * known, that database's colorants are added to the store before the formula. CloseSaveFormulaView
 * raises CloseSaveFormula for whoever subscribed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldaTix;
using Dalmelor.CustomerFiles;
using GalsaRio.CustomerFiles;
using SoldaTix.Utility;

namespace Dalmelor.Expert.ManualEntry.Save
{
    public class SaveFormulaToCustomerFileModel : ISaveFormulaToCustomerFileModel
    {
        readonly ICustomerFilesDao _dao;
        readonly IPaintLineFactory _paintLineFactory;
        readonly GalsaRio.IGalsaRio _galsaRio;

        public SaveFormulaToCustomerFileModel(ICustomerFilesDao dao, IPaintLineFactory paintLineFactory, GalsaRio.IGalsaRio galsaRio)
        {
            _dao = dao;
            _paintLineFactory = paintLineFactory;
            _galsaRio = galsaRio;
        }

        /// <summary>
        /// Case-insensitive prefix match on last name, first name and phone number, all three
        /// required; a null or empty argument matches every row, so three empty arguments return
        /// all customers ordered by last name. Example: lastName "sm" matches "Smith" but not
        /// "Asmus".
        /// </summary>
        public IList<ICustomer> FindCustomers(string firstName, string lastName, string phoneNumber)
        {
            return
                _dao.GetAllCustomers()
                    .Where(c => c.LASTNAME.ToLower().StartsWith(StringUtils.EmptyStringIfNull(lastName).ToLower())
                                          && c.FIRSTNAME.ToLower().StartsWith(StringUtils.EmptyStringIfNull(firstName).ToLower())
                                          && GetPhoneNumberForCustomerRow(c).ToLower().StartsWith(StringUtils.EmptyStringIfNull(phoneNumber).ToLower()))
                    .OrderBy(c => c.LASTNAME)
                    .Select(customerRow => new Dalmelor.CustomerFiles.Customer(customerRow.LASTNAME, customerRow.FIRSTNAME, GetPhoneNumberForCustomerRow(customerRow), customerRow.CUSTOMERID))
                    .Cast<ICustomer>()
                    .ToList();
        }

        public ICustomer SaveNewCustomer(string firstName, string lastName, string phoneNumber)
        {
            // The store assigns the id; the returned customer carries it so StoreFormulaToCustomer
            // can file the formula under it.
            var customerGuid = _dao.AddNewCustomer(lastName, firstName, phoneNumber).CUSTOMERID;
            return new Dalmelor.CustomerFiles.Customer(lastName, firstName, phoneNumber, customerGuid);
        }

        public void SetFormula(IFormulaColorItem formula, IAvailableCanSizes availableCanSizes)
        {
            Formula = formula;
            AvailableCanSizes = availableCanSizes;
        }

        private IFormulaColorItem Formula { get; set; }
        private IAvailableCanSizes AvailableCanSizes { get; set; }
        public Guid StoredFormulaID { get; private set; }

        public void StoreFormulaToCustomer(ICustomer customer)
        {
            // A customer with an empty Guid is skipped and StoredFormulaID keeps its previous
            // value.
            if (customer.Guid == Guid.Empty)
                return;

            var database = _paintLineFactory.FindDatabaseForID(Formula.ColorCollectionItem.PaintDatabasePartNumber);
            var partNumber = Formula.Delimiters.PartNumber;
            var version = Formula.Delimiters.Version;

            // Colorants are added only when all three values exist; the formula itself is stored
            // in every case, with whatever part number and version it has.
            if(database != null && partNumber != null && version != null)
            {
                var colorants = _galsaRio.GetColorantsForDatabase(database);
                _dao.AddColorantsToDatabase(colorants, "", colorants, partNumber, version);
            }
  
            StoredFormulaID = _dao.AddFormula(Formula, AvailableCanSizes, customer.Guid, false, partNumber, version).FORMULAID;
        }

        public void CloseSaveFormulaView()
        {
            ActionHelper.FireAction(CloseSaveFormula);
        }

        /// <summary>
        /// Maps a null phone column to an empty string so the prefix filter and the Customer
        /// constructor get a string.
        /// </summary>
        private static String GetPhoneNumberForCustomerRow(GalsaRio.CustomerFiles.CustomerFiles.CUSTOMERRow customerRow)
        {
            if (customerRow.IsPHONENUMBERNull())
            {
                return "";
            }
            return customerRow.PHONENUMBER;
        }

        public event System.Action CloseSaveFormula;
    }
}
