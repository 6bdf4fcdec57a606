/*
 * Saves a formula to a customer file: set the formula and its can sizes, find or create a
 * customer, store the formula, then close the view.
 */
using System.Collections.Generic;
using Dalmelor.CustomerFiles;
using SoldaTix;

namespace Dalmelor.Expert.ManualEntry.Save
{
    public interface ISaveFormulaToCustomerFileModel
    {
        ICustomer SaveNewCustomer(string firstName, string lastName, string phoneNumber);
        IList<ICustomer> FindCustomers(string firstName, string lastName, string phoneNumber);
        void StoreFormulaToCustomer(ICustomer customer);
        void CloseSaveFormulaView();
        void SetFormula(IFormulaColorItem formula, IAvailableCanSizes availableCanSizes);
    }
}
