/*
 * Declares the data access contract for customer and formula records, plus two small contracts
 * about paint lines. Most members read or write rows of the typed CustomerFiles data set, covering
 * customers, formulas, colors, can sizes, colorants and reflectances. Several lookups return void
 * and take a CustomerFiles instance to work on, so the caller must supply that data set.
 * ICustomerFilesDao also extends ICustomerFileInfo, so an implementer must meet that contract too.
 * IPaintLineFactory is the type IDaoFactory takes when it creates an ICustomerFilesDao.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SqlClient;
using log4net;
using RaimaNet.Dao;
using Dalmelor.CustomerFiles;
using SoldaTix;
using SoldaTix.CanSizes;
using EvreRo.Printer;
using GalsaRio.MelbeZa;
using GalsaRio.ProductNames;


namespace GalsaRio.CustomerFiles
{
    /// <summary>
    /// This giant class does stuff for the customer database. 
    /// It's supposed to just talk to the database and return things, 
    /// or tell the database to do something. 
    /// </summary>
    public interface ICustomerFilesDao : ICustomerFileInfo
    {
        /// <summary>
        /// Two List&lt;IColorant&gt; arguments and four strings sit side by side here, so the
        /// compiler cannot catch swapped arguments and callers must keep the order straight.
        /// </summary>
        void AddColorantsToDatabase(List<IColorant> colorants, string colorCollectionPartNumber, List<IColorant> list, string partNumber, string version);
        CustomerFiles.FORMULARow AddFormula(IFormulaColorItem formulaColorItem, IAvailableCanSizes availableCanSizes, Guid customerID, bool autoFormula, string partNumber, string version);
        /// <summary>
        /// marketDataConsentGranted defaults to false, so consent is recorded only when a caller
        /// passes true explicitly.
        /// </summary>
        CustomerFiles.CUSTOMERRow AddNewCustomer(string lastName, string firstName, string phoneNumber, bool marketDataConsentGranted = false);
        /// <summary>
        /// Same optional consent flag as the short overload, placed after seven more string and
        /// contact arguments.
        /// </summary>
        CustomerFiles.CUSTOMERRow AddNewCustomer(string lastName, string firstName, string phoneNumber, string contractor, string citystatezip, string street, string email, string recordindex, bool marketDataConsentGranted = false);
        /// <summary>
        /// formulaName is optional and defaults to null when omitted.
        /// </summary>
        CustomerFiles.FORMULARow AddNewFormulaBasedOnFormulaWithPigments(Guid formulaid, List<IPigment> pigmentQuantityList, Guid customerid, CustomerFiles formulasForCurrentCustomer, string formulaName = null);
        void ClearAllCustomerFiles();

        /// <summary>
        /// Takes can sizes and colorants as arrays but reflectances as a List, and reports its
        /// outcome as a bool.
        /// </summary>
        bool CreateColorRecord(CustomerFiles customerFiles, CustomerFiles.COLORRow oColor, CustomerFiles.FORMULARow oFormula,
            CustomerFiles.CANSIZERow[] oCanSizeRows, CustomerFiles.PRODUCTINFORow oProductInfo,
            CustomerFiles.UNITSRow oUnits, CustomerFiles.COLORANTRow[] oColorants, List<CustomerFiles.REFLECTANCESRow> oRefl);

        void DeleteCustomer(Guid selectedCustomerId);
        void DeleteCustomerFormulasBeforeDate(DateTime selectedDeleteDate);
        void DeleteCustomersWithoutFormulas();
        void DeleteFormula(Guid formulaID);
        CustomerFiles.FORMULADataTable FindFormulaCodesLike(string formulaCode);
        CustomerFiles.AVAILABLECANSIZESDataTable GetAllAvailableCansForProductID(Guid productID);
        CustomerFiles.FORMULAWithCustomerIDDataTable GetAllFormulas();
        CustomerFiles.CUSTOMERDataTable GetAllCustomers();
        IList<FormulaCodeSearchResult> GetAllFormulasWithFormulaCode(string formulaCode);
      
        string GetBarcodeForFormula(Guid customerFileID, float baseIdentifierName);
        IList<ICanSize> GetCansizesForFormula(Guid formulaID);
        List<IColorant> GetColorantsForFormula(Guid formulaID);
        void GetColorForFormulaId(Guid colorId, CustomerFiles customerFiles);
        int GetCustomerCount();
        CustomerFiles.CUSTOMERRow GetCustomerForCustomerID(Guid customerID);
        
        CustomerFiles.CUSTOMERDataTable GetCustomerForFormulaID(Guid formulaid);
        Guid GetCustomerIDForCustomer(ICustomer customer);
        /// <summary>
        /// The id, contractor flag and both dates are nullable value types, so every filter here,
        /// strings included, can be passed as null.
        /// </summary>
        CustomerFiles.CUSTOMERDataTable GetCustomers(Guid? customerId, string firstName, string lastName, string phoneNumber, string cityStateZip, string street, string email, bool? contractor, DateTime? importDate, DateTime? creationDate, string storeId);
        IFormulaColorItem GetFormula(Guid formulaID, CustomerFiles customerFiles);
        /// <summary>
        /// Overload of GetFormula that takes a CustomerFormulaViewRow instead of a Guid, even
        /// though the parameter is named formulaId.
        /// </summary>
        IFormulaColorItem GetFormula(CustomerFiles.CustomerFormulaViewRow formulaId, CustomerFiles customerFiles);
        int GetFormulaCount();
        void GetFormulasForCustomer(Guid customerID, CustomerFiles customerFiles);
        
        bool IsSavedDatabaseInstalledForFormula(Guid formulaID);
        
        void UpdateConnectedServer(string input);
        void UpdateCustomers();
        void UpdateFormulaFor(IFormulaColorItem formulaColorItem);
        void UpdateFormulas(CustomerFiles.CustomerFormulaViewRow customerFiles);
    }

    /// <summary>
    /// Knows which paint lines are currently installed. 
    /// </summary>
    public interface IPaintLines
    {
        /// <summary>
        /// Read-only property; callers get the collection but cannot replace it.
        /// </summary>
        StringCollection EnabledPaintLines { get; }
    }

    public interface IPaintLineFactory
    {
        List<IDatabase> GetSortedPaintLines();
        IDatabase FindDatabaseForID(string id);
        /// <summary>
        /// Pairs with SortPaintLines, which lets a caller sort the list this returns or any other
        /// list of databases.
        /// </summary>
        List<IDatabase> GetAllPaintLinesUnfilteredUnSorted();
        List<IDatabase> SortPaintLines(List<IDatabase> unsortedList);
    }
}
